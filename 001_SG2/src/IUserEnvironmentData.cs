namespace SG2
{
    /// <summary>
    /// 端末情報
    /// </summary>
    public partial interface IUserEnvironmentData
    {
        /// <summary>
        /// BE280 プラットホーム定数
        /// </summary>
        uint platform { get; }

        /// <summary>
        /// BE280 クライアント定数
        /// </summary>
        uint client { get; }

        /// <summary>
        /// BE281 言語コード
        /// </summary>
        string langCode { get; }

        /// <summary>
        /// BE282 国コード
        /// </summary>
        string countryCode { get; }

        /// <summary>
        /// BE283 通貨コード
        /// </summary>
        string currencyCode { get; }

        /// <summary>
        /// BE284 端末モデル
        /// </summary>
        string deviceModel { get; }

        /// <summary>
        /// BE285 OSバージョン
        /// </summary>
        string operatingSystem { get; }

        /// <summary>
        /// プッシュ通知トークン
        /// </summary>
        string pushToken { get; }
    }
}
