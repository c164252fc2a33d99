/*
 * Dialog event for the moment before battle starts; it holds only lines, with no actor.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterQuestDialogWillStartBattleEventData : IMasterQuestDialogEventData
	{
		[ProtoMember(1, IsRequired = false)] public MasterQuestDialogLineData[] lines { get; set; }
	}
}
