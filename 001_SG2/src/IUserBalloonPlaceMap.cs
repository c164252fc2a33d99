namespace SG2
{
    /// <summary>
    /// Read side of UserBalloonPlaceMap, as the game reads it.
    /// </summary>
    public partial interface IUserBalloonPlaceMap
    {
    }
}
