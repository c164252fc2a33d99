using ProtoBuf;

namespace SG2 {
	// Master asset file data.
	[ProtoContract]
	public sealed class MasterAssetFileData : IMasterAssetFileData {
		// Constructor.
		public MasterAssetFileData() {
		}

		// URL index.
		[ProtoMember(1, IsRequired = false)]
		public uint urlIndex { get; set; }
		// File ID.
		[ProtoMember(2, IsRequired = false)]
		public string id { get; set; }
		// Start offset.
		[ProtoMember(3, IsRequired = false)]
		public uint start { get; set; }
		// Length.
		[ProtoMember(4, IsRequired = false)]
		public uint length { get; set; }
		// Checksum.
		[ProtoMember(5, IsRequired = false)]
		public string checksum { get; set; }
	}
}
