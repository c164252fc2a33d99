/*
 * Protobuf-net contract for an enemy's values at one level: hit points, attack points, weight,
 * drop probability, and a map of skill entries keyed by UInt32. The map stays null when it is
 * missing from the input.
 */
using System;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterEnemyParamLevelTypeData: IMasterEnemyParamLevelTypeData
	{
    [ProtoMember(1, IsRequired=false)]
		public UInt32 hitPoints{get;set;}

    [ProtoMember(2, IsRequired=false)]
		public UInt32 attackPoints{get;set;}

    [ProtoMember(3, IsRequired=false)]
		public UInt32 weight{get;set;}

    [ProtoMember(4, IsRequired=false)]
		public UInt32 dropProbability{get;set;}

    [ProtoMember(5, IsRequired=false)]
		public MasterEnemyParamLevelSkillDataMap skills{get;set;}
	}
}
