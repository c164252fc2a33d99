using System.Collections.Generic;

namespace SG2
{
    /// <summary>
    /// Read side of UserPublicProfileDataMap, as the game reads it.
    /// </summary>
    public partial interface IUserPublicProfileDataMap : IEnumerable<KeyValuePair<string, UserPublicProfileData>>
    {
        UserPublicProfileData this[string index] { get; }
        int Count { get; }
    }
}
