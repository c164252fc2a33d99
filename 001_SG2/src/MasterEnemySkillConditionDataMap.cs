/*
 * Skill conditions keyed by UInt32. The `new` indexer returns null for a missing key, but only
 * when called through this type. Through a Dictionary reference, the base indexer throws.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterEnemySkillConditionDataMap : Dictionary<UInt32,MasterEnemySkillConditionData>, IMasterEnemySkillConditionDataMap
	{
		public new MasterEnemySkillConditionData this[ UInt32 index ]
		{
			get { return ContainsKey( index ) ? base[ index ] : null; }
			set { base[ index ] = value; }
		}
	}
}
