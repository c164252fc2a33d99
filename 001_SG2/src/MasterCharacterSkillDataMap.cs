/*
 * Character skill records keyed by a UInt32 id. Its indexer returns null for an unknown key
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterCharacterSkillDataMap : Dictionary<UInt32,MasterCharacterSkillData>, IMasterCharacterSkillDataMap
	{
		public new MasterCharacterSkillData this[ UInt32 index ]
		{
			get { return ContainsKey( index ) ? base[ index ] : null; }
			set { base[ index ] = value; }
		}
	}
}
