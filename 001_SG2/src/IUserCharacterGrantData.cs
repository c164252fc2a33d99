namespace SG2
{
	public partial interface IUserCharacterGrantData
	{
        /// <summary>
        /// NEW! 表示フラグ
        /// </summary>
        bool isNew { get; }

        /// <summary>
        /// ラックボーナスフラグ
        /// </summary>
        bool luckBonus { get; }

        /// <summary>
        /// ユーザーID
        /// </summary>
        uint userId { get; }

	}
}
