namespace SG2
{
    public partial interface IMasterStepupInfoData
    {
        /// <summary>
        ///  ステップアップガチャのカテゴリー名
        /// </summary>
        string stepupCategory { get; }

        /// <summary>
        ///  詳細情報
        /// </summary>
        MasterStepupDetailDataMap[] details { get; }
    }
}
