using System.Collections.Generic;

namespace SG2
{
    /// <summary>
    /// Read side of MasterShopStoneDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterShopStoneDataMap
    {
        MasterShopStoneData this[string index] { get; }
        Dictionary<string, MasterShopStoneData>.KeyCollection Keys { get; }
        bool TryGetValue(string key, out MasterShopStoneData value);
    }
}
