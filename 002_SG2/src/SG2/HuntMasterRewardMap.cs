namespace SG2
{
	/// <summary>
	/// Reward type numbers of the hunt rewards (MasterRewardData.type, as in REWARD_TYPE).
	/// </summary>
	public static class HuntMasterRewardMap
	{
		public const uint TYPE_COINS = 2;			// 小判
		public const uint TYPE_CHARACTER = 3;		// キャラクター
		public const uint TYPE_FRIENDPOINTS = 4;	// 友情ポイント
		public const uint TYPE_TICKET = 5;			// チケット
		public const uint TYPE_HUNT_TROPHY = 6;		// バトル報酬：特殊
	}
}
