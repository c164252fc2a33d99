/*
 * Screen holding a single MultiPlayPartySelectRow in its grid. It wires that row's confirm and
 * edit buttons; on confirm it saves the chosen party, then either starts room creation as owner or
 * pushes room search as member. Owner flow: Load(questInfo) registers LobbyManager callbacks,
 * ConnectAndCreateRoom joins the lobby, _OnJoinedLobby calls the create-room API, CreateRoom hands
 * the room properties to the LobbyManager, and _OnJoinedRoom pushes the matching room screen. The
 * owner path reads _questInfo and _matchingInfo, so both must be set before confirm. Lobby errors
 * close the loading popup and show the multiplayer error popup.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// クエストのパーティ選択.
/// </summary>
public class MultiPlayPartySelectScreen : SimpleListMenuScreen
{
	private const int CREATE_ROOM_RETRY_COUNT = 3;
	//マルチプレイの有効キャラクター登録数
	private const int MULTI_PLAY_VALID_CHARACTER_NUM = 4;
	
	public GameObject dungeonSelectionPreafab;
	public GameObject formationPrefab;
	public GameObject rowPrefab;
	public GameObject descriptionRowPrefab;
	public GameObject roomConfigPopup;
	public GameObject matchingRoomPrefab;
	public GameObject searchRoomPrefab;

	/// <summary>
	/// Assigned in BuildCells; Close and the button handlers dereference it, so the grid must be
	/// built first.
	/// </summary>
	protected MultiPlayPartySelectRow _partySelectRow;

	/// <summary>
	/// クエスト要求情報.
	/// </summary>
	protected SG2.QuestStartDetailInfo _questInfo;

	/// <summary>
	/// Receives the row's confirm button once the row cell has been built.
	/// </summary>
	public delegate void OnDidAddRowHandler(SimpleButton button);
	public OnDidAddRowHandler OnDidAddRow;

	/// <summary>
	/// 画面遷移 この画面の前のコンテキストをスタックに積みなおす
	/// </summary>
	public override void PopContext()
	{
		base.PopContext();
	}

	/// <summary>
	/// 画面を閉じる
	/// </summary>
	public override void Close()
	{
		base.Close();
		
		// Clearing the delegate stops later slider swipes from calling into the row after the
		// screen closes.
		if(_partySelectRow.slider != null)
		{
			_partySelectRow.slider.OnDidChangeIndexDelegate = null;
		}
	}

	/// <summary>
	/// ヘッダーの構築
	/// </summary>
	protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader)
	{
		localizedHeader.I18nKey = "menu.screen.header.quest.multi_play_party";
		localizedHeader.UpdateTranslation();
	}

	/// <summary>
	/// インスタンス化.
	/// </summary>
	public override void Instantiate()
	{
	}

	/// <summary>
	/// Instantiate is overridden to do nothing, so the base build happens only through a Load
	/// overload. This one leaves _questInfo null, and OnOKPressed then skips copying the party
	/// index into it.
	/// </summary>
	public void Load()
	{
		base.Instantiate();
		_questInfo = null;
	}
	
	public void Load(SG2.QuestStartDetailInfo questInfo)
	{
		base.Instantiate();
		_questInfo = questInfo;

		UnityEngine.Debug.Log("Load OWNER -------------------------------");

		// Relies on BuildCells, reached through base.Instantiate, having set _partySelectRow.
		_partySelectRow.UpdateTitle(_questInfo);

		// The LobbyManager is taken from this GameObject, and every callback is registered before
		// Initialize runs.
		_lobbyManager = GetComponent<LobbyManager>();
		_lobbyManager.onJoindLobby = _OnJoinedLobby;
		_lobbyManager.onJoindRoom = _OnJoinedRoom;
		_lobbyManager.onErrorDisconected = _OnDisconnectError;
		_lobbyManager.onErrorCreateRoom  = _OnCreateRoomError;
		_lobbyManager.Initialize(true);
	}
	
	/// <summary>
	/// グリッドの設定.
	/// </summary>
	protected override void InitializeGrid()
	{
		_grid.side = UISimpleGrid.Side.Center;
		// The tutorial event is raised before the base grid initialization.
		MenuController.RaiseTutorialEvent(MenuTutorialEvent.OnQuestConfirmationScreenDidInitialize, this);
		base.InitializeGrid();
	}

	/// <summary>
	/// グリッドに行を追加していく
	/// </summary>
	protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
	{
		Transform prefabTrans = rowPrefab.transform;
		// Exactly one row cell is yielded; the row's Load runs before the slider flag and button
		// handlers are set.
		var go = NGUIUtils.InstantiateFarAway(rowPrefab, t, prefabTrans);
		var cell = go.GetComponent<UISimpleGridCell>();
		
		//PartySelectRowのLoadを呼ぶ
		_partySelectRow = go.GetComponent<MultiPlayPartySelectRow>();
		_partySelectRow.Load();

		if (OnWillSlide != null) {
			// When no OnWillSlide handler is set, isSlider keeps its prefab value.
			_partySelectRow.slider.isSlider = OnWillSlide();
		}
		UpdateAction();
		
		if (OnDidAddRow != null) {
			OnDidAddRow(_partySelectRow.confirmButton);
		}
		yield return cell;
	}

	public UISimpleGridCell BuildDescriptionRow(Transform t, string restrictionExplanation)
	{
		Transform prefabTrans = descriptionRowPrefab.transform;
		var go = NGUIUtils.InstantiateFarAway(descriptionRowPrefab, t, prefabTrans);
		var cell = go.GetComponent<UISimpleGridCell>();
		// The text is set as already translated on the row's child named "Label".
		I18n.LocalizableBase multiText = cell.transform.Find("Label").GetComponent<I18n.LocalizableBase>();
		multiText.SetTranslated(restrictionExplanation);
		return cell;
	}
	
	/// <summary>
	/// ボタンの動作を設定
	/// </summary>
	protected void UpdateAction()
	{
		_partySelectRow.confirmButton.OnPressDelegate = OnOKPressed;
		_partySelectRow.partyEditButton.OnPressDelegate = OnEditPressed;
	}
	
	/// <summary>
	/// OKを押したとき
	/// </summary>
	protected void OnOKPressed(bool isDown, SimpleButton button)
	{
		// Acts on release only, and only while the screen is enabled.
		if (enabled && !isDown) {
			MenuController.Instance.MultiplayPartyIndex = _partySelectRow.PartyIndex;
			if (_questInfo != null) {
				_questInfo.partyIndex = MenuController.Instance.MultiplayPartyIndex;
			}

			SG2.UserPartyProxy party = new SG2.UserPartyProxy();
			List<SG2.UserCharacterProxy> ucpList = party.GetParty((int)_partySelectRow.PartyIndex);
			// Counts members from the start of the party up to the first empty slot. For [A, B,
			// null, D] the count is 2, so a gap counts as a shortage even when later slots are
			// filled.
			int partyCharCount = 0;
			foreach (SG2.UserCharacterProxy ucp in ucpList)
			{
				if (ucp == null)
				{
					break;
				}
				partyCharCount++;
			}

			try
			{
				// Stores the chosen party index with the current time and saves; a failure is
				// logged and the flow goes on.
				SG2Instance.User.Data.ReadPartyIndex(MenuController.Instance.MultiplayPartyIndex, TimeUtils.SecondsSinceEpoch());
				SG2Instance.User.Save(true);
			}
			catch
			{
				Dbg.Error("[MultiPlayPartySelectScreen] OnOKPressed : SG2Instance.User.Save is failed");
			}
			
			// Fewer than four leading members shows a shortage popup whose OK button closes it and
			// re-enables the screen.
			if(partyCharCount < MULTI_PLAY_VALID_CHARACTER_NUM)
			{
				var popup = ScreenController.Instance.CreateSimpleMessagePopup("multiplay_error.character_shortage");
				popup.SetupMiddleButton("ok",
					(isButtonDown, popupButton) => {
						if (!isButtonDown && popup.enabled) {
							popup.Close();
							enabled = true;
						}
					}
				);
				popup.Show();
			}
			else
			{
				// Owner mode starts room creation and member mode opens room search; in any other
				// mode nothing happens beyond the save.
				if(MenuController.Instance.MultiplayModeState == MenuController.MultiplayMode.MULTI_OWNER)
				{
					ConnectAndCreateRoom();
				}
				else if(MenuController.Instance.MultiplayModeState == MenuController.MultiplayMode.MULTI_MEMBER)
				{
					MenuController.Instance.PushScreen(searchRoomPrefab, (screen) => {
						var rss = (RoomSearchScreen)screen;
						rss.Load();
					});
				}
			}
		}
	}

	public delegate bool OnWillSlideHandler();
	public OnWillSlideHandler OnWillSlide;

	public delegate bool OnWillEditPartyHalder();
	public OnWillEditPartyHalder OnWillEditParty;
	/// <summary>
	/// 編成ボタンを押したとき
	/// </summary>
	protected void OnEditPressed(bool isDown, SimpleButton button)
	{
		if (enabled && !isDown) {
			// 編成に遷移する前のイベント
			if (OnWillEditParty != null && !OnWillEditParty()) {
				return;
			}
			
			// Disabling first makes further presses ignored while the formation screen is pushed.
			enabled = false;
			MenuController.Instance.PushScreen(formationPrefab, (screen) => {
				var formationScreen = (PartyFormationScreen)screen;
				AddOnDidCloseRefreshParty(screen);
				formationScreen.InitializePartyIndex(_partySelectRow.PartyIndex);
			});
		}
	}
	
	public delegate void OnWillStartQuestHandler();
	public OnWillStartQuestHandler OnWillStartQuest;
	
	/// <summary>
	/// 編成画面から戻ったら、パーティをリフレッシュ.
	/// </summary>
	protected void AddOnDidCloseRefreshParty(SimpleScreen setScreen)
	{
		// The handler removes itself and clears its reference on the first close, so the row
		// refreshes only once even if OnDidClose fires again.
		SimpleScreen.OnDidCloseHandler partyRefresh = null;
		partyRefresh = delegate(SimpleScreen screen) {
			if (partyRefresh != null) {
				setScreen.OnDidClose -= partyRefresh;
				partyRefresh = null;
				_partySelectRow.RefreshParty();
			}
		};
		setScreen.OnDidClose += partyRefresh;
	}

	public delegate void OnWillInstantiateQuestParticipationHandler();
	public OnWillInstantiateQuestParticipationHandler OnWillInstantiateQuestParticipation;

	//オーナー
	protected LobbyManager _lobbyManager;
	protected LobbyManager.MatchingMode _matchingMode;
	protected int createRoomCount = 0;
	protected SimplePopup _loadPopup;
	public delegate void OnWillConfirmHandler();
	public OnWillConfirmHandler OnWillConfirm;

	protected MatchingManager.MultiPlayMatchingInfo _matchingInfo;

	public MatchingManager.MultiPlayMatchingInfo MatchingInfo 
	{ 
		get{ return _matchingInfo; } 
		set{ _matchingInfo = value; } 
	}

	protected SG2.UserProxy _proxy;
	protected SG2.UserPartyProxy _party;
	protected SG2.UserCharacterProxy _leaderProxy;
	private SG2.MultiPlayCreateRoomResponse _createRoomResponse;

	/// <summary>
	/// ゲームサーバへ接続、ルーム作成を行います
	/// </summary>
	private void ConnectAndCreateRoom()
	{
		createRoomCount = 0;

		// The mode is captured here because _OnJoinedLobby and CreateRoom read it later.
		_matchingMode = this.MatchingInfo.Mode;

		_proxy = new SG2.UserProxy();
		_party = new SG2.UserPartyProxy();
		// The proxies are kept in fields so that CreateRoom can build the owner's room party from
		// the same data.
		_leaderProxy = _party.GetLeaderUserCharacterFromPartyIndex((int)_questInfo.partyIndex);
		RoomPlayerParty playerParty = _lobbyManager.CreateRoomPlayerParty(_proxy, _party, (int)_questInfo.partyIndex);
		string partyJson = _lobbyManager.SerializeRoomPlayerParty(playerParty);

		// The matching info carries user id, nickname, rank, party index and the serialized party
		// JSON.
		SyncMatchingUserinfo matchingUserInfo = new SyncMatchingUserinfo(_proxy.userId, _proxy.nickName, (int)_proxy.rank, (int)_questInfo.partyIndex, partyJson);
		// The loading popup stays open until the room is joined or a lobby error arrives.
		_loadPopup = MenuController.Instance.ShowAddCommunicationsLoadingPopup(false, false);
		_lobbyManager.ConnectLobby(matchingUserInfo);
	}
	
	/// <summary>
	/// ロード画面クローズ
	/// </summary>
	private void CloseLoadingPopup()
	{
		if (_loadPopup != null) {
			_loadPopup.Close();
			_loadPopup = null;
		}
	}
	
	/// <summary>
	/// ロビーへの入場完了コールバック
	/// </summary>
	private void _OnJoinedLobby()
	{
		string json = string.Empty;

		bool isQuickMatch = _matchingInfo.IsEnableQuickMatch;

		// Multi-playプレイ用のsubmit_token. ルーム作成時から、プレイ終了時までずっと使います。
		MenuController.Instance.MultiplaySubmitToken = TimeUtils.SecondsSinceEpoch();

		SG2.MultiPlayCreateRoomRequest request = new SG2.MultiPlayCreateRoomRequest();
		request.caption = "";
		// FRIEND maps to "private"; RANDOM to "quick" when quick match is on, else "public"; any
		// other mode to "public".
		switch (_matchingMode)
		{
		case LobbyManager.MatchingMode.FRIEND:
			request.matchingMode = "private";
			break;
		case LobbyManager.MatchingMode.RANDOM:
			if (isQuickMatch)
			{
				request.matchingMode = "quick";
			}
			else
			{
				request.matchingMode = "public";	
			}
			break;
		default:
			request.matchingMode = "public";
			break;
		}
		request.dungeonId = _questInfo.dungeonId;
		request.questId   = _questInfo.questId;
		request.submitToken = MenuController.Instance.MultiplaySubmitToken;
			
		SG2.MultiPlayCreateRoomAPI api = new SG2.MultiPlayCreateRoomAPI(request);
		// Either way the callback reports the error as handled. On error the lobby is
		// disconnected; on success the response is stored before CreateRoom, which reads its
		// roomId and shareId.
		ScreenController.Instance.ExecuteClientAPI(api, "multiplay_create_room", delegate(SG2.APIError error) {
			UnityEngine.Debug.Log("MultiPlayCreateRoomAPI:OK");

			if (error != null) 
			{
				_lobbyManager.DisconnectLobby();
			} 
			else 
			{
				//ルーム情報を更新
				_createRoomResponse = api.Response;
				CreateRoom();
			}
			return /*handled=*/ true;
		}, this.CreateRoomAPIErrorDialogTypeHandler);
	}

	/// <summary>
	/// ルーム作成のAPIでのエラーハンドル
	/// </summary>
	/// <returns>The APIs error dialog type handler.</returns>
	/// <param name="error">Error.</param>
	/// <param name="context">Context.</param>
	private ScreenController.APIErrorDialogType CreateRoomAPIErrorDialogTypeHandler(SG2.APIError error, string context)
	{
		// Every create-room API error uses the OK dialog type.
		ScreenController.APIErrorDialogType type = ScreenController.APIErrorDialogType.OK;
		return type;
	}

	/// <summary>
	/// ルームへの入場完了コールバック
	/// </summary>
	private void _OnJoinedRoom()
	{
		// The loading popup is closed before the matching room screen is pushed.
		CloseLoadingPopup();
		MenuController.Instance.PushScreen(matchingRoomPrefab, (screen) => {    
			var rss = (MatchingRoomScreen)screen;
			rss.Load();
		});
	}
	
	/// <summary>
	/// ネットワーク 接続切断エラーコールバック
	/// </summary>
	private void _OnDisconnectError(RealTimeNetworkErrorInfo errorInfo)
	{
		CloseLoadingPopup();

		ScreenController.Instance.ShowMultiPlayErrorPopup(errorInfo);

		// Re-enabling lets the user confirm again after the error.
		enabled = true;
	}
	/// <summary>
	/// ルーム作成エラーコールバック
	/// </summary>
	/// <param name="errorInfo">Error info.</param>
	private void _OnCreateRoomError(RealTimeNetworkErrorInfo errorInfo)
	{
		Dbg.Error("####### OnCreateRoomError!!!!!! ####");
		// ルーム作成に失敗したら切断する
		string rID = _createRoomResponse.roomId;
		string sID = _createRoomResponse.shareId;
		// The lobby is disconnected before the loading popup closes and the error popup shows.
		_lobbyManager.DisconnectLobby();
		CloseLoadingPopup();
		ShowDisConnectError(errorInfo);
	}

	/// <summary>
	/// 切断処理
	/// </summary>
	/// <param name="errorInfo">Error info.</param>
	protected void ShowDisConnectError(RealTimeNetworkErrorInfo errorInfo)
	{
		ScreenController.Instance.ShowMultiPlayErrorPopup(errorInfo);
	}
	/// <summary>
	/// Multis the play quest validate API error dialog type handler.
	/// </summary>
	/// <returns>The play quest validate API error dialog type handler.</returns>
	/// <param name="error">Error.</param>
	/// <param name="context">Context.</param>
	public static ScreenController.APIErrorDialogType MultiPlayQuestValidateAPIErrorDialogTypeHandler(SG2.APIError error, string context)
	{
		// Codes not listed fall back to CANCEL_RETRY, as do timeouts and system failures;
		// connection and response read/parse errors get RETRY, and validation, limit and
		// restriction codes get OK.
		ScreenController.APIErrorDialogType type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
		switch (error.Code) {
		case "system_timeout":
		case "system_failure":
		case "unspecified":
			type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
			break;
		case "status_invalid":
		case "self_found":
		case "stamina_insufficient":
		case "not_found":
		case "friend_points_limit":
		case "characters_limit":
		case "tickets_limit":
		case "allow_helper_restriction":
		case "syntax_invalid":
		case "invalid_npc_helper":
		case "min_user_rank_restriction":
		case "max_user_rank_restriction":
		case "min_character_rarity_restriction":
		case "max_character_rarity_restriction":
		case "character_weapon_type_restriction":
		case "account_invalid":
		case "gone":
		case "": //Editor時？
			type = ScreenController.APIErrorDialogType.OK;
			break;
		case "internet_unreachable":
		case "connection":
		case "response_read":
		case "response_parse":
			type = ScreenController.APIErrorDialogType.RETRY;
			break;
		}
		return type;
	}

	/// <summary>
	/// マルチプレイクエストの開始バリデートAPIを呼びます
	/// 開始バリデートAPIの後に、クエスト開始のAPIを呼ぶようにし、そのためこのpublic static メソッドをここに定義しておりますが
	/// リアルタイムと関係のない処理なので、ここやMultiPlayRoomScreenに定義しまくるのではなく、別のクラスにまとめた方が良いかもしれません
	/// </summary>
	/// <param name="roomId">Room identifier.</param>
	/// <param name="playerCategory">Player category.</param>
	/// <param name="onAPIFinished">On API finished.</param>
	public static void CallMultiPlayQuestValidateAPI(string roomId, string playerCategory,
	                                                 ScreenController.OnAPIExecutionFinished onAPIFinished) {
		SG2.MultiPlayQuestValidateRequest request = new SG2.MultiPlayQuestValidateRequest();
		request.roomId = roomId;
		request.playerCategory = playerCategory;

		SG2.MultiPlayQuestValidateAPI api = new SG2.MultiPlayQuestValidateAPI(request);
		// The API runs under the "quests_start" context, with errors mapped by
		// MultiPlayQuestValidateAPIErrorDialogTypeHandler.
		ScreenController.Instance.ExecuteClientAPI(api, "quests_start",
		                                           onAPIFinished,
		                                          MultiPlayQuestValidateAPIErrorDialogTypeHandler);
	}

	/// <summary>
	/// オーナーのパーティ情報からルームを作成します
	/// </summary>
	protected void CreateRoom()
	{
		// The owner's default room party uses the proxies cached in ConnectAndCreateRoom and the
		// same party index; room and share ids come from the create-room response.
		RoomParty[] roomParty = _lobbyManager.CreateDeffaultRoomPartyForOwner(_proxy, _party, (int)_questInfo.partyIndex);
		string partyJson = _lobbyManager.SerializeRoomParty(roomParty);
		string roomId = _createRoomResponse.roomId;
		RoomProperties property = new RoomProperties(
			roomId,
			_matchingMode,
			"こめんと",
			(int)_questInfo.dungeonId,
			(int)_questInfo.dungeonEventId,
			(int)_questInfo.questId,
			_createRoomResponse.shareId,
			_matchingInfo.IsEnableQuickMatch,
			partyJson);
		_lobbyManager.CreateRoom(property);
	}
}
