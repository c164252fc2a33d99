/*
 * Pretty-prints a JSON string in one pass. It tracks nesting depth and whether the cursor is
 * inside a string literal, and inserts newlines and tab indentation only outside strings. Every
 * input character is copied through, so whitespace already in the input is kept.
 */
using System.Text;

public static class JsonFormatter
{
	const string INDENT_STRING = "\t";
	
	public static string FormatJson(string str)
	{
		int indent = 0;
		bool quoted = false;
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < str.Length; i++)
		{
			char ch = str[i];
			switch (ch)
			{
				case '{':
				case '[':
					sb.Append(ch);
					if (!quoted)
					{
						sb.AppendLine();
						indent++;
						for (int j = 0; j < indent; j++)
						{
							sb.Append(INDENT_STRING);
						}
					}
					break;
				case '}':
				case ']':
					if (!quoted)
					{
						sb.AppendLine();
						indent--;
						for (int j = 0; j < indent; j++)
						{
							sb.Append(INDENT_STRING);
						}
					}
					sb.Append(ch);
					break;
				case '"':
					sb.Append(ch);
					bool escaped = false;
					int k = i;
					// Counts the backslashes directly before the quote. An odd count means the
					// quote is escaped, so `\"` stays inside the string while `\\"` closes it.
					while (k > 0 && str[--k] == '\\')
					{
						escaped = !escaped;
					}
					if (!escaped)
					{
						quoted = !quoted;
					}
					break;
				case ',':
					sb.Append(ch);
					if (!quoted)
					{
						sb.AppendLine();
						for (int j = 0; j < indent; j++)
						{
							sb.Append(INDENT_STRING);
						}
					}
					break;
				case ':':
					sb.Append(ch);
					if (!quoted)
					{
						sb.Append(" ");
					}
					break;
				default:
					sb.Append(ch);
					break;
			}


		}
		return sb.ToString();
	}
}
