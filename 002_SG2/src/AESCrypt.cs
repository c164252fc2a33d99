using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES cipher built from a secret string. The key is the SHA-256 of the secret cut to keySize
/// bits, and the IV is the MD5 of the iv string, or of the secret when iv is null, so the same
/// arguments always give the same cipher on either side.
/// </summary>
public class AESCrypt
{
	protected byte[] _key;
	protected byte[] _iv;
	protected CipherMode _mode;
	protected PaddingMode _padding;

	public AESCrypt(string secret) : this(secret, null, 256)
	{
	}

	public AESCrypt(string secret, string iv, int keySize) : this(secret, iv, keySize, CipherMode.CBC, PaddingMode.PKCS7)
	{
	}

	public AESCrypt(string secret, string iv, int keySize, CipherMode mode, PaddingMode padding)
	{
		if (keySize != 128 && keySize != 192 && keySize != 256)
		{
			throw new ArgumentException("Invalid AES key size: " + keySize);
		}
		byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(secret ?? string.Empty));
		_key = new byte[keySize / 8];
		Array.Copy(hash, _key, _key.Length);
		_iv = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(iv ?? secret ?? string.Empty));
		_mode = mode;
		_padding = padding;
	}

	protected Aes CreateAes()
	{
		Aes aes = Aes.Create();
		aes.Mode = _mode;
		aes.Padding = _padding;
		aes.Key = _key;
		aes.IV = _iv;
		return aes;
	}

	public ICryptoTransform CreateEncryptor()
	{
		using (Aes aes = CreateAes())
		{
			return aes.CreateEncryptor();
		}
	}

	protected ICryptoTransform CreateDecryptor()
	{
		using (Aes aes = CreateAes())
		{
			return aes.CreateDecryptor();
		}
	}

	public byte[] Encrypt(byte[] plainBytes)
	{
		if (plainBytes == null)
		{
			return null;
		}
		using (ICryptoTransform encryptor = CreateEncryptor())
		{
			return encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
		}
	}

	/// <summary>
	/// Returns null when the bytes are not a valid cipher text for this key, e.g. a truncated or
	/// altered file, so callers can treat it like a missing file.
	/// </summary>
	public byte[] DecryptBytes(byte[] cryptBytes)
	{
		if (cryptBytes == null)
		{
			return null;
		}
		try
		{
			using (ICryptoTransform decryptor = CreateDecryptor())
			{
				return decryptor.TransformFinalBlock(cryptBytes, 0, cryptBytes.Length);
			}
		}
		catch (CryptographicException e)
		{
			Dbg.Warning("AESCrypt: decryption failed: " + e.Message);
			return null;
		}
	}

	/// <summary>
	/// Decrypts from the stream's current position to its end.
	/// </summary>
	public byte[] DecryptBytes(Stream cryptStream)
	{
		if (cryptStream == null)
		{
			return null;
		}
		using (MemoryStream ms = new MemoryStream())
		{
			cryptStream.CopyTo(ms);
			return DecryptBytes(ms.ToArray());
		}
	}
}
