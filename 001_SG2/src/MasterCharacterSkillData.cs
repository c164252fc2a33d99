/*
 * Protobuf-net contract holding the master values of one character skill. Every field is optional,
 * so any field missing from the input stays 0 after deserialization.
 */
using System;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterCharacterSkillData: IMasterCharacterSkillData
	{
    [ProtoMember(1, IsRequired=false)]
		public UInt32 characterSkillId{get;set;}

    [ProtoMember(2, IsRequired=false)]
		public UInt32 skillType{get;set;}

    [ProtoMember(3, IsRequired=false)]
		public Int32 effectValue1{get;set;}

    [ProtoMember(4, IsRequired=false)]
		public Int32 effectValue2{get;set;}

    [ProtoMember(5, IsRequired=false)]
		public Int32 effectValue3{get;set;}

    [ProtoMember(6, IsRequired=false)]
		public UInt32 turnsRequired{get;set;}

    [ProtoMember(7, IsRequired=false)]
		public UInt32 maxLevel{get;set;}

	}
}
