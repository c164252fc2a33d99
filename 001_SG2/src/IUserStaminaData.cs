namespace SG2
{
	/// <summary>
	/// ユーザーのスタミナ量の内部時刻表現
	/// </summary>
	public partial interface IUserStaminaData
	{
        /// <summary>
        /// BE209 スタミナ量の内部状態
        /// </summary>
        uint lastUpdatedStamina { get; }

        /// <summary>
        /// スタミナ量の更新日時
        /// </summary>
        uint lastUpdatedStaminaAt { get; }
	}
}
