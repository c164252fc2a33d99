/*
 * Converts between bytes, hex and text, filters characters to ASCII digits or letters, and offers
 * small string helpers.
 */
using System;
using System.Linq;
using System.Text;

public class TextUtils
{
	public static string ByteArrayToHexString(byte[] bytes, int offset = 0)
	{
		string byteString = string.Empty;
		for (int i = offset; i < bytes.Length; ++i)
		{
			// Each byte becomes two lowercase hex digits, so { 10, 255 } gives "0aff".
			byteString += Convert.ToString(bytes[i], 16).PadLeft(2, '0');
		}

		return byteString;
	}

	public static byte[] HexStringToByteArray(string hexString)
	{
		int len = hexString.Length;

		// An odd-length string returns null. Characters that are not hex make Convert.ToByte
		// throw.
		if (len % 2 != 0)
		{
			return null;
		}

		byte[] bytes = new byte[len / 2];
		for (int i = 0; i < len / 2; i++)
		{
			bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
		}

		return bytes;
	}

	public static string ByteArrayToString(byte[] bytes, int offset = 0, Encoding encoding = null)
	{
		if (encoding == null)
		{
			encoding = Encoding.UTF8;
		}
		// Decodes from offset to the end of the array, using UTF-8 when no encoding is given.
		return encoding.GetString(bytes, offset, bytes.Length - offset);
	}

	public static byte[] StringToByteArray(string text, Encoding encoding = null)
	{
		if (encoding == null)
		{
			encoding = Encoding.UTF8;
		}
		return encoding.GetBytes(text);
	}

	public static bool ByteArraysEqual(byte[] b1, byte[] b2)
	{
		if (b1 == b2)
		{
			return true;
		}

		if (b1 == null || b2 == null || b1.Length != b2.Length)
		{
			return false;
		}

		for (int i = 0; i < b1.Length; i++)
		{
			if (b1[i] != b2[i])
			{
				return false;
			}
		}

		return true;
	}
	
	public static byte[] CombineArrays(byte[] first, byte[] second)
	{
		byte[] merged = new byte[first.Length + second.Length];
		System.Buffer.BlockCopy(first, 0, merged, 0, first.Length);
		System.Buffer.BlockCopy(second, 0, merged, first.Length, second.Length);
		return merged;
	}


	/// <summary>
	/// Non-digits map to '\0' rather than being dropped, unlike the string overload below.
	/// </summary>
	public static char FilterNonNumeric(char c)
	{
		if (c >= '0' && c <= '9')
		{
			return c;
		}
		return default(char);
	}

	public static char FilterNonAlphaNumeric(char c)
	{
		if ((c >= '0' && c <= '9') ||
			(c >= 'A' && c <= 'Z') ||
			(c >= 'a' && c <= 'z'))
		{
			return c;
		}
		return default(char);
	}

	public static string FilterNonNumeric(string str)
	{
		if (str == null)
		{
			return null;
		}

		string result = string.Empty;
		char c;
		foreach (var letter in str)
		{
			c = letter;
			if (c >= '0' && c <= '9')
			{
				result += c;
			}
		}
		return result;
	}

	public static string FilterNonAlphaNumeric(string str)
	{
		if (str == null)
		{
			return null;
		}

		string result = string.Empty;
		char c;
		foreach (var letter in str)
		{
			c = letter;
			if ((c >= '0' && c <= '9') ||
				(c >= 'A' && c <= 'Z') ||
				(c >= 'a' && c <= 'z'))
			{
				result += c;
			}
		}
		return result;
	}

	public static string GetFirstLine(string original)
	{
		// Splits only on the platform's Environment.NewLine, so other line endings leave the whole
		// string as one line.
		string[] arr = original.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
		return arr[0];
	}

	public static string RemoveSurrogateString(string val)
	{
		if (string.IsNullOrEmpty(val))
		{
			return val;
		}
		var toReturn = new StringBuilder();
		for (int i = 0; i < val.Length; i++)
		{
			// Both halves of a surrogate pair are skipped, so every character outside the Basic
			// Multilingual Plane, such as emoji, is removed.
			if (Char.IsSurrogate(val[i]))
			{
				continue;
			}
			else
			{
				toReturn.Append(val[i]);
			}
		}
		return toReturn.ToString();
	}

	public static uint StringToUint(string source)
	{
		// Text that does not parse gives 0, which is the same result as the input "0".
		uint result = 0;

		uint parsedResult;
		if (uint.TryParse(source, out parsedResult))
		{
			result = parsedResult;
		}

		return result;
	}

}
