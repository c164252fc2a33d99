/*
 * Maps a lowercase three-letter day code to System.DayOfWeek, rebuilding the lookup table on every
 * call.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace SG2 {
	[ProtoContract]
	public class DayOfWeekManager {
		public static DayOfWeek GetDayOfWeekKind(String strDayOfWeek) {
			Dictionary<String, DayOfWeek> dicDayOfWeek = new Dictionary<String, DayOfWeek>();
			dicDayOfWeek.Add("sun", DayOfWeek.Sunday);
			dicDayOfWeek.Add("mon", DayOfWeek.Monday);
			dicDayOfWeek.Add("tue", DayOfWeek.Tuesday);
			dicDayOfWeek.Add("wed", DayOfWeek.Wednesday);
			dicDayOfWeek.Add("thu", DayOfWeek.Thursday);
			dicDayOfWeek.Add("fri", DayOfWeek.Friday);
			dicDayOfWeek.Add("sat", DayOfWeek.Saturday);
			// Lookup is case-sensitive: "wed" gives Wednesday, while "Wed" or any other key throws
			// KeyNotFoundException and null throws ArgumentNullException.
			return dicDayOfWeek[strDayOfWeek];
		}
	}
}
