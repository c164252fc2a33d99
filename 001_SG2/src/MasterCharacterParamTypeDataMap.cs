/*
 * Maps uint keys to arrays of param-type entries; an absent key reads as null.
 */
using System.Collections.Generic;

using ProtoBuf;

namespace SG2 {
	// Master character param type data map.
	[ProtoContract]
	public sealed class MasterCharacterParamTypeDataMap : Dictionary<uint, MasterCharacterParamTypeData[]>, IMasterCharacterParamTypeDataMap {
		// indexer.
		public new MasterCharacterParamTypeData[] this[uint index] {
			get {
				if (!ContainsKey(index)) {
					return null;
				}
				// The stored array is returned by reference, so changing its elements changes the
				// map.
				return base[index];
			}
			set {
				base[index] = value;
			}
		}
	}
}
