/// <summary>
/// Reward type numbers of the user and master reward data (see MasterRewardFormatUtils).
/// </summary>
public static class REWARD_TYPE
{
	public const uint ITEM = 1;					// 福助
	public const uint COIN = 2;					// 小判
	public const uint CHAR = 3;					// キャラクター
	public const uint ITEM_FRIEND_POINT = 4;	// 友情ポイント
	public const uint ITEM_TICKET = 5;			// チケット
	public const uint TROPHY_HUNT = 6;			// バトル報酬：特殊
}
