namespace SG2
{
    /// <summary>
    /// Read side of MultiPlayUserInfomationDataMap, as the game reads it.
    /// </summary>
    public partial interface IMultiPlayUserInfomationDataMap
    {
    }
}
