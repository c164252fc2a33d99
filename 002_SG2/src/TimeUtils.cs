/*
 * Converts between DateTime and Unix seconds stored as uint, and buckets a duration into its
 * largest whole unit for display.
 */
using System;

public class TimeUtils
{
	protected static DateTime EPOCH_TIME = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public class RelativeTime
	{
		public string timeKey;
		public uint time;
		public uint duration;
	}

	public static uint SecondsSinceEpoch()
	{
		TimeSpan t = DateTime.UtcNow - EPOCH_TIME;
		// The total seconds are truncated to a whole number by the cast.
		return (uint)t.TotalSeconds;
	}

	public static uint LongToUint(long time)
	{
		// Clamps into the uint range instead of wrapping.
		if (time <= 0)
		{
			return 0;
		}
		else if (time >= uint.MaxValue)
		{
			return uint.MaxValue;
		}
		else
		{
			return (uint)time;
		}
	}

	public static RelativeTime RelativeTimeFromNow(uint duration)
	{
		RelativeTime result = new RelativeTime();
		result.duration = duration;
		// Units are tested from largest to smallest using 365-day years and 31-day months. For
		// example, 7200 is at least 3600, so time is 2 and the key becomes "hours". A duration of
		// 0 gives "0 seconds".
		if (duration >= 31536000u)
		{
			result.timeKey = "year";
			result.time = duration / 31536000u;
		}
		else if (duration >= 2678400u)
		{
			result.timeKey = "month";
			result.time = duration / 2678400u;
		}
		else if (duration >= 86400u)
		{
			result.timeKey = "day";
			result.time = duration / 86400u;
		}
		else if (duration >= 3600u)
		{
			result.timeKey = "hour";
			result.time = duration / 3600u;
		}
		else if (duration >= 60u)
		{
			result.timeKey = "minute";
			result.time = duration / 60u;
		}
		else
		{
			result.timeKey = "second";
			result.time = duration;
		}

		if (result.time != 1)
		{
			result.timeKey += "s";
		}
		return result;
	}

	public static uint ToUnixTime(DateTime dateTime)
	{
		// A DateTime of Unspecified kind is treated as local time by ToUniversalTime.
		dateTime = dateTime.ToUniversalTime();
		TimeSpan t = dateTime.Subtract(EPOCH_TIME);
		return (uint)t.TotalSeconds;
	}

	public static DateTime FromUnixTime(uint unixTime)
	{
		// The result has Utc kind because the epoch does.
		return EPOCH_TIME.AddSeconds(unixTime);
	}
}
