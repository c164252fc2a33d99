namespace SG2
{
    /// <summary>
    /// Read side of UserServiceMailDataMap, as the game reads it.
    /// </summary>
    public partial interface IUserServiceMailDataMap
    {
    }
}
