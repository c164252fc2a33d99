namespace SG2
{
    /// <summary>
    /// ステップアップ詳細Mapデータ
    /// </summary>
    public partial interface IMasterStepupDetailDataMap
    {
        /// <summary>
        ///  回数
        /// </summary>
        uint key { get; }

        /// <summary>
        ///  参照回数に適切な詳細データ
        /// </summary>
        MasterStepupDetailData value { get; }
    }
}
