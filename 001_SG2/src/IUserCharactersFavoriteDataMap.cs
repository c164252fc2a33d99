namespace SG2
{
    /// <summary>
    /// Read side of UserCharactersFavoriteDataMap, as the game reads it.
    /// </summary>
    public partial interface IUserCharactersFavoriteDataMap
    {
    }
}
