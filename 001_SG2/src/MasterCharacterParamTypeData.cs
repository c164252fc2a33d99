using ProtoBuf;

namespace SG2 {
	// Master character param data.
	[ProtoContract]
	public sealed class MasterCharacterParamTypeData : IMasterCharacterParamTypeData {
		// Constants.
		public const uint MAX_DEGREE = 1000;

		// Constructor.
		public MasterCharacterParamTypeData() {
		}

		// Character param degree (difference).
		[ProtoMember(1, IsRequired = false)]
		public uint degree { get; set; }
	}
}
