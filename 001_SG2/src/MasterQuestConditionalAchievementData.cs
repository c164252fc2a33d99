/*
 * Conditional achievement record, kept in a list on MasterQuestData. It has the same id, name and
 * reward fields as the completion achievement, plus a condition entry and a hasLimit flag; tags 1
 * to 5 fix the serialized layout.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterQuestConditionalAchievementData : IMasterQuestConditionalAchievementData
	{
		[ProtoMember(1, IsRequired = false)] public uint achievementId { get; set; }
		[ProtoMember(2, IsRequired = false)] public TranslatedString name { get; set; }
		[ProtoMember(3, IsRequired = false)] public MasterRewardData reward { get; set; }
		[ProtoMember(4, IsRequired = false)] public MasterQuestAchievementConditionData condition { get; set; }
		[ProtoMember(5, IsRequired = false)] public bool hasLimit { get; set; }
	}
}
