/*
 * Maps uint keys to NPC helper entries; the indexer returns null for keys that are not present,
 * and ToLogString reports only the entry count, not the helpers.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterQuestNpcHelperDataMap : Dictionary<uint, MasterQuestNpcHelperData>, ILoggableObject, IMasterQuestNpcHelperDataMap
	{
		public new MasterQuestNpcHelperData this[uint index] {
			get {
				return (ContainsKey(index) ? base[index] : null);
			}
			set {
				base[index] = value;
			}
		}
		
		public string ToLogString()
		{
			return string.Format("count={0}", Count);
		}
	}
}
