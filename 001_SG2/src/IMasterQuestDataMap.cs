using System.Collections.Generic;

namespace SG2
{
    /// <summary>
    /// Read side of MasterQuestDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterQuestDataMap : IEnumerable<KeyValuePair<uint, MasterQuestData>>
    {
        MasterQuestData this[uint index] { get; }
        int Count { get; }
        Dictionary<uint, MasterQuestData>.KeyCollection Keys { get; }
        bool ContainsKey(uint key);
    }
}
