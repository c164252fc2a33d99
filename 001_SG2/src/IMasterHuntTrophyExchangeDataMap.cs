using System.Collections.Generic;

namespace SG2
{
    /// <summary>
    /// Read side of MasterHuntTrophyExchangeDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterHuntTrophyExchangeDataMap : IEnumerable<KeyValuePair<uint, MasterHuntTrophyExchangeData>>
    {
        int Count { get; }
    }
}
