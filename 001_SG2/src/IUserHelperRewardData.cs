namespace SG2
{
	/// <summary>
	/// 助っ人報酬の管理データ
	/// </summary>
	public partial interface IUserHelperRewardData
	{
        /// <summary>
        /// BE240 フレンド助っ人召喚回数
        /// </summary>
        uint friendHelpCount { get; }

        /// <summary>
        /// BE241 フレンド外助っ人召喚回数
        /// </summary>
        uint notFriendHelpCount { get; }

        /// <summary>
        /// BE242 獲得したフレンドポイント数（交換などで消費した分含む数）
        /// </summary>
        uint friendPoints { get; }

        /// <summary>
        /// BE243 獲得したフレンド外ポイント数（交換などで消費した分含む数）
        /// </summary>
        uint notFriendPoints { get; }

        /// <summary>
        /// BE244 各種交換で消費したポイント数
        /// </summary>
        uint grantPoints { get; }

        /// <summary>
        /// BE245 上限を超過したポイント数
        /// </summary>
        uint overflowPoints { get; }

        /// <summary>
        /// BE245 ログイン時刻
        /// </summary>
        uint lastDayLoginAt { get; }
    }
}
