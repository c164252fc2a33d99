namespace SG2
{
	public partial interface IMasterShopStoneData
	{
        /// <summary>
        /// BE230 ストーン購入獲得数
        /// </summary>
        uint purchase { get; }

        /// <summary>
        /// BE231 ストーン提供獲得数
        /// </summary>
        uint provision { get; }

        /// <summary>
        /// BE232 ストーン購入プラットホームID配列
        /// </summary>
        MasterShopPlatformPriceDataMap platforms { get; }

        /// <summary>
        /// パック名
        /// </summary>
        string packName { get; }
	}
}
