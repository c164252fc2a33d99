// Stand-in for the game's API and download server: play (quests alone and together, characters, gacha, hunt
// trophies). A quest start takes stamina and hands out the quest's battles from master.json; a win adds what
// they carry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SG2;

namespace GameServer
{
	public partial class Api
	{
		class Won
		{
			public UserProfileData Profile;
			public UserScoreData Score;
			public UserHuntScoreData Hunt;
			public bool First, IsHunt;
			public string MailId;
			public readonly UserCharacterGrantDataMap Grants = new UserCharacterGrantDataMap();
			public readonly UserAchievementGrantDataMap Achieved = new UserAchievementGrantDataMap();
			public readonly List<uint> HuntRewards = new List<uint>();
		}

		void PlayPaths()
		{
			On<UserQuestStartRequest, UserQuestStartResponse>("quests/start", (c, q) => {
				UserBattleData[] battles;
				Account.Quest p = Start(c, q.dungeonId, q.questId, q.helperUserId, out battles);
				UserData d = c.Account.Data;
				d.partyIndex = q.partyIndex;
				return new UserQuestStartResponse { dungeonEventId = p.EventId, battles = battles, stamina = d.stamina, score = d.score, coins = p.Coins, stones = p.Stones,
					experiencePoints = p.Experience, tickets = p.Tickets, huntPoints = p.HuntPoints, friendPointsGrant = p.FriendPoints, isFriendHelper = c.Account.Friends.Contains(q.helperUserId ?? "") };
			});
			On<UserQuestContinueRequest, UserQuestContinueResponse>("quests/continue", (c, q) => {
				Continue(c.Account, q.useTickets);
				return new UserQuestContinueResponse { stones = c.Account.Data.stones, tickets = c.Account.Data.tickets, dekaCoins = c.Account.Data.dekaCoins };
			});
			On<UserQuestWinRequest, UserQuestWinResponse>("quests/win", (c, q) => {
				Won w = Win(c, q.questId, q.achievements);
				UserData d = c.Account.Data;
				return new UserQuestWinResponse { profile = d.profile, stamina = d.stamina, score = d.score, stones = d.stones, tickets = d.tickets,
					questParticipations = d.questParticipations, party = d.party, deck = d.deck, partyIndex = d.partyIndex, characterCollection = d.characterCollection,
					characterGrants = w.Grants, uniqueMailId = w.MailId, isFirstClear = w.First, achievements = d.achievements, achievementGrants = w.Achieved,
					beforeSolo = new UserQuestWinBeforeData { profile = w.Profile, score = w.Score, huntScore = w.Hunt },
					middleSolo = new UserQuestWinMiddleData { tickets = d.tickets, score = d.score, huntScore = d.huntScore },
					huntScore = w.IsHunt ? d.huntScore : null, huntDungeonId = d.huntDungeonId, huntPointRewardIds = w.HuntRewards };
			});
			On<UserQuestLoseRequest, UserQuestLoseResponse>("quests/lose", (c, q) => {
				c.Account.Playing = null;
				return new UserQuestLoseResponse { questParticipations = c.Account.Data.questParticipations };
			});

			On<MultiPlayQuestStartRequest, MultiPlayQuestStartResponse>("multiplay/quest/start", (c, q) => {
				if (!rooms.ContainsKey(q.roomId ?? "")) throw new Refusal("not_found", 404);
				UserBattleData[] battles;
				Account.Quest p = Start(c, q.dungeonId, q.questId, null, out battles);
				p.RoomId = q.roomId;
				rooms[q.roomId].Players[c.Account] = q.characterId.ToString();
				UserData d = c.Account.Data;
				return new MultiPlayQuestStartResponse { roomId = q.roomId, battles = battles, stamina = d.stamina, score = d.score, coins = p.Coins,
					experiencePoints = p.Experience, friendPointsGrant = p.FriendPoints, submitToken = q.submitToken };
			});
			On<MultiPlayQuestValidateRequest, MultiPlayQuestValidateResponse>("multiplay/quest/validate", (c, q) => {
				// A guest asks it before joining the room (RoomSearchScreen): the room must be there.
				if (!rooms.ContainsKey(q.roomId ?? "")) throw new Refusal("not_found", 404);
				return new MultiPlayQuestValidateResponse();
			});
			On<MultiPlayQuestContinueRequest, MultiPlayQuestContinueResponse>("multiplay/quest/continue", (c, q) => {
				Continue(c.Account, false);
				return new MultiPlayQuestContinueResponse { stones = c.Account.Data.stones };
			});
			On<MultiPlayQuestWinRequest, MultiPlayQuestWinResponse>("multiplay/quest/win", (c, q) => {
				Room room;
				if (c.Account.Playing == null || !rooms.TryGetValue(c.Account.Playing.RoomId ?? "", out room)) throw new Refusal("not_found", 404);
				Won w = Win(c, q.questId, q.achievements);
				UserData d = c.Account.Data;
				// Every player of the room with the character they took; the others met here for the first time.
				var party = new List<MultiPlayQuestParty>();
				var firstMet = new List<uint>();
				foreach (KeyValuePair<Account, string> player in room.Players)
				{
					UserCharacterData taken;   // the one sent at the start, else the party's leader
					if (!player.Key.Data.deck.TryGetValue(player.Value, out taken))
						taken = player.Key.Data.deck[player.Key.Data.party[(int)(player.Key.Data.partyIndex * Common.numPartyCharacters)]];
					party.Add(new MultiPlayQuestParty { userId = uint.Parse(player.Key.UserId), characterId = taken.characterId, level = taken.level, skillLevel = taken.skillLevel,
						luck = taken.extendedParameter != null ? taken.extendedParameter.luck : 0 });
					if (player.Key != c.Account && c.Account.Met.Add(player.Key.UserId)) firstMet.Add(uint.Parse(player.Key.UserId));
				}
				// The first meeting's bonus, the souls (stones) FriendRequstScreen shows for each.
				d.stones.provision += Common.firstMeetingBonusSoul * (uint)firstMet.Count;
				return new MultiPlayQuestWinResponse { multiPlayQuestParty = party, firstMeetingBonus = firstMet, profile = d.profile, stamina = d.stamina, score = d.score, stones = d.stones, tickets = d.tickets,
					questParticipations = d.questParticipations, party = d.party, deck = d.deck, partyIndex = d.partyIndex, characterCollection = d.characterCollection,
					characterGrants = w.Grants, uniqueMailId = w.MailId, isFirstClear = w.First, achievements = d.achievements, achievementGrants = w.Achieved,
					beforeMulti = new MultiPlayQuestWinBeforeData { profile = w.Profile, score = w.Score, huntScore = w.Hunt },
					middleMulti = new MultiPlayQuestWinMiddleData { tickets = d.tickets, score = d.score, huntScore = d.huntScore },
					huntScore = w.IsHunt ? d.huntScore : null, huntDungeonId = d.huntDungeonId, huntPointRewardIds = w.HuntRewards };
			});
			On<MultiPlayQuestLoseRequest, MultiPlayQuestLoseResponse>("multiplay/quest/lose", (c, q) => {
				c.Account.Playing = null;
				return new MultiPlayQuestLoseResponse { questParticipations = c.Account.Data.questParticipations };
			});

			On<UserCharactersPartySetRequest, UserCharactersPartySetResponse>("characters/party/set", (c, q) => {
				if (q.party == null || q.partyIndex >= Common.maxParties) throw new Refusal("syntax_invalid");
				foreach (string id in q.party)
					if (!string.IsNullOrEmpty(id)) Character(c.Account, id);
				c.Account.Data.party = q.party;
				c.Account.Data.partyIndex = q.partyIndex;
				return new UserCharactersPartySetResponse();
			});
			On<UserCharactersFortifyRequest, UserCharactersFortifyResponse>("characters/fortify", (c, q) => {
				UserCharacterData target = Character(c.Account, q.targetUserCharacterId);
				MasterCharacterData kind = master.Data.characters[target.characterId];
				List<string> materials = Materials(c.Account, q.materialUserCharacterIds, q.targetUserCharacterId);
				if (materials.Count > Common.maxFortifyCharacters) throw new Refusal("material_invalid");
				// As PartyFortifyScreen and PartyFortifyCharacter reckon them: the target's price at its level for each
				// material, each material's experience at its level, raised when its weapon is the target's.
				UserCharacterProxy proxy = Proxy(c.Account, q.targetUserCharacterId);
				uint experience = 0;
				foreach (string id in materials)
				{
					UserCharacterProxy material = Proxy(c.Account, id);
					uint gained = material.fortifyExperiencePoints;
					if (0 < material.weaponType && material.weaponType < 5 && proxy.weaponType == material.weaponType)
						gained = (uint)((float)gained * (float)Common.fortifyWeaponTypeMatchedAmplification / 100.0f);
					experience += gained;
				}
				PayCoins(c.Account, proxy.fortifyCoinsRequired * (uint)materials.Count);
				foreach (string id in materials) RemoveCharacter(c.Account, id);
				LevelUp(target, kind, experience);
				UserData d = c.Account.Data;
				return new UserCharactersFortifyResponse { score = d.score, party = d.party, deck = d.deck, partyIndex = d.partyIndex,
					fortifySuccessType = new FortifySuccessType { type = 1, amplification = 100 } };
			});
			On<UserCharactersEvolveRequest, UserCharactersEvolveResponse>("characters/evolve", (c, q) => {
				UserCharacterData source = Character(c.Account, q.sourceUserCharacterId);
				MasterCharacterEvolutionData evolution;
				MasterCharacterEvolutionDataMap evolutions = master.Data.characters[source.characterId].evolutions;
				if (evolutions == null || !evolutions.TryGetValue(q.targetCharacterId, out evolution)) throw new Refusal("not_found", 404);
				List<string> materials = Materials(c.Account, q.materialUserCharacterIds, q.sourceUserCharacterId);
				var needed = new List<uint>(evolution.materials ?? new List<uint>());
				foreach (string id in materials)
					if (!needed.Remove(Character(c.Account, id).characterId)) throw new Refusal("material_invalid");
				if (needed.Count > 0) throw new Refusal("material_invalid");
				PayCoins(c.Account, evolution.coinsRequired);
				foreach (string id in materials) RemoveCharacter(c.Account, id);
				source.characterId = q.targetCharacterId;
				source.level = 1;
				source.experiencePoints = 0;
				UserData d = c.Account.Data;
				if (!d.characterCollection.ContainsKey(source.characterId)) d.characterCollection[source.characterId] = new UserCharacterCollectionData { createdAt = c.Now };
				return new UserCharactersEvolveResponse { score = d.score, party = d.party, deck = d.deck, partyIndex = d.partyIndex, characterCollection = d.characterCollection };
			});
			On<UserCharactersSellRequest, UserCharactersSellResponse>("characters/sell", (c, q) => {
				UserData d = c.Account.Data;
				List<string> sold = Materials(c.Account, q.materialUserCharacterIds, null);
				foreach (string id in sold)
					if (d.party.Contains(id)) throw new Refusal("character_protected");
				foreach (string id in sold)
				{
					d.score.coins = Math.Min(Common.maxCoins, d.score.coins + Proxy(c.Account, id).sellPrice);
					RemoveCharacter(c.Account, id);
				}
				return new UserCharactersSellResponse { score = d.score, party = d.party, deck = d.deck, partyIndex = d.partyIndex };
			});
			On<UserCharactersFavoriteSetRequest, UserCharactersFavoriteSetResponse>("characters/favorite", (c, q) => {
				if (q.userCharactersFavorites != null)
					foreach (KeyValuePair<string, bool> favorite in q.userCharactersFavorites) Character(c.Account, favorite.Key).isFavorite = favorite.Value;
				UserData d = c.Account.Data;
				return new UserCharactersFavoriteSetResponse { party = d.party, deck = d.deck, partyIndex = d.partyIndex };
			});

			On<GachaSpinRequest, GachaSpinResponse>("gachas/spin", Spin);
			On<HuntTrophyExchangeRequest, HuntTrophyExchangeResponse>("hunts/trophies/exchange", (c, q) => {
				MasterDungeonData dungeon;
				MasterHuntTrophyExchangeData exchange;
				if (!master.Data.dungeons.TryGetValue(q.dungeonId, out dungeon) || dungeon.hunt == null || !dungeon.hunt.trophyExchange.TryGetValue(q.trophyRewardId, out exchange))
					throw new Refusal("not_found", 404);
				UserData d = c.Account.Data;
				// One exchange a call: times carries how many the user has made already (HuntTrophyExchangeScreen).
				const uint times = 1;
				UserHuntTrophyExchangeHistoryData history;
				if (!d.huntTrophyExchangeHistory.TryGetValue(q.trophyRewardId, out history)) history = new UserHuntTrophyExchangeHistoryData();
				if (exchange.maxTimes > 0 && history.count + times > exchange.maxTimes) throw new Refusal("max_times_restriction");
				if (d.huntScore.trophies < exchange.count * times) throw new Refusal("trophies_insufficient");
				d.huntScore.trophies -= exchange.count * times;
				history.count += times;
				d.huntTrophyExchangeHistory[q.trophyRewardId] = history;
				var grants = new UserCharacterGrantDataMap();
				Give(c.Account, Reward(exchange.reward), grants, c.Now, times);
				return new HuntTrophyExchangeResponse { score = d.score, party = d.party, deck = d.deck, partyIndex = d.partyIndex, characterGrants = grants, tickets = d.tickets,
					characterCollection = d.characterCollection, huntScore = d.huntScore, trophyRewardHistory = d.huntTrophyExchangeHistory, huntDungeonId = q.dungeonId };
			});
		}

		Account.Quest Start(Context c, uint dungeonId, uint questId, string helperUserId, out UserBattleData[] battles)
		{
			Account a = c.Account;
			MasterDungeonData dungeon;
			MasterQuestData quest;
			if (!master.Data.dungeons.TryGetValue(dungeonId, out dungeon) || !dungeon.quests.TryGetValue(questId, out quest)) throw new Refusal("not_found", 404);
			var p = new Account.Quest { DungeonId = dungeonId, QuestId = questId, Experience = quest.experiencePointsReceived, Stones = quest.stonesReceived, Tickets = quest.ticketsReceived };
			MasterDungeonEventData current = null;
			if (dungeon.events != null)
				foreach (KeyValuePair<uint, MasterDungeonEventData> e in dungeon.events)
					if (e.Value.startDate <= c.Now && c.Now <= e.Value.endDate) { p.EventId = e.Key; current = e.Value; }
			uint needed = new QuestStartDetailInfo { quest = quest, dungeonEvent = current }.requiredStamina;
			uint stamina = Stamina(a, c.Now);
			if (stamina < needed) throw new Refusal("stamina_insufficient");
			SetStamina(a, stamina - needed, c.Now);
			battles = master.Battles(dungeonId, questId);
			foreach (UserBattleData battle in battles)
				foreach (UserBattleEnemyData enemy in battle.enemies)
				{
					p.Coins += enemy.coins;
					p.HuntPoints += enemy.huntPoint;
					if (enemy.characterGrant != null && enemy.characterGrant.characterId != 0) p.Drops.Add(enemy.characterGrant);
				}
			// What the win pays, as the dungeon's current event multiplies it.
			if (current != null)
			{
				p.Coins = Times(p.Coins, current.coinsDropMultiplier);
				p.Experience = Times(p.Experience, current.experiencePointsReceivedMultiplier);
				p.Stones = Times(p.Stones, current.stonesDropMultiplier);
				p.HuntPoints = Times(p.HuntPoints, current.huntPointDropMultiplier);
			}
			if (!string.IsNullOrEmpty(helperUserId)) p.FriendPoints = a.Friends.Contains(helperUserId) ? Common.isFriendPoints : Common.isNotFriendPoints;
			p.Helper = helperUserId;
			a.Playing = p;
			return p;
		}

		// An event's multiplier left out (0) leaves the amount as it is.
		static uint Times(uint amount, float multiplier)
		{
			return multiplier > 0 ? (uint)Math.Round(amount * multiplier) : amount;
		}

		void Continue(Account a, bool useTickets)
		{
			if (a.Playing == null) throw new Refusal("not_found", 404);
			if (useTickets) PayTickets(a, Common.continueTickets);
			else PayStones(a, Common.continuePrice);
		}

		Won Win(Context c, uint questId, List<uint> achieved)
		{
			Account a = c.Account;
			UserData d = a.Data;
			Account.Quest p = a.Playing;
			if (p == null || p.QuestId != questId) throw new Refusal("not_found", 404);
			a.Playing = null;
			MasterDungeonData dungeon = master.Data.dungeons[p.DungeonId];
			MasterQuestData quest = dungeon.quests[p.QuestId];
			var w = new Won { Profile = Copy(d.profile), Score = Copy(d.score), Hunt = Copy(d.huntScore), IsHunt = dungeon.hunt != null };
			d.score.coins = Math.Min(Common.maxCoins, d.score.coins + p.Coins);
			d.score.friendPoints = Math.Min(Common.maxFriendPoints, d.score.friendPoints + p.FriendPoints);
			d.stones.provision += p.Stones;
			d.tickets.amount += p.Tickets;
			d.profile.experiencePoints += p.Experience;
			while (d.profile.rank < master.Data.userRanks.Count && d.profile.experiencePoints >= RankOf(d.profile.rank).experiencePointsRequired)
			{
				d.profile.experiencePoints -= RankOf(d.profile.rank).experiencePointsRequired;
				d.profile.rank++;
				SetStamina(a, Math.Max(Stamina(a, c.Now), RankOf(d.profile.rank).maxStamina), c.Now);
			}
			foreach (UserBattleCharacterGrantData drop in p.Drops) AddCharacter(a, drop.characterId, drop.level, w.Grants, c.Now);
			// A player's leader that helped: its owner earns the points of a help (a friend's or another's).
			Account helper;
			if (p.Helper != null && byId.TryGetValue(p.Helper, out helper) && helper != a)
			{
				UserHelperRewardData r = helper.HelperReward ?? (helper.HelperReward = new UserHelperRewardData { friendPoints = Common.isFriendPoints, notFriendPoints = Common.isNotFriendPoints });
				bool friend = a.Friends.Contains(helper.UserId);
				if (friend) r.friendHelpCount++;
				else r.notFriendHelpCount++;
				r.grantPoints += friend ? r.friendPoints : r.notFriendPoints;
			}
			UserQuestParticipationData participation;
			w.First = !d.questParticipations.TryGetValue(questId, out participation) || !participation.isCleared;
			d.questParticipations[questId] = new UserQuestParticipationData { isCleared = true };

			var rewards = new List<KeyValuePair<uint, MasterRewardData>>();
			if (quest.completeAchievement != null) rewards.Add(new KeyValuePair<uint, MasterRewardData>(quest.completeAchievement.achievementId, quest.completeAchievement.reward));
			if (quest.conditionalAchievements != null)
				foreach (MasterQuestConditionalAchievementData x in quest.conditionalAchievements)
					if (achieved != null && achieved.Contains(x.achievementId)) rewards.Add(new KeyValuePair<uint, MasterRewardData>(x.achievementId, x.reward));
			if (dungeon.completeAchievement != null && dungeon.quests.Keys.All(id => d.questParticipations.ContainsKey(id)))
				rewards.Add(new KeyValuePair<uint, MasterRewardData>(dungeon.completeAchievement.achievementId, dungeon.completeAchievement.reward));
			foreach (KeyValuePair<uint, MasterRewardData> reward in rewards)
			{
				if (d.achievements.ContainsKey(reward.Key)) continue;
				d.achievements[reward.Key] = new UserAchievementData { createdAt = c.Now };
				w.Achieved[reward.Key] = new UserAchievementGrantData { isNew = true };
				if (reward.Value != null) w.MailId = Mail(a, Reward(reward.Value), "Achievement " + reward.Key, c.Now);
			}

			if (w.IsHunt)
			{
				uint before = d.huntScore.points;
				d.huntScore.points += p.HuntPoints;
				d.huntDungeonId = p.DungeonId;
				foreach (KeyValuePair<uint, MasterHuntPointRewardData> x in dungeon.hunt.huntReward)
					if (before < x.Value.points && x.Value.points <= d.huntScore.points)
					{
						w.HuntRewards.Add(x.Key);
						Mail(a, Reward(x.Value.reward), "Hunt reward " + x.Key, c.Now);
					}
			}
			return w;
		}

		GachaSpinResponse Spin(Context c, GachaSpinRequest q)
		{
			Account a = c.Account;
			UserData d = a.Data;
			MasterGachaData gacha;
			if (!master.Data.gachas.TryGetValue(q.gachaId, out gacha) || gacha.characters == null || gacha.characters.Count == 0) throw new Refusal("not_found", 404);
			uint times = Math.Max(q.times, 1);
			if (d.deck.Count + times + q.freeBonus > d.profile.maxCharacters) throw new Refusal("characters_limit");
			UserGachaHistoryData history;
			if (!d.gachaHistory.TryGetValue(q.gachaId, out history)) history = new UserGachaHistoryData { firstSpinAt = c.Now };
			if (gacha.IsStepUpGacha)
			{
				UserParticipationGacha entry = d.participationGacha.FirstOrDefault(x => x.gachaId == q.gachaId);
				if (entry == null) d.participationGacha.Add(entry = new UserParticipationGacha { gachaId = q.gachaId, nextStep = 1 });
				uint step = entry.nextStep - 1;
				if (step >= gacha.stepupInfo.details.Length) throw new Refusal("max_times_restriction");
				PayStones(a, gacha.stepupInfo.details[step].value.price);
				entry.nextStep = step + 2;
				entry.applied = step + 1 >= gacha.stepupInfo.details.Length;
				history.stepUpCount = step + 1;
			}
			else if (gacha.IsFriendGacha)
			{
				if (d.score.friendPoints < gacha.price * times) throw new Refusal("friend_points_insufficient");
				d.score.friendPoints -= gacha.price * times;
			}
			else if (!(gacha.isFirstFree && history.lastSpinAt == 0 && times == 1))
			{
				if (q.useTickets) PayTickets(a, gacha.tickets * times);
				else PayStones(a, gacha.price * times);
			}
			history.lastSpinAt = c.Now;
			d.gachaHistory[q.gachaId] = history;
			var grants = new UserCharacterGrantDataMap();
			uint total = gacha.characters[gacha.characters.Count - 1].cumulativeWeight;
			for (uint i = 0; i < times + q.freeBonus; i++)
			{
				uint roll = (uint)random.Next((int)Math.Max(total, 1));
				MasterGachaCharacterData drawn = gacha.characters.FirstOrDefault(x => roll < x.cumulativeWeight) ?? gacha.characters[0];
				AddCharacter(a, drawn.characterId, drawn.level, grants, c.Now);
			}
			return new GachaSpinResponse { stones = d.stones, score = d.score, party = d.party, deck = d.deck, characterGrants = grants, gachaHistory = d.gachaHistory,
				tickets = d.tickets, dekaCoins = d.dekaCoins, partyIndex = d.partyIndex, characterCollection = d.characterCollection, participationGacha = d.participationGacha };
		}

		// The user's own characters, other than the one they go into; a favourite one is kept.
		List<string> Materials(Account a, List<string> ids, string target)
		{
			if (ids == null || ids.Count == 0 || ids.Distinct().Count() != ids.Count || ids.Contains(target)) throw new Refusal("material_invalid");
			foreach (string id in ids)
				if (Character(a, id).isFavorite) throw new Refusal("character_protected");
			return ids;
		}

		// The game's own view of a user's character, at its level (its prices and experience as the screens show them).
		UserCharacterProxy Proxy(Account a, string id)
		{
			return new UserCharacterProxy(id, a.Data.deck, master.Data);
		}

		// Experience counts within the level; each level needs its growth entry (UserCharacterProxy reads it so).
		void LevelUp(UserCharacterData c, MasterCharacterData kind, uint experience)
		{
			uint[] growth = master.Data.characterGrowthTypes[kind.characterGrowthTypeId];
			MasterCharacterParamTypeData[] levels = master.Data.characterParamTypes[kind.characterParamTypeId];
			uint max = growth == null || levels == null ? 1 : Math.Min(kind.maxLevel, (uint)Math.Min(growth.Length, levels.Length));
			c.experiencePoints += experience;
			while (c.level < max && c.experiencePoints >= growth[c.level - 1])
			{
				c.experiencePoints -= growth[c.level - 1];
				c.level++;
			}
			if (c.level >= max) c.experiencePoints = 0;
		}

		T Copy<T>(T value)
		{
			using (var stream = new MemoryStream())
			{
				serializer.Serialize(stream, value);
				stream.Position = 0;
				return (T)serializer.Deserialize(stream, null, typeof(T));
			}
		}
	}
}
