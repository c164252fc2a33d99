namespace SG2
{
    /// <summary>
    /// クエスト開始時に出現させたバトルキャラ情報
    /// </summary>
    public partial interface IUserBattleCharacterGrantData
    {
        /// <summary>
        /// キャラクターID
        /// </summary>
        uint characterId { get; }

        /// <summary>
        /// レベル
        /// </summary>
        uint level { get; }
    }
}
