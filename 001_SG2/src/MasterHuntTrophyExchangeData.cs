/*
 * One trophy exchange offer for protobuf-net: a count, a maxTimes value, the reward given and an
 * isHot flag; tags 1 to 4 fix the wire layout.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterHuntTrophyExchangeData : IMasterHuntTrophyExchangeData
	{
		[ProtoMember(1, IsRequired = false)] public uint count { get; set; }
		[ProtoMember(2, IsRequired = false)] public uint maxTimes { get; set; }
		[ProtoMember(3, IsRequired = false)] public MasterRewardData reward { get; set; }
		[ProtoMember(4, IsRequired = false)] public bool isHot { get; set; }
	}
}
