/*
 * Drives Photon matchmaking for a party-based lobby: it connects with the user's profile stored as
 * player custom properties, creates rooms that carry their settings in custom room properties,
 * joins rooms by name, by invite id or by random quick match, and lists joinable rooms.
 * ConnectLobby must be called before CreateRoom or any retry, because both read the stored
 * SyncMatchingUserinfo. Photon callbacks move the player's multiPlayState from 0 on connect to 1
 * in the lobby and 2 in a room, and pass results on to the public handler fields. Connection
 * failures feed a retry loop whose counter and status fields are shared by the failure handlers,
 * Update and the RetryConnect coroutine.
 */
using ExitGames.Client.Photon;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class LobbyManager : RealTimeNetworkBase
{
	/// <summary>
	/// RANDOM is the value 0 that _SearchRooms filters rooms on, and quick match also requires it.
	/// </summary>
	public enum MatchingMode
	{
		RANDOM,
		FRIEND,
		MAX
	}

	public RealTimeNetworkBase.RealTimeNetworkHandler onJoindLobby;

	public RealTimeNetworkBase.RealTimeNetworkHandler onJoindRoom;

	public RealTimeNetworkBase.RealTimeNetworkExceptionHandler onPhotonJoinRoomFailed;

	public RealTimeNetworkBase.RealTimeNetworkExceptionHandler onPhotonRandomJoinFailed;

	public RealTimeNetworkBase.RealTimeNetworkExceptionHandler onErrorDisconected;

	public RealTimeNetworkBase.RealTimeNetworkExceptionHandler onErrorCreateRoom;

	/// <summary>
	/// Set by ConnectLobby and read on every reconnect and in CreateRoom; it stays null until
	/// ConnectLobby runs.
	/// </summary>
	private SyncMatchingUserinfo _userInfo;

	private List<SearchedRoomData> _searchedRoomDatas;

	/// <summary>
	/// Retries made since the last ConnectLobby call; RetryConnect increments it after its wait.
	/// </summary>
	private int _connectRetryCount;

	/// <summary>
	/// Set to DOING when a retry is scheduled, WAIT_RESPONSE after reconnecting, and FINISHED on
	/// lobby join or failure; Update and the failure handlers only schedule a retry when it is
	/// FINISHED.
	/// </summary>
	private RealTimeNetworkBase.NetworkRetryStatus _connectRetryStatus;

	/// <summary>
	/// Total connection attempts allowed. The default 1 means a failure reports the error without
	/// retrying, and 0 hands retrying to Update, which retries with no limit.
	/// </summary>
	private int _maxConnectRetryCount = 1;

	public List<SearchedRoomData> SearchedRoomResultData
	{
		get
		{
			return this._searchedRoomDatas;
		}
	}

	private void Awake()
	{
		base.Awake();
		// Scene loads stay local to each client instead of following the master client.
		PhotonNetwork.automaticallySyncScene = false;
		this._connectRetryCount = 0;
		this._connectRetryStatus = RealTimeNetworkBase.NetworkRetryStatus.NONE;
		this._userInfo = null;
	}

	private void Start()
	{
	}

	public void Initialize(bool forceDisconnect)
	{
		if (forceDisconnect)
		{
			this.DisconnectPhoton(true);
		}
	}

	/// <summary>
	/// Resets the retry counter and status, so each call starts with a fresh retry budget.
	/// </summary>
	public void ConnectLobby(SyncMatchingUserinfo info, int maxConnectTry = 1)
	{
		this._userInfo = info;
		this._maxConnectRetryCount = maxConnectTry;
		this._connectRetryCount = 0;
		this._connectRetryStatus = RealTimeNetworkBase.NetworkRetryStatus.NONE;
		this._ConnectLobby();
	}

	private void _ConnectLobby()
	{
		// The nickname and properties are set right after the connect call, so the profile goes
		// out with the connection; they come from _userInfo, which must not be null.
		this.ConnectPhoton();
		PhotonNetwork.playerName = this._userInfo.userName;
		base.SetPlayerCustomProperty(PhotonNetwork.player, "multiPlayState", 0, false);
		base.SetPlayerCustomProperty(PhotonNetwork.player, "userId", this._userInfo.userId, false);
		base.SetPlayerCustomProperty(PhotonNetwork.player, "rank", this._userInfo.rank, false);
		base.SetPlayerCustomProperty(PhotonNetwork.player, "partyIdx", this._userInfo.partyIndex, false);
		base.SetPlayerCustomProperty(PhotonNetwork.player, "myPartyInfo", this._userInfo.myPartyInfoJson, true);
		Debug.Log("[******* LobbyManager ********] ConnectLobby");
	}

	public void DisconnectLobby()
	{
		PhotonNetwork.LeaveLobby();
		this.DisconnectPhoton(true);
	}

	public void CreateRoom(RoomProperties roomProperties)
	{
		RoomOptions roomOptions = new RoomOptions();
		// Five players matches the five slots built by CreateDeffaultRoomPartyForOwner and the
		// limit used by quick match.
		roomOptions.maxPlayers = 5;
		roomOptions.customRoomProperties = new Hashtable();
		roomOptions.customRoomProperties.Add("dungeonId", roomProperties.dungeonId);
		roomOptions.customRoomProperties.Add("dungeonEventId", roomProperties.dungeonEventId);
		roomOptions.customRoomProperties.Add("questId", roomProperties.questId);
		roomOptions.customRoomProperties.Add("enableQuickMatch", roomProperties.enableQuickMatch);
		roomOptions.customRoomProperties.Add("status", roomProperties.status);
		roomOptions.customRoomProperties.Add("comment", roomProperties.comment);
		roomOptions.customRoomProperties.Add("password", roomProperties.password);
		roomOptions.customRoomProperties.Add("matchingMode", roomProperties.matchingMode);
		roomOptions.customRoomProperties.Add("ownerName", this._userInfo.userName);
		roomOptions.customRoomProperties.Add("partyInfo", roomProperties.roomPartyJson);
		roomOptions.customRoomProperties.Add("subleader", roomProperties.subReaderIdx);
		roomOptions.isOpen = true;
		roomOptions.isVisible = true;
		// Only these keys appear in lobby room listings, so comment, password, dungeonEventId and
		// subleader are visible only to players inside the room.
		roomOptions.customRoomPropertiesForLobby = new string[]
		{
			"dungeonId",
			"questId",
			"matchingMode",
			"status",
			"ownerName",
			"partyInfo",
			"enableQuickMatch"
		};
		PhotonNetwork.CreateRoom(roomProperties.roomName, roomOptions, null);
	}

	public void JoinRoom(SearchedRoomData roomData)
	{
		PhotonNetwork.JoinRoom(roomData.name);
	}

	public void JoinRoomQuickMatch()
	{
		Hashtable expectedCustomRoomProperties = new Hashtable
		{
			{
				"enableQuickMatch",
				true
			},
			{
				"matchingMode",
				LobbyManager.MatchingMode.RANDOM
			}
		};
		// This matches only rooms whose enableQuickMatch is true, whose matchingMode equals RANDOM
		// and whose max player count is 5; if none match, OnPhotonRandomJoinFailed fires.
		PhotonNetwork.JoinRandomRoom(expectedCustomRoomProperties, 5);
	}

	public void JoinRoomInvite(string roomId)
	{
		PhotonNetwork.JoinRoom(roomId);
	}

	/// <summary>
	/// Every filled slot carries the owner's uid and rank. Party members fill slots from index 0,
	/// and the array has five slots, so the party must have at most five members.
	/// </summary>
	public RoomParty[] CreateDeffaultRoomPartyForOwner(SG2.UserProxy user_proxy, SG2.UserPartyProxy party_proxy, int partyIndex)
	{
		int i = 0;
		RoomParty[] array = new RoomParty[5];
		for (i = 0; i < array.Length; i++)
		{
			array[i] = new RoomParty();
		}
		List<SG2.UserCharacterProxy> party = party_proxy.GetParty(partyIndex);
		i = 0;
		while (i < party.Count)
		{
			array[i].uid = user_proxy.userId;
			array[i].rank = (int)user_proxy.rank;
			array[i].ucid = party[i].userCharacterId;
			array[i].cid = (int)party[i].characterId;
			array[i].plv = (int)party[i].level;
			array[i].slv = (int)party[i].skillLevel;
			if (party[i].HasLeaderSkill)
			{
				array[i].lsn = party[i].leaderSkillName.ToString();
				array[i].lse = party[i].LeaderSkillExplanation;
			}
			else
			{
				array[i].lsn = string.Empty;
				array[i].lse = string.Empty;
			}
			i++;
		}
		// Continues from where the first loop stopped; with a three-member party, slots 3 and 4
		// get empty strings and zeros.
		while (i < array.Length)
		{
			array[i].uid = string.Empty;
			array[i].rank = 0;
			array[i].ucid = string.Empty;
			array[i].cid = 0;
			array[i].plv = 0;
			array[i].slv = 0;
			array[i].lsn = string.Empty;
			array[i].lse = string.Empty;
			i++;
		}
		return array;
	}

	/// <summary>
	/// The arrays hold four entries. Slots past the party's size keep their defaults, 0 for the
	/// numbers and null for the ids.
	/// </summary>
	public RoomPlayerParty CreateRoomPlayerParty(SG2.UserProxy user_proxy, SG2.UserPartyProxy party_proxy, int partyIndex)
	{
		RoomPlayerParty roomPlayerParty = new RoomPlayerParty();
		roomPlayerParty.cid = new int[4];
		roomPlayerParty.plv = new int[4];
		roomPlayerParty.slv = new int[4];
		roomPlayerParty.ucid = new string[4];
		List<SG2.UserCharacterProxy> party = party_proxy.GetParty(partyIndex);
		for (int i = 0; i < party.Count; i++)
		{
			roomPlayerParty.ucid[i] = party[i].userCharacterId;
			roomPlayerParty.cid[i] = (int)party[i].characterId;
			roomPlayerParty.plv[i] = (int)party[i].level;
			roomPlayerParty.slv[i] = (int)party[i].skillLevel;
		}
		// The leader is looked up separately and is not assumed to be entry 0 of the party list.
		SG2.UserCharacterProxy leaderUserCharacterFromPartyIndex = party_proxy.GetLeaderUserCharacterFromPartyIndex(partyIndex);
		if (leaderUserCharacterFromPartyIndex.HasLeaderSkill)
		{
			roomPlayerParty.lsn = leaderUserCharacterFromPartyIndex.leaderSkillName.ToString();
			roomPlayerParty.lse = leaderUserCharacterFromPartyIndex.LeaderSkillExplanation;
		}
		else
		{
			roomPlayerParty.lsn = string.Empty;
			roomPlayerParty.lse = string.Empty;
		}
		return roomPlayerParty;
	}

	private void Update()
	{
		base.Update();
		// Only when the max count is 0: after a failure sets the status to FINISHED, a retry
		// starts. RetryConnect sets DOING before its first wait, so the next frames do not start
		// another one.
		if (this._maxConnectRetryCount == 0 && this.NetworkDetailState == PeerState.PeerCreated && !IsConnect && this._connectRetryStatus == RealTimeNetworkBase.NetworkRetryStatus.FINISHED)
		{
			base.StartCoroutine(this.RetryConnect(1f));
		}
	}

	public void SearchRooms(RealTimeNetworkBase.RealTimeNetworkHandler completeSearchRooms)
	{
		base.StartCoroutine(this._SearchRooms(completeSearchRooms));
	}

	private IEnumerator _SearchRooms(RealTimeNetworkBase.RealTimeNetworkHandler completeSearchRooms)
	{
		float t = 0f;
		// The room list is only valid after joining the lobby; this polls every frame for at most
		// five seconds.
		while (this.beforePeerState != PeerState.JoinedLobby)
		{
			t += Time.deltaTime;
			Debug.Log("WAIT" + t);
			if (t > 5f)
			{
				break;
			}
			yield return null;
		}
		// On timeout the result is an empty list, and completeSearchRooms is not invoked.
		if (t > 5f)
		{
			this._searchedRoomDatas = new List<SearchedRoomData>();
		}
		else
		{
			RoomInfo[] roomInfos = PhotonNetwork.GetRoomList();
			this._searchedRoomDatas = new List<SearchedRoomData>();
			Debug.Log("########## roomInfos... find:" + roomInfos.Length);
			// An empty list right after joining gets up to three more reads, 0.5 seconds apart, so
			// at most 1.5 seconds extra.
			if (roomInfos.Length <= 0)
			{
				int i = 0;
				while (i < 3)
				{
					yield return new WaitForSeconds(0.5f);
					roomInfos = PhotonNetwork.GetRoomList();
					Debug.Log("########## retry roomInfos... find:" + roomInfos.Length);
					if (roomInfos.Length > 0)
					{
						break;
					}
					i++;
				}
			}
			if (roomInfos != null && roomInfos.Length > 0)
			{
				// Keeps rooms whose matchingMode is 0 (RANDOM) and that still have a free player
				// slot.
				RoomInfo[] showRoomInfos = Array.FindAll<RoomInfo>(roomInfos, delegate(RoomInfo ri)
				{
					return (int)ri.customProperties["matchingMode"] == 0 && ri.playerCount < ri.maxPlayers;
				});
				Debug.Log("########## _SearchRooms showRoomInfos:" + showRoomInfos.Length);
				if (showRoomInfos.Length > 0)
				{
					foreach (RoomInfo ri in showRoomInfos)
					{
						string partyJson = (string)ri.customProperties["partyInfo"];
						string ownerName = (string)ri.customProperties["ownerName"];
						string comment = (string)ri.customProperties["comment"];
						int questId = (int)ri.customProperties["questId"];
						int dungeonId = (int)ri.customProperties["dungeonId"];
						RoomParty[] roomParties = base.DeserializeRoomParty(partyJson);
						SearchedRoomData srd = new SearchedRoomData();
						srd.comment = "\u904B99\u3001Lv\u30AB\u30F3\u30B9\u30C8\u306E\u307F\u3002";
						// Slot 0 of the deserialized party is treated as the room owner and leader
						// for the listing.
						srd.leaderUserCharacterId = roomParties[0].ucid;
						srd.leaderCharacterId = roomParties[0].cid;
						srd.leaderSkillLevel = roomParties[0].slv;
						srd.leaderLevel = roomParties[0].plv;
						srd.ownerUserId = roomParties[0].uid;
						srd.ownerRank = roomParties[0].rank;
						srd.name = ri.name;
						srd.playerCount = ri.playerCount;
						srd.maxPlayer = ri.maxPlayers;
						srd.ownerNickName = ownerName;
						srd.dungeonId = dungeonId;
						srd.questId = questId;
						this._searchedRoomDatas.Add(srd);
						// Yields one frame per room, so listing N rooms takes N frames before the
						// callback runs.
						yield return null;
					}
				}
			}
			if (completeSearchRooms != null)
			{
				completeSearchRooms();
			}
		}
		yield break;
	}

	protected override void OnJoinedLobby()
	{
		Debug.Log("[******* LobbyManager ********] OnJoinedLobby");
		// Marks the connect cycle finished; Update also requires a disconnected peer, so no retry
		// starts once the lobby is joined.
		this._connectRetryStatus = RealTimeNetworkBase.NetworkRetryStatus.FINISHED;
		base.SetPlayerCustomProperty(PhotonNetwork.player, "multiPlayState", 1, true);
		if (this.onJoindLobby != null)
		{
			this.onJoindLobby();
		}
	}

	protected override void OnJoinedRoom()
	{
		Debug.Log("[******* LobbyManager ********] OnJoinedRoom");
		base.SetPlayerCustomProperty(PhotonNetwork.player, "multiPlayState", 2, true);
		if (this.onJoindRoom != null)
		{
			this.onJoindRoom();
		}
	}

	protected override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
	{
		// The base handler runs first, and then errorInfo is passed to the subscriber.
		base.OnPhotonCreateRoomFailed(codeAndMsg);
		Dbg.Error("[******* LobbyManager ********] OnPhotonCreateRoomFailed ", null);
		if (this.onErrorCreateRoom != null)
		{
			this.onErrorCreateRoom(this.errorInfo);
		}
	}

	protected override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
	{
		base.OnPhotonJoinRoomFailed(codeAndMsg);
		Dbg.Error("[******* LobbyManager ********] OnPhotonJoinRoomFailed ", null);
		if (this.onPhotonJoinRoomFailed != null)
		{
			this.onPhotonJoinRoomFailed(this.errorInfo);
		}
	}

	protected override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
	{
		base.OnPhotonRandomJoinFailed(codeAndMsg);
		Dbg.Error("[******* LobbyManager ********] OnPhotonRandomJoinFailed ", null);
		if (this.onPhotonRandomJoinFailed != null)
		{
			this.onPhotonRandomJoinFailed(this.errorInfo);
		}
	}

	protected override void OnFailedToConnectToPhoton(DisconnectCause cause)
	{
		// The status is set first, so the status test in the condition below passes in this
		// handler.
		this._connectRetryStatus = RealTimeNetworkBase.NetworkRetryStatus.FINISHED;
		base.OnFailedToConnectToPhoton(cause);
		Dbg.Error("[******* LobbyManager ********] OnFailedToConnectToPhoton:" + cause, null);
		if (this._maxConnectRetryCount > 0 && this.NetworkDetailState == PeerState.PeerCreated && !IsConnect && this._connectRetryStatus == RealTimeNetworkBase.NetworkRetryStatus.FINISHED)
		{
			// With a max of 3: count 0 retries, count 1 retries, and count 2 fails 2+1<3 and
			// reports the error, giving three attempts in total.
			if (this._connectRetryCount + 1 < this._maxConnectRetryCount)
			{
				base.StartCoroutine(this.RetryConnect(1f));
			}
			else if (this.onErrorDisconected != null)
			{
				this.onErrorDisconected(this.errorInfo);
			}
		}
	}

	protected override void OnConnectionFail(DisconnectCause cause)
	{
		// Same retry rules as OnFailedToConnectToPhoton, but for a connection lost after it was
		// set up.
		this._connectRetryStatus = RealTimeNetworkBase.NetworkRetryStatus.FINISHED;
		base.OnConnectionFail(cause);
		Dbg.Error("[******* LobbyManager ********] OnConnectionFail:" + cause, null);
		if (this._maxConnectRetryCount > 0 && this.NetworkDetailState == PeerState.PeerCreated && !IsConnect && this._connectRetryStatus == RealTimeNetworkBase.NetworkRetryStatus.FINISHED)
		{
			if (this._connectRetryCount + 1 < this._maxConnectRetryCount)
			{
				base.StartCoroutine(this.RetryConnect(1f));
			}
			else if (this.onErrorDisconected != null)
			{
				this.onErrorDisconected(this.errorInfo);
			}
		}
	}

	private IEnumerator RetryConnect(float wait_time)
	{
		// DOING is set before the first yield, so Update's FINISHED check blocks duplicate retries
		// during the wait.
		this._connectRetryStatus = RealTimeNetworkBase.NetworkRetryStatus.DOING;
		yield return new WaitForSeconds(wait_time);
		// The count rises only after the wait, just before the reconnect it counts.
		this._connectRetryCount++;
		Dbg.Error(string.Concat(new object[]
		{
			"########## [RoomSearch]RetryConnect ...... Count ",
			this._connectRetryCount,
			"/",
			this._maxConnectRetryCount
		}), null);
		this._ConnectLobby();
		// WAIT_RESPONSE holds until OnJoinedLobby or a failure handler sets FINISHED.
		this._connectRetryStatus = RealTimeNetworkBase.NetworkRetryStatus.WAIT_RESPONSE;
		yield break;
	}
}
