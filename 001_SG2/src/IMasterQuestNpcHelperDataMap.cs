using System.Collections.Generic;

namespace SG2
{
    /// <summary>
    /// Read side of MasterQuestNpcHelperDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterQuestNpcHelperDataMap : IEnumerable<KeyValuePair<uint, MasterQuestNpcHelperData>>
    {
        int Count { get; }
    }
}
