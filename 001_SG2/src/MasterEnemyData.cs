/*
 * Protobuf-net contract for one enemy: id number, translated name, turn count, parameter type id,
 * weapon type and effect strings. The effects array stays null when none are encoded.
 */
using System;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterEnemyData: IMasterEnemyData
	{
    [ProtoMember(1, IsRequired=false)]
		public UInt32 number{get;set;}

    [ProtoMember(2, IsRequired=false)]
		public TranslatedString name{get;set;}

    [ProtoMember(3, IsRequired=false)]
		public UInt32 turnsRequired{get;set;}

    [ProtoMember(4, IsRequired=false)]
		public UInt32 enemyParamTypeId{get;set;}

    [ProtoMember(5, IsRequired=false)]
		public UInt32 weaponType{get;set;}

		[ProtoMember(6, IsRequired=false)]
		public string[] effects{get;set;}
	}
}
