namespace SG2
{
	/// <summary>
	/// ハントポイント・トロフィーマスター
	/// </summary>
	public partial interface IMasterHuntDungeonData
	{
        /// <summary>
        /// ハントビューアクセス開始日(UnixTime)
        /// </summary>
        uint publishStart { get; }

        /// <summary>
        /// ハントビューアクセス終了日(UnixTime)
        /// </summary>
        uint publishEnd { get; }

        /// <summary>
        /// ハントポイント報酬マスタ
        /// </summary>
        MasterHuntPointRewardDataMap huntReward { get; }

        /// <summary>
        /// トロフィー交換報酬マスタ
        /// </summary>
        MasterHuntTrophyExchangeDataMap trophyExchange { get; }
	}
}
