/*
 * Indexes quest definitions by uint id; reading an unknown id through this type gives null, and
 * assigning adds or replaces.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterQuestDataMap : Dictionary<uint, MasterQuestData>, IMasterQuestDataMap
	{
		public new MasterQuestData this[uint index] {
			get {
				return (ContainsKey(index) ? base[index] : null);
			}
			set {
				base[index] = value;
			}
		}
	}
}
