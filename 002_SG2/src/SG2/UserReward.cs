namespace SG2
{
	public class UserReward
	{
		/// <summary>
		/// Reward type numbers of the user reward data (UserRewardData.type).
		/// </summary>
		public enum UserRewardType : uint
		{
			STONES = 1,			// 福助
			COINS = 2,			// 小判
			CHARACTER = 3,		// キャラクター
			FRIEND_POINTS = 4,	// 友情ポイント
			TICKETS = 5,		// チケット
			HUNT_TROPHIES = 6,	// バトル報酬：特殊
		}
	}
}
