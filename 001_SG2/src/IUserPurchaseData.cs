namespace SG2
{
    /// <summary>
    /// ユーザー課金情報
    /// </summary>
    public partial interface IUserPurchaseData
    {
        /// <summary>
        /// 課金データ
        /// </summary>
        PurchaseData purchaseData { get; }

        /// <summary>
        /// ユーザーID
        /// </summary>
        string userId { get; }

        /// <summary>
        /// プロダクトID
        /// </summary>
        string productId { get; }

        /// <summary>
        /// トランザクションID: 課金取引ごとの一意キー（ドキュメントID）
        /// </summary>
        string transactionId { get; }

        /// <summary>
        /// クレジットID
        /// </summary>
        string creditId { get; }

        /// <summary>
        /// 提供ID
        /// </summary>
        string provisionId { get; }

        /// <summary>
        /// 課金ステータス
        /// </summary>
        uint state { get; }
    }
}
