using System;

public class FormatString
{
    public static string SeparateInviteIdBySpace(string str)
    {
        // The method returns the string split into groups of 4 characters,
        // with the groups separated by two spaces

        if (String.IsNullOrEmpty(str))
        {
            // Null and empty input both give an empty string.
            return String.Empty;
        }
        int charCount = 4;
        string sep = "  "; //two spaces
        int strLength = str.Length;
        string finalStr = String.Empty;

        // Example: "ABCDEFGHIJ" becomes "ABCD  EFGH  IJ".
        for (int i = 0; i < strLength; i += charCount)
        {
            if (finalStr.Length > 0) 
            {
                finalStr += sep;
            }
            // Shortens only the final group; charCount is not used again after that.
            if (i + charCount > str.Length)
            {
                charCount = str.Length - i;
            }
            finalStr += str.Substring(i, charCount); 
        }
        return finalStr;
    }
}
