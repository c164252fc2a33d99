// Stand-in for the game's API and download server: one user as the server keeps it, in the game's own
// UserData, plus what only the server knows (tokens, the quest under way, friends, purchases).
using System.Collections.Generic;
using SG2;

namespace GameServer
{
	public class Account
	{
		public string AuthToken;
		public string Stoken;
		public readonly UserData Data = new UserData();

		public Quest Playing;
		public readonly HashSet<string> Friends = new HashSet<string>();
		public readonly Dictionary<string, uint> Requests = new Dictionary<string, uint>();   // user id -> when asked
		public readonly Dictionary<string, Purchase> Purchases = new Dictionary<string, Purchase>();
		public readonly HashSet<string> Serials = new HashSet<string>();
		public readonly HashSet<string> Met = new HashSet<string>();   // user ids played with in multiplay
		public UserHelperRewardData HelperReward;   // earned by the user's leader helping others, sent by the next status
		public string InheritCode, InheritPassword;
		public uint LastLoginDay, LoginRepeat, LoginTotal;

		public string UserId { get { return Data.registry.userId; } }

		public class Quest
		{
			public uint DungeonId, QuestId, EventId, Coins, Experience, Stones, Tickets, HuntPoints, FriendPoints;
			public string RoomId, Helper;
			public readonly List<UserBattleCharacterGrantData> Drops = new List<UserBattleCharacterGrantData>();
		}

		public class Purchase
		{
			public string ProductId;
			public bool Paid, Done;
		}
	}
}
