/*
 * Enemy skill records keyed by UInt32. Its indexer returns null for an absent key rather than
 * throwing.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterEnemySkillDataMap : Dictionary<UInt32,MasterEnemySkillData>, IMasterEnemySkillDataMap
	{
		public new MasterEnemySkillData this[ UInt32 index ]
		{
			get { return ContainsKey( index ) ? base[ index ] : null; }
			set { base[ index ] = value; }
		}
	}
}
