using System.Collections.Generic;

namespace SG2
{
    /// <summary>
    /// Read side of MasterDungeonDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterDungeonDataMap : IEnumerable<KeyValuePair<uint, MasterDungeonData>>
    {
        MasterDungeonData this[uint index] { get; }
        int Count { get; }
    }
}
