/*
 * Maps uint keys to leader skill entries; the indexer returns null instead of throwing on an
 * unknown key.
 */
using System.Collections.Generic;

using ProtoBuf;

namespace SG2 {
	// Master character leader skill data map.
	[ProtoContract]
	public sealed class MasterCharacterLeaderSkillDataMap : Dictionary<uint, MasterCharacterLeaderSkillData>, IMasterCharacterLeaderSkillDataMap {
		// indexer.
		public new MasterCharacterLeaderSkillData this[uint index] {
			// A lookup through a plain Dictionary reference skips this getter and throws on a
			// miss.
			get {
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
