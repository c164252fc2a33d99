namespace SG2
{
    /// <summary>
    /// Read side of UserPartyData, as the game reads it.
    /// </summary>
    public partial interface IUserPartyData
    {
    }
}
