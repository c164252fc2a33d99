namespace SG2
{
	public partial interface IMasterRewardData
	{
        /// <summary>
        /// 具体的な意味は MasterRewardTypeCode で定義すること
        /// </summary>
        uint type { get; }

        /// <summary>
        /// プレミアム通貨（有償ストーン）の獲得数（purchase + provision）
        /// </summary>
        uint stones { get; }

        /// <summary>
        /// ゲーム内通貨の獲得数
        /// </summary>
        uint coins { get; }

        /// <summary>
        /// 友情ポイントの獲得数
        /// </summary>
        uint friendPoints { get; }

        /// <summary>
        /// キャラクターの付与：BE225 キャラクターID
        /// </summary>
        uint characterId { get; }

        /// <summary>
        /// キャラクターの付与：BE225 レベル
        /// </summary>
        uint characterLevel { get; }

        /// <summary>
        /// キャラクターの付与：BE225 体数
        /// </summary>
        uint characterCount { get; }

        /// <summary>
        /// 抽選チケットの獲得数（有効期限なし）
        /// </summary>
        uint tickets { get; }

        /// <summary>
        /// ハントポイント獲得数
        /// </summary>
        uint huntPoints { get; }

        /// <summary>
        /// トロフィー獲得数
        /// </summary>
        uint huntTrophies { get; }
    }
}
