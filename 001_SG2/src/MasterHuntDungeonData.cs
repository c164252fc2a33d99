/*
 * Hunt dungeon entry serialized by protobuf-net: publish start and end as uint values, plus maps
 * of point rewards and trophy exchange offers.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterHuntDungeonData : IMasterHuntDungeonData
	{
		[ProtoMember(1, IsRequired = false)] public uint publishStart { get; set; }
		[ProtoMember(2, IsRequired = false)] public uint publishEnd { get; set; }
		[ProtoMember(3, IsRequired = false)] public MasterHuntPointRewardDataMap huntReward { get; set; }
		[ProtoMember(4, IsRequired = false)] public MasterHuntTrophyExchangeDataMap trophyExchange { get; set; }
	}
}
