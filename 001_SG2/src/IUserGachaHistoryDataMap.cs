namespace SG2
{
    /// <summary>
    /// Read side of UserGachaHistoryDataMap, as the game reads it.
    /// </summary>
    public partial interface IUserGachaHistoryDataMap
    {
    }
}
