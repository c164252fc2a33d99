using System;
using ProtoBuf;
using UnityEngine;

namespace SG2
{
	// ==============================================
	// Gacha weekly schedule data
	// ガチャ スケジュール
	// ==============================================
	[ProtoContract]
	public sealed class MasterGachaWeeklyScheduleData : IMasterGachaWeeklyScheduleData
	{
		[ProtoMember(1, IsRequired = false)] public uint gachaId { get; set; }				// Gacha id
		/// <summary>
		/// Day name as a string; turned into a DayOfWeek on demand below.
		/// </summary>
		[ProtoMember(2, IsRequired = false)] public string weekDay { get; set; }			// Week day
		/// <summary>
		/// Start and end of the window on that weekday, stored as strings.
		/// </summary>
		[ProtoMember(3, IsRequired = false)] public string timeFrom { get; set; }			// Time start
		[ProtoMember(4, IsRequired = false)] public string timeTo { get; set; }				// Time end
		
		/// <summary>
		/// Parsed on every call through DayOfWeekManager, so results are not cached and the string
		/// is reread each time.
		/// </summary>
		public DayOfWeek GetDayOfWeekKind() { return DayOfWeekManager.GetDayOfWeekKind(weekDay); }
	}
}
