/*
 * Enemy level skill entries keyed by UInt32. The indexer gives null for an unknown key instead of
 * an exception.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterEnemyParamLevelSkillDataMap : Dictionary<UInt32,MasterEnemyParamLevelSkillData>, IMasterEnemyParamLevelSkillDataMap
	{
		public new MasterEnemyParamLevelSkillData this[ UInt32 index ]
		{
			get { return ContainsKey( index ) ? base[ index ] : null; }
			set { base[ index ] = value; }
		}
	}
}
