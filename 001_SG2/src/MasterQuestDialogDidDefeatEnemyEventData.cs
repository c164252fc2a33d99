/*
 * Dialog event for the moment an enemy is defeated: lines, actor and a delay. It shares
 * IMasterQuestDialogEventData with the other two event types.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterQuestDialogDidDefeatEnemyEventData : IMasterQuestDialogDidDefeatEnemyEventData, IMasterQuestDialogEventData
	{
		[ProtoMember(1, IsRequired = false)] public MasterQuestDialogLineData[] lines { get; set; }
		[ProtoMember(2, IsRequired = false)] public MasterQuestDialogActorData actor { get; set; }
		[ProtoMember(3, IsRequired = false)] public uint delay { get; set; }
	}
}
