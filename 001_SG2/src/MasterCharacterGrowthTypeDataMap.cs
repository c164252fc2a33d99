/*
 * Maps uint keys to uint arrays for protobuf; reading an absent key gives null.
 */
using System.Collections.Generic;

using ProtoBuf;

namespace SG2 {
	// Master character growth type map.
	[ProtoContract]
	public sealed class MasterCharacterGrowthTypeDataMap : Dictionary<uint, uint[]>, IMasterCharacterGrowthTypeDataMap {
		// Constructor.
		public MasterCharacterGrowthTypeDataMap() : base() {}

		// indexer.
		public new uint[] this[uint index] {
			get {
				if (!ContainsKey(index)) {
					return null;
				}
				// The stored array itself is returned, so a caller's element writes change the
				// map's contents.
				return base[index];
			}
			set {
				base[index] = value;
			}
		}
	}
}
