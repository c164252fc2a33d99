using System;
using UnityEngine;

public class ScheduleManager
{
	// 表示可能な残り時間の最大は、24時間 * 60分 = 1440(分).
	public const int DUNGEON_REMAIN_OPEN_TIME_MAX = 1440;
	public const int GACHA_REMAIN_OPEN_TIME_MAX = 1440;
	public const char DATE_SEPARATER_CHAR = '/';
	public const string DATE_SEPARATER_STRING = "/";

	public static bool IsContinuityWeeklySchedule(System.DayOfWeek previousDayOfWeek, System.DayOfWeek nextDayOfWeek, string previousTimeTo, string nextTimeFrom, string nextTimeTo)
	{
		bool isContinuity = false;

		int previousTimeToTotalMin = GetTotalMinute(previousTimeTo);
		int nextTimeFromTotalMin = GetTotalMinute(nextTimeFrom);
		int nextTimeToTotalMin = GetTotalMinute(nextTimeTo);

		//同じ曜日の連続
		if (previousDayOfWeek == nextDayOfWeek &&
		    previousTimeToTotalMin >= nextTimeFromTotalMin &&
		    nextTimeToTotalMin > previousTimeToTotalMin)
		{
			isContinuity = true;
		}
		//翌日の連続
		else if (IsNextDayOfWeek(previousDayOfWeek, nextDayOfWeek) &&
		        previousTimeTo == "2359" &&
		        nextTimeFrom == "0000")
		{
			isContinuity = true;
		}

		return isContinuity;
	}

	public static bool IsContinuitySchedule(JstDateTime previousEndDate, JstDateTime nextStartDate, string previousTimeTo, string nextTimeFrom, string nextTimeTo)
	{
		bool isContinuity = false;

		int previousTimeToTotalMin = GetTotalMinute(previousTimeTo);
		int nextTimeFromTotalMin = GetTotalMinute(nextTimeFrom);
		int nextTimeToTotalMin = GetTotalMinute(nextTimeTo);

		//同じ日付の連続
		if(previousEndDate.Date.Date == nextStartDate.Date &&
		   previousTimeToTotalMin >= nextTimeFromTotalMin &&
		   nextTimeToTotalMin > previousTimeToTotalMin)
		{
			isContinuity = true;
		}
		//翌日の連続
		else if (previousEndDate.Date.AddDays(1).Date == nextStartDate.Date &&
		         previousTimeTo == "2359" &&
		        nextTimeFrom == "0000")
		{
			isContinuity = true;
		}

		return isContinuity;
	}

	protected static int AdjustmentRemainOpenTime(string endTime, int remainOpenTime)
	{
		// "2359" means open through the end of the day, so one minute is added: 0000-2359 gives
		// 1439 + 1 = 1440.
		if(endTime == "2359")
		{
			remainOpenTime++;
		}

		return remainOpenTime;
	}

	/// <summary>
	/// Adjustment the schedule end time.
	/// </summary>
	/// <returns>The schedule end time.</returns>
	/// <param name="endDate">End date.</param>
	/// <param name="timeTo">TimeTo.</param>
	public static JstDateTime AdjustScheduleEndTime(JstDateTime endDate, string timeTo)
	{
		if(timeTo == "2359")
		{
			// Moves a 23:59 end to the next midnight, matching AdjustmentRemainOpenTime. The
			// modified copy is the return value.
			endDate.Date = endDate.Date.AddMinutes(1);
		}

		return endDate;
	}

	/// <summary>
	/// Gets the schedule remain time.
	/// </summary>
	/// <returns>The schedule remain time.</returns>
	/// <param name="schedule">Schedule.</param>
	public static int GetScheduleRemainTime(SG2.MasterDungeonWeeklyScheduleData schedule)
	{
		int timeFrom = 0;
		int timeTo = 0;

		//TimeFrom, TimeTo
		timeFrom = GetTotalMinute(schedule.timeFrom);
		timeTo = GetTotalMinute(schedule.timeTo);

		// Not adjusted for "2359", so a full-day schedule gives 1439 here.
		return timeTo - timeFrom;
	}

	/// <summary>
	/// 0123のような時刻文字列を0:00からの経過分に変換する.
	/// </summary>
	public static int GetTotalMinute(string time)
	{
		int hour = 0;
		int minute = 0;
		// Unparsable input gives 0, and values over 2359 aren't range-checked: "9999" gives
		// 99*60+99.
		ConvertScheduleTimeStringToInt(time, ref hour, ref minute);
		
		return hour * 60 + minute;
	}

	/// <summary>
	/// Converts the schedule time string to int.
	/// </summary>
	/// <param name="time">Time.</param>
	/// <param name="hour">Hour.</param>
	/// <param name="minute">Minute.</param>
	public static void ConvertScheduleTimeStringToInt(string time, ref int hour, ref int minute)
	{
		//時間文字列を数値に変換できないもの、配列数の足りないものは 0000 扱い.
		time = GetScheduleTimeString(time);

		try{
			hour = int.Parse(time.Substring(0,2));
		}catch{
			hour = 0;
		}

		try{
			minute = int.Parse(time.Substring(2,2));
		}catch{
			minute = 0;
		}
	}

	/// <summary>
	/// 時刻を表す01:23のような文字列をDateTimeやマスタデータの時刻と一致させます
	/// </summary>
	/// <returns>変換後の値.</returns>
	/// <param name="nowDate">現在日付.</param>
	/// <param name="time">時刻文字列.</param>
	public static JstDateTime GetScheduleValidTime(JstDateTime nowDate, string time)
	{
		int hour = 0;
		int minute = 0;
		ConvertScheduleTimeStringToInt(time, ref hour, ref minute);
		// Out-of-range hours or minutes, such as "2460", make the DateTime constructor throw.
		return new JstDateTime(new DateTime(nowDate.Date.Year, nowDate.Date.Month, nowDate.Date.Day, hour, minute, 0, DateTimeKind.Local));
	}

	/// <summary>
	/// 時刻取得文字列の表記を4桁に合わせます.
	/// </summary>
	/// <returns>修正された文字列.</returns>
	/// <param name="time">時刻取得.</param>
	public static string GetScheduleTimeString(string time)
	{
		//時刻を数字に変換できない場合は 0 のフォーマットをかける
		int intTime = 0;
		try{
			// Negative input such as "-5" formats to "-0005", so the hour parses as -0 and the
			// minute as 5.
			intTime = int.Parse(time);
		}catch{
			intTime = 0;
		}

		return string.Format("{0:D4}", intTime);
	}

	/// <summary>
	/// スケジュールが手前か奥なのかを判定する(time_to:2019 < time_from0310 の局面有り)
	/// </summary>
	/// <returns>trueはtargetが未来を指してる。フォーマットが適切でないものは0として比較する.</returns>
	/// <param name="targetTime">比較対象(分子).</param>
	/// <param name="compareTime">比較対象(分母).</param>
	public static bool IsFutureTime(string targetTime, string compareTime)
	{
		bool isFuture = false;

		int target;
		try{
		target = int.Parse(targetTime);
		}catch{
			target = 0;
		}

		int compare;
		try{
			compare = int.Parse(compareTime);
		}catch{
			compare = 0;
		}

		// Compares HHMM as plain integers, which orders times within one day, e.g. 2019 < 310 is
		// false.
		if(target > compare)
		{
			isFuture = true;
		}

		return isFuture;
	}

	/// <summary>
	/// マスタに入っているスケージュール公開日をDateTimeに変換する.
	/// </summary>
	/// <returns>変換後.</returns>
	/// <param name="publishAt">Publish at.</param>
	public static JstDateTime ConvertSchedulePublishAtToDate(string publishAt)
	{
		string modifiedData = publishAt;

		// YYYYMMDD形式なら MM|DDなので index 4 と index 7
		JstDateTime result;
		try
		{
			// "20240315" becomes "2024/03/15" after both inserts. The second index counts the
			// first separator.
			modifiedData = modifiedData.Insert(4, DATE_SEPARATER_STRING);
			modifiedData = modifiedData.Insert(7, DATE_SEPARATER_STRING);
			
			string[] scheduleDataSplitted = modifiedData.Split(DATE_SEPARATER_CHAR);
			
			//文字列を数値データに変換
			int[] convertedDataList = new int[scheduleDataSplitted.Length];
			for (int i = 0; i < scheduleDataSplitted.Length; i++)
			{
				convertedDataList[i] = int.Parse(scheduleDataSplitted[i]);
			}
			
			//DateTime
			DateTime lodDate = new DateTime(convertedDataList[0], convertedDataList[1], convertedDataList[2], 0, 0, 0,
			                                DateTimeKind.Local);
			result = new JstDateTime(lodDate);
		}
		catch
		{
			// Any parse failure gives DateTime.MaxValue, which never matches a real date in the
			// continuity checks.
			result = new JstDateTime(DateTime.MaxValue);
		}

		return result;
	}
	
	/// <summary>
	/// Gets the dungeon event schedule remain open time.
	/// </summary>
	/// <returns>The dungeon event schedule remain open time.</returns>
	/// <param name="nowTime">Now time.</param>
	/// <param name="scheduleTimeTo">Schedule time to.</param>
	public static int GetDungeonEventScheduleRemainOpenTime(JstDateTime nowTime, string scheduleTimeTo)
	{
		// Seconds are ignored, so the count stays fixed for the whole current minute.
		int nowTimeMin = nowTime.Date.Hour * 60 + nowTime.Date.Minute;
		int scheduleTimeToMin = GetTotalMinute(scheduleTimeTo);
		int remainOpenTime = scheduleTimeToMin - nowTimeMin;
		remainOpenTime = AdjustmentRemainOpenTime(scheduleTimeTo, remainOpenTime);

		return remainOpenTime;
	}
	
	/// <summary>
	/// 開催期間終了までの残り時間(分)を取得
	/// </summary>
	/// <param name="startTimeMinute">開催開始時刻(開催開始日時の0:00からの経過分)</param>
	/// <param name="endTimeMinute">開催終了時刻(開催終了日時の0:00からの経過分)</param>
	/// <returns>開催終了までの残り時間(分)</returns>
	public static int GetRemainOpenTime(int startTimeMinute, int endTimeMinute)
	{
		return endTimeMinute - startTimeMinute;
	}

	/// <summary>
	/// 引数の前日が、次の開催曜日かどうか
	/// </summary>
	/// <returns><c>true</c>, if next day of week was ised, <c>false</c> otherwise.</returns>
	/// <param name="previousDayOfWeek">Previous day of week.</param>
	/// <param name="nextDayOfWeek">Next day of week.</param>
	public static bool IsNextDayOfWeek(System.DayOfWeek previousDayOfWeek, System.DayOfWeek nextDayOfWeek)
	{
		bool result = false;

		int nextDayOfWeekValue = (int)previousDayOfWeek;
		nextDayOfWeekValue++;
		// Wraps Saturday to Sunday, assuming DAY_OF_WEEK_NUM is 7 to match System.DayOfWeek.
		nextDayOfWeekValue %= CommonDefine.DAY_OF_WEEK_NUM;
		DayOfWeek nextDay = (DayOfWeek)((int)Enum.ToObject(typeof(DayOfWeek), nextDayOfWeekValue));

		if(nextDay == nextDayOfWeek)
		{
			result = true;
		}

		return result;
	}

	/// <summary>
	/// Gets the next dungeon weekly schedule remain time.
	/// </summary>
	/// <returns>The next dungeon weekly schedule remain time.</returns>
	/// <param name="previousDate">Previous date.</param>
	/// <param name="previousTimeTo">Previous time to.</param>
	/// <param name="nextSchedule">Next schedule.</param>
	public static int GetNextDungeonWeeklyScheduleRemainOpenTime(JstDateTime previousDate, string previousTimeTo, SG2.MasterDungeonWeeklyScheduleData nextSchedule)
	{
		int remainOpenTime = 0;
		remainOpenTime = GetNextWeeklyScheduleRemainOpenTime(previousDate, previousTimeTo, nextSchedule.timeFrom, nextSchedule.timeTo, nextSchedule.GetDayOfWeekKind());
		return remainOpenTime;
	}

	/// <summary>
	/// Gets the next gacha weekly schedule remain time.
	/// </summary>
	/// <returns>The next gacha weekly schedule remain time.</returns>
	/// <param name="previousDate">Previous date.</param>
	/// <param name="previousTimeTo">Previous time to.</param>
	/// <param name="nextSchedule">Next schedule.</param>
	public static int GetNextGachaWeeklyScheduleRemainOpenTime(JstDateTime previousDate, string previousTimeTo, SG2.MasterGachaWeeklyScheduleData nextSchedule)
	{
		int remainOpenTime = 0;
		remainOpenTime = GetNextWeeklyScheduleRemainOpenTime(previousDate, previousTimeTo, nextSchedule.timeFrom, nextSchedule.timeTo, nextSchedule.GetDayOfWeekKind());
		return remainOpenTime;
	}

	/// <summary>
	/// Gets the next schedule remain time.
	/// </summary>
	/// <returns>The next schedule remain time.</returns>
	/// <param name="previousDate">Previous date.</param>
	/// <param name="previousTimeTo">Previous time to.</param>
	/// <param name="nextTimeFrom">Next time from.</param>
	/// <param name="nextTimeTo">Next time to.</param>
	/// <param name="nextDayOfWeek">Next day of week.</param>
	protected static int GetNextWeeklyScheduleRemainOpenTime(JstDateTime previousDate, 
	                                                  string previousTimeTo, 
	                                                  string nextTimeFrom, 
	                                                  string nextTimeTo, 
	                                                  DayOfWeek nextDayOfWeek)
	{
		int remainOpenTime = 0;

		//同じ曜日だったら前のスケジュールの終了時間を基準に終了時間までの時間を計算。
		if(previousDate.Date.DayOfWeek == nextDayOfWeek)
		{
			//TimeTo
			int previousTimeToTotalMin = GetTotalMinute(previousTimeTo);
			int nextTimeToTotalMin = GetTotalMinute(nextTimeTo);
			remainOpenTime = GetRemainOpenTime(previousTimeToTotalMin, nextTimeToTotalMin);
			remainOpenTime = AdjustmentRemainOpenTime(nextTimeTo, remainOpenTime);
		}
		//翌日以降のスケジュールだったらこのスケジュールの開始時間を基準に終了時間までの時間を計算
		else if(IsNextDayOfWeek(previousDate.Date.DayOfWeek, nextDayOfWeek))
		{
			//TimeTo
			int nextTimeFromTotalMin = GetTotalMinute(nextTimeFrom);
			int nextTimeToTotalMin = GetTotalMinute(nextTimeTo);
			remainOpenTime = GetRemainOpenTime(nextTimeFromTotalMin, nextTimeToTotalMin);
			remainOpenTime = AdjustmentRemainOpenTime(nextTimeTo, remainOpenTime);
		}

		return remainOpenTime;
	}

	/// <summary>
	/// Gets the next dungeon schedule remain time.
	/// </summary>
	/// <returns>The next dungeon schedule remain time.</returns>
	/// <param name="previousDate">Previous date.</param>
	/// <param name="previousTimeTo">Previous time to.</param>
	/// <param name="nextSchedule">Next schedule.</param>
	public static int GetNextDungeonScheduleRemainOpenTime(JstDateTime previousDate, string previousTimeTo, SG2.MasterDungeonScheduleData nextSchedule)
	{
		return GetNextScheduleRemainOpenTime(previousDate, previousTimeTo, nextSchedule.timeFrom, nextSchedule.timeTo, nextSchedule.publishAt);
	}

	/// <summary>
	/// Gets the next gacha schedule remain an open time.
	/// </summary>
	/// <returns>The next gacha schedule remain open time.</returns>
	/// <param name="previousDate">Previous date.</param>
	/// <param name="previousTimeTo">Previous time to.</param>
	/// <param name="nextSchedule">Next schedule.</param>
	public static int GetNextGachaScheduleRemainOpenTime(JstDateTime previousDate, string previousTimeTo, SG2.MasterGachaScheduleData nextSchedule)
	{
		return GetNextScheduleRemainOpenTime(previousDate, previousTimeTo, nextSchedule.timeFrom, nextSchedule.timeTo, nextSchedule.publishAt);
	}

	/// <summary>
	/// Gets the next schedule remain time.
	/// </summary>
	/// <returns>The next schedule remain time.</returns>
	/// <param name="previousDate">Previous date.</param>
	/// <param name="previousTimeTo">Previous time to.</param>
	/// <param name="nextTimeFrom">Next time from.</param>
	/// <param name="nextTimeTo">Next time to.</param>
	/// <param name="nextPublishAt">Next publish at.</param>
	public static int GetNextScheduleRemainOpenTime(JstDateTime previousDate, 
	                                            string previousTimeTo, 
	                                            string nextTimeFrom, 
	                                            string nextTimeTo, 
	                                            string nextPublishAt)
	{
		int remainOpenTime = 0;

		//PublishAtをDateTimeに変換したものは、スケジュールの01:23を23:59にしちゃう関係で一致しない。
		//なので、日付のみで判定する.
		JstDateTime nextDate = ConvertSchedulePublishAtToDate(nextPublishAt);

		//同日の、もっと範囲が広いデータが取れていた時は、そっちを使う.
		if(previousDate.Date.Date == nextDate.Date)
		{
			//TimeTo
			int previousTimeToTotalMin = GetTotalMinute(previousTimeTo);
			int nextTimeToTotalMin = GetTotalMinute(nextTimeTo);
			remainOpenTime = GetRemainOpenTime(previousTimeToTotalMin, nextTimeToTotalMin);
			remainOpenTime = AdjustmentRemainOpenTime(nextTimeTo, remainOpenTime);
		}
		//前日のスケジュールの開催時間が入っていて、日付を超えて表示許可になる場合.
		else if(previousDate.Date.AddDays(1).Date == nextDate.Date)
		{
			//TimeTo
			int nextTimeFromTotalMin = GetTotalMinute(nextTimeFrom);
			int nextTimeToTotalMin = GetTotalMinute(nextTimeTo);
			remainOpenTime = GetRemainOpenTime(nextTimeFromTotalMin, nextTimeToTotalMin);
			remainOpenTime = AdjustmentRemainOpenTime(nextTimeTo, remainOpenTime);
		}

		return remainOpenTime;
	}



	/// <summary>
	/// Adds the i18 key.
	/// </summary>
	/// <returns>The i18 key.</returns>
	/// <param name="key">Key.</param>
	/// <param name="additionKey">Addition key.</param>
	protected static string AddI18nKey(string key, string additionKey)
	{
		// A null or empty key gives just the addition, with no leading underscore.
		if(!string.IsNullOrEmpty(key))
		{
			key += "_";
		}
		return key + additionKey;
	}
	
	/// <summary>
	/// Gets the dungeon remain open time I18n key.
	/// </summary>
	/// <returns>The dungeon remain open time I18n key.</returns>
	/// <param name="sourceKey">Source key.</param>
	/// <param name="days">Days.</param>
	/// <param name="hours">Hours.</param>
	/// <param name="minutes">Minutes.</param>
	public static string GetDungeonRemainOpenTimeI18nKey(string sourceKey, int days, int hours, int minutes)
	{
		//nums + "days" + "_"
		if(days > 0) sourceKey = AddI18nKey(sourceKey, "days");
		//nums + "times" + "_"
		if(hours > 0) sourceKey = AddI18nKey(sourceKey, "times");
		//nums + "mins"
		if(minutes > 0) sourceKey = AddI18nKey(sourceKey, "mins");

		return sourceKey;
	}

	/// <summary>
	/// 残り時間を時刻フォーマットで表示する
	/// </summary>
	/// <param name="remainOpenTime">残り時間(分)</param>
	/// <param name="timesObject">残り時間の表示オブジェクト</param>
	/// <param name="timesLabel">残り時間を変更するlabel</param>
	public static void SetRemainOpenTime(int remainOpenTime, GameObject timesObject, LocalizedUISysFontLabelHelper timesLabel)
	{
		// Example: 1500 min gives 1 day, 1 hour, 0 min, but it is hidden because it exceeds the
		// 1440 limit.
		int hours = remainOpenTime / 60;
		int minutes = remainOpenTime%60;
		int days = hours / 24;
		hours = hours % 24;
		
		//表示上限を超えている場合は、「開催終了まで」を表示しない
		if(remainOpenTime < 0 || ScheduleManager.DUNGEON_REMAIN_OPEN_TIME_MAX <= remainOpenTime) return;
		
		if(timesLabel.I18nParameters == null)
		{
			timesLabel.I18nParameters = new string[3];
		}
		
		//表示方法を、適切なものに更新.
		string nextKey = GetDungeonRemainOpenTimeI18nKey(string.Empty, days, hours, minutes);
		timesLabel.I18nKey = string.Format("menu.dungeon_selection.due_in_format.{0}", nextKey);
		timesLabel.I18nParameters[0] = days.ToString();
		timesLabel.I18nParameters[1] = hours.ToString();
		timesLabel.I18nParameters[2] = minutes.ToString();
		timesLabel.UpdateTranslation();
		
		//更新できたらタグごと消えていたのを復活.
		timesLabel.enabled = true;
		NGUIUtils.SetActiveDownwards(timesObject, true);
	}
}
