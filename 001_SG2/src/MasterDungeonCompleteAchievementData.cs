/*
 * Protobuf-net contract pairing an achievement id with a translated name and a reward record. A
 * name or reward missing from the input decodes as null.
 */
using System;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterDungeonCompleteAchievementData: IMasterDungeonCompleteAchievementData
	{
    [ProtoMember(1, IsRequired=false)]
		public UInt32 achievementId{get;set;}

    [ProtoMember(2, IsRequired=false)]
		public TranslatedString name{get;set;}

    [ProtoMember(3, IsRequired=false)]
		public MasterRewardData reward{get;set;}
	}
}
