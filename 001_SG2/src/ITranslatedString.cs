/*
 * Localized text stored as a string-to-string dictionary; GetTranslation takes params arguments.
 */
using System.Collections;
using System.Collections.Generic;

namespace SG2
{
	/// <summary>
	/// ローカライズされた文字列
	/// </summary>
	public partial interface ITranslatedString : IDictionary<string, string>
	{
        string GetTranslation(params object[] objects);
        string ToString();
	}
}
