// Stand-in for the game's API and download server: the user's own paths (register, status, nickname, device,
// search, invite, serial code, data transfer).
using System;
using System.Collections.Generic;
using System.Linq;
using SG2;

namespace GameServer
{
	public partial class Api
	{
		void UserPaths()
		{
			// The key of these two comes from a number the client made up, not from an account.
			On<UserPreRegisterRequest, UserPreRegisterResponse>("users/preregister", (c, q) => {
				c.Account = NewAccount(q.platform, q.client, c.Now);
				return new UserPreRegisterResponse { authToken = c.Account.AuthToken };
			}, true);
			On<InheritingPerformRequest, InheritingPerformResponse>("inheriting/perform", (c, q) => {
				Account a = byId.Values.FirstOrDefault(x => x.InheritCode != null && x.InheritCode == q.inheritingCode);
				if (a == null) throw new Refusal("not_found", 404);
				if (a.InheritPassword != q.password) throw new Refusal("incorrect_password");
				a.InheritCode = null;
				return new InheritingPerformResponse { userId = a.UserId, authToken = a.AuthToken };
			}, true);
			On<UserRegisterRequest, UserRegisterResponse>("users/register", (c, q) => {
				if (c.Account.Data.profile.status != 1) throw new Refusal("status_invalid");
				Register(c.Account, q.party, c.Now);
				return new UserRegisterResponse();
			});
			On<UserStatusUpdateRequest, UserStatusUpdateResponse>("users/status", Status);
			On<UserNickNameRequest, UserNickNameResponse>("users/nickname", (c, q) => {
				UserProfileData profile = c.Account.Data.profile;
				if (string.IsNullOrWhiteSpace(q.nickName)) throw new Refusal("syntax_invalid");
				if (profile.status < 2) throw new Refusal("status_invalid");
				// The status stays 2: ServiceMailOpenAPI reads stones and tickets only at status 2.
				profile.nickName = q.nickName.Trim();
				return new UserNickNameResponse { profile = profile };
			});
			On<UserDeviceUpdateRequest, UserDeviceUpdateResponse>("users/device", (c, q) => {
				UserEnvironmentData e = c.Account.Data.environment;
				e.langCode = q.langCode;
				e.countryCode = q.countryCode;
				e.currencyCode = q.currencyCode;
				e.deviceModel = q.deviceModel;
				e.operatingSystem = q.operatingSystem;
				e.pushToken = q.pushToken;
				e.udId = q.udId;
				return new UserDeviceUpdateResponse { environment = e };
			});
			On<UserSearchRequest, UserSearchResponse>("users/search", (c, q) => {
				Account other = Invited(q.inviteId, c.Account);
				return new UserSearchResponse { userId = other.UserId, profile = Public(other) };
			});
			On<UserInviteRequest, UserInviteResponse>("invites/input", (c, q) => {
				Invited(q.inviteId, c.Account);
				// UserInviteAPI reads the mails and the flag from this refusal too.
				if (!c.Account.Data.isInviteInputAvailable)
					throw new Refusal("already_executed", 400, new UserInviteResponse { serviceMails = c.Account.Data.serviceMails, isInviteInputAvailable = false });
				c.Account.Data.isInviteInputAvailable = false;
				Mail(c.Account, Reward(master.Own.inviteReward), "Invitation reward", c.Now);
				return new UserInviteResponse { serviceMails = c.Account.Data.serviceMails, isInviteInputAvailable = false };
			});
			On<UserSerialCodeRequest, UserSerialCodeResponse>("serials/codes/input", (c, q) => {
				string code = (q.serialCode ?? "").Trim().ToUpperInvariant();
				MasterRewardData reward;
				if (!master.Own.serialCodes.TryGetValue(code, out reward)) throw new Refusal("serial_code_invalid");
				bool duplicate = !c.Account.Serials.Add(code);
				if (!duplicate) Mail(c.Account, Reward(reward), "Serial code " + code, c.Now);
				return new UserSerialCodeResponse { serviceMails = c.Account.Data.serviceMails, isDuplicate = duplicate };
			});
			On<InheritingPrepareRequest, InheritingPrepareResponse>("inheriting/prepare", (c, q) => {
				if (string.IsNullOrEmpty(q.password)) throw new Refusal("syntax_invalid");
				c.Account.InheritCode = NewNumber(10);
				c.Account.InheritPassword = q.password;
				return new InheritingPrepareResponse { inheritingCode = c.Account.InheritCode, password = q.password };
			});

			// A registered user that is there from the start: a helper for quests, someone to find and befriend.
			Account helper = NewAccount(2, Client.CLIENT_VERSION, Now);
			Register(helper, master.Data.initialCharacterGroupGrants.Keys.First(), Now);
			helper.Data.profile.nickName = "Helper";
		}

		Account NewAccount(uint platform, uint client, uint now)
		{
			var a = new Account { AuthToken = NewToken(32), Stoken = NewToken(16) };
			UserData d = a.Data;
			d.authToken = a.AuthToken;
			string userId = NewNumber(9);
			while (byId.ContainsKey(userId)) userId = NewNumber(9);
			// Digits only (the search and invite fields' validators drop anything else), ten as in FriendsSearchWindowContents.FormatID's example.
			string inviteId = NewNumber(10);
			while (byId.Values.Any(x => x.Data.registry.inviteId == inviteId)) inviteId = NewNumber(10);
			d.registry = new UserRegistryData { userId = userId, inviteId = inviteId, registeredAt = now };
			d.profile = new UserProfileData { status = 1, rank = 1, maxCharacters = Common.initialMaxCharacters, lastAccessAt = now };
			d.environment = new UserEnvironmentData { platform = platform, client = client };
			SetStamina(a, RankOf(1).maxStamina, now);
			d.score = new UserScoreData { coins = Common.initialCoins, friendPoints = Common.initialFriendPoints };
			d.stones = new UserStoneData { provision = master.Own.startStones };
			d.party = new UserPartyData();
			for (uint i = 0; i < Common.maxParties * Common.numPartyCharacters; i++) d.party.Add("");
			d.deck = new UserDeckData();
			d.questParticipations = new UserQuestParticipationDataMap();
			d.serviceMails = new UserServiceMailDataMap();
			d.friendMails = new UserFriendMailListData { mails = new UserFriendMailDataMap(), profiles = new UserPublicProfileDataMap() };
			d.gachaHistory = new UserGachaHistoryDataMap();
			d.tickets = new UserTicketData();
			d.dekaCoins = new UserDekaCoinData();
			d.characterCollection = new UserCharacterCollectionDataMap();
			d.huntScore = new UserHuntScoreData();
			d.huntTrophyExchangeHistory = new UserHuntTrophyExchangeHistoryDataMap();
			d.achievements = new UserAchievementDataMap();
			d.participationGacha = new List<UserParticipationGacha>();
			d.isInviteInputAvailable = true;
			byToken[a.AuthToken] = a;
			byId[userId] = a;
			return a;
		}

		// The starting characters that the chosen group names, in the first party; its leader leads the others too:
		// each party has a leader (MenuTutorialController.CheckIsFortifyDone reads them all).
		void Register(Account a, uint group, uint now)
		{
			MasterInitialCharacterGroupGrantData grant;
			if (!master.Data.initialCharacterGroupGrants.TryGetValue(group, out grant)) throw new Refusal("syntax_invalid");
			for (int i = 0; i < grant.characterIds.Length; i++)
			{
				string id = AddCharacter(a, grant.characterIds[i], 1, null, now);
				if (i < Common.numPartyCharacters) a.Data.party[i] = id;
			}
			for (uint party = 1; party < Common.maxParties; party++) a.Data.party[(int)(party * Common.numPartyCharacters)] = a.Data.party[0];
			a.Data.profile.status = 2;
		}

		Account Invited(string inviteId, Account self)
		{
			Account other = byId.Values.FirstOrDefault(x => x.Data.registry.inviteId == inviteId);
			return Other(other == null ? null : other.UserId, self);
		}

		UserStatusUpdateResponse Status(Context c, UserStatusUpdateRequest q)
		{
			Account a = c.Account;
			UserData d = a.Data;
			d.profile.lastAccessAt = c.Now;
			var r = new UserStatusUpdateResponse();
			if (q.master != master.Data.version) r.master = master.Data;
			if (q.assets != master.Data.version) r.assets = master.Assets;
			if (q.registry) r.registry = d.registry;
			if (q.profile) r.profile = d.profile;
			if (q.environment) r.environment = d.environment;
			if (q.stamina) r.stamina = d.stamina;
			if (q.score) r.score = d.score;
			if (q.stones) r.stones = d.stones;
			if (q.party) r.party = d.party;
			if (q.deck) r.deck = d.deck;
			if (q.partyIndex) r.partyIndex = d.partyIndex;
			if (q.questParticipations) r.questParticipations = d.questParticipations;
			if (q.gachaHistory) r.gachaHistory = d.gachaHistory;
			if (q.tickets) r.tickets = d.tickets;
			if (q.dekaCoins) r.dekaCoins = d.dekaCoins;
			if (q.characterCollection) r.characterCollection = d.characterCollection;
			if (q.isInviteInputAvailable) r.isInviteInputAvailable = d.isInviteInputAvailable;
			if (q.achievements) r.achievements = d.achievements;
			if (q.participationGacha) r.participationGacha = d.participationGacha;
			if (q.friendMails) r.friendMails = FriendMails(a);
			if (q.balloons) r.balloons = new UserBalloonPlaceMap();
			if (q.helpers)
				r.helpers = Profiles(a.Friends.Concat(byId.Keys.Where(id => id != a.UserId && byId[id].Data.profile.status >= 2)).Distinct().Take((int)Common.maxBattleHelperSamples));
			if (q.hunt)
			{
				r.huntScore = d.huntScore;
				r.huntTrophyExchangeHistory = d.huntTrophyExchangeHistory;
				r.huntDungeonId = d.huntDungeonId;
			}
			if (q.helperReward && a.HelperReward != null)
			{
				// The helps' points are added now; what passes the maximum is lost.
				r.helperReward = a.HelperReward;
				a.HelperReward = null;
				uint points = d.score.friendPoints + r.helperReward.grantPoints;
				r.helperReward.overflowPoints = points > Common.maxFriendPoints ? points - Common.maxFriendPoints : 0;
				r.helperReward.lastDayLoginAt = c.Now;
				d.score.friendPoints = Math.Min(points, Common.maxFriendPoints);
			}
			if (q.serviceMails)
			{
				Login(a, r, c.Now);
				r.serviceMails = d.serviceMails;
			}
			return r;
		}

		// The first status of a day (in the master's time zone) counts a login: the day's rewards come as service mails.
		void Login(Account a, UserStatusUpdateResponse r, uint now)
		{
			uint day = (uint)((now + Common.zoneMinutesOffset * 60L) / 86400);
			if (a.Data.profile.status < 2 || day == a.LastLoginDay) return;
			a.LastLoginDay = day;
			UserRewardDataMap daily = master.Own.loginBonus, total = master.Own.cumulativeLoginBonus;
			a.LoginRepeat = a.LoginRepeat % (uint)daily.Count + 1;
			a.LoginTotal++;
			r.contLoginRewards = new UserContLoginRewardData { loginRepeatCount = a.LoginRepeat, countUpdated = true, rewards = daily, uniqueMailIds = LoginMails(a, daily, a.LoginRepeat, now) };
			r.cumulativeLoginRewards = new UserCumulativeLoginRewardData { loginCumulativeCount = a.LoginTotal, countUpdated = true, rewards = total, uniqueMailIds = LoginMails(a, total, a.LoginTotal, now) };
		}

		List<string> LoginMails(Account a, UserRewardDataMap rewards, uint count, uint now)
		{
			var ids = new List<string>();
			if (rewards[count] != null)
				foreach (UserRewardData reward in rewards[count]) ids.Add(Mail(a, reward, "Login bonus " + count, now));
			return ids;
		}
	}
}
