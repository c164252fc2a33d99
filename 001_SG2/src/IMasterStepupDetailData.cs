namespace SG2
{
    public partial interface IMasterStepupDetailData
    {
        /// <summary>
        ///  必要価格
        /// </summary>
        uint price { get; }

        /// <summary>
        ///  ループ回数
        /// </summary>
        uint loopCount { get; }

        /// <summary>
        ///  バナーのindex番号
        /// </summary>
        uint[] bannerIndex { get; }

        /// <summary>
        ///  ボタンindex番号
        /// </summary>
        uint buttonIndex { get; }
    }
}
