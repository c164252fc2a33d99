/*
 * NPC helper profile with a translated nickname, a rank and a leader record. The leader uses
 * protobuf tag 20 rather than 3; because tags are wire identifiers, that number must stay
 * unchanged. ToLogString passes only the leader through LoggingUtils.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterQuestNpcHelperProfileData : ILoggableObject, IMasterQuestNpcHelperProfileData
	{
		[ProtoMember(1, IsRequired = false)] public TranslatedString nickName { get; set; }
		[ProtoMember(2, IsRequired = false)] public uint rank { get; set; }
		[ProtoMember(20, IsRequired = false)] public UserPublicLeaderData leader { get; set; }

		public string ToLogString()
		{
			return string.Format("nickName={0}, rank={1}, leader={2}",
				nickName,
				rank,
				LoggingUtils.ObjectToString(leader));
		}
	}
}
