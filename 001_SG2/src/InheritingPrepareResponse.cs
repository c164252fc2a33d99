using ProtoBuf;

namespace SG2 {
	// Response for inheriting prepare.
	[ProtoContract]
	public sealed class InheritingPrepareResponse : ITokenizedResponse {
		// Constructor.
		public InheritingPrepareResponse() {
		}

		// Params, 1~
		// Inheriting code.
		[ProtoMember(1, IsRequired = false)]
		public string inheritingCode { get; set; }
		// Password.
		[ProtoMember(2, IsRequired = false)]
		public string password { get; set; }

		// Params, ~255
		// Timestamp.
		[ProtoMember(240, IsRequired = false)]
		public uint time { get; set; }
		// Client token.
		[ProtoMember(241, IsRequired = false)]
		public string ctoken { get; set; }
		// Server token.
		[ProtoMember(242, IsRequired = false)]
		public string stoken { get; set; }
		// Error.
		[ProtoMember(243, IsRequired = false)]
		public string error { get; set; }
		// Timestamp for Offset.
		[ProtoMember(244, IsRequired = false)]
		public uint otime { get; set; }

		// Logging.
		public string ToLogString() {
			// Only the common token fields are logged, so the returned code and password never
			// reach the log text.
			return LoggingUtils.ResponseToString(this);
		}
	}
}
