using System.Collections.Generic;

namespace SG2
{
    /// <summary>
    /// Read side of UserDeckData, as the game reads it.
    /// </summary>
    public partial interface IUserDeckData
    {
        UserCharacterData this[string index] { get; }
        bool ContainsKey(string key);
        int Count { get; }
        Dictionary<string, UserCharacterData>.KeyCollection Keys { get; }
    }
}
