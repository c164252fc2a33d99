namespace SG2
{
	/// <summary>
	/// ハントポイント報酬指定データ
	/// </summary>
	public partial interface IMasterHuntPointRewardData
	{
        /// <summary>
        /// ハントポイント
        /// </summary>
        uint points { get; }

        /// <summary>
        /// 報酬
        /// </summary>
        MasterRewardData reward { get; }

        /// <summary>
        /// 報酬ポップアップに表示する
        /// </summary>
        bool isHot { get; }
	}
}
