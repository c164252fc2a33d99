using System;

namespace SG2
{
	public partial interface IMasterDungeonWeeklyScheduleData
	{
        /// <summary>
        /// ダンジョンイベントID
        /// </summary>
        uint dungeonEventId { get; }

        /// <summary>
        /// 曜日文字列
        /// </summary>
        string weekDay { get; }

        /// <summary>
        /// イベント開始時刻 HH:mm
        /// </summary>
        string timeFrom { get; }

        /// <summary>
        /// イベント終了時刻 HH:mm
        /// </summary>
        string timeTo { get; }

        /// <summary>
        /// 曜日
        /// </summary>
        DayOfWeek GetDayOfWeekKind();
    }
}
