namespace SG2
{
	public partial interface IMasterDungeonEventData
	{
		/// <summary>
		/// 開始日時(UnixTime)
		/// </summary>
		uint startDate { get; }

		/// <summary>
		/// 終了日時(UnixTime)
		/// </summary>
		uint endDate { get; }

		/// <summary>
		/// 曜日オプション、MasterDungeonEventDayOfWeekOption型にキャストして用いる
		/// </summary>
		uint dayOfWeekFlg { get; }

		/// <summary>
		/// 有効な期間中か判定
		/// </summary>
		bool IsEventDay(uint remoteTime, int zoneMinutesOffset);

		/// <summary>
		/// ダンジョンイベント状態（0は常設、それ以外はMasterDungeonEventState型にキャストして用いる）
		/// </summary>
		uint featureState { get; }

		/// <summary>
		/// スタミナ消費量補正率（0.0〜1.0）
		/// </summary>
		float staminaRequiredMultiplier { get; }

		/// <summary>
		/// 獲得経験値補正率
		/// </summary>
		float experiencePointsReceivedMultiplier { get; }

		/// <summary>
		/// キャラドロップ率補正
		/// </summary>
		float characterDropMultiplier { get; }

		/// <summary>
		/// コイン獲得補正率
		/// </summary>
		float coinsDropMultiplier { get; }

		/// <summary>
		/// ストーン獲得補正率
		/// </summary>
		float stonesDropMultiplier { get; }

		/// <summary>
		/// ハントポイント（HP）獲得補正率
		/// </summary>
		float huntPointDropMultiplier { get; }

		/// <summary>
		/// トロフィー（TP）獲得補正率
		/// </summary>
		float huntTrophyMultiplier { get; }

		/// <summary>
		/// バナーステータス文字列
		/// </summary>
		string bannerStatus { get; }

		/// <summary>
		/// 開催スケジュールテーブル
		/// </summary>
		MasterDungeonScheduleData[] scheduleData { get; }

        /// <summary>
        /// 開催スケジュールテーブル（週間）
        /// </summary>
        MasterDungeonWeeklyScheduleData[] weeklyScheduleData { get; }
    }
}
