namespace SG2
{
	/// <summary>
	/// ハントポイントトロフィースコア
	/// </summary>
	public partial interface IUserHuntScoreData
	{
        /// <summary>
        /// ハントポイント
        /// </summary>
        uint points { get; }

        /// <summary>
        /// トロフィー
        /// </summary>
        uint trophies { get; }
	}
}
