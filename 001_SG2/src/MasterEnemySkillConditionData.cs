/*
 * Protobuf-net contract for an enemy skill condition: a condition type plus three signed effect
 * values, each 0 when missing from the input.
 */
using System;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterEnemySkillConditionData: IMasterEnemySkillConditionData
	{
    [ProtoMember(1, IsRequired=false)]
		public UInt32 conditionType{get;set;}

    [ProtoMember(2, IsRequired=false)]
		public Int32 effectValue1{get;set;}

    [ProtoMember(3, IsRequired=false)]
		public Int32 effectValue2{get;set;}

    [ProtoMember(4, IsRequired=false)]
		public Int32 effectValue3{get;set;}
	}
}
