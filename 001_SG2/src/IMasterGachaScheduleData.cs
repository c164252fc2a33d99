namespace SG2
{
	public partial interface IMasterGachaScheduleData
	{
        /// <summary>
        /// ガチャID
        /// </summary>
        uint gachaId { get; }

        /// <summary>
        /// 表示開始日付
        /// </summary>
        string publishAt { get; }

        /// <summary>
        /// ガチャ開始時刻 HH:mm
        /// </summary>
        string timeFrom { get; }

        /// <summary>
        /// ガチャ終了時刻 HH:mm
        /// </summary>
        string timeTo { get; }
    }
}
