/*
 * Protobuf record pairing a next-login time and a next count with the cumulative login reward
 * data.
 */
using ProtoBuf;

namespace SG2
{

[ProtoContract]
public sealed class UserCumulativeLoginInfo : IUserCumulativeLoginInfo
{
	public UserCumulativeLoginInfo() {
	}

	[ProtoMember(1, IsRequired = false)]
	public uint nextLoginAt { get; set; }

	[ProtoMember(2, IsRequired = false)]
	public uint nextCount { get; set; }

	[ProtoMember(3, IsRequired = false)]
	public UserCumulativeLoginRewardData rewardData { get; set; }
}
}
