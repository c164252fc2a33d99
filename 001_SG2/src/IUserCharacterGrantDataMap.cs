using System.Collections.Generic;

namespace SG2
{
    /// <summary>
    /// Read side of UserCharacterGrantDataMap, as the game reads it.
    /// </summary>
    public partial interface IUserCharacterGrantDataMap : IEnumerable<KeyValuePair<string, UserCharacterGrantData>>
    {
        Dictionary<string, UserCharacterGrantData>.KeyCollection Keys { get; }
        UserCharacterGrantData this[string index] { get; }
        int Count { get; }
    }
}
