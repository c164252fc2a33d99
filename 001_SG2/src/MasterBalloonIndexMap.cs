/*
 * Maps string keys to balloon entries, with an indexer that returns null for unknown keys.
 */
using System.Collections.Generic;

using ProtoBuf;

namespace SG2 {
	// Master balloon index map.
	[ProtoContract]
	public sealed class MasterBalloonIndexMap : Dictionary<string, MasterBalloonData>, IMasterBalloonIndexMap {
		// indexer.
		public new MasterBalloonData this[string index] {
			get {
				// This check runs only through this type; a Dictionary-typed reference still
				// throws.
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
