using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using SG2;

#if FMTRB
	using FiveRocksUnity;
#endif

public class MenuController : ScreenController
{
  protected const string bgmClipName = "0";



  protected const uint MASTER_UPDATE_SECONDS = 600; // = 10*60s

  public const string MULTI_MODE_DUNGEON_BACKGROUND = "window_I_red";
  public const string MULTI_MODE_ACHIEVE_BACKGROUND = "window_L_red";

  public enum MultiplayMode
  {
    SOLO = 0,
    MULTI_OWNER = 1,
    MULTI_MEMBER = 2,
  }
  protected MultiplayMode _multiplayMode = MultiplayMode.SOLO;
  public MultiplayMode MultiplayModeState
  {
    get
    {
      return _multiplayMode;
    }
    set
    {
      _multiplayMode = value;
    }
  }


  protected uint _multiplayPartyIndex = 0;
  public uint MultiplayPartyIndex
  {
    get
    {
      return _multiplayPartyIndex;
    }
    set
    {
      _multiplayPartyIndex = value;
    }
  }

  protected uint _multiplaySubmitToken = 0;
  public uint MultiplaySubmitToken
  {
    get
    {
      return _multiplaySubmitToken;
    }
    set
    {
      _multiplaySubmitToken = value;
    }
  }



  public GameObject headerPrefab;
  protected HeaderController _header;
  public HeaderController Header
  {
    get
    {
      InitializeHeader();
      return _header;
    }
  }

  public GameObject footerPrefab;
  protected FooterController _footer;
  public FooterController Footer
  {
    get
    {
      InitializeFooter();
      return _footer;
    }
  }

  public GameObject questPrefab;
  public GameObject huntQuestPrefab;
  public GameObject partyPrefab;
  public GameObject shopPrefab;
  public GameObject gachaPrefab;
  public GameObject friendsPrefab;
  public GameObject otherPrefab;
  public GameObject playModePrefab;
  public GameObject initialPartyPrefab;
  public GameObject luckBonusPrefab;
  public GameObject missionClearPrefab;
  public GameObject missionFriendPrefab;
  public GameObject requestReviewPrefab;
  public GameObject loginBonusPrefab;
  public GameObject cumulativeLoginBonusPrefab;
  public GameObject helperRewardPrefab;
  public GameObject buyStonesPrefab;



  public MenuTutorialController tutorial;

  public BackgroundTexture backgroundTexture;
  public GameObject dontFollowObject;

  protected SimplePopup _lodingPopup;
  protected bool didClearTutorial;



  public static new MenuController Instance
  {
    get
    {
      if (_classInstance != null && _instance == _classInstance)
      {
        _classInstance.Construct();
        return _classInstance;
      }
      return null;
    }
    set
    {
      _instance = _classInstance = value;
    }
  }

  private static MenuController _classInstance = null;

  public static bool RaiseTutorialEvent(MenuTutorialEvent e, object p1 = null)
  {
    MenuController instance = Instance;
    if (instance == null)
    {
      return false;
    }
    return instance.tutorial.RaiseEvent(e, p1);
  }

  public static bool IsTutorialEnabled
  {
    get
    {
      MenuController instance = Instance;
      if (instance == null)
      {
        return false;
      }
      return instance.tutorial.IsEnabled;
    }
  }

  protected override bool OnConstruct()
    {
      
      Instance = this;
      InitializeBGM();
     
      base.OnConstruct();


      // Add AnalyticsSessionState on main camera.
      GameObject cameraObject = Camera.main.gameObject;
      cameraObject.AddComponent<FoxAnalyticsSession>();

      return true;
    }

  /**
   * Show notice popup.
   */
  public static void ShowNoticePopup()
  {
    NoticeHelper.CheckAndOpenPopup("menu.auto", null);
  }

  /**
    * BGMの初期化
    */
  protected void InitializeBGM()
  {
    var instance = SoundManager.Instance;
    if (instance == null)
    {
      return;
    }

    instance.OnDidUpdateBGMMuteState -= this.OnDidUpdateBGMMuteState;
    instance.OnDidUpdateBGMMuteState += this.OnDidUpdateBGMMuteState;
  }

  /**
   * BGMの解放
   */
  protected void ReleaseBGM()
  {
    var instance = SoundManager.Instance;
    if (instance == null)
    {
      return;
    }

    instance.OnDidUpdateBGMMuteState -= this.OnDidUpdateBGMMuteState;
  }

  /**
   * ミュート状態変更の通知
   */
  protected void OnDidUpdateBGMMuteState(bool isMuted)
  {
    if (isMuted)
    {
      // ミュート中の状態なのでアクティブ化しない
    }
    else
    {
      // アクティブ化
      StartCoroutine(this.DelayedPlayBGM(bgmClipName));
    }
  }




  public void Start()
  {
    LoadBackgroundTexture(this.backgroundTexture, "backgrounds/menu/default", false, (success) =>
    {
      StartCoroutine(DelayedPlayBgmOnBgmNone(bgmClipName, LoadUser));
    });
  }

    public void LoadBackgroundTexture(string resourceId, bool colored, OnDidLoadBackgroundTextureHandler handler)
	{
		this.backgroundTexture.Unload();
		LoadBackgroundTexture(this.backgroundTexture, resourceId, colored, handler);
	}

	protected override string GetBackgroundResourceId(int backgroundId)
	{
		return string.Format("backgrounds/menu/{0}.jpg", backgroundId);
	}

	protected void OnDestroy()
	{
		ReleaseBGM();
		if (ScreenController._instance == this)
		{
			ScreenController._instance = null;
		}
		if (_classInstance != null && _classInstance == this)
        {
          _classInstance = null;
        }
	}

  protected void LoadUser()
  {
    // Show first movie Campains
    if (!IsTutorialEnabled){
      FiveRocksContentController.RequestCampain(FiveRocksContentController.PlacementType.INTRO,
                                            FiveRocksContentData.ShowType.MANUAL);
    }
   SG2Instance.UserAccount.LoadUser(OnDidLoadUser);
   
  }

  protected void OnDidLoadUser(bool success)
  {
    if (success == false)
    {
      Dbg.Warning("Failed to initialize user. Registering user...");
      Dbg.Warning("Failed to initialize user. PreRegisterUser user...");
      this.PreRegisterUser();
    }
    else if(!SG2Instance.UserAccount.CanLogout)
    {
      Dbg.Warning("MenuController OnDidLoadUser CanLogout==false");
      Dbg.Warning("MenuController OnDidLoadUser CanLogout==false UpdateUserData");
      UpdateUserData(true);
    }
    else
    {
      Dbg.Warning("MenuController OnDidLoadUser success==true ");
      UpdateUserData(false);
    }
  }

  protected void CheckForceLoginForAppleReview(System.Action<bool> onForceLogin, SimplePopup popup = null)
  {
    Dbg.Warning("Start CheckForceLoginForAppleReview");

    if (popup == null)
    {
      popup = CreateCommunicationsLoadingPopup(true);
      popup.Show();
    }

    StartCoroutine(CheckAppleReview((bool review, URLClient.Error error) =>
    {

      if(error!=null)
      {
        Dbg.Error("CheckForceLoginForAppleReview Error:"+ error.ToString());
        CheckForceLoginForAppleReview(onForceLogin, popup);
        return ;
      }


      if (popup != null)
      {
        popup.Close();
      }

      Dbg.Warning("CheckForceLoginForAppleReview success:" + review);
      onForceLogin(review);
    }));

  }

  protected void ForceLoginForAppleReview()
  {
    SG2Instance.Client.IsCheckServer = true;
    if(SG2Instance.UserAccount.CanLogout)
    {
      UpdateUserData();
      return;
    }

    ForceUserLogin(false, false, (bool success) =>
    {
      if(!success)
      {
        ForceLoginForAppleReview();
      }
      else
      {
        UpdateUserData();
      }
    });
  }

  protected bool UpdateUserData(bool isUpdateBallonInfo=false)
  {
    check_time_s = Time.realtimeSinceStartup;
    bool useCacheValues = SG2Instance.UserAccount.UpdateData(
    (success, shouldRetry) =>
    {
      check_time_e = Time.realtimeSinceStartup;
      if (!success)
      {
        if (!shouldRetry)
        {
          LoadEntranceScene();
          return true;
        }
        else
        {
          StartCoroutine(this.RetryUpdateUserData(2.0f));
          return false;
        }
      }
      UserData userData = SG2Instance.User.Data;
      if (userData.profile.status == 1)
      {
        this.ChooseInitialParty();
        return true;
      }

      this.OnDidUpdateUserLoaded();

      return true;
    },
    isUpdateBallonInfo
    );

    return useCacheValues;
  }

  protected IEnumerator RetryUpdateUserData(float delay)
  {
    yield return MonoBehaviourBase.WaitForRealTimeSeconds(delay);

    UpdateUserData(false);
  }

  protected void PreRegisterUser()
  {
    UserPreRegisterAPI api = new UserPreRegisterAPI();

    ExecuteClientAPI(api, "users_preregister",
      (APIError error) =>
      {
        if (error != null)
        {
          LoadEntranceScene();
          return true;
        }

        PreRegisterAccountAnalytics();
        SG2Instance.UserAccount.SetGuestAuthToken(api.Response.authToken);
        return UpdateUserData(false);
      },
      (error, context) =>
      {
        APIErrorDialogType type = APIErrorDialogType.CANCEL_RETRY;
        switch (error.Code)
        {
          case "unspecified":
            type = APIErrorDialogType.CANCEL_RETRY;
            break;

          case "request_timeout":
          case "internet_unreachable":
          case "connection":
          case "response_read":
          case "response_parse":
            type = APIErrorDialogType.RETRY;
            break;
        }
        return type;
      }, true, false);
  }

  protected void ChooseInitialParty()
  {
    StartCoroutine(this.ChooseInitialPartyDelayed());
  }

  protected IEnumerator ChooseInitialPartyDelayed()
  {
    yield return new WaitForSeconds(0.1f);

    this.PushScreen(this.initialPartyPrefab, (SimpleScreen screen)=>
    {
      InitialPartySelectionScreen initialPartyScreen = (InitialPartySelectionScreen)screen;
      initialPartyScreen.OnDidChooseParty = (uint groupId) =>
      {
        initialPartyScreen.Close();
        RegisterUser(groupId);
      };
      initialPartyScreen.Load(()=>{
        initialPartyScreen = null;
        LoadEntranceScene();
      });
      if (initialPartyScreen != null)
      {
        initialPartyScreen.Show();
      }
    });
  }

  protected void RegisterUser(uint groupId)
  {
    // Don't save data while the party is being choosed.
    // So clear all the values updating time.
    SG2Instance.User.Data.ForgetValuesUpdateTimes();
    var request = new UserRegisterRequest();
    request.party = groupId;
    var api = new UserRegisterAPI(request);
    ExecuteClientAPI(api, "users_register",
      (APIError error) =>
        {
          if (error != null)
          {
            LoadEntranceScene();
            return true;
          }
          RegisterAccountAnalytics(groupId);
          this.UpdateUserData(false);
          return false;
        },
      (error, context) =>
        {
          var type = APIErrorDialogType.CANCEL_RETRY;
          switch (error.Code)
          {
            case "unspecified":
            type = APIErrorDialogType.CANCEL_RETRY;
            break;
            case "status_invalid":
            case "party_cost_limit":
            case "syntax_invalid":
            case "not_found":
            type = APIErrorDialogType.OK;
            break;
            case "internet_unreachable":
            case "connection":
            case "response_read":
            case "response_parse":
            type = APIErrorDialogType.RETRY;
            break;
          }
          return type;
        },
      true,
      false
    );
  }

  protected void OnDidUpdateUserLoaded()
  {
    
    this.tutorial.Initialize();
    this.ProcessCurrentQuestParticipation((bool questResume) =>
    {
      if (!questResume)
      {
        this.ResumeTutorialOrNormalMode();
      }
    });
  }

  protected void ResumeTutorialOrNormalMode(bool autoDungeonSelect = false,uint dungeonId=0)
  {
    this.tutorial.Initialize();
    if (this.tutorial.Resume())
    {
      Dbg.Warning("Resuming tutorial");
    }
    else
    {
      Dbg.Warning("Resuming normal mode");

      IUserData userData = SG2Instance.User.Data;
      UserContLoginRewardData contLoginRewards = userData.contLoginRewards;
      IUserHelperRewardData helperReward = userData.helperReward;
      
      IUserCumulativeLoginRewardData cumulativeLogin = null;
      if (userData.cumulativeLogin != null)
      {
        cumulativeLogin = userData.cumulativeLogin.rewardData;
      }



      if (contLoginRewards != null)
      {
        Dbg.Warning("Showing login bonus");
        ContLoginAnalytics();
        this.ShowLoginBonus();
      }
      else if (helperReward != null)
      {
        Dbg.Warning("Showing helper reward");
        ShowHelperReward();
      }
      else if(cumulativeLogin  != null)
      {
        Dbg.Warning("Showing cumulative login reward");
        CumulativeLoginAnalytics();
        this.ShowCumulativeLoginBonus(cumulativeLogin);
      }
      else
      {
        Dbg.Warning("Showing quest screen");
        ShowPlayModeSelectScreen();
      }
    }
  }

  protected void ProcessCurrentQuestParticipation(System.Action<bool> onComplete)
  {
    UnityEngine.Debug.Log("ProcessCurrentQuestParticipation");

    UserCurrentQuestParticipationData participation = SG2Instance.User.Data.currentQuestParticipation;
    
    UnityEngine.Debug.Log("participation:" + participation);

    if (participation != null)
    {
      UnityEngine.Debug.Log("playmode:" + participation.playMode);
      UnityEngine.Debug.Log("playerCategory:" + participation.playerCategory);
      
      if (participation.IsWon)
      {
        
        if (participation.playMode == QuestPlayMode.Solo)
        {
          WinQuestParticipation(participation);
        }
        else
        {
          WinQuestParticipationMulti(participation);
        }
        onComplete(true);
        return;
      }
      else if (participation.IsLost)
      {
        this.LoseQuestParticipation(participation);
        onComplete(true);
        return;
      }
      else if (participation.playMode == QuestPlayMode.Multiplay)
      {
        if (participation.playerCategory == "owner")
        {
          participation.isMultiplayMasterOnly=true;
        }
        else
        {
          //Multimember is processed as lose on startup
          this.LoseQuestParticipation(participation);
          onComplete(true);
          return;
        }
      }

      if (participation.IsUndecided)
      {
        UserCurrentQuestBattleStateData battleState = participation.battleStateData;
        if (battleState == null)
        {
          Dbg.Warning("Skip Battle Resume: battleStateData is null");
          this.FailBattleResume(delegate()
           {
            onComplete(false);
            return;
          });
          return;
        }



        Dbg.Warning("Start Battle Resume: battleStateData ver " + battleState.version);

        // battleStateDataのバージョンが違うかのチェック
        // バージョンが異なる場合、逆シリアル化→再シリアル化
        if (battleState.version != UserCurrentQuestBattleStateData.VERSION)
        {
          battleState = MigrateUserCurrentQuestBattleState.Migrate(battleState);
          if (battleState == null)
          {
            Dbg.Warning("Fail Battle Resume");
            this.FailBattleResume(delegate()
            {
              onComplete(false);
              return;
            });
            return;
          }
        }



        var participationUtils = new UserCurrentQuestParticipationDataUtils(participation);
        List<string> resourceIds = participationUtils.GetResourceIds();
        this.DownloadResourcesWithPopup(resourceIds, true, true, (resourceError, downloadStates, popup) =>
        {
          if (resourceError != null)
          {
            if (popup != null)
            {
              popup.Close();
            }
            onComplete(false);
            return;
          }
          else
          {
            List<string> safeResourceIds = participationUtils.GetFailedSafeResourceIds();
            this.DownloadResources(safeResourceIds, null, null, null, null, (resourceError_fs, downloadStates_fs) =>
            {
              onComplete(true);
              StartCoroutine(LoadQuestSceneDelayed());
            });
          }
        });
        return;
      }
    }

    onComplete(false);
    return;
  }

  protected void WinQuestParticipationMulti(UserCurrentQuestParticipationData participation)
  {
    var req = new MultiPlayQuestWinRequest();
    req.dungeonId = participation.request.dungeonId;
    req.questId = participation.request.questId;
    req.roomId = participation.roomId;
    req.achievements = participation.clearedAchievements;
    req.playerCategory = participation.playerCategory;
    req.submitToken = participation.multiplaySubmitToken;
    var api = new MultiPlayQuestWinAPI(req);

    ExecuteClientAPI(api, "quests_win",
      (APIError error) =>
      {
        var onDidRequestReview = this.GetOnDidRequestReview(participation);
        var onDidShowFriendRequest = this.GetOnDidShowFriendRequest(participation, api.Response, onDidRequestReview);




        if (error != null)// fail to quest clear api
        {
          List<MultiPlayQuestParty> questParty = this.GetDummyPartyData(participation);
          this.ShowFriendRequestScreenAfterQuestClear(participation, onDidShowFriendRequest, questParty, new List<uint>());
        }
        else // sucecess to quest clear api
        {

          FiveRocksSendMultiplayQuestClear(req.questId, req.dungeonId);

          this.PushLuckBonusScreen(api.Response, GetOnDeleteLuckBonusScreen(participation, api.Response));

        }





        return true;
      },
      QuestWinAPIErrorDialogTypeHandler,
      true, false);
  }

  protected System.Action GetOnDeleteLuckBonusScreen(UserCurrentQuestParticipationData participation, MultiPlayQuestWinResponse questWinResponse)
  {
    System.Action callback = ()=>{
      this.ShowQuestResultScreen (participation,questWinResponse);
    };

    return callback;
  }

  protected void ShowQuestResultScreen(UserCurrentQuestParticipationData participation, MultiPlayQuestWinResponse questWinResponse)
  {
    var onDidRequestReview = this.GetOnDidRequestReview(participation);
    var onDidShowFriendRequest = this.GetOnDidShowFriendRequest(participation, questWinResponse, onDidRequestReview);
    this.DeleteQuestParticipation();
    this.WinQuestScreen(participation, questWinResponse,
      this.GetOnCloseResultScreen (this.tutorial.IsEnabled, participation,questWinResponse.multiPlayQuestParty, onDidShowFriendRequest, questWinResponse.firstMeetingBonus
    ));
  }

  protected void WinQuestParticipation(UserCurrentQuestParticipationData participation)
  {
    var req = new UserQuestWinRequest();
    req.questId = participation.request.questId;
    req.dungeonEventId = participation.response.dungeonEventId;
    req.achievements = participation.clearedAchievements;
    var api = new UserQuestWinAPI(req);



    var tutorialWasEnabled = this.tutorial.IsEnabled;
    didClearTutorial = false;

    ExecuteClientAPI(api, "quests_win",
      (APIError error) =>
      {
        var onDidRequestReview = this.GetOnDidRequestReview(participation);
        var onDidShowFriendRequest = this.GetOnDidShowFriendRequest(participation, api.Response, onDidRequestReview);
        List<MultiPlayQuestParty> multiPlayQuestParty = this.GetDummyPartyData(participation);
        this.DeleteQuestParticipation();


        if (error != null)
        {
         

          ShowFriendRequestScreenAfterQuestClear(participation, onDidShowFriendRequest, multiPlayQuestParty, null);
        }
        else
        {
          FiveRocksSendQuestClear(req);
          var onCloseResultScreen = this.GetOnCloseResultScreen(tutorialWasEnabled, participation, multiPlayQuestParty, onDidShowFriendRequest, null);
          this.WinQuestScreen(participation, api.Response, onCloseResultScreen);
        }
        return true;
      },
      QuestWinAPIErrorDialogTypeHandler,
      true, false);
  }

  protected List<MultiPlayQuestParty> GetDummyPartyData(UserCurrentQuestParticipationData participation)
  {
    List<MultiPlayQuestParty> parties = new List<MultiPlayQuestParty>();
    MultiPlayQuestParty party = new MultiPlayQuestParty();

    bool success = true;
    
    
    if(participation.playMode==QuestPlayMode.Solo)
    {
      if(participation.request.useHelperNpc==false)
      {
        try
        {
          party.userId = uint.Parse (participation.request.helperUserId); 
          party.characterId = participation.helper.leader.characterId;
          party.level = participation.helper.leader.level;
          party.skillLevel = participation.helper.leader.skillLevel;
          party.luck = 1; // 此処は違う祭りが、エラー時に運気(前項)ボーナスを入れるのはこのスクリプトのみの仕様
          party.dataType = MultiPlayQuestParty.DataType.Dummy;
        }
        catch
        {
          success = false;
        }

        if (success)
        {
          parties.Add(party);
        }

      }
    }
    else if(participation.playMode==QuestPlayMode.Multiplay)
    {
        for(int num = 0; num<participation.multiplayUserIds.Length; num++)
        {
        party = new MultiPlayQuestParty();
        success = true;

        try
        {
            party.userId = uint.Parse(participation.multiplayUserIds[num]);
            party.characterId = ConvertCharacterParamIntToUInt(participation.multiplayCharacterIds[num]);
            party.level = ConvertCharacterParamIntToUInt(participation.multiplayCharacterLevels[num]);
            party.skillLevel = ConvertCharacterParamIntToUInt(participation.multiplayCharacterSkillLevels[num]);
        }
        catch
        {
            Dbg.Error(string.Format("[MenuController] ConvertCharacterParamStringToUInt : userId = {0}, characterId = {1}, level = {2}, skillLevel = {3}",participation.multiplayUserIds[num],participation.multiplayCharacterIds[num], participation.multiplayCharacterLevels[num], participation.multiplayCharacterSkillLevels[num]));
            success = false;

        }
        party.luck = 1; // 此処は違うが、エラー時に運気(前項)ボーナスを入れるのはこのスクリプトのみの仕様
        party.dataType = MultiPlayQuestParty.DataType.Dummy;

        if (success)
        {
          parties.Add(party);
        }


      }
    }
    

    return parties;
  }

  public static uint ConvertCharacterParamIntToUInt(int intValue)
  {
    uint value = 0;
  
    if (intValue < 0)
    {
      value = 0;
    }
    else
    {
      value = (uint)intValue;
    }
    return value;
  }


    protected System.Action GetOnDidRequestReview(UserCurrentQuestParticipationData participation)
  {
    System.Action onDidRequestReview = delegate()
    {
      this.ResumeTutorialOrNormalMode(true, participation.request.dungeonId);
    };

    return onDidRequestReview;
  }

  protected System.Action GetOnDidShowFriendRequest(UserCurrentQuestParticipationData participation, IQuestWinResponse response, System.Action onDidRequestReview)
  {
    System.Action onDidShowFriendRequest = delegate()
    {
      if (!didClearTutorial)
      {
        this.ShowRequestReviewScreenAfterQuestClear(participation, response, onDidRequestReview);
      }
      else
      {
        this.tutorial.ShowFirstFreeRareGachaTutorialSub0();
      }
    };
    return onDidShowFriendRequest;
  }

  protected System.Action GetOnCloseResultScreen(bool tutorialWasEnabled, UserCurrentQuestParticipationData participation, List<MultiPlayQuestParty> multiplayParty, System.Action onDidShowFriendRequest,List<uint> firstMeetingBonus)
  {
    System.Action onCloseResultScreen = delegate()
    {
      if (tutorialWasEnabled)
      {
        this.tutorial.Initialize();
        if (!this.tutorial.IsEnabled)
        {
          didClearTutorial = true;
          this.OnDidClearTutorial(delegate()
          {
            this.ShowFriendRequestScreenAfterQuestClear(participation, onDidShowFriendRequest, multiplayParty, firstMeetingBonus);
          });
          return;
        }
      }
      this.ShowFriendRequestScreenAfterQuestClear(participation, onDidShowFriendRequest, multiplayParty, firstMeetingBonus);
      return;
    };
    return onCloseResultScreen;
  }

  protected APIErrorDialogType QuestWinAPIErrorDialogTypeHandler(APIError error, string context)
  {
    var type = APIErrorDialogType.CANCEL_RETRY;
    switch (error.Code)
    {
      case "system_timeout":
      case "system_failure":
      case "unspecified":
        type = APIErrorDialogType.CANCEL_RETRY;
        break;
      case "status_invalid":
      case "account_invalid":
      case "not_found":
      case "platform_invalid":
      case "invalid_submit_token":
        type = APIErrorDialogType.OK;
        break;
      
      case "stones_not_confirmed":
        type = APIErrorDialogType.HIDE_AND_CLOSE;
        break;

      case "internet_unreachable":
      case "connection":
      case "response_read":
      case "response_parse":
        type = APIErrorDialogType.RETRY;
        break;
    }
    return type;
  }

  void FiveRocksSendQuestClear(UserQuestWinRequest req)
  {
    #if FMTRB
      try
      {
        if(req == null)
        {
          return;
        }

          if (req.questId < 90000)
          {
            FiveRocks.TrackEvent("ClearQuest","Normal",req.questId+"",req.dungeonEventId+"","ClearQuestCount",(long)1,null,(long)0,null,(long)0);
          }
          else
          {
            FiveRocks.TrackEvent("ClearQuest","Special",req.questId+"",req.dungeonEventId+"","ClearQuestCount",(long)1,null,(long)0,null,(long)0);
          }
      }
     catch(System.Exception e)
      {
        Dbg.Error(e.Message);
        Dbg.Error("############# [ERROR!]FiveRocks TrackEvent Clear-Quest");
      }
    #endif

  }

  void FiveRocksSendMultiplayQuestClear(uint questId, uint dungeonId)
  {
#if FMTRB
    try
    {
      if (questId < 90000)
      {
        FiveRocks.TrackEvent("MultiClearQuest","Normal",questId+"",dungeonId+"","ClearQuestCount",(long)1,null,(long)0,null,(long)0);
      }
      else
      {
        FiveRocks.TrackEvent("MultiClearQuest","Special",questId+"",dungeonId+"","ClearQuestCount",(long)1,null,(long)0,null,(long)0);
      }
    }
    catch (System.Exception e)
    {
      Dbg.Error(e.Message);
      Dbg.Error("############# [ERROR!]FiveRocks TrackEvent Clear-Quest");
    }
#endif

  }

  void FiveRocksSendQuestFailed(UserQuestLoseRequest req)
  {
    #if FMTRB
      try
      {
        if(req == null)
        {
          return;
        }

          if (req.questId < 90000)
          {
            FiveRocks.TrackEvent("FailedQuest","Normal",req.questId+"",req.dungeonEventId+"","FailedQuestCount",(long)1,null,(long)0,null,(long)0);
          }
          else
          {
            FiveRocks.TrackEvent("FailedQuest","Special",req.questId+"",req.dungeonEventId+"","FailedQuestCount",(long)1,null,(long)0,null,(long)0);
          }
      }
     catch(System.Exception e)
      {
        Dbg.Error(e.Message);
        Dbg.Error("############# [ERROR!]FiveRocks TrackEvent Failed-Quest");
      }
    #endif

  }

  void FiveRocksSendMultiplayQuestFailed(uint questId, uint dungeonId)
  {
#if FMTRB
    try
    {
      if (questId < 90000)
      {
        FiveRocks.TrackEvent("MultiFailedQuest","Normal",questId+"",dungeonId+"","FailedQuestCount",(long)1,null,(long)0,null,(long)0);
      }
      else
      {
        FiveRocks.TrackEvent("MultiFailedQuest","Special",questId+"",dungeonId+"","FailedQuestCount",(long)1,null,(long)0,null,(long)0);
      }
    }
    catch (System.Exception e)
    {
      Dbg.Error(e.Message);
      Dbg.Error("############# [ERROR!]FiveRocks TrackEvent Failed-Quest");
    }
#endif

  }

  public void FiveRocksSendQuestStart(UserQuestStartRequest req, uint dungeonEventId)
  {
    #if FMTRB  
      try
      {
        if(req == null)
        {
          return;
        }

          if (req.questId < 90000)
          {
            FiveRocks.TrackEvent("StartQuest","Normal",req.questId+"",dungeonEventId+"","StartQuestCount",(long)1,null,(long)0,null,(long)0);
          }
          else
          {
            FiveRocks.TrackEvent("StartQuest","Special",req.questId+"",dungeonEventId+"","StartQuestCount",(long)1,null,(long)0,null,(long)0);
          }
      }
     catch(System.Exception e)
      {
        Dbg.Error(e.Message);
        Dbg.Error("############# [ERROR!]FiveRocks TrackEvent Start-Quest");
      }
    #endif
  }

  public void FiveRocksSendMultiPlayQuestStart(uint questId, uint dungeonId)
  {
#if FMTRB  
    try
    {
      if (questId < 90000)
      {
        FiveRocks.TrackEvent("MultiStartQuest","Normal",questId+"",dungeonId+"","StartQuestCount",(long)1,null,(long)0,null,(long)0);
      }
      else
      {
        FiveRocks.TrackEvent("MultiStartQuest","Special",questId+"",dungeonId+"","StartQuestCount",(long)1,null,(long)0,null,(long)0);
      }
    }
    catch (System.Exception e)
    {
      Dbg.Error(e.Message);
      Dbg.Error("############# [ERROR!]FiveRocks TrackEvent Start-Quest");
    }
#endif
  }

  protected void LoseQuestParticipation(UserCurrentQuestParticipationData participation)
  {
    var req = new UserQuestLoseRequest();
    req.questId = participation.request.questId;
    req.dungeonEventId = participation.response.dungeonEventId;

    if(participation.playMode == QuestPlayMode.Solo)
    {
      var api = new UserQuestLoseAPI(req);

      System.Action callback = delegate()
      {
        this.ResumeTutorialOrNormalMode();
      };


      ExecuteClientAPI(api, "quests_lose",
        (APIError error) =>
        {
          FiveRocksSendQuestFailed(req);
          List<MultiPlayQuestParty> questParty = this.GetDummyPartyData(participation);
         this.DeleteQuestParticipation();
          this.ShowFriendRequestScreenAfterQuestClear(participation, callback, questParty, null);
          return true;
        },
        (error, context) =>
        {
          var type = APIErrorDialogType.CANCEL_RETRY;
          switch (error.Code)
          {
            case "unspecified":
              type = APIErrorDialogType.CANCEL_RETRY;
              break;
            case "status_invalid":
              case "syntax_invalid":
              case "invalid_submit_token":
              type = APIErrorDialogType.OK;
              break;
            case "not_found":
              type = APIErrorDialogType.HIDE_AND_CLOSE;
              break;
            case "internet_unreachable":
            case "connection":
            case "response_read":
            case "response_parse":
              type = APIErrorDialogType.RETRY;
              break;
          }
          return type;
        },
      true, false);
    }
    else
    {
      var req_multi = new MultiPlayQuestLoseRequest();
      req_multi.roomId = participation.roomId;
      req_multi.submitToken = participation.multiplaySubmitToken;
      Debug.Log("multi_req.roomId:" + req_multi.roomId);
      Debug.Log("multi_req.submitToken:" + req_multi.submitToken);
      var api = new MultiplayQuestLoseAPI(req_multi);

      System.Action callback = delegate()
      {
        this.ResumeTutorialOrNormalMode();
      };
      
      ExecuteClientAPI(api, "quests_lose",
        (APIError error) =>
        {
          FiveRocksSendMultiplayQuestFailed (participation.request.questId, participation.request.dungeonId);
          List<MultiPlayQuestParty> questParty = new List<MultiPlayQuestParty>();
          
            for (int num = 0; num < participation.multiplayUserIds.Length; num++)
            {
                MultiPlayQuestParty party = new MultiPlayQuestParty();
                party.luck = 1; // 万一のために入れておく
                party.dataType = MultiPlayQuestParty.DataType.Dummy;

                bool success = true;
                try
                {
                    party.userId = uint.Parse(participation.multiplayUserIds[num]);
                    party.characterId = (uint)participation.multiplayCharacterIds[num];
                    party.level = (uint)participation.multiplayCharacterLevels[num];
                    party.skillLevel = (uint)participation.multiplayCharacterSkillLevels[num];
                }
                catch
                {
                    success = false;
                }

                if (success)
                {
                    questParty.Add(party);
                }

 
            }

          this.DeleteQuestParticipation();
          this.ShowFriendRequestScreenAfterQuestClear(participation, callback, questParty, null);

          return true;
        },
        (error, context) =>
        {
          var type = APIErrorDialogType.CANCEL_RETRY;
          switch (error.Code)
          {
            case "unspecified":
              type = APIErrorDialogType.CANCEL_RETRY;
              break;
            case "status_invalid":
              case "syntax_invalid":
              case "invalid_submit_token":
              type = APIErrorDialogType.OK;
              break;
            case "not_found":
              type = APIErrorDialogType.HIDE_AND_CLOSE;
              break;
            case "internet_unreachable":
            case "connection":
            case "response_read":
            case "response_parse":
              type = APIErrorDialogType.RETRY;
              break;
          }
          return type;
        },
      true, false);
    }
  }

  protected void DeleteQuestParticipation()
  {
    SG2Instance.User.UpdateData(
      (UserData prevData, UserData curData, uint _) =>
      {
        curData.currentQuestParticipation = null;
        return true;
      }, true
    );
  }

  protected void PushLuckBonusScreen(MultiPlayQuestWinResponse winResponse, System.Action callback)
  {



    this.PushScreen(this.luckBonusPrefab, (SimpleScreen screen) =>
    {
      LuckBonusScreen luckScreen = (LuckBonusScreen)screen;

      SimpleScreen.OnWillDestroyHandler del=null;
      del = delegate(SimpleScreen screen2)
      {
        if(del!=null)
        {
          luckScreen.OnWillDestroy -= del;
          del = null;

          callback();
        }
      };
      luckScreen.OnWillDestroy += del;




      luckScreen.Load(winResponse, () =>
      {
        if(del!=null) {
          ScreenController.Instance.PopScreen();
        }
      });

    });
  }

  protected void WinQuestScreen(UserCurrentQuestParticipationData participation, IQuestWinResponse winResponse, System.Action callback)
  {





    this.PushScreen(this.missionClearPrefab, (SimpleScreen screen) =>
    {
      MissionClearScreen clearScreen = (MissionClearScreen)screen;
      
      
      SimpleScreen.OnWillDestroyHandler del=null;
      del = delegate(SimpleScreen screen2)
      {
        if(del!=null)
        {
          clearScreen.OnWillDestroy -= del;
          del = null;

          callback();
        }
      };
      clearScreen.OnWillDestroy += del;

      clearScreen.Load(participation, winResponse, () =>
      {
        if(del!=null) {
          ScreenController.Instance.PopScreen();
        }
      });

   
    });
  }


  protected void OnDidClearTutorial(System.Action callback)
  {
    ContinueLoginUser(ShowLoginReason.TutorialOver, (bool success) =>
    {
      callback();
    }, true);
  }

  protected bool ShouldShowFriendRequestScreenAfterQuestClear(UserCurrentQuestParticipationData participation)
  {
    return (
      participation != null &&
      participation.request != null &&
      participation.response != null &&
      participation.helper != null &&
      !string.IsNullOrEmpty(participation.request.helperUserId)
    );
  }

  protected void ShowFriendRequestScreenAfterQuestClear(
    UserCurrentQuestParticipationData participation, 
    System.Action callback, 
    List<MultiPlayQuestParty> questParty, 
    List<uint> firstMeetingBonus)
  {
    if (participation.playMode != QuestPlayMode.Multiplay
        && !this.ShouldShowFriendRequestScreenAfterQuestClear(participation))
    {
      callback();
      return;
    }
    
    this.PushScreen(this.missionFriendPrefab, (SimpleScreen screen) =>
    {
        SimpleScreen.OnWillDestroyHandler del = null;

        FriendRequstScreen friendScreen = (FriendRequstScreen)screen;



        friendScreen.Load(participation, questParty,firstMeetingBonus);

        del = delegate (SimpleScreen screen2)
        {
            if (del != null)
            {
                friendScreen.OnWillDestroy -= del;
                del = null;

                callback();
            }
        };
        friendScreen.OnWillDestroy += del;

        friendScreen.Show();
    });
  }

  //------------------
  // requestReview 
  //-------------------
  protected bool ShouldShowRequestReviewScreenAfterQuestClear(UserCurrentQuestParticipationData participation ,IQuestWinResponse response)
  {
    bool isLastQuestOfDungeon = true;
    #if UNITY_EDITOR || PRODUCTION_BUILD
      isLastQuestOfDungeon = MissionUtils.IsLastQuestOfDungeon(participation.request.dungeonId, participation.request.questId);
    #endif
    return (!ScreenController.IsBeta &&
            participation != null && 
            participation.request != null &&
            response != null &&
            response.isFirstClear &&
            RequestReviewScreen.HasResourceId(participation.request.dungeonId) &&
            isLastQuestOfDungeon == true
            );

  }

  protected void CheckBetaTest(BetaCheckMethodDelegate onBetaCheckEnd)
  {
    this.StartCoroutine(
      ScreenController.Instance.CheckBetaTestOnReviewRequest(onBetaCheckEnd, this.CheckBetaTest)
      );
  }
  protected void ShowRequestReviewScreenAfterQuestClear(UserCurrentQuestParticipationData participation, IQuestWinResponse response, System.Action callback)
  {

    _lodingPopup = CreateCommunicationsLoadingPopup(true);
    _lodingPopup.Show();

    ScreenController.BetaTestChkErrorCnt = 0;

    BetaCheckMethodDelegate onBetaCheck = () =>
    {
      _lodingPopup.Close();

        if (!this.ShouldShowRequestReviewScreenAfterQuestClear(participation, response))
        {
            callback();
            return;
        }

        List<string> resourceIds = new List<string>();
        resourceIds.Add(RequestReviewScreen.GetResourceId(participation.request.dungeonId));

        this.DownloadResourcesWithPopup(resourceIds, true, true, delegate(SG2.ClientResourceError resourceError, ResourceMapDownloadState downloadStates, DownloadPopup popup)
        {
          if (popup != null)
          {
            popup.Close();
          }
          if (resourceError != null)
          {
            callback();
            return;
          }

          this.PushScreen(this.requestReviewPrefab, (SimpleScreen screen) =>
          {
            SimpleScreen.OnWillDestroyHandler del=null;

            RequestReviewScreen requestReviewScreen = (RequestReviewScreen)screen;
            requestReviewScreen.Setup(participation.request.dungeonId);
            
            del = delegate(SimpleScreen screen2)
            {
              if(del!=null)
              {
                requestReviewScreen.OnWillDestroy -= del;
                del = null;

                callback();
              }
            };
            requestReviewScreen.OnWillDestroy += del;
            requestReviewScreen.Show();
          });
        });
    }; 
    CheckBetaTest(onBetaCheck);
  }
  public void LoadEntranceScene()
  {
    AGPManager agp = AGPManager.Instance;
    if (agp != null)
    {
      agp.DestroyAGP();
    }
    Application.LoadLevel(
      "Entrance"
    );
  }

  protected void InitializeHeader()
  {
    if (_header != null)
    {
      return;
    }

    GameObject header = NGUIUtils.Instantiate(headerPrefab, this.mainContainer, null);
    _header = header.GetComponentInChildren<HeaderController>();
  }

  protected void InitializeFooter()
  {
    if (_footer != null)
    {
      return;
    }

    GameObject footer = NGUIUtils.Instantiate(footerPrefab, this.mainContainer, null);
    _footer = footer.GetComponentInChildren<FooterController>();
    _footer.MenuCtrl = this;
  }

  public override void ShowHeader()
  {
    InitializeHeader();
    _header.Show();
  }

  public override void HideHeader()
  {
    if (_header == null)
    {
      return;
    }

    InitializeHeader();
    _header.Hide();
  }

  public override void ShowFooter()
  {
    InitializeFooter();
    _footer.Show();
  }

  public override void HideFooter()
  {
    if (_footer == null)
    {
      return;
    }

    InitializeFooter();
    _footer.Hide();
  }

  public void ShowOtherScreen(bool force = false, bool toInvite = false)
  {
      this._footer.SetSaleBalloonDisplayState(true);
      if (!toInvite)
      {
          this.ShowScreen(this.otherPrefab, force, null);
      }
      else
      {
          OnDidPush onDidPush = (SimpleScreen screen) =>
          {
              OtherMainScreen otherScreen = (OtherMainScreen)screen;
              otherScreen.TransitionToInviteScreen();
          };
          this.ShowScreen(this.otherPrefab, force, onDidPush);
      }
  }

  public void ShowOrSwitchModeQuestScreen()
  {
    if (this.TopScreen != null
        && this.TopScreen.Prefab == this.questPrefab)
    {
      var dungeonScreen = this.TopScreen.GetComponent<DungeonSelectionScreen>();
      if (dungeonScreen != null)
      {
        dungeonScreen.SwitchMode();
      }
    }
    else if (this.TopScreen != null
        && this.TopScreen.Prefab == this.huntQuestPrefab)
    {
      var dungeonScreen = this.TopScreen.GetComponent<HuntDungeonSelectionScreen>();
      if (dungeonScreen != null)
      {
        dungeonScreen.SwitchMode();
      }
    }
    else
    {
      ShowQuestScreenFromDungeonType(DungeonSelectionScreen.type);
    }
  }

  public void ShowQuestScreenFromDungeonType(uint dungeonType, bool forceShow = false, bool autoDungeonSelect = false, uint dungeonId = 0, bool forceSelect = false)
  {
    uint nextDungeonType = (dungeonType <= (uint)MasterDungeonProxy.DungeonType.Hunt) ? dungeonType :
                            (uint)MasterDungeonProxy.DungeonType.Normal;
    DungeonSelectionScreen.type = nextDungeonType;

    // ダンジョンタイプで呼ぶ画面切り替える
    if ((nextDungeonType == (uint)MasterDungeonProxy.DungeonType.Normal)
      || (nextDungeonType == (uint)MasterDungeonProxy.DungeonType.SpecialMission))
   {
        this.ShowQuestScreen(forceShow, autoDungeonSelect, dungeonId, forceSelect);
    }
    else
    {
        this.ShowHuntQuestScreen(forceShow, autoDungeonSelect, dungeonId, forceSelect);
    }

    if (!IsTutorialEnabled)
    {
      StartCoroutine(FiveRocksContentController.ShowCampain(FiveRocksContentController.PlacementType.INTRO));
    }
  }

  protected void ShowQuestScreen(bool forceShow = false, bool autoDungeonSelect = false, uint dungeonId = 0, bool forceSelect = false)
  {
      if (!autoDungeonSelect)
      {
          this.ShowScreen(this.questPrefab, forceShow, null);
      }
      else
      {
          OnDidPush onDidPush = (SimpleScreen screen) =>
          {
              DungeonSelectionScreen dungeonScreen = (DungeonSelectionScreen)screen;
              dungeonScreen.SelectDungeon(dungeonId, forceSelect);
          };
          this.ShowScreen(this.questPrefab, forceShow, onDidPush);
      }
  }

  protected void ShowHuntQuestScreen(bool forceShow = false, bool autoDungeonSelect = false, uint dungeonId = 0, bool forceSelect = false)
  {
    if (!autoDungeonSelect)
    {
      this.ShowScreen(this.huntQuestPrefab, forceShow, null);
    }
    else
    {
      OnDidPush onDidPush = (SimpleScreen screen) =>
      {
        HuntDungeonSelectionScreen dungeonScreen = (HuntDungeonSelectionScreen)screen;
        dungeonScreen.SelectDungeon(dungeonId, forceSelect);
      };
      this.ShowScreen(this.huntQuestPrefab, forceShow, onDidPush);
    }
  }

  public void ShowPartyScreen()
  {
    this.ShowScreen(this.partyPrefab);
  }

  public void ShowPlayModeSelectScreen()
  {
    // マルチクエスト募集プレハブ
    this.ShowScreen(this.playModePrefab, false, (SimpleScreen screen) =>
    {
      PlayModeSelectScreen playmodeScreen = (PlayModeSelectScreen)screen;
      playmodeScreen.Load();
    });
  }

  public void ShowShopScreen()
  {

    FiveRocksContentController.RequestCampain(FiveRocksContentController.PlacementType.SHOP_TOP,FiveRocksContentData.ShowType.AUTO);
    this.ShowScreen(this.shopPrefab);
  }

  public void ShowPurchaseScreen(System.Action<bool> onSuccess)
  {
      FiveRocksContentController.RequestCampain(FiveRocksContentController.PlacementType.SHOP_SOUL,FiveRocksContentData.ShowType.AUTO);
      
    const uint UPDATE_SECONDS = MASTER_UPDATE_SECONDS;

    this.ContinueUpdateMasterData((bool success) =>
    {
      if (success == false)
      {
        onSuccess(success);
        return;
      }

      this.PushScreen(this.buyStonesPrefab, (SimpleScreen screen) =>
      {

        ShopStonePurchaseScreen purchaseScreen = (ShopStonePurchaseScreen)screen;

        SimpleScreen.OnWillDestroyHandler del=null;
        del = delegate(SimpleScreen screen2)
        {
          screen2.OnWillDestroy -= del;
          del = null;
          onSuccess(true);
        };
        purchaseScreen.OnWillDestroy += del;
      });
    }, UPDATE_SECONDS);
  }

  public void ShowShopStoneInsufficient(System.Action<bool> purchaseInterrupt)
  {

    var popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup(I18nInstance.LocalizeI18nKeyForPlatform("shop_stones_insufficient"), "shop_stones_insufficient", null, null);

    ScreenController.BetaCheckMethodDelegate afterBetaCheckEvent = () =>
    {
        popup.Close();
        ShowPurchaseScreen(purchaseInterrupt);
    };

    popup.SetupLeftButton("no_", (bool isDown, SimpleButton button) =>
      {
        if (isDown == false && popup.enabled)
        {
          popup.Close();
          purchaseInterrupt(false);
        }
      });
    popup.SetupRightButton("yes_", (bool isDown, SimpleButton button) =>
      {
        if (isDown == false && popup.enabled)
        {
            StartCoroutine( this.CheckBetaTestOnPurchase( afterBetaCheckEvent, purchaseInterrupt ) );
        }
      });

    popup.Show();
  }

  public void ShowGachaScreen(bool force = false)
  {
    FiveRocksContentController.RequestCampain(FiveRocksContentController.PlacementType.GACHA,FiveRocksContentData.ShowType.AUTO);
    this.ShowScreen(this.gachaPrefab, force, (SimpleScreen screen) =>
    {
      GachaSelectionScreen gachaScreen = (GachaSelectionScreen)screen;
      gachaScreen.Load(() =>
      {
        var type = DungeonSelectionScreen.type;
        this.ShowQuestScreenFromDungeonType(type);
      });
    });
  }

  public void ShowFriendsScreen()
  {
      this.ShowScreen(this.friendsPrefab);
  }

  public void ShowLoginBonus()
  {
    this.PushScreen(this.loginBonusPrefab, (SimpleScreen screen) =>
    {
      LoginBonusScreen loginBonusScreen = (LoginBonusScreen)screen;
      


      UserContLoginRewardData contLoginRewards = SG2Instance.User.Data.contLoginRewards;



      SG2Instance.User.UpdateData((UserData prevData, UserData curData, uint _) =>
      {
        curData.contLoginRewards = null;
        return true;
      }, true);
      


      SimpleScreen.OnWillDestroyHandler del = null;
      del = delegate (SimpleScreen screen2)
      {
        if(del!=null)
        {
          loginBonusScreen.OnWillDestroy -= del;
          del = null;

          this.ResumeTutorialOrNormalMode();
        }
      };
      loginBonusScreen.OnWillDestroy += del;






      loginBonusScreen.Initialize(contLoginRewards, () =>
      {
        if(del!=null) {
          ScreenController.Instance.PopScreen();
        }
      });
      loginBonusScreen.Show();
    });
  }

  public void ShowCumulativeLoginBonus(IUserCumulativeLoginRewardData rewardData)
  {
    Dbg.Warning("Creating CumulativeLoginBonus popup for today present");
    DeleteCumulativeLoginBonus();
    //今日の報酬がなければ翌日表示popupに遷移
    var todayData = CumulativeLoginPopup.GetCumulativeLoginTodaysReward(rewardData);
    if (todayData == null)
    {
        ShowNextCumulativeLoginBonus(rewardData, CumulativeLoginPopup.GetNextRewardData(rewardData));
    }
    else
    {

        CumulativeLoginPopup.DownloadResources(rewardData, () =>
        {
            SimpleScreen.OnDidCloseHandler del = null;

            CumulativeLoginPopup cumulativeLoginBonusPopup = (CumulativeLoginPopup)this.CreateTopPopup(this.cumulativeLoginBonusPrefab, true);
            del = delegate (SimpleScreen screen2)
            {
                if (del != null)
                {
                    cumulativeLoginBonusPopup.OnDidClose -= del;
                    del = null;

                    SG2.UserRewardData nextRewardData = CumulativeLoginPopup.GetNextRewardData(rewardData);
                    //8月以前のデータで「次の報酬」のRewardData情報がなかっかたので、やむなく追加
                    if (nextRewardData == null)
                    {
                        this.ResumeTutorialOrNormalMode();
                    }
                    else
                    {
                        this.ShowNextCumulativeLoginBonus(rewardData, CumulativeLoginPopup.GetNextRewardData(rewardData));
                    }
                }
            };
            cumulativeLoginBonusPopup.OnDidClose += del;

            
            cumulativeLoginBonusPopup.Setup(rewardData);
            cumulativeLoginBonusPopup.Show();
        });
    }
  }

  //次ポップアップ（2択の画面）
  protected void ShowNextCumulativeLoginBonus(IUserCumulativeLoginRewardData rewardData, UserRewardData nextRewardData)
  {
    Dbg.Warning("Creating CumulativeLoginBonus popup for next present");
    if (nextRewardData == null)
    {
      this.ResumeTutorialOrNormalMode();
    }
    else
    {
        CumulativeLoginPopup.DownloadResourcesForNextPresent(nextRewardData, () =>
        {
            SimpleScreen.OnDidCloseHandler del = null;

            CumulativeLoginPopup cumulativeLoginBonusPopup = (CumulativeLoginPopup)this.CreateTopPopup(this.cumulativeLoginBonusPrefab, true);
            del = delegate (SimpleScreen screen2)
            {
                if(del!=null)
                {
                    cumulativeLoginBonusPopup.OnDidClose -= del;
                    del = null;

                    this.ResumeTutorialOrNormalMode();
                }
            };
            cumulativeLoginBonusPopup.OnDidClose += del;
            cumulativeLoginBonusPopup.SetUpNextPresent(rewardData, nextRewardData);
            cumulativeLoginBonusPopup.Show();
        });
    }
  }

  public void ShowHelperReward()
  {
    var helperReward = SG2Instance.User.Data.helperReward;
    this.DeleteHelperReward();
    if (helperReward.grantPoints <= 0)
    {
      this.ResumeTutorialOrNormalMode();
      return;
    }

    this.PushScreen(this.helperRewardPrefab, (SimpleScreen screen) =>
    {
      HelperRewardScreen helperRewardScreen = (HelperRewardScreen)screen;
      helperRewardScreen.Load(helperReward);

      SimpleScreen.OnWillDestroyHandler del = null;
      del = delegate (SimpleScreen screen2)
      {
        if(del!=null)
        {
          helperRewardScreen.OnWillDestroy -= del;
          del = null;

          this.ResumeTutorialOrNormalMode();
        }
      };
      helperRewardScreen.OnWillDestroy += del;


      helperRewardScreen.Show();
    });
  }

  protected void DeleteHelperReward()
  {
    SG2Instance.User.UpdateData((UserData prevData, UserData curData, uint _) =>
    {
      curData.helperReward = null;
      return true;
    }, true);
  }

  protected void DeleteCumulativeLoginBonus()
  {
    SG2Instance.User.UpdateData((UserData prevData, UserData curData, uint _) =>
    {
      if(curData.cumulativeLogin != null) {
        curData.cumulativeLogin.rewardData = null;
      }
      return true;
    }, true);
  }

  public bool CheckCharactersLimit()
  {
    uint deckCount = 0;
    uint charactersLimit = 0;
    if (SG2Instance.User != null 
        && SG2Instance.User.Data != null)
    {
      if (SG2Instance.User.Data.deck != null)
      {
        deckCount = (uint)SG2Instance.User.Data.deck.Count;
      }
      if (SG2Instance.User.Data.profile != null)
      {
        charactersLimit = (uint)SG2Instance.User.Data.profile.maxCharacters;
      }
    }

    if (deckCount <= charactersLimit)
    {
      return true;
    }

    this.ShowCharactersLimitPopup();
    return false;
  }
  public void ShowCharactersLimitPopup()
  {
    uint deckCount = 0;
    uint charactersLimit = 0;
    if (SG2Instance.User != null 
        && SG2Instance.User.Data != null)
    {
      if (SG2Instance.User.Data.deck != null)
      {
        deckCount = (uint)SG2Instance.User.Data.deck.Count;
      }
      if (SG2Instance.User.Data.profile != null)
      {
        charactersLimit = (uint)SG2Instance.User.Data.profile.maxCharacters;
      }
    }
    var popup = ScreenController.Instance.CreateSimpleMessagePopup("characters_limit_announce", new string[] { deckCount.ToString(), charactersLimit.ToString() });

    popup.SetupLeftButton("extend_use_shop", (bool isDown, SimpleButton button) =>
    {
      if (isDown == false && popup.enabled)
      {
        popup.Close();
        Instance.ShowShopScreen();
      }
    });
    popup.SetupRightButton("remove_use_party", (bool isDown, SimpleButton button) =>
    {
      if (isDown == false && popup.enabled)
      {
        popup.Close();
        Instance.ShowPartyScreen();
      }
    });

    popup.Show();
  }

  public delegate void OnStartQuestInstantiateParticipationHandler();
  public delegate void OnStartQuestHandler(APIError apiError, ClientResourceError resourceError);

  public void StartQuest(QuestStartDetailInfo questInfo, UserCurrentQuestParticipationData participation, OnStartQuestInstantiateParticipationHandler instantiate, OnStartQuestHandler callback)
  {
    UserQuestStartRequest request = new UserQuestStartRequest();
    request.dungeonId = questInfo.dungeonId;
    request.questId = questInfo.questId;
    request.helperUserId = questInfo.helperId;
    request.partyIndex = questInfo.partyIndex;
    request.useHelperNpc = questInfo.useHelperNpc;
    request.helperNpcId = questInfo.helperNpcId;

    UserQuestStartAPI api = new UserQuestStartAPI(request);



    ScreenController.Instance.ExecuteClientAPI(api, "quests_start",
      (APIError apiError) =>
      {

        if (apiError != null)
        {
          callback(apiError, null);
          return true;
        }

        if(participation==null) {
          participation = new UserCurrentQuestParticipationData();
        }

        participation.state = UserCurrentQuestParticipationState.Undecided;
        participation.request = request;
        participation.response = api.Response;
        


        var participationUtils = new UserCurrentQuestParticipationDataUtils(participation);
        if(instantiate!=null)
        {
          instantiate();
        }
        participationUtils.InstantiateBattleState();

        SG2Instance.User.UpdateData((UserData prevData, UserData curData, uint _) =>
        {

          curData.currentQuestParticipation = participation;
          return true;
        }, true);
        if (this.tutorial.IsEnabled == false)
        {
          SG2Instance.UserHelperHistory.AddHelperCount(questInfo.helperId);
        }

        List<string> resourceIds = participationUtils.GetResourceIds();
        return this.DownloadResourcesWithPopup(resourceIds, true, true, (resourceError, downloadStates, popup) =>
        {
          if (resourceError != null)
          {
            if (popup != null)
            {
              popup.Close();
            }
            callback(null, resourceError);
            return;
          }

          List<string> safeResourceIds = participationUtils.GetFailedSafeResourceIds();
          this.DownloadResources(safeResourceIds, null, null, null, null, (resourceError_fs, downloadStates_fs) =>
          {
            this.FiveRocksSendQuestStart(request, participation.response.dungeonEventId);
            StartQuestAnalytics();
            callback(null, null);
            StartCoroutine(LoadQuestSceneDelayed());
          });
        });
      },
      QuestsStartAPIErrorDialogTypeHandler,
      true, false);
  }

  APIErrorDialogType QuestsStartAPIErrorDialogTypeHandler(APIError error, string context)
  {
    var type = APIErrorDialogType.CANCEL_RETRY;
    switch (error.Code)
    {
      case "system_timeout":
      case "system_failure":
      case "unspecified":
        type = APIErrorDialogType.CANCEL_RETRY;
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
      case "invalid_submit_token":
          type = APIErrorDialogType.OK;
        break;
      case "internet_unreachable":
      case "connection":
      case "response_read":
      case "response_parse":
        type = APIErrorDialogType.RETRY;
        break;
    }
    return type;
  }

  protected IEnumerator LoadQuestSceneDelayed()
  {
    yield return new WaitForSeconds(0.1f);

    // Loadmissionの時に呼んでいるので
    //停止しないと、
    //レアガチャ演出で『光る音』が画面遷移のタイミングで止まる
    // その直後に音を再生するので二重に音が鳴る。
    SoundManager.Instance.UnloadAndStopAll(1.5f);
    
    AGPManager agp = AGPManager.Instance;
    if (agp != null)
    {
      agp.DestroyAGP();
    }

    Application.LoadLevel("Quest");
  }

  public delegate void OnDidContinueUpdateHelpersHandler(bool success);

  public void ContinueUpdateHelpers(OnDidContinueUpdateHelpersHandler callback, uint maxDataAgeSeconds)
  {
    uint now = TimeUtils.SecondsSinceEpoch();
    var data = SG2Instance.User.Data;
    if (data.IsValueUpToDate("helpers", maxDataAgeSeconds, now))
    {
      callback(true);
      return;
    }

    var req = new UserStatusUpdateRequest();
    req.helpers = true;
    var api = new UserStatusAPI();
    api.Request = req;

    ScreenController.Instance.ExecuteClientAPI(api, "users_status",
      (APIError error) =>
      {
        if (error != null)
        {
          callback(false);
          return true;
        }
        callback(true);
        return true;
      },
      ScreenController.Instance.UsersStatusUpdateErrorHandler,
      true, false);
  }

  public delegate void OnDidContinueUpdateFriendsAndFriendRequestsHandler(bool success);

  public void ContinueUpdateFriendsAndFriendRequests(OnDidContinueUpdateFriendsAndFriendRequestsHandler callback,
      bool needsFriendsUpdate, uint friendsMaxDataAgeSeconds,
      bool needsFriendRequestsUpdate, uint friendRequestsMaxDataAgeSeconds,
      bool forceNext = false)
  {
    uint now = TimeUtils.SecondsSinceEpoch();
    var data = SG2Instance.User.Data;
    if (!needsFriendsUpdate || data.IsValueUpToDate("friends", friendsMaxDataAgeSeconds, now))
    {
      if (!needsFriendRequestsUpdate || data.IsValueUpToDate("friendRequests", friendRequestsMaxDataAgeSeconds, now))
      {
        callback(true);
        return;
      }
    }

    APIErrorDialogTypeHandler errorHandler = null;
    if (forceNext)
    {
      errorHandler = (error, context) =>
      {
        return APIErrorDialogType.HIDE_AND_CLOSE;
      };
    }
    var api = new FriendsUpdateAPI();
    ScreenController.Instance.ExecuteClientAPI(api, "friends",
      (APIError error) =>
      {
        if (error != null)
        {
          callback(false);
          return true;
        }
        callback(true);
        return true;
      },
      errorHandler,
      true, false);
  }

  public delegate void OnDidContinueUpdateFriendMailsAndServiceMailsHandler(bool success);

  public void ContinueUpdateFriendMailsAndServiceMails(OnDidContinueUpdateFriendMailsAndServiceMailsHandler callback,
                                                       bool needsFriendMailsUpdate, uint friendMailsMaxDataAgeSeconds,
                                                       bool needsServiceMailsUpdate, uint serviceMailsMaxDataAgeSeconds)
  {
    uint now = TimeUtils.SecondsSinceEpoch();
    var data = SG2Instance.User.Data;
    if (!needsFriendMailsUpdate || data.IsValueUpToDate("friendMails", friendMailsMaxDataAgeSeconds, now))
    {
      if (!needsServiceMailsUpdate || data.IsValueUpToDate("serviceMails", serviceMailsMaxDataAgeSeconds, now))
      {
        callback(true);
        return;
      }
    }
    var req = new UserStatusUpdateRequest();
    req.friendMails = true;
    req.serviceMails = true;
    var api = new UserStatusAPI();
    var tmp = api.Request;
    req.master = tmp.master;
    req.assets = tmp.assets;
    api.Request = req;
    ScreenController.Instance.ExecuteClientAPI(api, "users_status",
      (APIError error) =>
      {
        if (error != null)
        {
          callback(false);
          return true;
        }
        callback(true);
        return true;
      },
      ScreenController.Instance.UsersStatusUpdateErrorHandler,
      true, false);
  }

  protected void ShowBattleResumeFailPopup(System.Action onClose)
  {

    var popup = CreateSimpleMessagePopup("battle_resume_error", null);
    popup.SetupMiddleButton("ok",(bool isDown, SimpleButton button) =>
    {
      if (isDown == false && popup.enabled)
      {
        popup.Close();
        if (onClose != null)
        {
          onClose();
        }
      }
    });
    popup.Show();
  }

  protected void FailBattleResume(System.Action onComplete)
  {
    SG2Instance.User.Data.currentQuestParticipation = null;
    SG2Instance.User.Save(true);

    ShowBattleResumeFailPopup(() =>
    {
      if(onComplete != null) {
        onComplete();
      }
    });
  }

  public void StopBgm()
  {
      if (this.Bgm != null)
      {
          this.Bgm.Stop();
      }
      if (this.BgmLoop != null)
      {
          this.BgmLoop.Stop();
      }
  }

#region Analytics Event

  private float check_time_s = Time.realtimeSinceStartup;
  private float check_time_e = Time.realtimeSinceStartup;

  protected void PreRegisterAccountAnalytics()
  {
    bool loggedIn = SG2Instance.UserAccount.CanLogout == true;
    Dictionary<string,string> options = new Dictionary<string,string> (1) {
      { "logged_in", (loggedIn) ? "yes" : "no" }
    };
    CountlyManager.Emit ("account.pre_register", 1, options);
  }

  protected void RegisterAccountAnalytics(uint groupId)
  {
    bool loggedIn = SG2Instance.UserAccount.CanLogout == true;
    Dictionary<string,string> options = new Dictionary<string,string> (2) {
      { "logged_in", (loggedIn) ? "yes" : "no" },
      { "party_id", groupId.ToString() }
    };
    CountlyManager.Emit ("account.register", 1, options);
  }

  protected void StartQuestAnalytics()
  {
    UserData userData = SG2Instance.User.Data;
    Dictionary<string,string> options = new Dictionary<string,string>(9);
    SG2Instance.AddUserSegmentation (options);
    UserCurrentQuestParticipationData participation = userData.currentQuestParticipation;
    UserPartyData party = participation.battleStateData.party;
    UserDeckData deck = participation.battleStateData.deck;

    // パーティ情報を送る

    uint partyIndex = participation.battleStateData.partyIndex;

    int partyIndexStart = 4 * (int)partyIndex;
    int partyIndexEnd = partyIndexStart + 4;

    UserCharacterData userChData;
    int charNo = 0;
    for (int partyIndex_c = partyIndexStart; partyIndex_c < partyIndexEnd; partyIndex_c++)
    {
      if ((partyIndex_c < party.Count) && !string.IsNullOrEmpty(party[partyIndex_c]))
      {
        userChData = deck[party[partyIndex_c]];
        if(userChData != null)
        {
          charNo++;
          options["char"+(charNo )+ "_id"] = userChData.characterId.ToString();
        }
      }
    }

    // ヘルパー
    if (participation.helper != null)
    {
      UserPublicLeaderData helperData = participation.helper.leader;

      if (helperData != null)
      {
        options["helper_id"] = helperData.characterId.ToString();
      }
    }

    uint questId = participation.request.questId;
    uint dungeonId = participation.request.dungeonId;
    if (IsTutorialEnabled)
    {
      CountlyManager.Emit ("tutorial_quest_" + questId + ".start", 1, options);
    }
    else
    {
      options["dungeon_id"] = dungeonId.ToString();
      options["quest_id"] = questId.ToString();
      CountlyManager.Emit ("quest.start", 1, options);
    }
  }

  protected void ContLoginAnalytics()
  {
    IUserData userData = SG2Instance.User.Data;
    UserContLoginRewardData contLoginRewards = userData.contLoginRewards;
    Dictionary<string,string> options = new Dictionary<string,string> (4);
    SG2Instance.AddUserSegmentation (options);
    options["day"] = contLoginRewards.loginRepeatCount.ToString();
    CountlyManager.Emit ("cont_login.open", 1, options);
  }

  protected void CumulativeLoginAnalytics()
  {
    IUserData userData = SG2Instance.User.Data;
    IUserCumulativeLoginRewardData cumulativeLogin = userData.cumulativeLogin.rewardData;
    Dictionary<string,string> options = new Dictionary<string,string> (4);
    SG2Instance.AddUserSegmentation (options);
    options["day"] = cumulativeLogin.loginCumulativeCount.ToString();
    CountlyManager.Emit ("cumulative_login.open", 1, options);
    }

  #endregion
}
