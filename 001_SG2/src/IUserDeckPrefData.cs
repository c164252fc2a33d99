namespace SG2
{
    /// <summary>
    /// デッキ並び設定
    /// </summary>
    public partial interface IUserDeckPrefData
    {
        /// <summary>
        /// 並びソート指定
        /// </summary>
        int sorterIndex { get; }

        /// <summary>
        /// デッキ配置位置を参照するソート指定
        /// </summary>
        bool isSaveDeckPosition { get; }

        /// <summary>
        /// コレクション並びソート指定
        /// </summary>
        int collectionSorterIndex { get; set; }

    }
}
