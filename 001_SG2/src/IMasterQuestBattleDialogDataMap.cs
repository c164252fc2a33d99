namespace SG2
{
    /// <summary>
    /// Read side of MasterQuestBattleDialogDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterQuestBattleDialogDataMap
    {
    }
}
