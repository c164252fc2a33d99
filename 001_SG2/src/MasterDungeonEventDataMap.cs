/*
 * Dungeon event records keyed by UInt32. Its indexer returns null for an unknown key rather than
 * throwing.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
    public sealed class MasterDungeonEventDataMap : Dictionary<UInt32, MasterDungeonEventData>, IMasterDungeonEventDataMap
	{
        public new MasterDungeonEventData this[UInt32 index]
		{
			get { return ContainsKey( index ) ? base[ index ] : null; }
			set { base[ index ] = value; }
		}
	}
}
