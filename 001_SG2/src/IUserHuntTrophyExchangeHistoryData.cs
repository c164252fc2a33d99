namespace SG2
{
	/// <summary>
	/// トロフィー交換ユーザー管理データ
	/// </summary>
	public partial interface IUserHuntTrophyExchangeHistoryData
	{
        /// <summary>
        /// 交換回数
        /// </summary>
        uint count { get; }
	}
}
