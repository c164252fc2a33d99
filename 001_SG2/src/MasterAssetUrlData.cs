using System.Collections.Generic;

using ProtoBuf;

namespace SG2 {
	// Master asset url data.
	[ProtoContract]
	public sealed class MasterAssetUrlData : List<string>, IMasterAssetUrlData {
		// Constructor.
		public MasterAssetUrlData() {}
	}
}
