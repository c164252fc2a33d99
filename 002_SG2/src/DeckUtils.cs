/*
 * Compares two user decks by the character ids they hold. A null deck or null card list counts as
 * equal only to another null.
 */
using System.Collections.Generic;

public class DeckUtils
{
    /// <summary>
    /// 2つのデッキの保有カードIDが異なるか否かを返すメソッド
    /// </summary>
    /// <returns><c>true</c>, if the user character ids differ, <c>false</c> otherwise.</returns>
    /// <param name="proxy1">Proxy1.</param>
    /// <param name="proxy2">Proxy2.</param>
    public static bool IsChangedUserCharacterId(SG2.UserDeckProxy proxy1, SG2.UserDeckProxy proxy2)
    {
        bool is_changed = false;

        if (proxy1 == null && proxy2 == null)
            is_changed = false;
        else if (proxy1 == null || proxy2 == null)
            is_changed = true;
        else if (proxy1.All == null && proxy2.All == null)
            is_changed = false;
        else if (proxy1.All == null || proxy2.All == null)
            is_changed = true;
        else if (proxy1.All.Count != proxy2.All.Count)
            is_changed = true;
        else
        {
            //カードIDが一致しない場合は、デッキの保有カードも変わっている
            is_changed = false;
            // Builds a lookup of the first deck's ids, then stops at the first id in the second
            // deck that is missing. Since the counts already match, order does not matter: [a, b]
            // and [b, a] count as unchanged.
            Dictionary<string, string> id_dictionary = new Dictionary<string, string>();
            foreach (SG2.UserCharacterProxy item in proxy1.All)
            {
                id_dictionary.Add(item.userCharacterId, item.userCharacterId);
            }
            foreach (SG2.UserCharacterProxy item in proxy2.All)
            {
                if (id_dictionary.ContainsKey(item.userCharacterId))
                {
                    //続ける
                }
                else
                {
                    is_changed = true;
                    break;
                }
            }
        }

        return is_changed;
    }
}
