using System.IO;
using System.Text;

/// <summary>
/// MD5 digests for file checks and short ids; Hash gives lowercase hex of the UTF-8 text.
/// </summary>
public class MD5
{
	public static string Hash(string text)
	{
		return TextUtils.ByteArrayToHexString(HashBytes(Encoding.UTF8.GetBytes(text ?? string.Empty)));
	}

	public static byte[] HashBytes(byte[] bytes)
	{
		return System.Security.Cryptography.MD5.HashData(bytes);
	}

	/// <summary>
	/// Hashes from the stream's current position to its end.
	/// </summary>
	public static byte[] HashBytes(Stream stream)
	{
		return System.Security.Cryptography.MD5.HashData(stream);
	}
}
