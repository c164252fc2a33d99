/*
 * Protobuf-net contract for a weekly repeating time slot of a dungeon event, with the weekday and
 * times held as strings.
 */
using System;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public class MasterDungeonWeeklyScheduleData: IMasterDungeonWeeklyScheduleData
	{

		[ProtoMember(1, IsRequired=false)]
		public UInt32 dungeonEventId{get;set;}

		[ProtoMember(2, IsRequired=false)]
		public string weekDay{get;set;}

		[ProtoMember(3, IsRequired=false)]
		public string timeFrom{get;set;}
		
		[ProtoMember(4, IsRequired=false)]
		public string timeTo{get;set;}

		/// <summary>
		/// Passes the weekDay string to DayOfWeekManager and returns the DayOfWeek it maps to.
		/// </summary>
		public System.DayOfWeek GetDayOfWeekKind()
        {
            return DayOfWeekManager.GetDayOfWeekKind( weekDay );
        }
	}
}
