using ProtoBuf;

namespace SG2 {
	// Request for hunt trophy exchange.
	[ProtoContract]
	public sealed class HuntTrophyExchangeRequest : ITokenizedRequest {
		// Constructor.
		public HuntTrophyExchangeRequest() {
		}

		// Params, 1~
		// TrophyRewardId.
		[ProtoMember(1, IsRequired = false)]
		public uint trophyRewardId { get; set; }
		// DungeonId.
		[ProtoMember(2, IsRequired = false)]
		public uint dungeonId { get; set; }
		// Count.
		[ProtoMember(3, IsRequired = false)]
		public uint count { get; set; }
		// Times.
		[ProtoMember(4, IsRequired = false)]
		public uint times { get; set; }
		// MasterRewardData.
		[ProtoMember(5, IsRequired = false)]
		public MasterRewardData reward { get; set; }

		// Params, ~255
		// Timestamp.
		[ProtoMember(240, IsRequired = false)]
		public uint time { get; set; }
		// Client token.
		[ProtoMember(241, IsRequired = false)]
		public string ctoken { get; set; }
		// Stamina token.
		[ProtoMember(242, IsRequired = false)]
		public string stoken { get; set; }
		// Client run platform.
		[ProtoMember(243, IsRequired = false)]
		public uint platform { get; set; }
		// Client JAM version.
		[ProtoMember(244, IsRequired = false)]
		public uint client { get; set; }
		// Rando token.
		[ProtoMember(245, IsRequired = false)]
		public ulong rtoken { get; set; }
		// Rando count.
		[ProtoMember(246, IsRequired = false)]
		public uint rcount { get; set; }
		// Timestamp for Offset.
		[ProtoMember(247, IsRequired = false)]
		public uint otime { get; set; }

		// Logging.
		public string ToLogString() {
			// The reward member is left out of the log line, and the label reads trophyId although
			// the field is trophyRewardId.
			return string.Format("{0},trophyId={1},dungeonId={2},count={3},times={4}",
				LoggingUtils.RequestToString(this),
				trophyRewardId,
				dungeonId,
				count,
				times
			);
		}
	}
}
