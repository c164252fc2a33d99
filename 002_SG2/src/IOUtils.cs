using System;
using System.IO;

using UnityEngine;

/// <summary>
/// File helpers for the app's private storage. Errors are logged and reported by the return
/// value, never thrown.
/// </summary>
public class IOUtils
{
	public static string GetPersistentDataPath()
	{
		return Application.persistentDataPath;
	}

	public static bool FileExists(string path)
	{
		return !string.IsNullOrEmpty(path) && File.Exists(path);
	}

	public static bool FileDelete(string path)
	{
		try
		{
			if (FileExists(path))
			{
				File.Delete(path);
			}
			return true;
		}
		catch (Exception e)
		{
			Dbg.Error("IOUtils: cannot delete " + path + ": " + e.Message);
			return false;
		}
	}

	/// <summary>
	/// Returns null when the file is missing or unreadable.
	/// </summary>
	public static byte[] ReadBinaryFile(string path)
	{
		if (!FileExists(path))
		{
			return null;
		}
		try
		{
			return File.ReadAllBytes(path);
		}
		catch (Exception e)
		{
			Dbg.Error("IOUtils: cannot read " + path + ": " + e.Message);
			return null;
		}
	}

	/// <summary>
	/// Writes to a temporary file first and then moves it over the target, so a crash never
	/// leaves a half-written file behind. Missing folders are created.
	/// </summary>
	public static bool WriteBinaryFile(string path, byte[] bytes)
	{
		if (string.IsNullOrEmpty(path) || bytes == null)
		{
			return false;
		}
		string tempPath = path + ".tmp";
		try
		{
			string dir = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(dir))
			{
				Directory.CreateDirectory(dir);
			}
			File.WriteAllBytes(tempPath, bytes);
			File.Move(tempPath, path, true);
			return true;
		}
		catch (Exception e)
		{
			Dbg.Error("IOUtils: cannot write " + path + ": " + e.Message);
			try
			{
				File.Delete(tempPath);
			}
			catch (Exception)
			{
			}
			return false;
		}
	}
}
