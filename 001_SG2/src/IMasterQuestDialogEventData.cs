/*
 * Base for dialog events; the two enemy dialog event interfaces extend it to inherit lines.
 */
namespace SG2
{
	public partial interface IMasterQuestDialogEventData
	{
        MasterQuestDialogLineData[] lines { get; }
	}
}
