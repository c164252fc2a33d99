/*
 * Enemy records keyed by UInt32. Looking up a missing key returns null.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterEnemyDataMap : Dictionary<UInt32,MasterEnemyData>, IMasterEnemyDataMap
	{
		public new MasterEnemyData this[ UInt32 index ]
		{
			get { return ContainsKey( index ) ? base[ index ] : null; }
			set { base[ index ] = value; }
		}
	}
}
