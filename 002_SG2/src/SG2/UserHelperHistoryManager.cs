/*
 * Keeps an encrypted, persistent count of how often each helper or friend has helped, keyed by
 * user id. Initialize must run first; it opens the store and creates an empty map when none
 * exists. AddHelperCount counts only users currently valid in the player's helpers or friends
 * lists, and RefreshData resets a count to zero once that user's profile shows a newer last access
 * time, then drops entries older than seven days. IsNeedRefresh compares the update times of the
 * helpers and friends values against those seen at the last refresh.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SG2
{
	public class UserHelperHistoryDataManager : DataManager<UserHelperHistoryDataMap>
	{
		public UserHelperHistoryDataManager(AESCrypt crypt) {
			string path = BuildPathToDatabase("k7x6izbuidgtaf9f");
			_database =  new SecureProtoBufDatabase<UserHelperHistoryDataMap>("UserHelperHistory", path, crypt);
		}
	}

	public class UserHelperHistoryManager : MonoBehaviourBase
	{
		/// <summary>
		/// Seven days in seconds (604800); entries whose age reaches this are removed.
		/// </summary>
		protected const long _removeLimitUnixtime = 24*60*60*7;

		protected UserHelperHistoryDataManager _database = null;
		
		/// <summary>
		/// Update times seen at the last RefreshData; both are 0 after Initialize, so the first
		/// check asks for a refresh whenever either value has a nonzero update time.
		/// </summary>
		protected uint _helperLastUpdateTime = 0;
		protected uint _friendsLastUpdateTime = 0;

		public UserHelperHistoryManager()
		{

		}
		
		public void Initialize(AESCrypt crypt)
		{
			_database = new UserHelperHistoryDataManager(crypt);
			if (_database.Data == null)
			{
				CreateDatabase();
			}
			
			_helperLastUpdateTime = 0;
			_friendsLastUpdateTime = 0;
		}

		public bool IsNeedRefresh()
		{
			bool isNeedRefresh = false;
			
			uint helperLastUpdateTime = SG2Instance.User.Data.GetValueUpdateTime("helpers");
			uint friendsLastUpdateTime = SG2Instance.User.Data.GetValueUpdateTime("friends");

			if (_helperLastUpdateTime < helperLastUpdateTime
			    || _friendsLastUpdateTime < friendsLastUpdateTime)
			{
				isNeedRefresh = true;
			}

			return isNeedRefresh;
		}

		public void RefreshData()
		{
			bool isModified = false;
			
			var userPublicProfileDataMap = GetValidUserPublicProfileDataMap();
			foreach (var userPublicProfileData in userPublicProfileDataMap)
			{
				if (_database.Data.ContainsKey(userPublicProfileData.Key))
				{
					var userHelperHistoryData = _database.Data[userPublicProfileData.Key];
					// A newer access time starts a new counting period, so the count goes back to
					// 0. Profiles with no history entry are not added here.
					if (userHelperHistoryData.lastAccessAt < userPublicProfileData.Value.lastAccessAt)
					{
						userHelperHistoryData.helpCount = 0;
						userHelperHistoryData.lastAccessAt = userPublicProfileData.Value.lastAccessAt;
						
						isModified = true;
					}
				}
			}
			
			RemoveOldData();

			// Only count resets trigger a save; entries removed by RemoveOldData alone stay
			// changed only in memory until a later Flush.
			if (isModified)
			{
				Flush();
			}

			// Recording these times makes IsNeedRefresh return false until the helpers or friends
			// value is updated again.
			_helperLastUpdateTime = SG2Instance.User.Data.GetValueUpdateTime("helpers");
			_friendsLastUpdateTime = SG2Instance.User.Data.GetValueUpdateTime("friends");
		}
		
		public uint GetHelpCount(string userId)
		{
			uint helpCount = 0;
			
			if (_database.Data.ContainsKey(userId))
			{
				helpCount = _database.Data[userId].helpCount;
			}
			
			return helpCount;
		}
		
		public void AddHelperCount(string userId)
		{
			var user = GetValidUserPublicProfileData(userId);
			if (user != null)
			{
				if (_database.Data.ContainsKey(userId))
				{
					var userHelperHistoryData = _database.Data[userId];
					++userHelperHistoryData.helpCount;
				}
				else
				{
					var userHelperHistoryData = new UserHelperHistoryData();
					userHelperHistoryData.userId = userId;
					userHelperHistoryData.helpCount = 1;
					// A new entry takes the profile's current access time, so RefreshData resets
					// it only after that user's access time moves forward.
					userHelperHistoryData.lastAccessAt = user.lastAccessAt;
					
					_database.Data.Add(userHelperHistoryData.userId, userHelperHistoryData);
				}
				
				// Each increment is saved at once; unknown or invalid users change nothing.
				Flush();
			}
		}
		
		protected void CreateDatabase()
		{
			_database.Data = new UserHelperHistoryDataMap();
		}

		protected void RemoveOldData()
		{
			var removeKeyList = new List<string>();

			var nowTime = TimeUtils.SecondsSinceEpoch();
			foreach (var data in _database.Data)
			{
				// Only a negative difference counts as age; zero or positive leaves the age at 0
				// and the entry is kept. An age of 604800 reaches the limit and is removed, while
				// 604799 stays.
				var diffTime = SG2Instance.Client.RemoteTimeRelative(data.Value.lastAccessAt, nowTime);
				uint uintDiffTime = 0;
				if (diffTime < 0)
				{
					uintDiffTime = TimeUtils.LongToUint(-diffTime);
				}

				if (uintDiffTime < _removeLimitUnixtime)
				{
					continue;
				}
				
				removeKeyList.Add(data.Key);
			}
			
			// Keys are removed after the scan so the map is not changed while it is being
			// enumerated.
			foreach (var removeKey in removeKeyList)
			{
				_database.Data.Remove(removeKey);
			}
		}

		protected UserPublicProfileData GetValidUserPublicProfileData(string userId)
		{
			UserPublicProfileData userPublicProfileData = null;

			if (string.IsNullOrEmpty(userId))
			{
				return null;
			}

			if (SG2Instance.User.Data.helpers != null)
			{
				var data = SG2Instance.User.Data.helpers[userId];
				if (data != null
				    && data.IsValid)
				{
					// Of the helper and friend entries for the id, the valid one with the later
					// lastAccessAt wins; on a tie the helper entry is kept because a friend
					// replaces it only when strictly newer.
					if (userPublicProfileData == null
					    || userPublicProfileData.lastAccessAt < data.lastAccessAt)
					{
						userPublicProfileData = data;
					}
				}
			}
			
			if (SG2Instance.User.Data.friends != null)
			{
				var data = SG2Instance.User.Data.friends[userId];
				if (data != null
				    && data.IsValid)
				{
					if (userPublicProfileData == null
					    || userPublicProfileData.lastAccessAt < data.lastAccessAt)
					{
						userPublicProfileData = data;
					}
				}
			}
			
			return userPublicProfileData;
		}

		/// <summary>
		/// Applies the same helper-or-friend choice to every id at once: helpers go in first, and a
		/// friend entry replaces one only when its lastAccessAt is later; null or invalid profiles
		/// are skipped.
		/// </summary>
		protected UserPublicProfileDataMap GetValidUserPublicProfileDataMap()
		{
			UserPublicProfileDataMap userPublicProfileDataMap = new UserPublicProfileDataMap();

			UserPublicProfileDataMap helperDataMap = SG2Instance.User.Data.helpers;
			if (helperDataMap != null)
			{
				foreach (var data in helperDataMap)
				{
					if (data.Value == null
					    || data.Value.IsValid == false)
					{
						continue;
					}
					
					if (userPublicProfileDataMap.ContainsKey(data.Key) == false)
					{
						userPublicProfileDataMap.Add(data.Key, data.Value);
					}
					else
					{
						if (userPublicProfileDataMap[data.Key].lastAccessAt < data.Value.lastAccessAt)
						{
							userPublicProfileDataMap[data.Key] = data.Value;
						}
					}
				}
			}
			
			
			UserPublicProfileDataMap friendDataMap = SG2Instance.User.Data.friends;
			if (friendDataMap != null)
			{
				foreach (var data in friendDataMap)
				{
					if (data.Value == null
					    || data.Value.IsValid == false)
					{
						continue;
					}
					
					if (userPublicProfileDataMap.ContainsKey(data.Key) == false)
					{
						userPublicProfileDataMap.Add(data.Key, data.Value);
					}
					else
					{
						if (userPublicProfileDataMap[data.Key].lastAccessAt < data.Value.lastAccessAt)
						{
							userPublicProfileDataMap[data.Key] = data.Value;
						}
					}
				}
			}

			return userPublicProfileDataMap;
		}

		protected void Flush()
		{
			_database.Save(true);
		}
	}
}
