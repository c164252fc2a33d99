/*
 * NPC helper entry that pairs a profile with a story; ToLogString passes both nested objects to
 * LoggingUtils.ObjectToString and wraps each in angle brackets.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterQuestNpcHelperData : ILoggableObject, IMasterQuestNpcHelperData
	{
		[ProtoMember(1, IsRequired = false)] public MasterQuestNpcHelperProfileData profile { get; set; }
		[ProtoMember(2, IsRequired = false)] public MasterQuestStoryData story { get; set; }

		public string ToLogString()
		{
			return string.Format("profile=<{0}>, story=<{1}>",
				LoggingUtils.ObjectToString(profile),
				LoggingUtils.ObjectToString(story));
		}
	}
}
