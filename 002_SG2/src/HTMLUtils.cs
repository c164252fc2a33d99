/*
 * Formats values for HTML and JavaScript: colors as CSS hex strings, strings as quoted JSON
 * literals, and URL escaping with spaces as %20.
 */
using System;
using UnityEngine;
using JsonFx.Json;

public class HTMLUtils
{
	public static string HexColor(Color color)
	{
		if (color.a <= 0f || Mathf.Approximately(color.a, 0))
		{
			return "transparent";
		}

		// Channels are truncated to 0–255. For example, (1, 0.5, 0) gives 255, 127, 0, which is
		// packed as 0xFF7F00 and written in lowercase as "#ff7f00".
		int r = Mathf.Clamp((int)(color.r * 255), 0, 255);
		int g = Mathf.Clamp((int)(color.g * 255), 0, 255);
		int b = Mathf.Clamp((int)(color.b * 255), 0, 255);

		int hex = b + 256 * g + 65536 * r;

		return "#" + Convert.ToString(hex, 16).PadLeft(6, '0');
	}

	public static string GetJavaScriptString(string str)
	{
		string result = null;
		try
		{
			if (!string.IsNullOrEmpty(str))
			{
				// JSON serialization yields a quoted literal with its special characters escaped.
				str = JsonWriter.Serialize(str);
				if (str != null || str.Length >= 2 || str[0] == '"' || str[str.Length - 1] == '"')
				{
					result = str;
				}
			}
		}
		catch (Exception)
		{
			result = null;
		}

		if (result == null)
		{
			// Null, empty or unserializable input all come back as an empty quoted literal.
			result = "\"\"";
		}

		return result;
	}

	public static string HTMLText(string str)
	{
		return str;
	}

	public static string EscapeURL(string str)
	{
		str = WWW.EscapeURL(str);
		// Turns the plus signs produced for spaces into %20.
		str = str.Replace("+", "%20");

		return str;
	}
}
