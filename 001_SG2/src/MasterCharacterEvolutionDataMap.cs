/*
 * Maps uint keys to character evolution entries and backs the evolutions field of
 * MasterCharacterData; its indexer returns null for an absent key.
 */
using System.Collections.Generic;

using ProtoBuf;

namespace SG2 {
	// Master character evolution data map.
	[ProtoContract]
	public sealed class MasterCharacterEvolutionDataMap : Dictionary<uint, MasterCharacterEvolutionData>, IMasterCharacterEvolutionDataMap {
		// Constants.
		public const uint MAX_SIZE = 1;

		// Constructor.
		public MasterCharacterEvolutionDataMap() : base() {}

		// indexer.
		public new MasterCharacterEvolutionData this[uint index] {
			get {
				if (!ContainsKey(index)) {
					return null;
				}
				return base[index];
			}
			// Assigning through this indexer inserts a new entry or overwrites the one already
			// held for that key.
			set {
				base[index] = value;
			}
		}
	}
}
