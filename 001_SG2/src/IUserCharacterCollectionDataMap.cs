using System.Collections.Generic;

namespace SG2
{
    /// <summary>
    /// Read side of UserCharacterCollectionDataMap, as the game reads it.
    /// </summary>
    public partial interface IUserCharacterCollectionDataMap
    {
        UserCharacterCollectionData this[uint index] { get; }
        bool ContainsKey(uint key);
    }
}
