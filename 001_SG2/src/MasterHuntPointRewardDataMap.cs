/*
 * Maps uint keys to hunt point rewards; the indexer returns null for a key that is not present,
 * and assigning adds or overwrites the entry.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterHuntPointRewardDataMap : Dictionary<uint, MasterHuntPointRewardData>, IMasterHuntPointRewardDataMap
	{
		public new MasterHuntPointRewardData this[uint index] {
			get {
				return (ContainsKey(index) ? base[index] : null);
			}
			set {
				base[index] = value;
			}
		}
	}
}
