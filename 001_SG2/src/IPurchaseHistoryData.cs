namespace SG2
{
	public partial interface IPurchaseHistoryData
	{
        /// <summary>
        /// 購入一覧
        /// </summary>
        PurchaseDataList purchases { get; }

        /// <summary>
        /// ユーザー毎の購入記録
        /// </summary>
        UserPurchaseDataMap userPurchases { get; }
    }
}
