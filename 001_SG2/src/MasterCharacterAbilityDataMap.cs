/*
 * Maps string keys to character ability entries for protobuf; reading an absent key returns null.
 */
using System.Collections.Generic;

using ProtoBuf;

namespace SG2 {
	// Master character ability data indexer.
	[ProtoContract]
	public sealed class MasterCharacterAbilityDataMap : Dictionary<string, MasterCharacterAbility>, IMasterCharacterAbilityDataMap {
		// indexer.
		public new MasterCharacterAbility this[string index] {
			get {
				if (!ContainsKey(index)) {
					return null;
				}
				return base[index];
			}
			// Setting adds or replaces the entry, so a duplicate key overwrites the old value
			// without error.
			set {
				base[index] = value;
			}
		}
	}
}
