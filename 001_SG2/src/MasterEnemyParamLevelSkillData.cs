/*
 * Protobuf-net contract holding one optional weight for an enemy skill entry.
 */
using System;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterEnemyParamLevelSkillData: IMasterEnemyParamLevelSkillData
	{
    [ProtoMember(1, IsRequired=false)]
		public UInt32 weight{get;set;}
	}
}
