namespace SG2
{
    /// <summary>
    /// Read side of MasterHuntPointRewardDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterHuntPointRewardDataMap
    {
    }
}
