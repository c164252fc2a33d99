namespace SG2
{
	/// <summary>
	/// 発見済みキャラクター情報
	/// </summary>
	public partial interface IUserCharacterCollectionData
	{
        /// <summary>
        /// 発見日時
        /// </summary>
        uint createdAt { get; }
	}
}
