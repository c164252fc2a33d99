using System.Collections.Generic;

namespace SG2
{
    /// <summary>
    /// Read side of MasterGachaDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterGachaDataMap : IEnumerable<KeyValuePair<uint, MasterGachaData>>
    {
        MasterGachaData this[uint index] { get; }
        int Count { get; }
        bool ContainsKey(uint key);
    }
}
