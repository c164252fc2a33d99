namespace SG2
{
    /// <summary>
    /// Read side of UserPurchaseDataList, as the game reads it.
    /// </summary>
    public partial interface IUserPurchaseDataList
    {
    }
}
