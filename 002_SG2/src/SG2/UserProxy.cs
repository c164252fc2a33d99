/*
 * Exposes the signed-in user's data and the master data through read-only properties and rank
 * helpers. The constructor captures the client, the user data and the master data once, and picks
 * the rank parameters from the rank at that moment. IsOld shows when the global user data has
 * since been replaced, so a new proxy reflects the new rank. Most getters return 0 or null when a
 * data section is missing. Stamina and StaminaFullTimeRemaining project regeneration from the
 * server's last stamina value and timestamp, using secsPerStaminaUp, and cache each result in the
 * public fields for the current second.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SG2
{
	public class UserProxy : IMasterUserRankData, IUserRegistryData, IUserProfileData, IUserStaminaData, IUserScoreData, IUserStoneData
	{
		/// <summary>
		/// Per-second caches: when the current remote time equals the stored At value, Stamina or
		/// StaminaFullTimeRemaining returns the cached value without recomputing.
		/// </summary>
		public uint _lastUpdatedStaminaAt = 0;
		public uint _lastUpdatedStamina = 0;
		public uint _lastUpdatedStaminaFullAt = 0;
		public uint _lastUpdatedStaminaFull = 0;

		protected Client _client;
		protected IUserData _data;
		protected IMasterData _master;
		protected IMasterUserRankData _rankParams;


		public UserProxy()
		{
			_client = SG2Instance.Client;
			_data = SG2Instance.User.Data;
			_master = SG2Instance.Master.Data;
			// The rank parameters are fixed at construction; with no userRanks table they are
			// null, IsValid reports false, and the rank-derived getters below read them without a
			// check.
			_rankParams = GetParamsForRank (this.rank);
		}

		public string userId
		{ get { return (_data == null || _data.registry == null) ? null : _data.registry.userId; } }
		public string inviteId
		{ get { return (_data == null || _data.registry == null) ? null : _data.registry.inviteId; } }
		public uint registeredAt
		{ get { return (_data == null || _data.registry == null) ? 0 : _data.registry.registeredAt; } }
		public string asId
		{ get { return (_data == null || _data.registry == null) ? null : _data.registry.asId; } }
		public string accessToken
		{ get { return (_data == null || _data.registry == null) ? null : _data.registry.accessToken; } }
		public uint accessTokenExpiresAt
		{ get { return (_data == null || _data.registry == null) ? 0 : _data.registry.accessTokenExpiresAt; } }
		public uint status
		{ get { return (_data == null || _data.profile == null) ? 0 : _data.profile.status; } }
		public string nickName
		{ get { return (_data == null || _data.profile == null) ? null : _data.profile.nickName; } }
		public uint rank
		{ get { return (_data == null || _data.profile == null) ? 0 : _data.profile.rank; } }
		public uint experiencePoints
		{ get { return (_data == null || _data.profile == null) ? 0 : _data.profile.experiencePoints; } }
		public uint maxCharacters
		{ get { return (_data == null || _data.profile == null) ? 0 : _data.profile.maxCharacters; } }
		public uint lastAccessAt
		{ get { return (_data == null || _data.profile == null) ? 0 : _data.profile.lastAccessAt; } }
		public string dekaId
		{ get { return (_data == null || _data.profile == null) ? null : _data.profile.dekaId; } }
		public bool isInviteInputAvailable
		{ get { return _data.isInviteInputAvailable; } }
		
		public uint lastUpdatedStamina
		{ get { return (_data == null || _data.stamina == null) ? 0 : _data.stamina.lastUpdatedStamina; } }
		public uint lastUpdatedStaminaAt
		{ get { return (_data == null || _data.stamina == null) ? 0 : _data.stamina.lastUpdatedStaminaAt; } }
		public uint coins
		{ get { return (_data == null || _data.score == null) ? 0 : _data.score.coins; } }
		public uint friendPoints
		{ get { return (_data == null || _data.score == null) ? 0 : _data.score.friendPoints; } }
		public uint experiencePointsRequired
		{ get { return _rankParams.experiencePointsRequired; } }

		public uint maxFriends
		{ get { return _rankParams.maxFriends; } }
		public uint maxStamina
		{ get { return _rankParams.maxStamina; } }
		public uint maxPartyCost
		{ get { return _rankParams.maxPartyCost; } }

		public uint purchase
		{ get { return (_data == null || _data.stones == null) ? 0 : _data.stones.purchase; } }
		public uint provision
		{ get { return (_data == null || _data.stones == null) ? 0 : _data.stones.provision; } }

		/// <summary>
		/// Ranks are 1-based, so with 50 rank entries a rank of 50 or more counts as the maximum.
		/// </summary>
		public bool IsMaxRank
		{ get { return rank >= _master.userRanks.Count; } }
		/// <summary>
		/// A reference comparison: true once the global user data object has been swapped for a new
		/// one.
		/// </summary>
		public bool IsOld
		{ get { return _data != SG2Instance.User.Data; } }
		public bool IsValid
		{ get { return _client != null && _data != null && _master != null && _rankParams != null; } }

		public uint Stamina
		{
			get
			{
				uint currentTime = TimeUtils.LongToUint(_client.CurrentRemoteTime);
				uint secsPerTick = _master.commonDefinitions.secsPerStaminaUp;

				// A zero interval means no regeneration is defined, so stamina is reported as
				// full.
				if (secsPerTick == 0)
				{
					return maxStamina;
				}

				if (currentTime != _lastUpdatedStaminaAt)
				{
					// When the clock is behind the server's recorded time, the stored value is
					// returned as it is and nothing is cached.
					if (currentTime < lastUpdatedStaminaAt)
					{
						return lastUpdatedStamina;
					}

					// Stamina already above the maximum is kept unchanged rather than clamped or
					// regenerated.
					if (lastUpdatedStamina > maxStamina)
					{
						_lastUpdatedStamina = lastUpdatedStamina;
					}
					else
					{
						// Example: 10 stamina recorded at 1000, 300 seconds per point, now 1750
						// gives 750/300 = 2 ticks and 12 stamina, capped at maxStamina.
						uint ticks = (currentTime - lastUpdatedStaminaAt) / secsPerTick;
						uint tempStamina = lastUpdatedStamina + ticks;
						
						if (tempStamina <= 0)
						{
							tempStamina = 0;
						}
						else if (tempStamina > maxStamina)
						{
							tempStamina = maxStamina;
						}
						
						_lastUpdatedStamina = tempStamina;
					}

					_lastUpdatedStaminaAt = currentTime;
				}

				return _lastUpdatedStamina;
			}
		}

		public uint StaminaFullTimeRemaining
		{
			get
			{
				uint currentTime = TimeUtils.LongToUint(_client.CurrentRemoteTime);
				uint secsPerTick = _master.commonDefinitions.secsPerStaminaUp;
				
				if (secsPerTick == 0)
				{
					return 0;
				}

				if (currentTime != _lastUpdatedStaminaFullAt)
				{
					if (currentTime < lastUpdatedStaminaAt)
					{
						// Before the recorded time, the full deficit is charged at whole
						// intervals.
						return lastUpdatedStamina >= maxStamina ? 0 : (maxStamina - lastUpdatedStamina) * secsPerTick;
					}

					uint ticks = (currentTime - lastUpdatedStaminaAt) / secsPerTick;
					uint tempStamina = lastUpdatedStamina + ticks;
					
					if (tempStamina >= maxStamina)
					{
						_lastUpdatedStaminaFull = 0;
					}
					else
					{
						// Counts the remaining time "this tick" first
						_lastUpdatedStaminaFull = secsPerTick - (currentTime - lastUpdatedStaminaAt) % secsPerTick;
						
						// Then, counts the remaining time "after", if any
						if (maxStamina > tempStamina + 1)
						{
							// Continuing the example: (15 - 12 - 1) * 300 = 600, so the total is
							// 750, which matches full stamina at 1500 seconds elapsed.
							_lastUpdatedStaminaFull = _lastUpdatedStaminaFull + (maxStamina - tempStamina - 1) * secsPerTick;
						}
					}

					_lastUpdatedStaminaFullAt = currentTime;
				}

				return _lastUpdatedStaminaFull;
			}
		}

		/// <summary>
		/// Returns 0 with a warning when the cumulative login section is missing.
		/// </summary>
		public uint GetCumulativeLoginNotificationNextCount()
		{
			if (_data == null || _data.cumulativeLogin == null)
			{
				Dbg.Warning ("cumulativeLogin data is null.");
				return 0;
			}

			return _data.cumulativeLogin.nextCount;
		}

		public uint GetCumulativeLoginNotificationRemainSeconds()
		{
			if (_data == null || _data.cumulativeLogin == null)
			{
				Dbg.Warning ("cumulativeLogin data is null.");
				return 0;
			}

			uint nextLoginTime = _data.cumulativeLogin.nextLoginAt;
			uint currentTime = SG2Instance.Client.CurrentRemoteTime;

			// Zero is returned when nextLoginAt is unset (0) or already reached, so callers never
			// get a wrapped unsigned value.
			if (nextLoginTime > 0 && nextLoginTime > currentTime)
			{
				return nextLoginTime - currentTime;
			}

			return 0;
		}

		/// <summary>
		/// Maps a 1-based rank to its table entry and clamps at both ends; with 3 entries, rank 0
		/// reads index 0, rank 2 reads index 1, and rank 5 reads index 2.
		/// </summary>
		protected IMasterUserRankData GetParamsForRank(uint rank)
		{
			if (_master.userRanks == null)
			{
				return null;
			}
			else if (rank < 1)
			{
				return _master.userRanks [0];
			}
			else if (rank >= _master.userRanks.Count)
			{
				return _master.userRanks [_master.userRanks.Count - 1];
			}
			
			return _master.userRanks [(int)rank - 1];
		}

		/// <summary>
		/// These per-rank helpers use the same clamping and return 0 only when there is no rank
		/// table.
		/// </summary>
		public uint GetExperiencePointsRequiredForRank(uint rank)
		{
			IMasterUserRankData param = GetParamsForRank (rank);
			return param == null ? 0 : param.experiencePointsRequired;
		}

		public uint GetMaxStaminaForRank(uint rank)
		{
			IMasterUserRankData param = GetParamsForRank (rank);
			return param == null ? 0 : param.maxStamina;
		}
		
		public uint GetMaxPartyCostForRank(uint rank)
		{
			IMasterUserRankData param = GetParamsForRank (rank);
			return param == null ? 0 : param.maxPartyCost;
		}

		public uint GetMaxFriendsForRank(uint rank)
		{
			IMasterUserRankData param = GetParamsForRank (rank);
			return param == null ? 0 : param.maxFriends;
		}
		
		public UserGachaHistoryData GetGachaHistoryData(uint gachaId)
		{
			// A missing section or an absent id gives null instead of an indexer exception.
			return (_data == null || _data.gachaHistory == null || !_data.gachaHistory.ContainsKey(gachaId)) ? null : _data.gachaHistory[gachaId];
		}
		
		public UserHuntTrophyExchangeHistoryData GetHuntTrophyExchangeHistoryData(uint rewardId)
		{
			return (_data == null || _data.huntTrophyExchangeHistory == null || !_data.huntTrophyExchangeHistory.ContainsKey(rewardId)) ? null : _data.huntTrophyExchangeHistory[rewardId];
		}

		public uint HuntDungeonId
		{ get { return _data.huntDungeonId; } }

		public uint GetHuntPoint(uint huntDungeonId)
		{
			// Points are reported only for the dungeon currently stored in huntDungeonId; any
			// other id gives 0.
			if (_data == null || _data.huntScore == null || _data.huntDungeonId != huntDungeonId)
			{
				return 0;
			}
			return _data.huntScore.points;
		}

		public uint GetHuntTrophies(uint huntDungeonId)
		{
			if (_data == null || _data.huntScore == null || _data.huntDungeonId != huntDungeonId)
			{
				return 0;
			}
			return _data.huntScore.trophies;
		}
		
		public UserTicketData GetTicketData()
		{
			return (_data == null || _data.tickets == null) ? null : _data.tickets;
		}
		
		public uint GetTicketAmount()
		{
			IUserTicketData ticketData = GetTicketData();
			return ticketData == null ? 0 : ticketData.amount;
		}
		
		public bool IsTicketExpired
		{
			get
			{
				bool ret = false;
				UserTicketData ticketData = GetTicketData();
				if (ticketData != null && ticketData.expirations != null)
				{
					uint currentTime = SG2Instance.Client.CurrentRemoteTime;
					// The keys are compared with the current time as expiry timestamps and the
					// values are not read; the first key earlier than now ends the scan.
					foreach (KeyValuePair<uint, uint> iter in ticketData.expirations)
					{
						if (iter.Key < currentTime)
						{ // 期限切れ
							ret = true;
							break;
						}
					}
				}
				return ret;
			}
		}

		/// <summary>
		/// Total stones held, both purchased and provided.
		/// </summary>
		public uint GetDeviceCurrencyAmount()
		{
			return purchase + provision;
		}
	}
}
