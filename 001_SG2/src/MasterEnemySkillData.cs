/*
 * Protobuf-net contract holding an enemy skill's meta id and its translated name.
 */
using System;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterEnemySkillData: IMasterEnemySkillData
	{
    [ProtoMember(1, IsRequired=false)]
		public UInt32 enemySkillMetaId{get;set;}

    [ProtoMember(2, IsRequired=false)]
		public TranslatedString name{get;set;}
	}
}
