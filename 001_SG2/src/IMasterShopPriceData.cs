namespace SG2
{
	public partial interface IMasterShopPriceData
	{
        /// <summary>
        /// 価格
        /// </summary>
        uint price { get; }

        /// <summary>
        /// ラベル
        ///     プラットホームの商品説明に記載する商品名
        /// </summary>
        string label { get; }
	}
}
