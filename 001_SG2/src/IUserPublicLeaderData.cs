namespace SG2
{
	/// <summary>
	/// 助っ人で使っているリーダーのデータ
	///     パーティ編成時のリーダーのデータ
	/// </summary>
	public partial interface IUserPublicLeaderData
	{
        /// <summary>
        /// キャラクターのID
        /// </summary>
        uint characterId { get; }

        /// <summary>
        /// キャラクターのレベル
        /// </summary>
        uint level { get; }

        /// <summary>
        /// スキルレベル
        /// </summary>
        uint skillLevel { get; }
    }
}
