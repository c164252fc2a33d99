namespace SG2
{
    /// <summary>
    /// Read side of MasterBalloonPlaceMap, as the game reads it.
    /// </summary>
    public partial interface IMasterBalloonPlaceMap
    {
    }
}
