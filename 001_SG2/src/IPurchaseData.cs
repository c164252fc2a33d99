namespace SG2
{
    /// <summary>
    /// ユーザー課金情報
    /// </summary>
    public partial interface IPurchaseData
    {
        /// <summary>
        /// 課金確認日時
        /// </summary>
        uint confirmedAt { get; }

        /// <summary>
        /// トランザクションID: 課金取引ごとの一意キー（ドキュメントID）
        /// </summary>
        string transactionIdentifier { get; }

        /// <summary>
        /// プロダクトID
        /// </summary>
        string productIdentifier { get; }

        /// <summary>
        /// レシート
        /// </summary>
        string transactionReceipt { get; }
    }
}
