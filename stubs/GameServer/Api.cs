// Stand-in for the game's API and download server: the API. A call's body is decrypted with the cipher the client
// made from the token it sent (SG2.Client / APICall), read as the path's request message with the game's own
// serializer, and answered with the response message the client reads (time, stoken, its ctoken back),
// encrypted the same way. An error is the response message with only its error code set.
using System;
using System.Collections.Generic;
using System.IO;
using SG2;

namespace GameServer
{
	public partial class Api
	{
		class Route
		{
			public Type Request, Response;
			public bool Open;
			public Func<Context, ITokenizedRequest, ITokenizedResponse> Run;
		}

		public class Context
		{
			public Account Account;
			public uint Now;
		}

		class Refusal : Exception
		{
			public readonly int Status;
			public readonly ITokenizedResponse Answer;   // what a refusal still carries, if anything

			public Refusal(string code, int status = 400, ITokenizedResponse answer = null) : base(code)
			{
				Status = status;
				Answer = answer;
			}
		}

		readonly Dictionary<string, Route> routes = new Dictionary<string, Route>();
		readonly SG2ProtoSerializer serializer = new SG2ProtoSerializer();
		readonly Master master;
		readonly Dictionary<string, Account> byToken = new Dictionary<string, Account>();
		readonly Dictionary<string, Account> byId = new Dictionary<string, Account>();
		readonly Random random = new Random();
		uint lastCharacterId;   // user character ids are the server's, unique across users

		// Store purchases stay unpaid; a test that sets this makes the next one paid.
		public bool PayNextPurchase;

		public Api(Master master)
		{
			this.master = master;
			UserPaths();
			PlayPaths();
			SocialPaths();
		}

		MasterCommonDefinitionsData Common { get { return master.Data.commonDefinitions; } }

		public static uint Now { get { return (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

		// The user an auth token belongs to, or null.
		public UserData User(string authToken)
		{
			lock (this)
			{
				Account account;
				return byToken.TryGetValue(authToken ?? "", out account) ? account.Data : null;
			}
		}

		void On<A, B>(string path, Func<Context, A, B> run, bool open = false)
			where A : class, ITokenizedRequest
			where B : class, ITokenizedResponse
		{
			routes[path] = new Route { Request = typeof(A), Response = typeof(B), Open = open, Run = (call, request) => run(call, (A)request) };
		}

		public Answer Call(string path, string token, byte[] body)
		{
			Route route;
			if (!routes.TryGetValue(path, out route)) return Answer.Text(404, "no such API: " + path);
			if (string.IsNullOrEmpty(token)) return Answer.Text(400, "no token");
			AESCrypt crypt = path == "inheriting/perform" ? Keys.Perform(token) : Keys.User(token);
			byte[] plain = crypt.DecryptBytes(body);
			if (plain == null) return Answer.Text(400, "the body does not decrypt");
			ITokenizedRequest request;
			using (var stream = new MemoryStream(plain))
				request = (ITokenizedRequest)serializer.Deserialize(stream, null, route.Request);
			var call = new Context { Now = Now };
			ITokenizedResponse response;
			int status = 200;
			lock (this)
			{
				try
				{
					if (!route.Open)
					{
						byToken.TryGetValue(token, out call.Account);
						if (call.Account == null) throw new Refusal("account_invalid", 401);
						// The client sends back the stoken of the last answer, and sends the call again with a new one.
						if (request.stoken != call.Account.Stoken) throw new Refusal("token_invalid", 403);
					}
					response = route.Run(call, request);
					if (call.Account != null) call.Account.Stoken = NewToken(16);
				}
				catch (Refusal refusal)
				{
					response = refusal.Answer ?? (ITokenizedResponse)Activator.CreateInstance(route.Response);
					response.error = refusal.Message;
					status = refusal.Status;
				}
				response.time = call.Now;
				response.ctoken = request.ctoken;
				response.otime = request.otime;
				response.stoken = call.Account != null ? call.Account.Stoken : "";
				using (var stream = new MemoryStream())
				{
					serializer.Serialize(stream, response);
					return new Answer(status, crypt.Encrypt(stream.ToArray()));
				}
			}
		}

		string NewToken(int length)
		{
			const string letters = "0123456789abcdefghijklmnopqrstuvwxyz";
			var chars = new char[length];
			for (int i = 0; i < length; i++) chars[i] = letters[random.Next(letters.Length)];
			return new string(chars);
		}

		string NewNumber(int digits)
		{
			string number = random.Next(1, 10).ToString();
			while (number.Length < digits) number += random.Next(10);
			return number;
		}

		Account Other(string userId, Account self)
		{
			Account other;
			if (string.IsNullOrEmpty(userId) || !byId.TryGetValue(userId, out other)) throw new Refusal("not_found", 404);
			if (other == self) throw new Refusal("self_found");
			return other;
		}

		MasterUserRankData RankOf(uint rank)
		{
			MasterUserRankDataList ranks = master.Data.userRanks;
			return ranks[(int)Math.Min(Math.Max(rank, 1), (uint)ranks.Count) - 1];
		}

		// As UserProxy counts it: one point each secsPerStaminaUp, up to the rank's maximum.
		uint Stamina(Account a, uint now)
		{
			UserStaminaData s = a.Data.stamina;
			uint max = RankOf(a.Data.profile.rank).maxStamina;
			if (Common.secsPerStaminaUp == 0) return max;
			if (now < s.lastUpdatedStaminaAt || s.lastUpdatedStamina > max) return s.lastUpdatedStamina;
			return Math.Min(max, s.lastUpdatedStamina + (now - s.lastUpdatedStaminaAt) / Common.secsPerStaminaUp);
		}

		void SetStamina(Account a, uint stamina, uint now)
		{
			a.Data.stamina = new UserStaminaData { lastUpdatedStamina = stamina, lastUpdatedStaminaAt = now };
		}

		// Free stones go first.
		void PayStones(Account a, uint price)
		{
			UserStoneData s = a.Data.stones;
			if (s.provision + s.purchase < price) throw new Refusal("stones_insufficient");
			uint free = Math.Min(price, s.provision);
			s.provision -= free;
			s.purchase -= price - free;
		}

		void PayTickets(Account a, uint price)
		{
			if (a.Data.tickets.amount < price) throw new Refusal("tickets_insufficient");
			a.Data.tickets.amount -= price;
		}

		void PayCoins(Account a, uint price)
		{
			if (a.Data.score.coins < price) throw new Refusal("coins_insufficient");
			a.Data.score.coins -= price;
		}

		UserCharacterData Character(Account a, string userCharacterId)
		{
			UserCharacterData c;
			if (userCharacterId == null || !a.Data.deck.TryGetValue(userCharacterId, out c)) throw new Refusal("not_found", 404);
			return c;
		}

		string AddCharacter(Account a, uint characterId, uint level, UserCharacterGrantDataMap grants, uint now)
		{
			string id = (++lastCharacterId).ToString();
			a.Data.deck[id] = new UserCharacterData { characterId = characterId, level = Math.Max(level, 1), skillLevel = 1, createdAt = now,
				extendedParameter = new UserCharacterDataExtendedParameter { luck = master.Data.characters[characterId] != null ? master.Data.characters[characterId].minLuck : 1 } };
			bool isNew = !a.Data.characterCollection.ContainsKey(characterId);
			if (isNew) a.Data.characterCollection[characterId] = new UserCharacterCollectionData { createdAt = now };
			if (grants != null) grants[id] = new UserCharacterGrantData { isNew = isNew };
			return id;
		}

		// A removed character also leaves every party slot it was in.
		void RemoveCharacter(Account a, string userCharacterId)
		{
			a.Data.deck.Remove(userCharacterId);
			for (int i = 0; i < a.Data.party.Count; i++)
				if (a.Data.party[i] == userCharacterId) a.Data.party[i] = "";
		}

		void Give(Account a, UserRewardData r, UserCharacterGrantDataMap grants, uint now, uint times = 1)
		{
			a.Data.stones.provision += r.stones * times;
			a.Data.score.coins = Math.Min(Common.maxCoins, a.Data.score.coins + r.coins * times);
			a.Data.score.friendPoints = Math.Min(Common.maxFriendPoints, a.Data.score.friendPoints + r.friendPoints * times);
			a.Data.tickets.amount += r.tickets * times;
			a.Data.huntScore.points += r.huntPoints * times;
			a.Data.huntScore.trophies += r.huntTrophies * times;
			if (r.characterId != 0)
				for (uint i = 0; i < Math.Max(r.characterCount, 1) * times; i++) AddCharacter(a, r.characterId, r.characterLevel, grants, now);
		}

		static UserRewardData Reward(MasterRewardData r)
		{
			return new UserRewardData { type = r.type, stones = r.stones, coins = r.coins, friendPoints = r.friendPoints, characterId = r.characterId,
				characterLevel = r.characterLevel, characterCount = r.characterCount, tickets = r.tickets, huntPoints = r.huntPoints, huntTrophies = r.huntTrophies };
		}

		// A service mail carrying a reward, received when opened (mails/open).
		string Mail(Account a, UserRewardData reward, string text, uint now)
		{
			string id = NewToken(12);
			var message = new TranslatedString();
			message["ja"] = text;
			message["en"] = text;
			a.Data.serviceMails[id] = new List<UserServiceMailData> { new UserServiceMailData { message = message, reward = reward, sentAt = now, status = 1 } };
			return id;
		}

		UserPublicProfileData Public(Account a)
		{
			var profile = new UserPublicProfileData { nickName = a.Data.profile.nickName, rank = a.Data.profile.rank, experiencePoints = a.Data.profile.experiencePoints, lastAccessAt = a.Data.profile.lastAccessAt };
			UserCharacterData leader;
			int first = (int)(a.Data.partyIndex * Common.numPartyCharacters);
			if (first < a.Data.party.Count && a.Data.deck.TryGetValue(a.Data.party[first], out leader))
				profile.leader = new UserPublicLeaderData { characterId = leader.characterId, level = leader.level, skillLevel = leader.skillLevel };
			return profile;
		}

		UserPublicProfileDataMap Profiles(IEnumerable<string> userIds)
		{
			var map = new UserPublicProfileDataMap();
			foreach (string id in userIds)
				if (byId.ContainsKey(id)) map[id] = Public(byId[id]);
			return map;
		}
	}
}
