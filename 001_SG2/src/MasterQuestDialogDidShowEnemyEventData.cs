/*
 * Dialog event for the moment an enemy is shown, holding lines and an actor; unlike the defeat
 * event it has no delay.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterQuestDialogDidShowEnemyEventData : IMasterQuestDialogDidShowEnemyEventData, IMasterQuestDialogEventData
	{
		[ProtoMember(1, IsRequired = false)] public MasterQuestDialogLineData[] lines { get; set; }
		[ProtoMember(2, IsRequired = false)] public MasterQuestDialogActorData actor { get; set; }
	}
}
