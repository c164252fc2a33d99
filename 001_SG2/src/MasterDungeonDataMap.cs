/*
 * Dungeon records keyed by UInt32. The hiding indexer returns null for an absent key instead of
 * throwing KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
    public sealed class MasterDungeonDataMap : Dictionary<UInt32, MasterDungeonData>, IMasterDungeonDataMap
	{
        public new MasterDungeonData this[UInt32 index]
		{
			get { return ContainsKey( index ) ? base[ index ] : null; }
			set { base[ index ] = value; }
		}
	}
}
