/*
 * Maps string keys to asset file entries for protobuf; its indexer returns null for an absent key
 * instead of throwing.
 */
using System.Collections.Generic;

using ProtoBuf;

namespace SG2 {
	// Master asset file data map.
	[ProtoContract]
	public sealed class MasterAssetFileDataMap : Dictionary<string, MasterAssetFileData>, IMasterAssetFileDataMap {
		// Constructor.
		public MasterAssetFileDataMap() : base() {}
		public MasterAssetFileDataMap(int capacity): base(capacity) {}

		// indexer.
		public new MasterAssetFileData this[string key] {
			get {
				// A missing key yields null, not KeyNotFoundException, so callers must check for
				// null.
				if (!ContainsKey(key)) {
					return null;
				}
				return base[key];
			}
			set {
				base[key] = value;
			}
		}
	}
}
