namespace SG2
{
    /// <summary>
    /// Read side of MasterCharacterEvolutionDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterCharacterEvolutionDataMap
    {
    }
}
