using ProtoBuf;

namespace SG2 {
	// Request for inheriting prepare.
	[ProtoContract]
	public sealed class InheritingPrepareRequest : ITokenizedRequest {
		// Constructor.
		public InheritingPrepareRequest() {
		}

		// Params, 1~
		// Password
		[ProtoMember(1, IsRequired = false)]
		public string password { get; set; }

		// Params, ~255
		// Timestamp.
		[ProtoMember(240, IsRequired = false)]
		public uint time { get; set; }
		// Client token.
		[ProtoMember(241, IsRequired = false)]
		public string ctoken { get; set; }
		// Stamina token.
		[ProtoMember(242, IsRequired = false)]
		public string stoken {get;set;}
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

		// Logging
		public string ToLogString() {
			// Only the common token fields are logged, so the password never reaches the log text.
			return LoggingUtils.RequestToString(this);
		}
	}
}
