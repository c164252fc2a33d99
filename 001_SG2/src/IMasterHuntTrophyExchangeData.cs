namespace SG2
{
	/// <summary>
	/// トロフィー交換報酬指定データ
	/// </summary>
	public partial interface IMasterHuntTrophyExchangeData
	{
        /// <summary>
        /// 交換に必要なトロフィー数
        /// </summary>
        uint count { get; }

        /// <summary>
        /// 交換可能な回数
        /// </summary>
        uint maxTimes { get; }

        /// <summary>
        /// 交換の報酬
        /// </summary>
        MasterRewardData reward { get; }

        /// <summary>
        /// 報酬ポップアップに表示する
        /// </summary>
        bool isHot { get; }
	}
}
