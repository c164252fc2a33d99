/*
 * Maps uint keys to trophy exchange offers; a lookup through this type returns null for a key that
 * is not present, and setting adds or replaces.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
	public sealed class MasterHuntTrophyExchangeDataMap : Dictionary<uint, MasterHuntTrophyExchangeData>, IMasterHuntTrophyExchangeDataMap
	{
		public new MasterHuntTrophyExchangeData this[uint index] {
			get {
				return (ContainsKey(index) ? base[index] : null);
			}
			set {
				base[index] = value;
			}
		}
	}
}
