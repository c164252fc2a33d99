/*
 * One dialog line: its actor, its translated text and a uint duration.
 */
namespace SG2
{
	public partial interface IMasterQuestDialogLineData
	{
        MasterQuestDialogActorData actor { get; }
        TranslatedString line { get; }
        uint duration { get; }
	}
}
