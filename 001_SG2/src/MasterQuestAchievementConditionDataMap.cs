/*
 * Keys achievement conditions by uint; through this type a missing key reads as null instead of
 * raising KeyNotFoundException, and assignment adds or replaces.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterQuestAchievementConditionDataMap : Dictionary<uint, MasterQuestAchievementConditionData>, IMasterQuestAchievementConditionDataMap
	{
		public new MasterQuestAchievementConditionData this[uint index] {
			get {
				return (ContainsKey(index) ? base[index] : null);
			}
			set {
				base[index] = value;
			}
		}
	}
}
