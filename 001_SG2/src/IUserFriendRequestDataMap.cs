namespace SG2
{
    /// <summary>
    /// Read side of UserFriendRequestDataMap, as the game reads it.
    /// </summary>
    public partial interface IUserFriendRequestDataMap
    {
    }
}
