/*
 * Completion achievement record: an achievement id, a translated name and the reward, serialized
 * by protobuf-net under tags 1 to 3.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterQuestCompleteAchievementData : IMasterQuestCompleteAchievementData
	{
		[ProtoMember(1, IsRequired = false)] public uint achievementId { get; set; }
		[ProtoMember(2, IsRequired = false)] public TranslatedString name { get; set; }
		[ProtoMember(3, IsRequired = false)] public MasterRewardData reward { get; set; }
	}
}
