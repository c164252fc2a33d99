using ProtoBuf;

namespace SG2 {
	// Response for inheriting perform.
	[ProtoContract]
	public sealed class InheritingPerformResponse : ITokenizedResponse {
		// Constructor.
		public InheritingPerformResponse() {
		}

		// Params, 1~
		// User ID.
		[ProtoMember(1, IsRequired = true)]
		public string userId { get; set; }
		// Auth token.
		[ProtoMember(2, IsRequired = true)]
		public string authToken { get; set; }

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
			// Only the common token fields are logged, so the user ID and auth token never reach
			// the log text.
			return LoggingUtils.ResponseToString(this);
		}
	}
}
