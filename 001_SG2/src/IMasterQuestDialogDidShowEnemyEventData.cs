/*
 * Enemy-shown dialog event: its inherited lines plus one actor.
 */
namespace SG2
{
    public partial interface IMasterQuestDialogDidShowEnemyEventData : IMasterQuestDialogEventData
    {
        MasterQuestDialogActorData actor { get; }
    }
}
