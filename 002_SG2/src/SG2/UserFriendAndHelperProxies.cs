/*
 * Wraps user and master data as proxy objects for the friend list, friend mail, friend requests
 * and quest NPC helpers. The friend list proxy reads the user's friend map and caps it at the
 * master-defined friend limit, with randomizing turned off. The mail and request proxies pair a
 * stored record with a public profile and pass the sender's id to the profile base. The NPC helper
 * proxy uses the NPC's numeric id, as text, as its profile id and reports itself as both a friend
 * and an NPC.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SG2
{
	public class UserFriendListProxy : UserPublicProfileListProxy
	{
		public UserFriendListProxy()
		{
			// The friend map can be null when the user has no friends; an empty map is put in its
			// place so later lookups see an empty collection rather than null.
			_data = SG2Instance.User.Data.friends;
			if (_data == null)
			{
				_data = new UserPublicProfileDataMap();
			}
			
			// The limit comes from the master common definitions, not from the user's rank
			// parameters, and is narrowed to int.
			_max = (int)SG2Instance.Master.Data.commonDefinitions.maxFriends;
			_randomize = false;
		}
		
		public bool ContainsKey(string userId)
		{
			// The cast reaches the map's dictionary ContainsKey; a null map or a null id returns
			// false before any lookup.
			return _data != null && userId != null && ((IDictionary<string, UserPublicProfileData>)_data).ContainsKey(userId);
		}
	}
	
	public class UserFriendMailProxy : UserPublicProfileProxy, IUserFriendMailData
	{
		protected UserFriendMailData _mail;
		protected string _mailId;
		
		/// <summary>
		/// The base profile id is taken from the mail record's sender, so mail must be non-null
		/// here.
		/// </summary>
		public UserFriendMailProxy(string mailId, UserFriendMailData mail, UserPublicProfileData profile) : base(mail.userId, profile)
		{
			_mailId = mailId;
			_mail = mail;
		}
		
		public string message
		{
			get	{ return _mail.message; }
		}
		
		public uint sentAt
		{
			get { return _mail.sentAt; }
		}
		
		public uint status
		{
			get { return _mail.status; }
		}
		
		public bool IsNew
		{
			get { return _mail.IsNew; }
		}
		
		public global::TimeUtils.RelativeTime SentAtRelative
		{
			get 
			{
				// Only a negative offset is negated into an elapsed count, for example -90 becomes
				// 90; zero or a positive offset is passed on as 0.
				long overTime = SG2Instance.Client.RemoteTimeRelative(_mail.sentAt);
				uint relativeTimeFromNow = 0;
				if (overTime < 0)
				{
					relativeTimeFromNow = global::TimeUtils.LongToUint(-overTime);
				}
				return global::TimeUtils.RelativeTimeFromNow(relativeTimeFromNow); 
			}
		}
		
		public string mailId
		{
			get { return _mailId; }
		}
		
		/// <summary>
		/// Explicit interface member that forwards to the userId inherited from the profile proxy.
		/// </summary>
		string IUserFriendMailData.userId
		{
			get { return userId; }
		}
	}
	
	public class UserFriendRequestProxy : UserPublicProfileProxy, IUserFriendRequestData
	{
		protected UserFriendRequestData _reqData;
		
		public UserFriendRequestProxy(string userId, UserFriendRequestData reqData) : base(userId, reqData.profile)
		{
			_reqData = reqData;	
		}

		public UserPublicProfileData profile
		{
			get { return _data; }
		}
		
		public uint time
		{
			get { return _reqData.time; }
		}
	}
	
	public class UserNpcHelperProxy : UserPublicProfileProxy, IMasterQuestNpcHelperData
	{
		protected MasterQuestNpcHelperData _npcData;
	
		/// <summary>
		/// The numeric NPC id becomes the string profile id, for example 12 becomes "12".
		/// </summary>
		public UserNpcHelperProxy(uint npcId, MasterQuestNpcHelperData npcData, UserPublicProfileData data) : base(npcId.ToString(), data)
		{
			_npcData = npcData;
		}
		
		public MasterQuestNpcHelperData NpcData
		{
			get { return _npcData; }
		}
	
		public MasterQuestNpcHelperProfileData profile
		{
			get { return _npcData.profile; }	
		}
		
		public MasterQuestStoryData story
		{
			get { return _npcData.story; }	
		}
		
		/// <summary>
		/// NPC helpers always count as friends, whatever the profile data says.
		/// </summary>
		public override bool IsFriend
		{
			get {return true; }
		}
		
		public override bool IsNpc
		{
			get	{ return true; }
		}
	}
}
