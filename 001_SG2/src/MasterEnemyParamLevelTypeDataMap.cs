/*
 * Maps a UInt32 key to an array of level records. The indexer yields null for an unknown key,
 * while a present key may still hold an empty array.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterEnemyParamLevelTypeDataMap : Dictionary<UInt32, MasterEnemyParamLevelTypeData[] >, IMasterEnemyParamLevelTypeDataMap
	{
		public new MasterEnemyParamLevelTypeData[] this[ UInt32 index ]
		{
			get { return ContainsKey( index ) ? base[ index ] : null; }
			set { base[ index ] = value; }
		}
	}
}
