/*
 * Protobuf-net contract for one dated schedule entry of a dungeon event. The day and times are
 * kept as strings and not parsed here, so a badly formed value only shows up where it is read.
 */
using System;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public class MasterDungeonScheduleData: IMasterDungeonScheduleData
	{

		[ProtoMember(1, IsRequired=false)]
		public UInt32 dungeonEventId{get;set;}
        
        // Formatted as yyyyMMdd in zone
        [ProtoMember(2, IsRequired = false)]
        public string publishAt { get; set; }

        // Formatted as HHmm in zone
        [ProtoMember(3, IsRequired = false)]
        public string timeFrom { get; set; }
        
        [ProtoMember(4, IsRequired = false)]
        public string timeTo { get; set; }

	}
}
