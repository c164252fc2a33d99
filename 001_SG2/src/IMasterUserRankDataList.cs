namespace SG2
{
    /// <summary>
    /// Read side of MasterUserRankDataList, as the game reads it.
    /// </summary>
    public partial interface IMasterUserRankDataList
    {
    }
}
