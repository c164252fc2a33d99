namespace SG2
{
	public partial interface IMasterUserRankData
	{
        /// <summary>
        /// BE202 必要経験値
        /// </summary>
        uint experiencePointsRequired { get; }

        /// <summary>
        /// BE208 フレンド上限
        /// </summary>
        uint maxFriends { get; }

        /// <summary>
        /// BE209 最大スタミナ値
        /// </summary>
        uint maxStamina { get; }

        /// <summary>
        /// BE210 パーティー待機中のキャラ最大コスト
        /// </summary>
        uint maxPartyCost { get; }
    }
}
