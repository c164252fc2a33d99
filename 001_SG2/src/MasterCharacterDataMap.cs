/*
 * Maps uint keys to character master entries; the indexer returns null for an unknown key.
 */
using System.Collections.Generic;

using ProtoBuf;

namespace SG2 {
	// Master character data map.
	[ProtoContract]
	public sealed class MasterCharacterDataMap : Dictionary<uint, MasterCharacterData>, IMasterCharacterDataMap {
		// indexer.
		public new MasterCharacterData this[uint index] {
			get {
				// A stored null value reads the same as an absent key.
				if (!ContainsKey(index)) {
					return null;
				}
				return base[index];
			}
			set {
				base[index] = value;
			}
		}
	}
}
