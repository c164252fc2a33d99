/*
 * Computes how many seconds a helper stays usable and formats that as hours. The base duration
 * depends on the helper's rank relative to a user proxy: master-data margins choose the minimum,
 * the maximum or a linear value between them, with constant fallbacks when the master definitions
 * are absent. The time since the helper's last access is then subtracted, so the result can be
 * negative.
 */
using UnityEngine;


/// <summary>
/// 助っ人共通処理
/// </summary>
public class HelperUtils
{
	protected const uint unixTimeOneHour = 60 * 60;

	protected const int remainingTimeBorderHigh = 50;
	protected const int remainingTimeBorderLow = 0;
	protected const uint remainingTimeMax = 24 * unixTimeOneHour;
	protected const uint remainingTimeMin = 1 * unixTimeOneHour;

	/**
	 * JP:残り時間を計算して返す
	 * EN:Calculate and returns the time left
	 */
	public static int CalculateRemainingTime(SG2.UserPublicProfileProxy helper, uint serverTimeNow)
	{
		// user.rank is read from a newly constructed SG2.UserProxy.
		SG2.UserProxy user = new SG2.UserProxy();

		uint remainingTimeRankMarginMax = remainingTimeBorderHigh;
		uint remainingTimeRankMarginMin = remainingTimeBorderLow;
		uint remainingTimeMax = HelperUtils.remainingTimeMax;
		uint remainingTimeMin = HelperUtils.remainingTimeMin;
		uint remainingTime = 0;

		// 残り時間の取得
		if (SG2Instance.Master.Data.commonDefinitions != null)
		{
			remainingTimeRankMarginMax = SG2Instance.Master.Data.commonDefinitions.remainingTimeRankMarginMax;
			remainingTimeRankMarginMin = SG2Instance.Master.Data.commonDefinitions.remainingTimeRankMarginMin;
			remainingTimeMax = SG2Instance.Master.Data.commonDefinitions.remainingTimeMax * unixTimeOneHour;
			remainingTimeMin = SG2Instance.Master.Data.commonDefinitions.remainingTimeMin * unixTimeOneHour;
		}

		// ランクによって期限値が変更になる
		if (helper.rank >= (user.rank + remainingTimeRankMarginMax))
		{
			remainingTime = remainingTimeMin;
		}
		else if (helper.rank <= (user.rank + remainingTimeRankMarginMin))
		{
			remainingTime = remainingTimeMax;
		}
		else
		{
			// Linear between the margins: with margins 50 and 0 and a gap of 20, point = 0.6, so
			// the result is 82800 × 0.6 + 3600 = 53280 s.
			double point = 1 - ((double)(int)(helper.rank - user.rank) / (double)(remainingTimeRankMarginMax - remainingTimeRankMarginMin));
			remainingTime = (uint)((remainingTimeMax - remainingTimeMin) * point) + remainingTimeMin;
			if (remainingTime > remainingTimeMax)
			{
				remainingTime = remainingTimeMax;
			}
			else if (remainingTime < remainingTimeMin)
			{
				remainingTime = remainingTimeMin;
			}
		}

		// 残り時間の算出
		uint accessTime = 0;

		// A last-access time in the future counts as no elapsed time.
		if (helper.lastAccessAt < serverTimeNow)
		{
			accessTime = serverTimeNow - helper.lastAccessAt;
		}

		// The uint difference wraps, and the int cast turns it negative, e.g. 3600 - 7200 gives
		// -3600.
		return (int)(remainingTime - accessTime);
	}

	/// <summary>
	/// 残り時間を時間HHフォーマット(時間か)に変換する
	/// </summary>
	/// <param name="remainingTime">残り時間(秒)</param>
	/// <returns>整形後の残り時間</returns>
	public static string RemainingTimeToHHFormat(int remainingTime)
	{
		string retText = string.Empty;

		int hours = 0;

		// Zero or negative input shows 0 hours; otherwise integer division truncates, so 53280 s
		// shows 14.
		if (remainingTime > 0)
		{
			hours = (int) (remainingTime / unixTimeOneHour);
		}

		retText = I18nInstance.Translate("menu.character_thumb.help_remaining.format_hours",new string[]{ hours.ToString()});

		return retText;
	}
}
