/*
 * Provides a device identifier that is created once and kept in a file under the persistent data
 * path. A new one is an HMAC-SHA256 of a random 20 character string keyed by another random
 * string, stored as raw bytes and exposed as uppercase hex; reading UDID loads or creates it on
 * demand. It also keeps a retry counter for issuing the identifier.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class UdidManager
{
	protected const string UDID_FILE_NAME = "57250076beb463764055a678c2e1dd30d5ce66ab03d9b6b1b46ca4065b019e20";

	protected const string HASH_KEY_CANDIDATE = "abcedfghijklmnopqrstuvwxyz0123456789";

	protected const int HASH_SOURCE_VALUE_NUMBER_OF_DIGITS = 20;

	protected const int HASH_KEY_NUMBER_OF_DIGITS = 20;

	protected const int UDID_UPDATE_RETRY_COUNT_MAX = 3;

	protected static readonly RandomNumberGenerator randomGenerator = new RNGCryptoServiceProvider();

	protected static string udid;

	protected static int udidIssueRetryCount;

	public static string UDID
	{
		get
		{
			// An empty value means not loaded yet; DeleteUdidFile empties it so the next read
			// creates a fresh identifier and file.
			if (string.IsNullOrEmpty(udid))
			{
				LoadUdid();
			}
			return udid;
		}
	}

	public static int UdidIssueRetryCount
	{
		get
		{
			return udidIssueRetryCount;
		}
	}

	static UdidManager()
	{
		udid = string.Empty;
		udidIssueRetryCount = 0;
	}

	protected static byte[] GetHashValue()
	{
		string source = GetRandomString(20);
		string key = GetRandomString(20);
		UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
		return new HMACSHA256(unicodeEncoding.GetBytes(key)).ComputeHash(unicodeEncoding.GetBytes(source));
	}

	protected static string GetRandomString(int numberOfDigits)
	{
		string text = string.Empty;
		byte[] buffer = new byte[4];
		for (int i = 0; i < numberOfDigits; i++)
		{
			randomGenerator.GetBytes(buffer);
			// Four random bytes read as an unsigned integer, reduced modulo the 36 candidates,
			// pick each character.
			int index = (int)(BitConverter.ToUInt32(buffer, 0) % (uint)"abcedfghijklmnopqrstuvwxyz0123456789".Length);
			text += "abcedfghijklmnopqrstuvwxyz0123456789".Substring(index, 1);
		}
		return text;
	}

	protected static string GetUdidFilePath()
	{
		return System.IO.Path.Combine(Application.persistentDataPath, "57250076beb463764055a678c2e1dd30d5ce66ab03d9b6b1b46ca4065b019e20");
	}

	public static bool IsExistsUdidFile()
	{
		return IOUtils.FileExists(GetUdidFilePath());
	}

	protected static void LoadUdid()
	{
		UnicodeEncoding unicodeEncoding = new UnicodeEncoding();
		byte[] array = null;
		if (IsExistsUdidFile())
		{
			Dbg.Warning("UdidManager warning : UDID is exists");
			array = IOUtils.ReadBinaryFile(GetUdidFilePath());
		}
		else
		{
			Dbg.Warning("UdidManager warning : UDID is not exists");
			array = GetHashValue();
			IOUtils.WriteBinaryFile(GetUdidFilePath(), array);
		}
		SetUdid(array);
	}

	protected static void SetUdid(byte[] hash)
	{
		udid = string.Empty;
		byte[] array = hash;
		foreach (byte b in array)
		{
			// Each byte becomes two uppercase hex digits, so a generated 32 byte hash gives 64
			// characters; a byte of 0x0A becomes 0A.
			udid = string.Format("{0}{1:X2}", udid, b);
		}
	}

	public static void DeleteUdidFile()
	{
		if (IsExistsUdidFile())
		{
			IOUtils.FileDelete(GetUdidFilePath());
			udid = string.Empty;
		}
	}

	public static void ModifyUdid()
	{
		byte[] array = null;
		array = GetHashValue();
		SetUdid(array);
		IOUtils.WriteBinaryFile(GetUdidFilePath(), array);
	}

	public static bool IsEnableRetryIssueUdid()
	{
		bool result = true;
		// Counts 0 to 3 allow a retry, so UpdateRetryCount goes 0, 1, 2, 3, 4 and then wraps back
		// to 0 on the next call.
		if (UdidIssueRetryCount > 3)
		{
			result = false;
		}
		return result;
	}

	public static void UpdateRetryCount()
	{
		if (IsEnableRetryIssueUdid())
		{
			udidIssueRetryCount++;
		}
		else
		{
			udidIssueRetryCount = 0;
		}
	}
}
