namespace SG2
{
    /// <summary>
    /// ゲーム内通貨
    /// </summary>
    public partial interface IUserScoreData
    {
        /// <summary>
        /// BE290 獲得したゲーム内通貨数
        /// </summary>
        uint coins { get; }

        /// <summary>
        /// BE291 獲得した友情ポイント数
        /// </summary>
        uint friendPoints { get; }
    }
}
