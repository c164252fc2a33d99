using System;
using System.IO;

using UnityEngine;

namespace SG2
{
	/// <summary>
	/// Encrypted file whose plaintext is a 16-byte MD5 of the payload followed by the payload.
	/// </summary>
	public class SecureFile
	{
		protected string _path;
		protected AESCrypt _crypt;

		public SecureFile(string path, AESCrypt crypt)
		{
			_path = path;
			_crypt = crypt;
		}

		public string Path { get { return _path; } set { _path = value; } }
		
		/// <summary>
		/// Returns a reader positioned just after the hash, or null when the file is missing,
		/// empty, too short, fails the hash check or throws. The caller owns and must close the
		/// reader.
		/// </summary>
		public BinaryReader GetReader()
		{
			/// Retrieves the file bytes
			byte[] bytes = IOUtils.ReadBinaryFile(_path);
			if (bytes == null || bytes.Length <= 0)
			{
				Dbg.Warning("Secure file is empty or nonexistent: " + _path);
				return null;
			}
			
			/// Decrypts the bytes and checks integrity
			byte[] decryptedBytes = _crypt.DecryptBytes(bytes);
			
			/// MD5 is made up of 128 bits, or 16 bytes, so the file must contain at least 16 bytes
			if (decryptedBytes == null || decryptedBytes.Length < 16)
			{
				Dbg.Error("Secure file is corrupt: " + _path);
				return null;
			}
			
			/// Copies the section for MD5 hash
			MemoryStream stream = null;
			
			try
			{
				stream = new MemoryStream(decryptedBytes, false);
				
				byte[] md5Hash = new byte[16];
				// Reads the stored hash; the stream is then at byte 16, so the recalculation below
				// covers only the payload.
				stream.Read(md5Hash,0,md5Hash.Length);
				
				/// Checks the integrity
				byte[] md5Recalc = MD5.HashBytes(stream);
				
				if (!TextUtils.ByteArraysEqual(md5Hash, md5Recalc))
				{
					Dbg.Error("Secure file has been tampered with: " + _path);
					return null;
				}
				
				/// Sets the position to after MD5 hash
				stream.Seek(md5Hash.Length, SeekOrigin.Begin);
				
				/// Wraps the stream with BinaryReader
				BinaryReader reader = new BinaryReader(stream);
				
				return reader;
			}
			catch (Exception e)
			{
				Dbg.Error("Exception reading secure file: " + e);
				
				/// Closes the stream before returning null
				if (stream != null)
				{
					stream.Close();
				}
				
				return null;
			}
		}

		public byte[] Load()
		{
			byte[] bytes = null;
			
			try
			{
				/// Gets a BinaryReader
				BinaryReader reader = GetReader();
				if (reader == null)
				{
					return bytes;
				}
				
				try
				{
					/// Reads the rest of the stream
					bytes = reader.ReadBytes((int)reader.BaseStream.Length);
				}
				finally
				{
					reader.Close();
				}
				
				return bytes;
			}
			catch (Exception e)
			{
				Dbg.Exception("Exception reading file: " + e);
				bytes = null;
			}
			
			return bytes;
		}

		/// <summary>
		/// Writes MD5(payload) + payload, encrypted; must stay in step with the layout GetReader
		/// expects.
		/// </summary>
		public bool Save(byte[] plainBytes)
		{
			if (plainBytes == null)
			{
				return false;
			}
			
			/// Creates an MD5 and prepends it to the byte array
			byte[] md5 = MD5.HashBytes(plainBytes);
			plainBytes = TextUtils.CombineArrays(md5, plainBytes);

			/// Encrypts the bytes
			byte[] cryptBytes = _crypt.Encrypt(plainBytes);

			return IOUtils.WriteBinaryFile(_path, cryptBytes);
		}

		public virtual void Delete()
		{
			IOUtils.FileDelete(_path);
		}
	}

	/// <summary>
	/// Stores T as JSON text inside a SecureFile layout.
	/// </summary>
	public class SecureJSONDatabase<T> : SecureSerializableDatabase<T> where T : class, new()
	{
		public SecureJSONDatabase (string name, string path, AESCrypt crypt)
			: base (name, path, crypt)
		{
		}

		protected override T Deserialize(byte[] bytes)
		{
			string rawJson = TextUtils.ByteArrayToString(bytes);
			
			// A null string from the byte conversion yields null rather than a default T.
			if (rawJson == null)
			{
				return null;
			}
			
			return JsonFx.Json.JsonReader.Deserialize<T>(rawJson);
		}

		protected override byte[] Serialize(T data)
		{
			string rawJson = JsonFx.Json.JsonWriter.Serialize(data);
			return TextUtils.StringToByteArray(rawJson);
		}
	}
}
