/*
 * Groups a quest's battle dialog: one event for the moment before battle starts, plus arrays of
 * events for when an enemy is shown and when an enemy is defeated.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterQuestBattleDialogData : IMasterQuestBattleDialogData
	{
		[ProtoMember(1, IsRequired = false)] public MasterQuestDialogWillStartBattleEventData onWillStartBattle { get; set; }
		[ProtoMember(2, IsRequired = false)] public MasterQuestDialogDidShowEnemyEventData[] onDidShowEnemy { get; set; }
		[ProtoMember(3, IsRequired = false)] public MasterQuestDialogDidDefeatEnemyEventData[] onDidDefeatEnemy { get; set; }
	}
}
