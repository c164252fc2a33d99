/*
 * Protobuf-net record for a quest achievement condition: a uint type plus three uint effect
 * values, each of which is zero when absent from the message.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterQuestAchievementConditionData : IMasterQuestAchievementConditionData
	{
		[ProtoMember(1, IsRequired = false)] public uint type { get; set; }
		[ProtoMember(2, IsRequired = false)] public uint effectValue1 { get; set; }
		[ProtoMember(3, IsRequired = false)] public uint effectValue2 { get; set; }
		[ProtoMember(4, IsRequired = false)] public uint effectValue3 { get; set; }
	}
}
