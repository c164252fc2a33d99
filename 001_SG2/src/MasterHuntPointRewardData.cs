/*
 * One hunt point reward entry: a points value, the reward paired with it and an isHot flag, all
 * optional protobuf-net members.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterHuntPointRewardData : IMasterHuntPointRewardData
	{
		[ProtoMember(1, IsRequired = false)] public uint points { get; set; }
		[ProtoMember(2, IsRequired = false)] public MasterRewardData reward { get; set; }
		[ProtoMember(3, IsRequired = false)] public bool isHot { get; set; }
	}
}
