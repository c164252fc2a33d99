// Stand-in for the game's API and download server: friends, friend mail, service mail, the shop and the
// multiplay rooms. A store purchase stays unpaid unless a test says otherwise (Api.PayNextPurchase).
using System;
using System.Collections.Generic;
using System.Linq;
using SG2;

namespace GameServer
{
	public partial class Api
	{
		class Room
		{
			public uint DungeonId, QuestId;
			public string ShareId;
			public readonly Dictionary<Account, string> Players = new Dictionary<Account, string>();   // who started its quest, with the user character they took
		}

		readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();

		void SocialPaths()
		{
			On<FriendRequestSendRequest, FriendRequestSendResponse>("friends/requests/send", (c, q) => {
				Account other = Other(q.userId, c.Account);
				if (c.Account.Friends.Contains(other.UserId)) throw new Refusal("friend_found");
				if (other.Requests.ContainsKey(c.Account.UserId)) throw new Refusal("already_executed");
				if (c.Account.Friends.Count >= RankOf(c.Account.Data.profile.rank).maxFriends) throw new Refusal("friends_limit");
				if (other.Friends.Count >= RankOf(other.Data.profile.rank).maxFriends) throw new Refusal("requester_friends_limit");
				other.Requests[c.Account.UserId] = c.Now;
				return new FriendRequestSendResponse();
			});
			On<FriendRequestProcessRequest, FriendRequestProcessResponse>("friends/requests/process", (c, q) => {
				if (q.userId == null || !c.Account.Requests.Remove(q.userId)) throw new Refusal("not_found", 404);
				Account other;
				if (q.accept && byId.TryGetValue(q.userId, out other))
				{
					c.Account.Friends.Add(other.UserId);
					other.Friends.Add(c.Account.UserId);
				}
				return new FriendRequestProcessResponse { profiles = Profiles(c.Account.Friends), requests = FriendRequests(c.Account) };
			});
			On<FriendsUpdateRequest, FriendsUpdateResponse>("friends/update", (c, q) =>
				new FriendsUpdateResponse { profiles = Profiles(c.Account.Friends), requests = FriendRequests(c.Account) });
			On<FriendDeleteRequest, FriendDeleteResponse>("friends/delete", (c, q) => {
				if (q.userId == null || !c.Account.Friends.Remove(q.userId)) throw new Refusal("not_found", 404);
				byId[q.userId].Friends.Remove(c.Account.UserId);
				return new FriendDeleteResponse { profiles = Profiles(c.Account.Friends), requests = FriendRequests(c.Account) };
			});

			On<FriendMailSendRequest, FriendMailSendResponse>("friends/mails/send", (c, q) => {
				Account other = Other(q.userId, c.Account);
				if (!c.Account.Friends.Contains(other.UserId)) throw new Refusal("not_friend");
				if (string.IsNullOrWhiteSpace(q.message)) throw new Refusal("syntax_invalid");
				other.Data.friendMails.mails[NewToken(12)] = new UserFriendMailData { userId = c.Account.UserId, message = q.message, sentAt = c.Now, status = 1 };
				return new FriendMailSendResponse();
			});
			On<FriendMailOpenRequest, FriendMailOpenResponse>("friends/mails/open", (c, q) => {
				FriendMail(c.Account, q.friendMailId).status = 2;
				UserFriendMailListData list = FriendMails(c.Account);
				return new FriendMailOpenResponse { mails = list.mails, profiles = list.profiles };
			});
			On<FriendMailRemoveRequest, FriendMailRemoveResponse>("friends/mails/remove", (c, q) => {
				FriendMail(c.Account, q.friendMailId);
				c.Account.Data.friendMails.mails.Remove(q.friendMailId);
				UserFriendMailListData list = FriendMails(c.Account);
				return new FriendMailRemoveResponse { mails = list.mails, profiles = list.profiles };
			});

			On<ServiceMailOpenRequest, ServiceMailOpenResponse>("mails/open", (c, q) => {
				UserData d = c.Account.Data;
				var grants = new UserCharacterGrantDataMap();
				foreach (UserServiceMailData mail in ServiceMail(c.Account, q.uniqueMailId))
				{
					if (mail.status != 1) throw new Refusal("already_opened");
					if (mail.reward != null) Give(c.Account, mail.reward, grants, c.Now);
					mail.status = 2;
				}
				return new ServiceMailOpenResponse { serviceMails = d.serviceMails, stones = d.stones, score = d.score, party = d.party, deck = d.deck, partyIndex = d.partyIndex,
					characterCollection = d.characterCollection, tickets = d.tickets, huntScore = d.huntScore, huntDungeonId = d.huntDungeonId };
			});
			On<ServiceMailRemoveRequest, ServiceMailRemoveResponse>("mails/remove", (c, q) => {
				ServiceMail(c.Account, q.uniqueMailId);
				c.Account.Data.serviceMails.Remove(q.uniqueMailId);
				return new ServiceMailRemoveResponse { serviceMails = c.Account.Data.serviceMails };
			});

			On<ShopStoneCreateRequest, ShopStoneCreateResponse>("shops/stones/create", (c, q) => {
				if (q.productId == null || !master.Data.stones.ContainsKey(q.productId)) throw new Refusal("not_found", 404);
				string id = NewToken(20);
				c.Account.Purchases[id] = new Account.Purchase { ProductId = q.productId };
				return new ShopStoneCreateResponse { stones = c.Account.Data.stones, transactionId = id, creditId = NewToken(20) };
			});
			On<ShopStoneProcessRequest, ShopStoneProcessResponse>("shops/stones/process", (c, q) => {
				Account.Purchase purchase = Purchase(c.Account, q.transactionId);
				if (purchase.Done) throw new Refusal("already_executed");
				if (PayNextPurchase)
				{
					purchase.Paid = true;
					PayNextPurchase = false;
				}
				if (!purchase.Paid) throw new Refusal("receipt_invalid");
				purchase.Done = true;
				MasterShopStoneData stone = master.Data.stones[purchase.ProductId];
				c.Account.Data.stones.purchase += stone.purchase;
				c.Account.Data.stones.provision += stone.provision;
				return new ShopStoneProcessResponse { provisionId = string.IsNullOrEmpty(q.provisionId) ? NewToken(20) : q.provisionId, stones = c.Account.Data.stones };
			});
			On<ShopStoneDeleteRequest, ShopStoneDeleteResponse>("shops/stones/delete", (c, q) => {
				Purchase(c.Account, q.transactionId);
				c.Account.Purchases.Remove(q.transactionId);
				return new ShopStoneDeleteResponse();
			});
			On<ShopExpandBoxRequest, ShopExpandBoxResponse>("shops/expandbox", (c, q) => {
				UserData d = c.Account.Data;
				if (d.profile.maxCharacters + Common.boxExpandAdditionalSize > Common.maxCharacters) throw new Refusal("max_characters_limit");
				if (q.useTickets) PayTickets(c.Account, Common.boxExpandTickets);
				else PayStones(c.Account, Common.boxExpandPrice);
				d.profile.maxCharacters += Common.boxExpandAdditionalSize;
				return new ShopExpandBoxResponse { profile = d.profile, stones = d.stones, tickets = d.tickets, dekaCoins = d.dekaCoins };
			});
			On<ShopStaminaRequest, ShopStaminaResponse>("shops/stamina", (c, q) => {
				UserData d = c.Account.Data;
				uint max = RankOf(d.profile.rank).maxStamina;
				if (Stamina(c.Account, c.Now) >= max) throw new Refusal("stamina_limit");
				if (q.useTickets) PayTickets(c.Account, Common.recoverStaminaTickets);
				else PayStones(c.Account, Common.recoverStaminaPrice);
				SetStamina(c.Account, max, c.Now);
				return new ShopStaminaResponse { stamina = d.stamina, stones = d.stones, tickets = d.tickets, dekaCoins = d.dekaCoins };
			});

			On<MultiPlayCreateRoomRequest, MultiPlayCreateRoomResponse>("multiplay/room/create", (c, q) => {
				MasterDungeonData dungeon;
				if (!master.Data.dungeons.TryGetValue(q.dungeonId, out dungeon) || !dungeon.quests.ContainsKey(q.questId)) throw new Refusal("not_found", 404);
				var room = new Room { DungeonId = q.dungeonId, QuestId = q.questId, ShareId = NewNumber(6) };
				string id = NewToken(16);
				rooms[id] = room;
				return new MultiPlayCreateRoomResponse { roomId = id, shareId = room.ShareId };
			});
			On<MultiPlayFindRoomRequest, MultiPlayFindRoomResponse>("multiplay/room/find", (c, q) => {
				string id = rooms.Keys.FirstOrDefault(x => rooms[x].ShareId == q.shareId);
				if (id == null) throw new Refusal("not_found", 404);
				return new MultiPlayFindRoomResponse { roomId = id };
			});
			On<MultiPlayCharacterRequest, MultiPlayCharacterResponse>("multiplay/character/find", (c, q) => {
				Account owner;
				if (q.userId == null || !byId.TryGetValue(q.userId, out owner)) throw new Refusal("not_found", 404);
				// The game sends the id of the owner's user character (CharacterThumbRowContents).
				UserCharacterData character = Character(owner, q.characterId.ToString());
				return new MultiPlayCharacterResponse { characterId = character.characterId, level = character.level, skillLevel = character.skillLevel,
					luck = character.extendedParameter != null ? character.extendedParameter.luck : 0 };
			});
		}

		UserFriendRequestListHeadData FriendRequests(Account a)
		{
			var map = new UserFriendRequestDataMap();
			foreach (KeyValuePair<string, uint> request in a.Requests)
				if (byId.ContainsKey(request.Key)) map[request.Key] = new UserFriendRequestData { profile = Public(byId[request.Key]), time = request.Value };
			return new UserFriendRequestListHeadData { profiles = map };
		}

		UserFriendMailListData FriendMails(Account a)
		{
			UserFriendMailDataMap mails = a.Data.friendMails.mails;
			return new UserFriendMailListData { mails = mails, profiles = Profiles(mails.Values.Select(x => x.userId).Distinct()) };
		}

		UserFriendMailData FriendMail(Account a, string id)
		{
			UserFriendMailData mail;
			if (id == null || !a.Data.friendMails.mails.TryGetValue(id, out mail)) throw new Refusal("not_found", 404);
			return mail;
		}

		List<UserServiceMailData> ServiceMail(Account a, string id)
		{
			List<UserServiceMailData> mails;
			if (id == null || !a.Data.serviceMails.TryGetValue(id, out mails)) throw new Refusal("not_found", 404);
			return mails;
		}

		Account.Purchase Purchase(Account a, string id)
		{
			Account.Purchase purchase;
			if (id == null || !a.Purchases.TryGetValue(id, out purchase)) throw new Refusal("transaction_not_found", 404);
			return purchase;
		}
	}
}
