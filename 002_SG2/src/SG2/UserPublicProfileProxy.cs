/*
 * Turns a map of user ids to public profile data into a capped list of proxies, either in map
 * order or as a random sample. It also wraps a single profile with derived values such as time
 * since last access, a leader proxy and friend status. The list is built once, on the first read
 * of All, from _data, _max and _randomize, which the empty constructor leaves for subclasses to
 * set.
 */
using System.Collections.Generic;

namespace SG2
{
	public abstract class UserPublicProfileListProxy
	{
		protected IUserPublicProfileDataMap _data;
		protected int _max;
		protected bool _randomize;
		protected List<UserPublicProfileProxy> _proxies;

		protected UserPublicProfileListProxy()
		{
		}

		public int Max
		{
			get { return _max; }
		}

		public List<UserPublicProfileProxy> All
		{
			get
			{
				if (_proxies == null)
				{
					BuildProxies();
				}
				return _proxies;
			}
		}

		protected virtual void BuildProxies()
		{
			// The cap is the smaller of the map size and _max, so 10 entries with _max 3 gives 3.
			int count = _data.Count > _max ? _max : _data.Count;
			
			_proxies = new List<UserPublicProfileProxy>(count);
			
			if (_randomize)
			{
				BuildRandomized(count);
			}
			else
			{
				BuildNonRandomized(count);
			}
		}
		
		protected virtual void BuildRandomized(int count)
		{
			int i = 0;
			
			/// Creates an array from _data
			string[] userIds = new string[_data.Count];
			
			foreach (KeyValuePair<string, UserPublicProfileData> iter in _data)
			{
				if (iter.Value == null || !iter.Value.IsValid)
				{
					continue;
				}

				userIds[i++] = iter.Key;
			}
			
			/// Shuffles the array with shuffle and boundary
			Shuffle(userIds, count);
			
			/// Creates proxies from the latter part of userIds
			int len = userIds.Length;
			// Shuffle put its random picks in the last count slots, so these are the ones taken:
			// with len 5 and count 2 that is indices 3 and 4.
			i = len - count;
			while (i >= 0 && i < len)
			{
				string userId = userIds[i];
				_proxies.Add(new UserPublicProfileProxy(userId, _data[userId]));
				++i;
			}
		}
		
		protected void BuildNonRandomized(int count)
		{
			int i = 0;
			
			foreach (KeyValuePair<string, UserPublicProfileData> iter in _data)
			{
				if (iter.Value == null || !iter.Value.IsValid)
				{
					continue;
				}

				// The counter rises only for valid entries, so with count 2 the third valid entry
				// breaks the loop.
				if (i++ >= count)
				{
					break;
				}
				
				_proxies.Add(new UserPublicProfileProxy(iter.Key, iter.Value));
			}
		}

		protected void Shuffle(string[] list, int max)
		{
			string temp;
			int rnd;
			
			int len = list.Length;
			int i = 0;
			
			// A partial Fisher–Yates shuffle from the tail: each pass swaps a random slot from 0
			// to len into slot len, because Range excludes its upper bound. With 5 items and max
			// 2, slot 4 and then slot 3 get random picks.
			while (i < max && len > 1)
			{
				++i; /// Limits the iteration countup to max
				--len;
				
				/// get random from head to right
				rnd = UnityEngine.Random.Range(0, len + 1);
				
				/// swap
				temp = list[rnd];
				list[rnd] = list[len];
				list[len] = temp;
			}
		}
	}
	
	public class UserPublicProfileProxy : IUserPublicProfileData
	{
		protected UserCharacterProxy _leaderProxy;
		protected UserPublicProfileData _data;
		protected string _userId;

		public UserPublicProfileProxy(string userId, UserPublicProfileData data)
		{
			_userId = userId;
			_data = data;
		}

		public string nickName { get { return _data.nickName; } }
		public uint rank { get { return _data.rank; } }
		public uint experiencePoints { get { return _data.experiencePoints; } }
		public uint lastAccessAt { get { return _data.lastAccessAt; } }

		public bool IsValid
		{
			get
			{
				bool isValid = true;
				return _data != null && _data.IsValid == isValid;
			}
		}

		public TimeUtils.RelativeTime LastAccessAtRelative
		{
			get
			{
				// Only a negative result counts as time already past; a zero or positive result
				// gives a remaining time of 0.
				long remoteTime = SG2Instance.Client.RemoteTimeRelative(this.lastAccessAt);

				uint remainingTime = 0;
				
				/// Number of seconds elapsed since the last login
				if (remoteTime < 0)
				{
					remainingTime = TimeUtils.LongToUint(-remoteTime);
				}

				return TimeUtils.RelativeTimeFromNow(remainingTime);
			}
		}

		public UserPublicLeaderData leader
		{ get { return _data.leader; } }

		public UserCharacterProxy Leader
		{
			get
			{
				// Built once on first access; with no leader data the getter returns null and
				// checks again next time.
				if (_leaderProxy == null && _data.leader != null)
				{
					_leaderProxy = new UserCharacterProxy(_data.leader, null);
				}
				return _leaderProxy;
			}
		}

		public virtual bool IsFriend
		{
			get
			{
				if (string.IsNullOrEmpty(_userId))
				{
					return false;
				}

				// Looks up the user id in the current user's friends map; an empty id, missing
				// user data or a missing map all count as not a friend.
				UserData data = SG2Instance.User.Data;
				if (data != null)
				{
					if (data.friends != null &&
					    data.friends.ContainsKey(_userId))
					{
						return true;					    
					}
				}
				
				return false;
			}
		}
		
		public virtual bool IsNpc 
		{ 
			get 
			{ 
				return false; 
			}
		}

		public UserPublicProfileData Data { get { return _data; } }
		public string userId { get { return _userId; } }
	}
}
