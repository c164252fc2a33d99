namespace SG2
{
    /// <summary>
    /// 有料ストーン
    /// </summary>
    public partial interface IUserStoneData
    {
        /// <summary>
        /// BE220 購入で得たストーンの数
        /// </summary>
        uint purchase { get; }

        /// <summary>
        /// BE221 提供で得たストーンの数
        /// </summary>
        uint provision { get; }
    }
}
