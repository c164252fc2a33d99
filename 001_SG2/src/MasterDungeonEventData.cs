/*
 * Protobuf-net contract for a dungeon event: start and end times, reward and cost multipliers,
 * banner status, and optional dated and weekly schedule arrays. IsEventDay turns a UTC timestamp
 * into local time using a minute offset. It then checks the decimal digit of dayOfWeekFlg that
 * belongs to that weekday.
 */
using System;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public class MasterDungeonEventData: IMasterDungeonEventData
	{
        // Epoch = Jan 1 1970
        protected static DateTime EPOCH_TIME = new DateTime(1970, 1, 1,
            0, 0, 0, DateTimeKind.Utc);

        [ProtoMember(1, IsRequired=false)]
		public UInt32 startDate{get;set;}

		[ProtoMember(2, IsRequired=false)]
		public UInt32 endDate{get;set;}

		[ProtoMember(3, IsRequired=false)]
		public UInt32 dayOfWeekFlg{get;set;}
		[ProtoMember(4, IsRequired=false)]
		public UInt32 featureState{get;set;}

		[ProtoMember(5, IsRequired=false)]
		public Single staminaRequiredMultiplier{get;set;}

		[ProtoMember(6, IsRequired=false)]
		public Single experiencePointsReceivedMultiplier{get;set;}

		[ProtoMember(7, IsRequired=false)]
		public Single characterDropMultiplier{get;set;}

		[ProtoMember(8, IsRequired=false)]
		public Single coinsDropMultiplier{get;set;}

		[ProtoMember(9, IsRequired=false)]
		public Single stonesDropMultiplier{get;set;}
		
		[ProtoMember(10, IsRequired=false)]
		public Single huntPointDropMultiplier{get;set;}
		
		[ProtoMember(11, IsRequired=false)]
		public Single huntTrophyMultiplier{get;set;}

		[ProtoMember(12, IsRequired=false)]
		public string bannerStatus{get;set;}
        
        [ProtoMember(13, IsRequired = false)]
        public MasterDungeonScheduleData[] scheduleData { get; set; }
		[ProtoMember(14, IsRequired=false)]
		public MasterDungeonWeeklyScheduleData[] weeklyScheduleData{get;set;}
        
        /// <summary>
        /// remoteTime counts seconds from EPOCH_TIME, and the offset is applied before the weekday
        /// is taken. An event day therefore follows the local calendar, not UTC.
        /// </summary>
        public bool IsEventDay(uint remoteTime, int zoneMinutesOffset)
		{
			// A flag with every digit set means every day, so the time conversion is skipped.
			if(dayOfWeekFlg == 1111111)
			{
				return true;
			}
			DateTime now, timestamp;

            timestamp = EPOCH_TIME.AddSeconds( remoteTime ); // remote time is already in UTC
            now = timestamp.AddMinutes( zoneMinutesOffset ); // move to local timezone
			// dayOfWeekFlg is read as seven decimal digits, with Sunday in the millions place
			// through Saturday in the units place. Only a digit equal to 1 enables a day. Example:
			// 1000001 gives Sunday (1000001/1000000)%10=1 and Saturday 1000001%10=1, while Monday
			// gives (1000001/100000)%10=0.
			switch(now.DayOfWeek)
			{
			case DayOfWeek.Sunday:  return (dayOfWeekFlg / 1000000) % 10 == 1;
			case DayOfWeek.Monday:  return (dayOfWeekFlg / 100000) % 10 == 1;
			case DayOfWeek.Tuesday:  return (dayOfWeekFlg /  10000) % 10 == 1;
			case DayOfWeek.Wednesday:  return (dayOfWeekFlg /   1000) % 10 == 1;
			case DayOfWeek.Thursday:  return (dayOfWeekFlg /    100) % 10 == 1;
			case DayOfWeek.Friday:  return (dayOfWeekFlg /     10) % 10 == 1;
			case DayOfWeek.Saturday:  return (dayOfWeekFlg /      1) % 10 == 1;
			default: return (dayOfWeekFlg /      1) % 10 == 1;
			}
		}
	}
}
