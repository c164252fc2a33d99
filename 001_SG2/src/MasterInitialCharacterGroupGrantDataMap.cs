/*
 * Indexes initial character grant groups by uint key; a missing key reads as null through this
 * indexer, so callers must check for null rather than catch an exception.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterInitialCharacterGroupGrantDataMap : Dictionary<uint, MasterInitialCharacterGroupGrantData>, IMasterInitialCharacterGroupGrantDataMap
	{
		public new MasterInitialCharacterGroupGrantData this[uint index] {
			get {
				return (ContainsKey(index) ? base[index] : null);
			}
			set {
				base[index] = value;
			}
		}
	}
}
