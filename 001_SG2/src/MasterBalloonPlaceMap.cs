/*
 * Outer level of a two-level balloon lookup: string keys map to MasterBalloonIndexMap instances.
 */
using System.Collections.Generic;

using ProtoBuf;

namespace SG2 {
	// Master balloon place map.
	[ProtoContract]
	public sealed class MasterBalloonPlaceMap : Dictionary<string, MasterBalloonIndexMap>, IMasterBalloonPlaceMap {
		// indexer.
		public new MasterBalloonIndexMap this[string index] {
			get {
				// A chained lookup such as map[a][b] needs a null check between the two levels.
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
