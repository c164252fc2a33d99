namespace SG2
{
	public partial interface IMasterDungeonScheduleData
	{
        /// <summary>
        /// ダンジョンイベントID
        /// </summary>
        uint dungeonEventId { get; }

        /// <summary>
        /// 表示開始日付
        /// </summary>
        string publishAt { get; }

        /// <summary>
        /// イベント開始時刻 HH:mm
        /// </summary>
        string timeFrom { get; }

        /// <summary>
        /// イベント終了時刻 HH:mm
        /// </summary>
        string timeTo { get; }
    }
}
