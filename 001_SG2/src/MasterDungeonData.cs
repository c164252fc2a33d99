/*
 * Protobuf-net contract for one dungeon: its number, name, type and icon, nested maps of quests
 * and events, hunt data and a completion achievement. Tags jump from 6 to 10. Nested members
 * missing from the input stay null, so code reading quests, events or hunt must handle null.
 */
using System;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterDungeonData: IMasterDungeonData
	{
    [ProtoMember(1, IsRequired=false)]
		public UInt32 number{get;set;}

    [ProtoMember(2, IsRequired=false)]
		public TranslatedString name{get;set;}

    [ProtoMember(3, IsRequired=false)]
		public UInt32 type{get;set;}

    [ProtoMember(4, IsRequired=false)]
		public MasterQuestDataMap quests{get;set;}

    [ProtoMember(5, IsRequired=false)]
		public MasterDungeonEventDataMap events{get;set;}

    [ProtoMember(6, IsRequired=false)]
		public UInt32 iconId{get;set;}
    
    [ProtoMember(10, IsRequired=false)]
		public bool ignoreClearOrder{get;set;}

    [ProtoMember(11, IsRequired=false)]
		public MasterHuntDungeonData hunt{get;set;}

    [ProtoMember(12, IsRequired=false)]
        public MasterDungeonCompleteAchievementData completeAchievement { get; set; }
        
    [ProtoMember(13, IsRequired=false)]
		public UInt32 publishAt{get;set;}

	}
}
