using System;

namespace SG2
{
	public partial interface IMasterGachaWeeklyScheduleData
	{
        /// <summary>
        /// ガチャID
        /// </summary>
        uint gachaId { get; }

        /// <summary>
        /// 曜日文字列
        /// </summary>
        string weekDay { get; }

        /// <summary>
        /// ガチャ開始時刻 HH:mm
        /// </summary>
        string timeFrom { get; }

        /// <summary>
        /// ガチャ終了時刻 HH:mm
        /// </summary>
        string timeTo { get; }

        /// <summary>
        /// 曜日
        /// </summary>
        DayOfWeek GetDayOfWeekKind();
    }
}
