namespace SG2
{
    /// <summary>
    /// Read side of UserFriendMailDataMap, as the game reads it.
    /// </summary>
    public partial interface IUserFriendMailDataMap
    {
    }
}
