namespace SG2
{
    /// <summary>
    /// Read side of UserTicketExpirationDataMap, as the game reads it.
    /// </summary>
    public partial interface IUserTicketExpirationDataMap
    {
    }
}
