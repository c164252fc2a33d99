using ProtoBuf;

namespace SG2 {
	// Master balloon data.
	[ProtoContract]
	public sealed class MasterBalloonData : IMasterBalloonData {
		// Constructor.
		public MasterBalloonData() {
		}

		// Balloon Id.
		[ProtoMember(1, IsRequired = false)]
		public uint balloonId { get; set; }
		// From.
		[ProtoMember(2, IsRequired = false)]
		public uint from { get; set; }
		// To.
		[ProtoMember(3, IsRequired = false)]
		public uint to { get; set; }
	}
}
