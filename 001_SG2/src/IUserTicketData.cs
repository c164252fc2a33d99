namespace SG2
{
    /// <summary>
    /// ガチャチケット
    /// </summary>
    public partial interface IUserTicketData
    {
        /// <summary>
        /// BE150 チケット枚数
        /// </summary>
        uint amount { get; }

        /// <summary>
        /// BE151 有効期限
        /// </summary>
        UserTicketExpirationDataMap expirations { get; }
    }
}
