namespace SG2
{
    /// <summary>
    /// Read side of UserQuestParticipationDataMap, as the game reads it.
    /// </summary>
    public partial interface IUserQuestParticipationDataMap
    {
    }
}
