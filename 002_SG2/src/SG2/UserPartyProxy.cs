using System.Collections.Generic;

namespace SG2
{
	/// <summary>
	/// The parties as proxies. The party data is one flat list of userCharacterIds, PartySize
	/// slots per party, so slot s of party p is entry p * PartySize + s; slot 0 is the leader. An
	/// empty id, or one missing from the deck, is an empty slot (null).
	/// </summary>
	public class UserPartyProxy
	{
		protected List<List<UserCharacterProxy>> _parties;
		protected List<UserCharacterProxy> _all;
		protected uint _currentPartyIndex;
		protected int _partySize;

		public UserPartyProxy() : this((int)UserPartyData.SIZE)
		{
		}

		/// <summary>
		/// The current user's parties; at least as many as the master data allows.
		/// </summary>
		public UserPartyProxy(int partySize)
		{
			UserData userData = SG2Instance.User.Data;
			int maxParties = 0;
			MasterData masterData = SG2Instance.Master.Data;
			if (masterData != null && masterData.commonDefinitions != null)
			{
				maxParties = (int)masterData.commonDefinitions.maxParties;
			}
			this.Build(userData.party, userData.deck, userData.partyIndex, partySize, maxParties, null);
		}

		public UserPartyProxy(UserPartyData party, IUserDeckData deck, uint partyIndex, IMasterData masterData)
			: this(party, deck, partyIndex, (int)UserPartyData.SIZE, masterData)
		{
		}

		/// <summary>
		/// Parties saved with a quest (its own deck and master data), e.g. 5 slots in multiplay.
		/// </summary>
		public UserPartyProxy(UserPartyData party, IUserDeckData deck, uint partyIndex, int partySize, IMasterData masterData)
		{
			this.Build(party, deck, partyIndex, partySize, 0, masterData);
		}

		protected void Build(UserPartyData party, IUserDeckData deck, uint partyIndex, int partySize, int minParties, IMasterData masterData)
		{
			this._partySize = partySize;
			this._currentPartyIndex = partyIndex;

			int count = (party != null) ? party.Count : 0;
			// The last party may be cut short in the data; its missing slots are empty.
			int maxParties = (count + partySize - 1) / partySize;
			if (maxParties < minParties)
			{
				maxParties = minParties;
			}

			this._parties = new List<List<UserCharacterProxy>>(maxParties);
			this._all = new List<UserCharacterProxy>(maxParties * partySize);
			for (int i = 0; i < maxParties; i++)
			{
				List<UserCharacterProxy> members = new List<UserCharacterProxy>(partySize);
				for (int j = 0; j < partySize; j++)
				{
					int index = i * partySize + j;
					string userCharacterId = (index < count) ? party[index] : null;
					UserCharacterProxy proxy = null;
					if (!string.IsNullOrEmpty(userCharacterId) && deck != null && deck.ContainsKey(userCharacterId))
					{
						proxy = new UserCharacterProxy(userCharacterId, deck, masterData);
					}
					members.Add(proxy);
					this._all.Add(proxy);
				}
				this._parties.Add(members);
			}
		}

		public int MaxParties
		{
			get
			{
				return this._parties.Count;
			}
		}

		public int PartySize
		{
			get
			{
				return this._partySize;
			}
		}

		public uint CurrentPartyIndex
		{
			get
			{
				return this._currentPartyIndex;
			}
		}

		public IList<List<UserCharacterProxy>> Parties
		{
			get
			{
				return this._parties;
			}
		}

		/// <summary>
		/// Every slot of every party in data order, empty slots included.
		/// </summary>
		public IList<UserCharacterProxy> All
		{
			get
			{
				return this._all;
			}
		}

		/// <summary>
		/// A new list each time, so the caller may add to it (e.g. the helper).
		/// </summary>
		public IList<UserCharacterProxy> CurrentParty
		{
			get
			{
				return new List<UserCharacterProxy>(this.GetParty((int)this._currentPartyIndex));
			}
		}

		/// <summary>
		/// The members of the current party without its empty slots.
		/// </summary>
		public IList<UserCharacterProxy> CurrentPartyAllValid
		{
			get
			{
				List<UserCharacterProxy> result = new List<UserCharacterProxy>(this._partySize);
				foreach (UserCharacterProxy proxy in this.GetParty((int)this._currentPartyIndex))
				{
					if (proxy != null)
					{
						result.Add(proxy);
					}
				}
				return result;
			}
		}

		public List<UserCharacterProxy> GetParty(int partyIndex)
		{
			return this._parties[partyIndex];
		}

		public UserCharacterProxy GetLeaderUserCharacterFromPartyIndex(int partyIndex)
		{
			return this.GetParty(partyIndex)[0];
		}

		public UserCharacterProxy GetLeaderUserCharacterFromCurrentParty()
		{
			return this.GetLeaderUserCharacterFromPartyIndex((int)this._currentPartyIndex);
		}

		/// <summary>
		/// The slot (0 is the leader) of the character in that party, or -1.
		/// </summary>
		public int GetIndexByUserCharacterIdFromPartyIndex(int partyIndex, string userCharacterId)
		{
			return IndexOf(this.GetParty(partyIndex), userCharacterId);
		}

		/// <summary>
		/// The first position of the character in All, or -1 when it is in no party.
		/// </summary>
		public int GetIndexByUserCharacterIdFromAll(string userCharacterId)
		{
			return IndexOf(this._all, userCharacterId);
		}

		public UserCharacterProxy GetByUserCharacterIdFromAll(string userCharacterId)
		{
			int index = this.GetIndexByUserCharacterIdFromAll(userCharacterId);
			if (index < 0)
			{
				return null;
			}
			return this._all[index];
		}

		protected static int IndexOf(List<UserCharacterProxy> proxies, string userCharacterId)
		{
			if (string.IsNullOrEmpty(userCharacterId))
			{
				return -1;
			}
			for (int i = 0; i < proxies.Count; i++)
			{
				if (proxies[i] != null && proxies[i].userCharacterId == userCharacterId)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Same parties with the same characters in the same slots (see UserCharacterProxy.IsEqual);
		/// the current party index is not compared.
		/// </summary>
		public static bool IsEqual(UserPartyProxy proxy1, UserPartyProxy proxy2)
		{
			if (proxy1 == proxy2)
			{
				return true;
			}
			if (proxy1 == null || proxy2 == null)
			{
				return false;
			}
			if (proxy1.PartySize != proxy2.PartySize || proxy1._all.Count != proxy2._all.Count)
			{
				return false;
			}
			for (int i = 0; i < proxy1._all.Count; i++)
			{
				if (!UserCharacterProxy.IsEqual(proxy1._all[i], proxy2._all[i]))
				{
					return false;
				}
			}
			return true;
		}
	}
}
