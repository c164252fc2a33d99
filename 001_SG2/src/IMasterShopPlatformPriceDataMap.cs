namespace SG2
{
    /// <summary>
    /// Read side of MasterShopPlatformPriceDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterShopPlatformPriceDataMap
    {
    }
}
