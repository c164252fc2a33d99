namespace SG2
{
    /// <summary>
    /// Read side of PurchaseDataList, as the game reads it.
    /// </summary>
    public partial interface IPurchaseDataList
    {
    }
}
