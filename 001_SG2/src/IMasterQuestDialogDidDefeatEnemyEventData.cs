/*
 * Enemy-defeat dialog event that adds an actor and a delay to its inherited lines.
 */
namespace SG2
{
    public partial interface IMasterQuestDialogDidDefeatEnemyEventData : IMasterQuestDialogEventData
    {
        MasterQuestDialogActorData actor { get; }
        uint delay { get; }
    }
}
