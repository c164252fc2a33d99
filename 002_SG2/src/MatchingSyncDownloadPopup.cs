/*
 * Runs a full-screen popup that shows each party member's download progress before a matched
 * multiplayer quest starts. Initialize must come first: it registers handlers on the
 * MatchingManager, maps user ids to row indexes and builds one stacked row per member. Show starts
 * a coroutine that publishes the local percent and mirrors every player's published percent onto
 * the rows. On the room master, the coroutine also kicks unfinished members whose properties stay
 * unchanged for KICK_TIMEOUT seconds. Event handlers reset those timers, mark ready rows and hide
 * departing members behind a banner. When everyone finishes, all rows show 100% and the completion
 * callback runs unless the room was left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;
using SG2;


public class MatchingSyncDownloadPopup : SimpleMessageWithDetailPopup
{

	public delegate void OnScreenBack();
	protected OnScreenBack screenBack;
	public delegate void OnCompleteAllDownloaded(MatchingSyncDownloadPopup popup);
	protected OnCompleteAllDownloaded _onCompleteAllDownloaded;
	public GameObject contentsPrefab;
	public const string KEY_DOWNLOAD_PROGRESS = "downloadProgress";// 受取ったダウンロード進捗状況

	protected const string LIST_PATH = "Contents/List";

	/// <summary>
	/// Vertical space used to place the first row; see SetCellsPosition.
	/// </summary>
	public float margin = 100;

	protected List<MatchingSyncDownloadListContents> cells = new List<MatchingSyncDownloadListContents>();
	protected List<string> userNames = new List<string>();
	/// <summary>
	/// Maps a user id to its index in userNames and cells; every handler uses it to find a player's
	/// row.
	/// </summary>
	protected Dictionary<string, int> userIndexes = new Dictionary<string, int>();

	/// <summary>
	/// Stays 0 if Initialize finds no party entry with the local user's id.
	/// </summary>
	protected int myCellIndex;
	protected MatchingManager matchingManager;

	protected UISysFontLabel title;
	protected UISysFontLabel subTitle;

	/// <summary>
	/// Per-player timer kept by the master for timeout kicks; as a value type it must be written
	/// back into userCheckReaction after each change.
	/// </summary>
	protected struct CheckTimeToProgress
	{
		public float time;
		public int progress;	
	}
	/// <summary>
	/// Keyed by the party uid.
	/// </summary>
	protected Dictionary <string, CheckTimeToProgress> userCheckReaction;
	public const float KICK_TIMEOUT = 20f;

	/// <summary>
	/// Set once the local client leaves the room; it then blocks progress updates, leave banners
	/// and the completion callback.
	/// </summary>
	protected bool isKick = false;

	public bool IsKick
	{
		get { return isKick; }
	}

	protected bool isCompleteMyDownloaded = false;
	public bool IsCompleteMyDownloaded
	{
		get { return isCompleteMyDownloaded; }
	}
	public void CompleteMyDownloaded()
	{
		isCompleteMyDownloaded = true;
	}

	/// <summary>
	/// Context を initializeします
	/// </summary>
	/// <param name="parties"> roomPartys data.</param>
	/// <param name="questInfo"> quest data.</param>
	/// <param name="matchingManager"> MatchingManager.</param>
	/// <param name="screenBack"> Callback OnScreenBack.</param>
	/// <param name="allComplete"> Callback OnAllcomplete.</param>
	public void Initialize(RoomParty[] parties, SG2.QuestStartDetailInfo questInfo, MatchingManager matchingManager, OnScreenBack screenBack, OnCompleteAllDownloaded allComplete)
	{
		this.screenBack = screenBack;
		this._onCompleteAllDownloaded = allComplete;
		this.matchingManager = matchingManager;
		// Refreshes sync info before GetUserSyncInfo is read in the loop below.
		this.matchingManager.UpdateMemberSyncInfo();
		this.matchingManager.onPhotonPlayerPropertiesChanged = _OnPhotonPlayerPropertiesChanged;
		this.matchingManager.onPhotonPlayerDisconnected = _OnPhotonPlayerDisconnected;
		this.matchingManager.onLeftRoom = _OnLeftRoom;

		userCheckReaction = new Dictionary<string, CheckTimeToProgress>();
		SG2.UserProxy proxy = new SG2.UserProxy();
		List<string> containsId = new List<string>();
		for (int i = 0 ; i < parties.Length; i++) 
		{
			// The loop stops at the first repeated uid, so later entries get no row, and indexes
			// stay contiguous to match the cells built later.
			if(containsId.Contains(parties[i].uid))
			{
				break;
			}
			
			SyncMatchingUserinfo info = this.matchingManager.GetUserSyncInfo(parties[i].uid);
			userNames.Add(info.userName);
			// Keyed by the sync info's userId, while the timer dictionary uses the party uid;
			// handlers look players up in both with their userId custom property.
			userIndexes.Add(info.userId, i);
			containsId.Add(parties[i].uid);

			if(proxy.userId == parties[i].uid) 
			{
				myCellIndex = i;
			}

			CheckTimeToProgress timeToProgress; 
			timeToProgress = new CheckTimeToProgress();
			timeToProgress.progress = 0;
			timeToProgress.time = 0f;
			userCheckReaction.Add(parties[i].uid, timeToProgress);
		}
		
		SetQuestTitle(questInfo);

		BuildCells();
	}

	public override bool IsFullScreen
	{
		get { return true; }
	}

	/// <summary>
	/// Rows are created in userNames order, so row i matches userIndexes. Each row is positioned
	/// right after it is added, because SetCellsPosition reads the previous row.
	/// </summary>
	protected void BuildCells()
	{
		Transform cellRoot = transform.FindChild(LIST_PATH);

		for (int i = 0; i < userNames.Count; i++) {
			GameObject content = NGUIUtils.Instantiate(contentsPrefab, cellRoot, null);
			// Gives Player_00, Player_01 and so on; from index 10 it becomes Player_010.
			content.name = "Player_0" + i.ToString();
			
			MatchingSyncDownloadListContents contentCS = content.GetComponent<MatchingSyncDownloadListContents>();
			
			bool isMy = false;
			if (i == myCellIndex) {
				isMy = true;
			}
			contentCS.SetMyPlayerOrMember(isMy);
			// The number shown is 1-based.
			contentCS.SetPlayerName(userNames[i] , i + 1);
			contentCS.UpdateProgress(0);
			
			cells.Add(contentCS);
			SetCellsPosition(i);
		}
	}

	/// <summary>
	/// The first row gets y = margin - height/2, so height 80 with margin 100 gives 60. Each later
	/// row starts from the previous row's Offset, moves down by half of each row's height and adds
	/// the previous row's local y. Both coordinates are rounded to whole units.
	/// </summary>
	protected void SetCellsPosition(int index)
	{
		UISimpleGridCell cell = cells[index];
		Vector2 offset;
		Vector2 weight = cell.GetSize(true);
		
		if (index == 0) {
			offset = Vector2.zero;
			offset.y -= weight.y * 0.5f - margin;
		} else {
			UISimpleGridCell prevCell = cells[index-1];
			
			offset = prevCell.Offset;
			Vector2 prevWeight = prevCell.GetSize(false);
			offset.y -= (float)prevWeight.y * 0.5f + weight.y*0.5f - prevCell.transform.localPosition.y;
		}

		offset.x = Mathf.RoundToInt(offset.x);
		offset.y = Mathf.RoundToInt(offset.y);

		Transform cellTransform = cell.Transform;
		cellTransform.localPosition = new Vector3(offset.x, offset.y, 0);

	}

	/// <summary>
	/// When the dungeon id is missing from master data the labels are left unchanged. When it is
	/// found, the resolved dungeon and quest are also stored on questInfo.
	/// </summary>
	protected void SetQuestTitle(SG2.QuestStartDetailInfo questInfo)
	{
		UISysFontLabel title = transform.FindChild("Contents/QuestTitle/Title").GetComponent<UISysFontLabel>();
		UISysFontLabel subTitle = transform.FindChild("Contents/QuestTitle/SubTitle").GetComponent<UISysFontLabel>();
		SG2.MasterDungeonDataMap dungeonMap = SG2Instance.Master.Data.dungeons;
		if (dungeonMap.ContainsKey(questInfo.dungeonId)) {
			questInfo.dungeon = dungeonMap[questInfo.dungeonId];
			questInfo.quest = dungeonMap[questInfo.dungeonId].quests[questInfo.questId];
			title.Text = questInfo.dungeon.name;
			subTitle.Text = questInfo.quest.name;
		}
	}

	/// <summary>
	/// receive update my process
	/// </summary>
	public void MyDownLoadProgresUpdate(ScreenController.ResourceMapDownloadState downloadState)
	{
		// Ignored after a kick. Each call that finds the local row at 100% calls
		// SetDownloadCompleted again.
		if (downloadState != null && !isKick) {
			cells[myCellIndex].UpdateMyDownload(downloadState);
			if (cells[myCellIndex].CheckDownLoadCompleted()){
				SetDownloadCompleted();
			}
		}
	}

	protected override void CloseAnimation()
	{

		ScalePanel(1.2f, 0.0f, fadeOutTime, OnPanelDidScaleDown);
	}

	/// <summary>
	/// The coroutine relies on Initialize having filled cells and matchingManager.
	/// </summary>
	public override void Show()
	{
		base.Show();
		StartCoroutine(UpdateDownloadState());
		
	}

	protected IEnumerator UpdateDownloadState()
	{
		float sendInterval = 0.25f;//time to send progress / sec
		float sendTime = 0.0f;

		string masterId = (string)matchingManager.GetPlayerCustomProperty(matchingManager.MyPlayer, "userId");
		
		// The loop needs both the manager's all-members check and CompleteMyDownloaded, which this
		// class never calls itself.
		while (!CheckAllCompleteDownloaded() || !IsCompleteMyDownloaded)
		{
			sendTime += Time.deltaTime;
			if (sendTime >= sendInterval)
			{
				sendTime = 0.0f;
				// beforePercent holds the value from the previous interval, so an unchanged
				// percent is not published again.
				if(cells[myCellIndex].Percent <= 100 && cells[myCellIndex].beforePercent != cells[myCellIndex].Percent) 
				{
					matchingManager.SetDownloadProgress(cells[myCellIndex].Percent);
				}
				cells[myCellIndex].beforePercent = cells[myCellIndex].Percent;
				// Every interval, each player's row is refreshed from that player's published
				// progress property.
				foreach (PhotonPlayer player in PhotonNetwork.playerList)
				{
					//update every cell
					string userId = (string)player.customProperties["userId"];
					int progress = matchingManager.GetDownloadProgress(player);
					int cellIndex = userIndexes[userId];
					cells[cellIndex].UpdateProgress(progress);
				}
			}
			// The kick check runs every frame, not at the send interval, so timers accumulate real
			// elapsed seconds.
			if(matchingManager.IsMaster)
			{
				foreach (PhotonPlayer player in PhotonNetwork.playerList)
				{
					//find lost user with timeout
					string userId = (string)player.customProperties["userId"];
					int multiPlayState = (int)matchingManager.GetPlayerCustomProperty(player, "multiPlayState");
					if (matchingManager.CheckMultiPlayState(multiPlayState, (int)MatchingManager.MULTIPLAY_STATE_KICKING))
					{
						continue;
					}
					int progress = matchingManager.GetDownloadProgress(player);
					// A player at 100% never times out.
					if(progress >= 100)
					{
						continue;
					}

					// The timer counts seconds since the master last saw a property change from
					// this player; once it reaches KICK_TIMEOUT the player is kicked.
					CheckTimeToProgress checkUser = userCheckReaction[userId];
					if(checkUser.time >= KICK_TIMEOUT)
					{
						SyncMatchingUserinfo userInfo = matchingManager.GetUserSyncInfo(userId);
						matchingManager.KickPlayer(userInfo.photonPlayer);
					}
					else
					{
						// The struct is a copy, so without the write-back below the timer would
						// never grow.
						checkUser.time += Time.deltaTime;
						userCheckReaction[userId] = checkUser;
						UnityEngine.Debug.Log("checkUser.time:" + checkUser.time);
					}
				}
			}

			yield return null;//key point of while loop in coroutine
		}

		// Reached when every member is done; all rows show 100% even if a final progress update
		// never arrived.
		ForceSyncAllProgress(100);
		if(!isKick)
		{
			_onCompleteAllDownloaded(this);
		}
	}
	public bool CheckAllCompleteDownloaded()
	{
		bool checkFinish = matchingManager.CheckAllMemberDownloadCompleted();
		return checkFinish;
	}
	public void SetDownloadCompleted()
	{
		matchingManager.SetDownloadCompleted();
		cells[myCellIndex].CompleteDownloaded();
	}

	
	public GameObject bannerLeavePrefab;
	/// <summary>
	/// Takes the first free slot among bannerLeave0..N-1, each 90 units above the last, starting at
	/// y = 70. With bannerLeave0 and bannerLeave1 present, the new one becomes bannerLeave2 at y =
	/// 250.
	/// </summary>
	protected GameObject SetUpLeaveBanner()
	{
		GameObject bannerLevage = (GameObject)GameObject.Instantiate(bannerLeavePrefab);
		bannerLevage.name = "bannerLeave";
		
		Transform rootBanner = transform.FindChild("Banner");
		bannerLevage.transform.parent = rootBanner;
		Vector3 addPos = new Vector3(0.0f, 70.0f, -1.0f);
		int i;
		for (i = 0; i < cells.Count; i++)
		{
			// The new banner is still named bannerLeave without a digit at this point, so it never
			// matches its own slot.
			if ( rootBanner.FindChild("bannerLeave" + i) == null)
			{
				break;
			}
			addPos.y = addPos.y + 90.0f;
		}
		bannerLevage.name = bannerLevage.name + i.ToString();
		bannerLevage.transform.localPosition = addPos;
		bannerLevage.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		bannerLevage.layer = 8;
		
		GameObject textLeave = bannerLevage.transform.FindChild("textRoot").gameObject;
		textLeave.layer = 8;

		return bannerLevage;
	}
	/// <summary>
	/// Hides the row instead of removing it, so indexes in cells and userIndexes stay valid.
	/// </summary>
	protected void LeaveUser(string userId) 
	{
		if(isKick)
			return;

		int cellIndex = userIndexes[userId];
		string userName = userNames[cellIndex];
		MatchingSyncDownloadListContents cell = cells[cellIndex];
		cell.gameObject.SetActive(false);

		GameObject bannerLevage = SetUpLeaveBanner();
		bannerLevage.GetComponent<LeaveBanner>().PlayLeaveMessage(userName, null);
	}

	/// <summary>
	/// Sets the row of every listed player to one value; the coroutine uses this to show 100% for
	/// everyone at the end.
	/// </summary>
	protected void ForceSyncAllProgress(int progress)
	{
		UnityEngine.Debug.Log("ForceSyncAllProgressForceSyncAllProgressForceSyncAllProgressForceSyncAllProgress");
		foreach (PhotonPlayer player in PhotonNetwork.playerList)
		{
			int multiPlayState = (int)matchingManager.GetPlayerCustomProperty(player, "multiPlayState");
			// Players marked MULTIPLAY_STATE_KICKED are skipped, as are ids not in the list.
			if (matchingManager.CheckMultiPlayState(multiPlayState,(int)MatchingManager.MULTIPLAY_STATE_KICKED))
			{
				continue;
			}

			string userId = (string)matchingManager.GetPlayerCustomProperty (player, "userId");
			if (!userIndexes.ContainsKey(userId))
			{
				continue;
			}
			int cellIndex = userIndexes[userId];
			cells[cellIndex].UpdateProgress(progress);
		}
	}
	protected void _OnPhotonPlayerPropertiesChanged(PhotonPlayer player)
	{
		int progress = matchingManager.GetDownloadProgress(player);
		string userId = (string)player.customProperties["userId"];
		int multiPlayState = (int)matchingManager.GetPlayerCustomProperty(player, "multiPlayState");
		// A player marked MULTIPLAY_STATE_KICKED is hidden and the sync info is refreshed. The progress
		// handling below is skipped.
		if (matchingManager.CheckMultiPlayState(multiPlayState, (int)MatchingManager.MULTIPLAY_STATE_KICKED))
		{
			UnityEngine.Debug.Log("Found Kick Player:" + player.name);
			LeaveUser(userId);
			matchingManager.UpdateMemberSyncInfo();
			return;
		}
		int cellIndex = userIndexes[userId];
		cells[cellIndex].UpdateProgress(progress);
		if (matchingManager.CheckMultiPlayState(multiPlayState, (int)MatchingManager.MULTIPLAY_STATE_DONWLOAD_COMPLETE))
		{
			cells[cellIndex].CompleteDownloaded();
		}

		// On the master, any property change from a player counts as activity and restarts that
		// player's timeout at zero.
		if( matchingManager.IsMaster)
		{
			CheckTimeToProgress timeToProgress; 
			timeToProgress = new CheckTimeToProgress();
			timeToProgress.progress = progress;
			timeToProgress.time = 0f;
			userCheckReaction[userId] = timeToProgress;

			// A player flagged as kicking, other than the local player, is moved to kicked by the
			// master.
			if(matchingManager.CheckMultiPlayState(multiPlayState, (int)MatchingManager.MULTIPLAY_STATE_KICKING) && 
				!matchingManager.CheckMultiPlayState(multiPlayState, (int)MatchingManager.MULTIPLAY_STATE_KICKED) &&
			   userId != (string)matchingManager.GetPlayerCustomProperty(matchingManager.MyPlayer, "userId"))
			{
				matchingManager.SetKicked(player);
				//prevent of double setkicked
				matchingManager.UpdateRoomParties();
				UnityEngine.Debug.Log("SetKicked:" + player.name);
			}
		}
	}

	/// <summary>
	/// Reached when the local client is out of the room; the error popup's OK button closes it and
	/// returns to the previous screen through screenBack.
	/// </summary>
	protected void _OnLeftRoom()
	{
		isKick = true;
		SimpleMessagePopup kickPopup = ScreenController.Instance.CreateSimpleMessagePopup("multiplay_error.connect_fail_room", null);
		SimpleButton.OnPressHandler handler = (bool isDown, SimpleButton button) => {
			if(!isDown && kickPopup.enabled)
			{
				kickPopup.Close();
				screenBack();
			}
		};
		
		kickPopup.SetupMiddleButton("ok", handler);
		kickPopup.Show();
	}
	
	/// <summary>
	/// A disconnect of the master client is ignored here. For anyone else the sync info is
	/// refreshed and the row is hidden, unless the id is the local player's.
	/// </summary>
	protected void _OnPhotonPlayerDisconnected(PhotonPlayer player)
	{
		if (!player.isMasterClient)
		{
			matchingManager.UpdateMemberSyncInfo();
			string userId = (string)player.customProperties["userId"];
			string myId = (string)matchingManager.GetPlayerCustomProperty(matchingManager.MyPlayer, "userId");
			if (userId != myId)
			{
				LeaveUser(userId);
			}
		}
	}
}
