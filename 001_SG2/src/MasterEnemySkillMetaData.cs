/*
 * Protobuf-net contract for an enemy skill's mechanics: a skill type, a condition id, five signed
 * effect values and a use count limit. Each is 0 when missing from the input.
 */
using System;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterEnemySkillMetaData: IMasterEnemySkillMetaData
	{
    [ProtoMember(1, IsRequired=false)]
		public UInt32 skillType{get;set;}

    /// <summary>
    /// Only the id is stored. Looking it up through MasterEnemySkillConditionDataMap's indexer
    /// yields null when no record has this id.
    /// </summary>
    [ProtoMember(2, IsRequired=false)]
		public UInt32 conditionId{get;set;}

    [ProtoMember(3, IsRequired=false)]
		public Int32 effectValue1{get;set;}

    [ProtoMember(4, IsRequired=false)]
		public Int32 effectValue2{get;set;}

    [ProtoMember(5, IsRequired=false)]
		public Int32 effectValue3{get;set;}

    [ProtoMember(6, IsRequired=false)]
		public Int32 effectValue4{get;set;}

    [ProtoMember(7, IsRequired=false)]
		public Int32 effectValue5{get;set;}

    [ProtoMember(8, IsRequired=false)]
		public UInt32 useCountLimit{get;set;}
	}
}
