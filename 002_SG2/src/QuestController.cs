/*
 * Runs one quest screen from scene load to leaving it. Awake loads the saved participation data,
 * readies each subsystem, then loads the background music; battle setup begins only when that load
 * finishes, and the scenario, the fade-in and the camera drop from the sky follow in that order
 * before NextBattle starts the first fight. During play, puzzle chain events collect into
 * _turnQueue; that queue is copied into battle.Turn to drive each attack, and super chain (blood
 * burst) mode gathers chains over a timed window instead. Feature flags and progress state live in
 * _participation.battleStateData, which SaveBattleStateData writes back to the user save.
 * Multiplayer turns, continues and blood bursts go through gameRoomManager, and win, loss, forfeit
 * and errors all leave through ReturnToMenu or ReturnToEntrance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using SG2;
using UnityEngine;
using TweenCallback = Holoville.HOTween.Core.TweenDelegate.TweenCallback;

/// <summary>
/// Screen controller for the quest scene, also reachable as a static singleton through Instance
/// while it is the active ScreenController.
/// </summary>
public class QuestController : ScreenController
{

    #region SerializeField

    /// <summary>
    /// Inspector-wired scene references. Most methods use them without null checks, and UnloadAll
    /// sets battle, menuBar and puzzle to null, so nothing that touches them may run after it.
    /// </summary>
    public QuestTutorialController tutorial;
    public QuestContinueController continueController;
    public QuestMenuBarController menuBar;
    public BattleController battle;
    public PuzzleController puzzle;
    public GimmickController gimmick;
    public GameRoomManager gameRoomManager;
    public BattleAchievementController battleAchievement;
    public SuperChainController superChain;
    public StageCamera stageCam;

    public Transform topPanel;
    public Transform bannerAnchor;
    public Transform superChainBannerAnchor;
    public Transform bannerProgressAnchor;
    public Transform progressAnchor;
    public Transform gameOverAnchor;
    public Transform bottomPopupAnchor;

    /// <summary>
    /// Banner prefabs are instantiated under the anchor transforms above. The start banner appears
    /// only before the first battle, from FallFromSky.
    /// </summary>
    public GameObject questStartBannerPrefab;
    public GameObject questProgressBannerPrefab;
    public GameObject questBossBannerPrefab;
    public GameObject questClearBannerPrefab;
    public GameObject questGameOverBannerPrefab;
    public GameObject cutinCharacterSkillBannerPrefab;
    public GameObject cutinSuperchainBannerPrefab;
    public GameObject cutinSuperchainBackgroundPrefab;
    public ChabanController chabanController;
    /// <summary>
    /// Set by ShowQuestProgress and destroyed by ProgressAndGoToNextBattle once its slide-out
    /// animation finishes, so those two must run in that order.
    /// </summary>
    protected GameObject _questProgressBannerGameObject;

    public SimpleSE bossSE;
    public SimpleSE chainSE;
    public SimpleSE clearSE;
    public SimpleSE gameoverSE;

    /// <summary>
    /// The chain sound most recently started. It is stopped before the next one plays, so quick
    /// successive chains never stack their sounds.
    /// </summary>
    protected AudioSound _chainSound;


    //---------------------------------------
    #region 追加UI

    protected bool _isPaused;

    /// <summary>
    /// Shows the element the targeted enemy is weak to. It is faded by _elementsAffinityGuideTween,
    /// and its enabled flag is settled only when that tween finishes.
    /// </summary>
    public UISprite elementsAffinityGuide;

    /// <summary>
    /// Multiplayer banners are parented to the puzzle's parent transform and found again by object
    /// name. bannerWaitBBePrefab also serves the reusable "MultiNotice" banner.
    /// </summary>
    public GameObject bannerTurnChangePrefab;
    public GameObject bannerWaitContinuePrefab;
    public GameObject bannerLeavePrefab;
    public GameObject bannerWaitBBePrefab;

    public EmoWindow emoWindow;

    protected TweenAlpha _elementsAffinityGuideTween;

    #endregion
    //---------------------------------------

    #endregion

    #region Private

    protected MasterDungeonData _dungeonData;
    protected MasterQuestData _questData;
    protected UserPartyProxy _partyProxy;
    protected IUserCurrentQuestParticipationData _participation;
    protected bool _isPuzzleInputSuppress; // 初期状態のタップを抑制するためのフラグ。

    /// <summary>
    /// InitializeCamera parks the camera this many units above the stage. FallFromSky then moves it
    /// to the origin after entranceFromSkyDelay, over entranceFromSkyDuration seconds.
    /// </summary>
    public int entranceFromSkyHeight = 640;
    public float entranceFromSkyDelay = 1f;
    public float entranceFromSkyDuration = 2f;
    /// <summary>
    /// Seconds the quest progress banner stays on screen before ProgressAndGoToNextBattle slides it
    /// out.
    /// </summary>
    public float progressDelayBeforeEnd = 2.4f;
    /// <summary>
    /// A value of -1 means no track has been requested yet. PlayBGM ignores negative indices, so
    /// unmuting before the first PlayBGM call plays nothing.
    /// </summary>
    protected int _lastPlayedBGMIndex = -1;
    /// <summary>
    /// Both values are used by _StopBGM. With the defaults the next track starts 1 second after the
    /// fade begins, while the old track is still 0.5 seconds from silent, so the two overlap
    /// briefly.
    /// </summary>
    public float bgmFadeOutDuration = 1.5f; // 秒
    public float bgmFadeOutWaitNext = 1f; // 秒
    /// <summary>
    /// Collects chain data for the current input phase, either one normal turn or a whole super
    /// chain. The data is copied into battle.Turn and then cleared with Next() before each attack
    /// runs.
    /// </summary>
    protected BattleTurn _turnQueue;

    /// <summary>
    /// Created lazily by ResourceLoadOps and passed to every BGM load. UnloadAll cancels whatever
    /// is still pending on it.
    /// </summary>
    protected ResourceLoadQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperationList _resourceLoadOps;
    protected SuperchainBanner _chainBanner;
    protected GameObject _chainBannerBackground;
    /// <summary>
    /// Set only by SetupBloodBurstMode and cleared at the start of each battle turn and after the
    /// enemies attack. It switches chain handling from per-chain turns to a timed window.
    /// </summary>
    protected bool _isSuperChainMode;
    /// <summary>
    /// Marks that the current touch has already posed the allies and set up the skill-point view.
    /// It is reset after each chain completes or fails and at each turn start, so only the first
    /// chain of a touch does that work.
    /// </summary>
    protected bool _isFirstPuzzleTouch;
    /// <summary>
    /// Created lazily by InitializeFade. FadeIn discards it once the fade-in completes, so a null
    /// value means the screen is no longer masked; OnDataLoadError relies on this.
    /// </summary>
    protected ScaleFade _fade;
    protected bool _isTutorialFirstEnable = true;
    protected bool _isHuntEvent;
    protected bool _isMultiplayer;
    protected ChecksumableManager _checksumableManager;

    /// <summary>
    /// _bgmOrigin is the track started first, usually an intro. _bgm is the track treated as "now
    /// playing": the loop track when one exists, otherwise the same object as _bgmOrigin.
    /// </summary>
    protected AudioSound _bgmOrigin;
    protected AudioSound _bgm;

    /// <summary>
    /// Indexed by the entries built in InitializeBGMs, with two entries per clip. _bgmOverlaps
    /// holds, for each entry, how many seconds the loop overlaps the end of the intro.
    /// </summary>
    protected BundledAudioSound[] _bgms;
    protected double[] _bgmOverlaps;

    /// <summary>
    /// Records whether the puzzle was accepting input when play was paused, so Resume re-enables it
    /// only in that case.
    /// </summary>
    protected bool _pausePuzzleEnabled;

    /// <summary>
    /// Dialog lines waiting to be shown one at a time. _isPlayingQuestDialog is true while a speech
    /// balloon is showing, and the used-events list keeps a defeat dialog from repeating until
    /// StopQuestDialogLine clears it.
    /// </summary>
    protected Queue<MasterQuestDialogLineData> _questDialogLineQueue;
    protected bool _isPlayingQuestDialog;
    protected List<MasterQuestDialogDidDefeatEnemyEventData> _usedDialogDidDefeatEnemeyEvents;

    private static QuestController _classInstance = null;
    #endregion

    #region Properties

    public IUserCurrentQuestParticipationData Participation
    {
        get {
            return _participation;
        }
    }

    public bool IsMultiplayer
    {
        get {
            return _isMultiplayer;
        }
    }


    public bool IsHuntEvent
    {
        get {
            return _isHuntEvent;
        }
    }

    /// <summary>
    /// True only when a tutorial controller is assigned and reports itself enabled; the analytics
    /// naming depends on it.
    /// </summary>
    public bool IsTutorialEnabled
    {
        get {
            var isChapter1 = true;
            return (tutorial != null && tutorial.IsEnabled == isChapter1);
        }
    }

    public bool IsSuperChainMode
    {
        get {
            return _isSuperChainMode;
        }
    }

    /// <summary>
    /// These flags are stored in progressData, so they live inside the participation data that
    /// SaveBattleStateData writes out. They can only be used after LoadParticipationData has set
    /// _participation.
    /// </summary>
    public bool IsEnableSkillUI
    {
        get {
            return _participation.battleStateData.progressData.isEnableSkillUI;
        }

        set {
            _participation.battleStateData.progressData.isEnableSkillUI = value;
        }
    }

    /// <summary>
    /// Unlike its neighbours, this flag is forwarded to the battle controller instead of being
    /// stored in progressData.
    /// </summary>
    public bool IsEnableSkillCharge
    {
        get {
            return battle.IsEnableSkillCharge;
        }

        set {
            battle.IsEnableSkillCharge = value;
        }
    }

    public bool IsEnableLeaderSkill
    {
        get {
            return _participation.battleStateData.progressData.isEnableLeaderSkill;
        }

        set {
            _participation.battleStateData.progressData.isEnableLeaderSkill = value;
        }
    }

    // 敵をタップしてターゲットを変更できるかどうか
    public bool IsEnableUITargetting
    {
        get {
            return _participation.battleStateData.progressData.isEnableUITargetting;
        }

        set {
            _participation.battleStateData.progressData.isEnableUITargetting = value;
        }
    }

    // 残り時間表示やタイマーを動かすかどうか
    public bool IsEnableSuperChainModeUI
    {
        get {
            return _participation.battleStateData.progressData.isEnableSuperChainModeUI;
        }

        set {
            _participation.battleStateData.progressData.isEnableSuperChainModeUI = value;
        }
    }

    // 誰かが消したらゲージがたまるかどうか
    public bool IsEnableSuperChainModeCharge
    {
        get {
            return _participation.battleStateData.progressData.isEnableSuperChainModeCharge;
        }

        set {
            _participation.battleStateData.progressData.isEnableSuperChainModeCharge = value;
        }
    }

    // 敵にクリティカルが発生するかどうか
    public bool IsEnableCritical
    {
        get {
            return _participation.battleStateData.progressData.isEnableCritical;
        }

        set {
            _participation.battleStateData.progressData.isEnableCritical = value;
        }
    }

    /// <summary>
    /// Stays false until InitializeTutorialOrNormalMode runs. Every SaveBattleStateData call during
    /// play is gated on it, so tutorial quests never save per turn.
    /// </summary>
    public bool IsEnableSavePerTurn
    {
        get;
        set;
    }

    public ChecksumableManager ChecksumableManager
    {
        get {
            return _checksumableManager;
        }
    }

    /// <summary>
    /// Built on first use with a constructor argument of 2 and shared by all BGM loads.
    /// </summary>
    protected ResourceLoadQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperationList ResourceLoadOps
    {
        get {
            if (_resourceLoadOps == null) {
                _resourceLoadOps = new ResourceLoadQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperationList(2);
            }

            return _resourceLoadOps;
        }
    }

    public bool IsPaused
    {
        get {
            return _isPaused;
        }
    }

    /// <summary>
    /// The getter returns this controller only while the base ScreenController's shared _instance
    /// still points at it, and null once another screen has replaced it; it calls Construct on
    /// every successful read. The setter updates both static references together.
    /// </summary>
    public new static QuestController Instance
    {
        get {
            if (_classInstance != null && _instance == _classInstance) {
                _classInstance.Construct();
                return _classInstance;
            }

            return null;
        }

        set {
            ScreenController._instance = _classInstance = value;
        }
    }
    #endregion

    /// <summary>
    /// Registers the singleton before the base construction runs, so anything during
    /// base.OnConstruct that reads Instance sees this controller. It requires Camera.main to exist,
    /// because it adds an analytics session component to that camera.
    /// </summary>
    protected override bool OnConstruct()
    {
        Instance = this;

        base.OnConstruct();

        _isPuzzleInputSuppress = true;
        _turnQueue = new BattleTurn(0, 0);

        _checksumableManager = new ChecksumableManager();

        var cameraUser = Camera.main.gameObject;
        cameraUser.AddComponent<FoxAnalyticsSession>();

        return true;
    }


    /// <summary>
    /// The order matters. The screen is masked first, participation data is loaded before anything
    /// reads _participation, and a failed multiplayer start abandons the rest and returns to the
    /// menu. Battles are set up only through the BGM-load callback, which may run at once (no sound
    /// manager, or muted) or later, so the checksum baseline and gimmick setup can run before or
    /// after it.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        FadeMask();

        LoadParticipationData();

        var mpInited = this.InitMultiplayMode();
        if (mpInited == false) {
            StartCoroutine(this.multiPlayInitError());
            return;
        }
        else {
            InitializeTutorialOrNormalMode();
        }

        InitializeContinueController();
        InitializeMenuBar();
        InitializeElementsAffinityGuide();
        InitializeCamera();
        InitializePuzzle();
        InitializeBattleAchievement();
        InitializeBGMs(InitializeBattles);
        InitializeChecksumable();
        InitGimmickLogic();
    }

    /// <summary>
    /// Waits half a second of scaled time before leaving for the menu scene.
    /// </summary>
    protected IEnumerator multiPlayInitError()
    {
        yield return new WaitForSeconds(0.5f);
        this.LoadMenuScene();
    }

    /// <summary>
    /// If a fade object still exists, the screen may still be masked, so it fades in first to make
    /// the popup visible. In either case the controller is disabled and a forced pause shows the
    /// error popup.
    /// </summary>
    protected void OnDataLoadError()
    {
        var completeCallback = new TweenCallback(() => {
            enabled = false;
            Pause(() => {
                this.ShowDataLoadErrorPopup();
            }, true);
        });

        if (_fade == null) {
            completeCallback();
        }
        else {
            FadeIn(completeCallback);
        }
    }

    /// <summary>
    /// Disabling the controller makes the later enabled checks in OnQuestWon, OnQuestLost and
    /// Forfeit do nothing while the error popup is up.
    /// </summary>
    protected void OnChecksumError()
    {
        enabled = false;
        Pause(() => {
            this.ShowChecksumErrorPopup();
        }, true);
    }

    /// <summary>
    /// Returns false after reporting a mismatch, and callers stop their step on false. On success
    /// it refreshes the stored checksum, so the state changed during this step becomes the baseline
    /// for the next check.
    /// </summary>
    protected bool Checksumable()
    {
        if (!_checksumableManager.CheckSum()) {
            OnChecksumError();
            return false;
        }

        _checksumableManager.UpdateCheckSum();
        return true;
    }

    #region 追加
    /// <summary>
    /// Solo play always succeeds. In multiplayer, success depends on gameRoomManager.Initialize,
    /// and the emoticon handler is subscribed only when that succeeds.
    /// </summary>
    protected bool InitMultiplayMode()
    {
        bool init = false;
        if (this.IsMultiplayer) {
            init = gameRoomManager.Initialize();
            if (init) {
                emoWindow.onSelectWindowIcon += OnSelectEmoticonHandler;
                emoWindow.Initialize(true);
            }
        }
        else {
            emoWindow.Initialize(false);
            init = true;
        }
        return init;
    }

    /// <summary>
    /// Sends the chosen icon id, restarts this player's control countdown, and closes the window
    /// after 0.125 seconds.
    /// </summary>
    void OnSelectEmoticonHandler(uint iconId, EmoWindowIcon windowIcon)
    {
        if (this.IsMultiplayer) {
            gameRoomManager.SendEmote((int)iconId);
            menuBar.MultiplayIconManager.ResetContollCountDown();
            emoWindow.DelayCloseWindow(0.125f);
        }
    }
    #endregion

    /// <summary>
    /// Reads the user's current quest participation and moves an INIT state to RUNNING, so the
    /// first NextBattle counts a fresh battle. The dungeon and quest master data are looked up by
    /// the ids in the request.
    /// </summary>
    protected void LoadParticipationData()
    {
        _participation = SG2Instance.User.Data.currentQuestParticipation;
        if (_participation.battleStateData.progressData.progressState == UserCurrentQuestBattleStateData.State.INIT) {
            _participation.battleStateData.progressData.progressState = UserCurrentQuestBattleStateData.State.RUNNING;
        }


        var dungeonId = _participation.request.dungeonId;
        var questId = _participation.request.questId;

        _dungeonData = _participation.battleStateData.masterData.dungeons[dungeonId];
        _questData = _dungeonData.quests[questId];

        _isHuntEvent = _dungeonData.type == (uint)MasterDungeonProxy.DungeonType.Hunt;

        // For solo play modes the party is built from the saved party, deck and index. A play mode
        // that is neither Solo nor Multiplay leaves _partyProxy null.
        if (_participation.playMode == QuestPlayMode.Solo) {
            // パーティ情報
            _isMultiplayer = false;
            _partyProxy = new UserPartyProxy(_participation.battleStateData.party, _participation.battleStateData.deck, _participation.battleStateData.partyIndex, _participation.battleStateData.masterData);
        }
        else if (_participation.playMode == QuestPlayMode.Multiplay) {
            _isMultiplayer = true;
            _partyProxy = new UserPartyProxy(_participation.battleStateData.party, _participation.battleStateData.deck, _participation.battleStateData.partyIndex, 5, _participation.battleStateData.masterData);

            // A multiplay quest marked master-only keeps the multiplay party proxy but runs with
            // _isMultiplayer false. OnFallFromSkyComplete later calls ChangeSoloMode for this
            // case.
            if (_participation.isMultiplayMasterOnly == true) {
                _isMultiplayer = false;
            }
            else {
                _isMultiplayer = true;
            }
        }
    }

    protected void InitializeContinueController()
    {
        // クエスト続行可否コントローラー
        continueController.Initialize(_participation, bottomPopupAnchor, IsHuntEvent);
        // The continue controller reports the player's decision through
        // OnDidFinishContinueDecision.
        continueController.OnDidFinishDecision += OnDidFinishContinueDecision;
    }

    /// <summary>
    /// Seeds the menu bar from saved progress so a resumed quest shows its earlier counts. This
    /// requires tutorial to be assigned, because tutorial.IsEnabled is read here without a null
    /// check.
    /// </summary>
    protected void InitializeMenuBar()
    {
        // メニューバー（進捗状況・取得コイン枚数・Tipsボタン）
        menuBar.Initialize(tutorial.IsEnabled, IsHuntEvent, _isMultiplayer);

        menuBar.BattleTotalCount = _participation.response.battles.Length;
        menuBar.BattleCount = _participation.battleStateData.progressData.battleCount;
        menuBar.Coins = (int)_participation.battleStateData.progressData.coin;
        menuBar.Characters = (int)_participation.battleStateData.progressData.pod;
        menuBar.Hunts = (int)_participation.battleStateData.progressData.huntPoint;

        // In multiplayer the player icons start hidden at alpha 0, and a control-time expiry is
        // routed to MultiplayControllTimeup.
        if (IsMultiplayer) {
            menuBar.LoadMultiplayerInfo(gameRoomManager.UserInfos);
            menuBar.MultiplayIconManager.onControllTimeUp = MultiplayControllTimeup;
            menuBar.SetMutiplayRootAlpha(0f);
        }

        // 実績達成数
        var count = 0;
        // Counts the cleared achievement conditions. Each level of the chain is null-checked, so
        // missing achievement data shows 0.
        if (_participation != null &&
            _participation.battleStateData != null &&
            _participation.battleStateData.battleAchievementData != null &&
            _participation.battleStateData.battleAchievementData.conditionState != null) {
            foreach (var state in _participation.battleStateData.battleAchievementData.conditionState.Values) {
                if (!state.isCleared) {
                    continue;
                }
                ++count;
            }
        }
        menuBar.Achievements = count;
    }

    /// <summary>
    /// The guide starts invisible and disabled. The tween's onFinished callback later decides
    /// whether it ends up enabled.
    /// </summary>
    protected void InitializeElementsAffinityGuide()
    {
        // 属性アドバンテージUI
        elementsAffinityGuide.alpha = 0f;
        elementsAffinityGuide.enabled = false;
        elementsAffinityGuide.spriteName = "attribute_normal";

        _elementsAffinityGuideTween = elementsAffinityGuide.GetComponent<TweenAlpha>();
        _elementsAffinityGuideTween.enabled = false;
        _elementsAffinityGuideTween.onFinished = OnDidFadeElementsAffinityGuide;
    }

    /// <summary>
    /// Parks the camera at the sky height so FallFromSky can move it down to the stage.
    /// </summary>
    protected void InitializeCamera()
    {
        // カメラ位置を空の位置にしておく
        var entranceFromSkyPosition = (Vector3)new Vector2(0f, entranceFromSkyHeight);
        stageCam.StayFixedAt(entranceFromSkyPosition);
    }

    /// <summary>
    /// Restores the super chain gauge and time extension from the saved puzzle data, then
    /// subscribes the time-up and tap handlers. Input starts disabled, and the puzzle cover is
    /// turned off over 0.2 seconds.
    /// </summary>
    protected void InitializePuzzle()
    {
        // チャージポイントをプレイヤーが持っている値に変更する
        var puzzleData = _participation.battleStateData.puzzleData;
        superChain.Charge(puzzleData.superChainChargePoints);
        superChain.OneTimeMaxCountDownTimeExtension = (float)puzzleData.superChainOneTimeMaxCountDownTimeExtension;

        superChain.OnCountDownTimeUp += OnSuperChainCountDownTimeUp;
        superChain.OnTapped += OnSuperChainTapped;

        DisablePuzzle(false); // 基本的に最初はポチポチできないようにしておく。
        puzzle.CoverActive(false, 0.2f);
    }

    /// <summary>
    /// Achievement tracking is optional, and in multiplayer only the master tracks it. A non-master
    /// returns before subscribing, so it never records achievements. The handlers are attached to
    /// the shared notifier singleton.
    /// </summary>
    protected void InitializeBattleAchievement()
    {
        if (battleAchievement == null) {
            return;
        }
        if (_isMultiplayer == true && gameRoomManager.IsMaster == false) {
            return;
        }

        battleAchievement.Initialize(_participation.request.dungeonId, _participation.request.questId);
        var notifier = BattleEventNotifier.Instance;
        notifier.OnDidErasePanel += battleAchievement.OnDidErasePanel;
        notifier.OnDidChangePuzzle += battleAchievement.OnDidChangePuzzle;
        notifier.OnDidStartSuperChainMode += battleAchievement.OnDidStartSuperChainMode;
        notifier.OnDidEndSuperChainMode += battleAchievement.OnDidEndSuperChainMode;
        notifier.OnDidDisplaySuperChainTotalChain += battleAchievement.OnDidDisplaySuperChainTotalChain;
        notifier.OnDidDisplaySuperChainTotalDamage += battleAchievement.OnDidDisplaySuperChainTotalDamage;
        notifier.OnDidExecuteAllySkill += battleAchievement.OnDidExecuteAllySkill;
        notifier.OnDidAllyDamage += battleAchievement.OnDidAllyDamage;
        notifier.OnDidAllyHeal += battleAchievement.OnDidAllyHeal;
        notifier.OnDidEnemyDamage += battleAchievement.OnDidEnemyDamage;
        notifier.OnDidDefeatEnemy += battleAchievement.OnDidDefeatEnemy;
        notifier.OnDidAlliesAttack += battleAchievement.OnDidAlliesAttack;
        notifier.OnDidStepTurn += battleAchievement.OnDidStepTurn;
        notifier.OnDidClearQuest += battleAchievement.OnDidClearQuest;
    }

    /// <summary>
    /// Loads the quest's music and then calls callback. A load error sends control to
    /// OnDataLoadError instead, and callback is never called. The mute handler is removed before
    /// being added, so repeated calls never subscribe it twice. When music is already loaded or BGM
    /// is muted, loading is skipped and callback runs at once; a later unmute loads the music
    /// through OnDidUpdateBGMMuteState.
    /// </summary>
    protected void InitializeBGMs(TweenCallback callback)
    {
        // OnDidUpdateBGMMuteState の登録だけ先に済ましておく。
        var soundManager = SoundManager.Instance;
        if (soundManager == null) {
            callback();
            return;
        }

        soundManager.OnDidUpdateBGMMuteState -= OnDidUpdateBGMMuteState;
        soundManager.OnDidUpdateBGMMuteState += OnDidUpdateBGMMuteState;

        if (_bgms != null || soundManager.IsBGMMuted) {
            callback();
            return;
        }

        var errors = false;
        var bgmInfos = new List<BundledAudioSound.BGMInfo>();
        BundledAudioSound.AddBGMClip(bgmInfos, _questData.mainBgmId, true);
        // Each clip takes two entries, its intro and its loop (null when absent). A boss quest gets
        // its boss clips (2 and 3) only when its boss BGM differs from the main BGM; otherwise
        // PlayBGM(2) is outside the array and does nothing.
        if (_questData.isBoss && _questData.mainBgmId != _questData.bossBgmId) {
            BundledAudioSound.AddBGMClip(bgmInfos, _questData.bossBgmId, false);
        }

        // With the main clip only there are two entries. With a distinct boss clip there are four,
        // and the completion delegate waits for that many calls.
        _bgms = new BundledAudioSound[bgmInfos.Count];
        _bgmOverlaps = new double[bgmInfos.Count];

        // Fires only after every entry has reported, whether it loaded or was empty. A single
        // failed load turns the whole batch into a data-load error.
        var complete = CallbackUtils.CompleteCountDelegate(() => {
            if (errors) {
                OnDataLoadError();
                return;
            }
            callback();
        }, _bgms.Length);

        for (var i = 0; i < bgmInfos.Count; ++i) {
            // Copies the loop index, because each load callback may run later and must write to
            // its own slot.
            var index = i;
            var bgm = bgmInfos[index];
            if (bgm == null) {
                _bgms[index] = null;
                _bgmOverlaps[index] = 0;
                complete();
                continue;
            }
            var type = bgm.isLoop ? "bgm_loop" : "bgm";
            BundledAudioSound.Create(bgm.clipId, type, false, false, ResourceLoadOps, (sound) => {
                _bgms[index] = sound;
                // For example, a clipId of 1250 gives 50, that is 0.5 seconds of overlap, which
                // _PlayBGM subtracts from the intro length when it schedules the loop.
                _bgmOverlaps[index] = (bgm.clipId % 100) / 100.0; // lower two digits
                if (_bgms[index] == null) {
                    errors = true;
                }
                complete();
            }, true, bgm.isLoop);
        }
    }

    /// <summary>
    /// Takes the checksum baseline after Awake has set the initial state, so the first Checksumable
    /// call compares against it.
    /// </summary>
    protected void InitializeChecksumable()
    {
        _checksumableManager.UpdateCheckSum();
    }

    /// <summary>
    /// Logs the quest and party for debugging, then hands off to the battle controller. Success
    /// continues in OnDidInitializeBattles; failure goes to OnDataLoadError.
    /// </summary>
    protected void InitializeBattles()
    {
        Dbg.Warning(string.Format("Start Quest {0}({1}) {2}({3})",
                                _dungeonData.name, _dungeonData.number,
                                _questData.name, _questData.number));
        var builder = new StringBuilder();
        Dbg.Warning("PlayMode :" + _participation.playMode);

        if (IsMultiplayer == false) {
            builder.Append("Party");
            foreach (var c in _partyProxy.CurrentPartyAllValid) {
                builder
                    .Append(" ")
                    .Append(c.userCharacterId)
                    .Append("(")
                    .Append(c.characterId)
                    .Append(")");
            }

            if (_participation.helper != null && _participation.helper.leader != null) {
                builder.Append(" helper:").Append(_participation.helper.leader.characterId);
            }
        }
        // The multiplayer log lists party members only, without the helper line the solo branch
        // adds.
        if (IsMultiplayer == true) {
            builder.Append("Party");
            foreach (var c in _partyProxy.CurrentPartyAllValid) {
                builder
                    .Append(" ")
                    .Append(c.userCharacterId)
                    .Append("(")
                    .Append(c.characterId)
                    .Append(")");
            }
        }
        Dbg.Warning(builder.ToString());

        battle.Initialize(_partyProxy, _participation, stageCam, OnDidInitializeBattles, OnDataLoadError);
    }

    /// <summary>
    /// Battle and skill-UI events are subscribed only after the battle controller has finished
    /// initializing, because the ally units it creates must exist first.
    /// </summary>
    protected void OnDidInitializeBattles()
    {
        battle.OnWillStartBattle += OnWillStartBattle;
        battle.OnDidStartBattleTurn += OnDidStartBattleTurn;
        battle.OnDidWinBattle += OnDidWinBattle;
        battle.OnDidLoseBattle += OnDidLoseBattle;
        battle.OnDidEndBattleTurn += OnDidEndBattleTurn;
        battle.OnDidDefeatEnemy += OnDidDefeatEnemy;
        battle.OnDidAlliesAttack += OnDidAlliesAttack;
        battle.OnDidEnemiesAttack += OnDidEnemiesAttack;
        battle.Enemies.OnUITargetting += _OnUITargetting;

        for (int i = 0; i < battle.Allies.Units.Length; ++i) {
            var ally = battle.Allies.Units[i];
            ally.UISkill.OnBeforePopup += OnBeforeSkillPopup;
            ally.UISkill.OnWillExecute += OnWillExecuteSkill;
        }

        CreateScenario();
    }

    /// <summary>
    /// The scenario is built with an enter point one field width beyond the total field width. When
    /// it is ready, skill boot stays off, entry 0 (the main intro) starts, and the fade-in leads
    /// into FallFromSky.
    /// </summary>
    protected void CreateScenario()
    {
        int enterPointX = battle.TotalFieldWidth + battle.FieldWidth;
        var scenarioId = _questData.scenarioId;
        battle.UI.CreateScenario(scenarioId, enterPointX, () => {
            battle.Allies.DisableUISkillBoot();
            
            PlayBGM(0);
            FadeIn(FallFromSky);
        }, OnDataLoadError);
    }

    /// <summary>
    /// The static references are cleared only when they still point to this controller, so a newer
    /// screen that already replaced them is left alone.
    /// </summary>
    protected void OnDestroy()
    {
        UnloadAll();
        if (_instance == this) {
            _instance = null;
        }

        if (_classInstance != null && _classInstance == this) {
            _classInstance = null;
        }
    }

    /// <summary>
    /// Unsubscribes from mute changes, then unloads every loaded track. Setting _bgms to null lets
    /// a later unmute reload them.
    /// </summary>
    protected void UnloadBGMs()
    {
        var soundManager = SoundManager.Instance;
        if (soundManager != null) {
            soundManager.OnDidUpdateBGMMuteState -= OnDidUpdateBGMMuteState;
        }

        if (_bgms != null) {
            for (var i = 0; i < _bgms.Length; ++i) {
                if (_bgms[i] != null) {
                    _bgms[i].Unload();
                    _bgms[i] = null;
                }
            }
            _bgms = null;
        }
    }

    /// <summary>
    /// May run twice, once from LoadMenuScene or LoadEntranceScene and again from OnDestroy. Each
    /// step is null-guarded so the second run does little.
    /// </summary>
    protected void UnloadAll()
    {
        if (_fade != null) {
            _fade = null;
        }

        if (_resourceLoadOps != null) {
            _resourceLoadOps.CancelPendingLoads();
        }

        if (battle != null) {
            battle.OnWillStartBattle -= OnWillStartBattle;
            battle.OnDidStartBattleTurn -= OnDidStartBattleTurn;
            battle.OnDidWinBattle -= OnDidWinBattle;
            battle.OnDidLoseBattle -= OnDidLoseBattle;
            battle.OnDidEndBattleTurn -= OnDidEndBattleTurn;
            battle.OnDidDefeatEnemy -= OnDidDefeatEnemy;
            battle.Enemies.OnUITargetting -= _OnUITargetting;

            battle.UnloadAll();
            battle = null;
        }

        if (menuBar != null) {
            menuBar.UnloadAll();
            menuBar = null;
        }

        if (puzzle != null) {
            // DisablePuzzle runs here after battle has been set to null; its own null checks skip
            // the battle part and still unhook the puzzle events.
            DisablePuzzle(false);
            puzzle = null;
        }

        ObjectPool.SafeClear();

        if (_checksumableManager != null) {
            _checksumableManager.Clear();
        }

        UnloadBGMs();
    }

    /// <summary>
    /// Creates the shared fade only when none exists, so FadeMask and the later FadeIn act on the
    /// same object.
    /// </summary>
    protected void InitializeFade()
    {
        if (_fade == null) {
            _fade = ScreenController.Instance.CreateScaleFade();
        }
    }

    protected void FadeMask()
    {
        InitializeFade();
        _fade.FadeMask();
    }

    /// <summary>
    /// Clears _fade after the callback runs, so the next fade creates a fresh object and
    /// OnDataLoadError can tell the screen is visible.
    /// </summary>
    protected void FadeIn(TweenCallback complete)
    {
        InitializeFade();
        _fade.FadeIn(() => {
            if (complete != null) {
                complete();
            }
            _fade = null;
        });
    }

    /// <summary>
    /// Moves the fade panel to Z -20 before fading out. Unlike FadeIn, it keeps _fade because the
    /// scene is about to change.
    /// </summary>
    protected void FadeOut(TweenCallback complete)
    {
        InitializeFade();
        _fade.SetPanelPosZ(-20f);
        _fade.FadeOut(() => {
            if (complete != null) {
                complete();
            }
        }, false, -1, true);
    }

    /// <summary>
    /// The hard-cut counterpart of FadeOut. PrepareLoadMenuScene and PrepareLoadEntranceScene use
    /// it when time is not running at battle speed.
    /// </summary>
    protected void CutOut(TweenCallback complete)
    {
        InitializeFade();
        _fade.SetPanelPosZ(-20f);
        _fade.CutOut(() => {
            if (complete != null) {
                complete();
            }
        });
    }

    /// <summary>
    /// Two tween parameter sets share the same delay and easing. Only completeTween carries the
    /// completion callback, so OnFallFromSkyComplete fires when the camera reaches the stage.
    /// </summary>
    protected void FallFromSky()
    {
        if (battle.Count < 1) {
            NGUIUtils.Instantiate(questStartBannerPrefab, bannerAnchor);
        }
        var completeTween = new TweenParms();
        completeTween.OnComplete(OnFallFromSkyComplete);
        completeTween.Delay(entranceFromSkyDelay);
        completeTween.Ease(EaseType.EaseInOutCubic);

        var moveParam = new TweenParms();
        moveParam.Delay(entranceFromSkyDelay);
        moveParam.Ease(EaseType.EaseInOutCubic);

        stageCam.MoveTo(Vector2.zero, entranceFromSkyDuration, completeTween, moveParam);
    }

    /// <summary>
    /// Solo play moves on at once. Multiplayer first waits until every member reports the quest
    /// started. A master-only session asks for solo mode before continuing.
    /// </summary>
    protected void OnFallFromSkyComplete()
    {
        if (IsMultiplayer == false) {
            if (_participation.isMultiplayMasterOnly == true) {
                this.ChangeSoloMode(false);
            }
            menuBar.Show();
            DisablePuzzle(false);
            NextBattle();
        }
        else {
            StartCoroutine(this.waitAllPlayerQuestStart());
        }
    }

    /// <summary>
    /// Marks this client as started, waits through gameRoomManager's handlers for all members, then
    /// takes the same path as solo play.
    /// </summary>
    private IEnumerator waitAllPlayerQuestStart()
    {
        this.gameRoomManager.SetQuestStartState();
        yield return StartCoroutine(this.gameRoomManager.waitForAllMemberMultiplayState(16,
            new RealTimeNetworkBase.RealTimeNetworkExceptionHandler(this.gameRoomManager.OnWaitStateError),
            new RealTimeNetworkBase.RealTimeNetworkHandler(this.gameRoomManager.OnWaitStateDelay),
            new RealTimeNetworkBase.RealTimeNetworkHandler(this.gameRoomManager.OnWaitStateComplete)));

        menuBar.Show();
        DisablePuzzle(false);
        NextBattle();
    }

    /// <summary>
    /// The progressState check decides whether a battle is being resumed. PROGRESS means a saved
    /// game stopped mid-battle, so the count is not incremented and the same battle reloads. For
    /// example, Count 2 of 3 in RUNNING state becomes 3, which starts the boss battle in a boss
    /// quest; Count 3 in RUNNING state becomes 4 &gt; 3 and wins the quest.
    /// </summary>
    protected void NextBattle()
    {
        var battleCount = battle.Count;
        var totalBattleCount = battle.TotalCount;
        if (_participation.battleStateData.progressData.progressState != UserCurrentQuestBattleStateData.State.PROGRESS) {
            ++battleCount;
        }

        if (battleCount <= totalBattleCount) {
            Dbg.Warning("Start Battle battleCount:" + battleCount);
            menuBar.BattleCount = battleCount;

            // The first battle wins over the boss check, so a one-battle boss quest goes through
            // StartFirstBattle.
            if (battleCount <= 1) {
                StartFirstBattle();
            }
            else if (battleCount >= totalBattleCount && _questData.isBoss) {
                StartBossBattle();
            }
            else {
                StartIntermediateBattle();
            }
        }
        else {
            OnQuestWon();
        }
    }

    /// <summary>
    /// Hooks every enemy's death so StartDidDefeatEnemyEvent can show dialog; its return value is
    /// the extra death delay in seconds.
    /// </summary>
    protected void SetupEnemyDieDelayHander()
    {
        foreach (var enemy in battle.Enemies.Units) {
            enemy.dieDelayHandler = StartDidDefeatEnemyEvent;
        }
    }

    /// <summary>
    /// The will-start dialog is invoked by method name after 2 seconds of scaled time, so renaming
    /// StartWillStartDialogEvent silently stops it, and a pause (timeScale 0) holds it back.
    /// </summary>
    protected void StartFirstBattle()
    {
        superChain.OneTimeMaxCountDownTimeExtension = 0f; // 通常バトル開始時には 0 に初期化しておく
        battle.Next(() => {
            SetupEnemyDieDelayHander();
        },OnDataLoadError,false);
        Invoke("StartWillStartDialogEvent", 2f);
    }

    /// <summary>
    /// The progress banner appears only after the next battle has loaded, and
    /// ProgressAndGoToNextBattle slides it out when its entrance finishes.
    /// </summary>
    protected void StartIntermediateBattle()
    {
        battle.Next(() => {
            SetupEnemyDieDelayHander();
            ShowQuestProgress(ProgressAndGoToNextBattle);
        }, OnDataLoadError,false);

        StartWillStartDialogEvent();
    }

    protected void StartBossBattle()
    {
        battle.Next(() => {
            PlayBGM(2);
            NGUIUtils.Instantiate(questBossBannerPrefab, bannerAnchor);
            SetupEnemyDieDelayHander();
        }, OnDataLoadError, true);

        StartWillStartDialogEvent();
    }

    /// <summary>
    /// The OK handler acts only on release and only while the popup is still enabled, so repeated
    /// presses close it once. Multiplayer marks the quit status before the popup appears.
    /// </summary>
    protected void ShowDataLoadErrorPopup()
    {
        var message = "data_load_error";
        if (IsMultiplayer) {
            gameRoomManager.SetQuitStatus();
        }
        var popup = ScreenController.Instance.CreateSimpleMessagePopup(message, null);
        popup.SetupMiddleButton("ok", (isDown, button) => {
            if (!isDown && popup.enabled) {
                popup.Close();
                LoseAndQuit(false, "load_error");
            }
        });
        popup.Show();
    }

    protected void ShowChecksumErrorPopup()
    {
        var message = "data_checksum_error";
        if (IsMultiplayer) {
            gameRoomManager.SetQuitStatus();
        }
        var popup = ScreenController.Instance.CreateSimpleMessagePopup(message, null);
        popup.SetupMiddleButton("ok", (isDown, button) => {
            if (!isDown && popup.enabled) {
                popup.Close();
                LoseAndQuit(false, "checksum_error");
            }
        });
        popup.Show();
    }

    protected void ShowOwnerLeftErrorPopup()
    {
        var message = "multiplay_error.leave_owner_quest";
        var popup = ScreenController.Instance.CreateSimpleMessagePopup(message, null);
        popup.SetupMiddleButton("ok", (isDown, button) => {
            if (!isDown && popup.enabled) {
                popup.Close();
                LoseAndQuit(false, "checksum_error");
            }
        });
        popup.Show();
    }

    /// <summary>
    /// Disables the controller and forces a pause, even if already paused, so the popup appears at
    /// once.
    /// </summary>
    public void OwnerLeftError()
    {
        enabled = false;
        Pause(() => {
            this.ShowOwnerLeftErrorPopup();
        }, true);
    }

    /// <summary>
    /// With goTitle the game returns to the entrance scene. Otherwise play resumes as solo: the
    /// multiplayer UI and emoticon window are hidden and the controller is re-enabled.
    /// </summary>
    protected void ShowChangeSoloModePopup(bool goTitle)
    {
        var message = "multiplay_error.change_solo_mode";
        if (goTitle) {
            message = "multiplay_error.change_solo_mode_master";
        }
        var popup = ScreenController.Instance.CreateSimpleMessagePopup(message, null);
        popup.SetupMiddleButton("ok", (isDown, button) => {
            if (!isDown && popup.enabled) {
                popup.Close();
                if (goTitle) {
                    this.ReturnToEntrance();
                }
                else {
                    this.Resume();
                    this.menuBar.HydeMultiplayUI();
                    this.emoWindow.gameObject.SetActive(false);
                    this._isMultiplayer = false;
                    this.enabled = true;
                }
            }
        });
        popup.Show();
    }

    public void ChangeSoloMode(bool goTitle)
    {
        enabled = false;
        Pause(() => {
            this.ShowChangeSoloModePopup(goTitle);
        }, true);
    }

    protected void ShowMultiplayerDisconnectErrorPopup(string key)
    {
        var popup = ScreenController.Instance.CreateSimpleMessagePopup(key, null);
        popup.SetupMiddleButton("ok", (isDown, button) => {
            if (!isDown && popup.enabled) {
                popup.Close();
                LoseAndQuit(false, "checksum_error");
            }
        });
        popup.Show();
    }

    /// <summary>
    /// Used for multiplayer disconnects; key selects the message shown, and the quest ends as lost
    /// without a tip.
    /// </summary>
    public void MultiplayerDisconnectError(string key)
    {
        enabled = false;
        Pause(() => {
            this.ShowMultiplayerDisconnectErrorPopup(key);
        }, true);
    }

    /// <summary>
    /// Positions the anchor at a relative Y of 0.12 and shows the cleared battle count (Count - 1)
    /// out of the total. The completion handler removes itself on the first forward finish, and
    /// nulling del keeps complete from running twice.
    /// </summary>
    protected void ShowQuestProgress(TweenCallback complete)
    {
        var anchor = bannerProgressAnchor.gameObject.GetComponent<UIAnchorEx>();
        anchor.relativeOffset.y = 0.12f;

        _questProgressBannerGameObject = NGUIUtils.Instantiate(questProgressBannerPrefab, bannerProgressAnchor);
        var banner = _questProgressBannerGameObject.GetComponent<QuestProgressBanner>();
        banner.current = battle.Count - 1;
        banner.total = battle.TotalCount;

        var progressAnimator = banner.GetComponent<UIAnchorExAnimator>();
        UIAnchorExAnimator.OnCompleteHandler del = null;
        del = (forward, sender) => {
            if (forward && del != null) {
                progressAnimator.OnComplete -= del;
                del = null;
                complete();
            }
        };
        progressAnimator.OnComplete += del;
        progressAnimator.Play(true);
    }

    /// <summary>
    /// Retargets the same animator to a relative offset of (1, 0) with a delay and plays it again.
    /// The banner is destroyed when this second run completes.
    /// </summary>
    protected void ProgressAndGoToNextBattle()
    {
        var progressAnimator = _questProgressBannerGameObject.GetComponent<UIAnchorExAnimator>();
        progressAnimator.delay = progressDelayBeforeEnd;
        progressAnimator.relativeOffset = new Vector2(1f, 0);
        UIAnchorExAnimator.OnCompleteHandler del = null;
        del = (forward, sender) => {
            if (forward && del != null) {
                progressAnimator.OnComplete -= del;
                del = null;
                Destroy(_questProgressBannerGameObject);
            }
        };
        progressAnimator.OnComplete += del;
        progressAnimator.SetTargets();
        progressAnimator.Play(true);
    }

    /// <summary>
    /// When the clear banner is about to be destroyed, the handler unhooks itself and leaves
    /// through OnDidShowQuestClear; nulling banner keeps that from happening twice.
    /// </summary>
    protected void ShowQuestClear()
    {
        SimpleSE.Play(clearSE, string.Empty);

        var anchor = bannerProgressAnchor.gameObject.GetComponent<UIAnchorEx>();
        anchor.relativeOffset.y = 0.25f;
        var bannerGameObject = NGUIUtils.Instantiate(questClearBannerPrefab, bannerProgressAnchor);
        var banner = bannerGameObject.GetComponent<QuestClearBanner>();
        BaseBanner.OnWillDestroyHandler del = null;
        del = (BaseBanner) => {
            if (banner != null) {
                banner.OnWillDestroy -= del;
                banner = null;
                OnDidShowQuestClear();
            }
        };
        banner.OnWillDestroy += del;
    }

    /// <summary>
    /// The continue prompt waits for the game-over banner to appear. Solo play and the multiplayer
    /// master get the continue controller; other members get a waiting banner until the master
    /// decides. The allies' death and the puzzle's game-over state start immediately.
    /// </summary>
    protected void ShowQuestGameOver()
    {
        var bannerGameObject = NGUIUtils.Instantiate(questGameOverBannerPrefab, gameOverAnchor);
        var banner = bannerGameObject.GetComponent<QuestGameOverBanner>();
        QuestGameOverBanner.OnDidAppearHandler onAppear = null;
        onAppear = (QuestGameOverBanner) => {
            if (banner != null) {
                banner.OnDidAppear -= onAppear;
                banner = null;
            }
            if (IsMultiplayer) {
                if (gameRoomManager.IsMaster) {
                    continueController.Show();
                }
                else {
                    _instantiateWaitContinue();
                }
            }
            else {
                continueController.Show();
            }
        };
        banner.OnDidAppear += onAppear;
        battle.Allies.Die(null);
        puzzle.GameOverPuzzle();

        SimpleSE.Play(gameoverSE, string.Empty);
    }

    /// <summary>
    /// Named so _deleteWaitContinue can find it among the puzzle parent's direct children. Creating
    /// two would leave one behind, because deletion removes only the first found.
    /// </summary>
    void _instantiateWaitContinue()
    {
        var obj = (GameObject)GameObject.Instantiate(bannerWaitContinuePrefab);
        obj.transform.parent = this.puzzle.transform.parent;
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = new Vector3(0f, 200f, -5f);
        obj.name = "WaitContinue";
    }

    void _deleteWaitContinue()
    {
        var dest = this.puzzle.transform.parent.FindChild("WaitContinue");
        if (dest != null) {
            GameObject.Destroy(dest.gameObject);
        }
        else {
            Dbg.Error("_deleteWaitContinue Not Found GameObject [WaitContinue]");
        }
    }

    void _instantiateWaitBB()
    {
        var obj = (GameObject)GameObject.Instantiate(bannerWaitBBePrefab);
        obj.transform.parent = this.puzzle.transform.parent;
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = new Vector3(0f, 100f, -5f);
        obj.name = "WaitBB";
    }

    void _deleteWaitBB()
    {
        var dest = this.puzzle.transform.parent.FindChild("WaitBB");
        if (dest != null) {
            GameObject.Destroy(dest.gameObject);
        }
        else {
            Dbg.Error("_deleteWaitBB Not Found GameObject [WaitBB]");
        }
    }

    /// <summary>
    /// Reuses an existing "MultiNotice" object, so repeated calls update its message instead of
    /// stacking banners.
    /// </summary>
    public void InstantiateMultiNotice(string message)
    {
        var dest = this.puzzle.transform.parent.FindChild("MultiNotice");
        GameObject obj;
        if (dest != null) {
            obj = dest.gameObject;
        }
        else {
            obj = (GameObject)GameObject.Instantiate(bannerWaitBBePrefab);
            obj.transform.parent = this.puzzle.transform.parent;
            obj.transform.localScale = Vector3.one;
            obj.transform.localPosition = new Vector3(0f, 100f, -5f);
            obj.name = "MultiNotice";
        }
        obj.GetComponent<WaitBBBanner>().SetMessage(message);
    }

    public void DeleteMultiNotice()
    {
        var dest = this.puzzle.transform.parent.FindChild("MultiNotice");
        if (dest != null) {
            GameObject.Destroy(dest.gameObject);
        }
    }

    /// <summary>
    /// On continue, the multiplayer master broadcasts CONTINUE and every client runs
    /// _executeContinue. On giving up, the master broadcasts GAMEOVER and waits for the finish
    /// status; the OK and NG callbacks end the quest the same way. Solo play loses straight away
    /// with a tip.
    /// </summary>
    protected void OnDidFinishContinueDecision(bool isContinue, UserQuestContinueRequest request)
    {
        if (isContinue) {
            ContinueBattleAnalytics(request);
            if (IsMultiplayer && gameRoomManager.IsMaster) {
                gameRoomManager.SendContinue(SocketContinueData.Mode.CONTINUE);
            }
            this._executeContinue();
        }
        else {
            if (IsMultiplayer) {
                if (gameRoomManager.IsMaster) {
                    gameRoomManager.SendContinue(SocketContinueData.Mode.GAMEOVER);
                    gameRoomManager.SetFinishStatus();
                    StartCoroutine(gameRoomManager.WaitFinishStatus(_finishStateOKForContiue, _finishStateNGForContiue));
                }
                else {
                    // スレーブは続行画面を持たない。
                }
            }
            else {
                LoseAndQuit(true, "no_continue");
            }
        }
    }

    void _finishStateOKForContiue()
    {
        this._deleteWaitContinue();
        gameRoomManager.SetQuitStatus();
        LoseAndQuit(true, "no_continue");
    }

    void _finishStateNGForContiue(RealTimeNetworkErrorInfo error)
    {
        this._deleteWaitContinue();
        gameRoomManager.SetQuitStatus();
        LoseAndQuit(true, "no_continue");
    }

    /// <summary>
    /// Resumes time, heals, and re-enables the controller only after the heal completes. The super
    /// chain gauge is topped up to full: for example, max 10 with charge 4 adds 6.
    /// </summary>
    void _executeContinue()
    {
        Resume();
        battle.HealAndContinue(() => {
            enabled = true;
        });

        if (!superChain.IsFullyCharged) {
            var chargeValue = superChain.MaxChargePoints - superChain.ChargePoints;
            superChain.Charge(chargeValue);
        }

        OnQuestContinue();
    }

    /// <summary>
    /// Non-master clients act on the master's continue decision; any mode other than the two known
    /// ones quits the quest.
    /// </summary>
    public void RecvContinueData(SocketContinueData data)
    {
        switch (data.resultMode) {
        case SocketContinueData.Mode.GAMEOVER:
            gameRoomManager.SetFinishStatus();
            StartCoroutine(gameRoomManager.WaitFinishStatus(_finishStateOKForContiue, _finishStateNGForContiue));
            break;
        case SocketContinueData.Mode.CONTINUE:
            this._deleteWaitContinue();
            this._executeContinue();
            break;
        default:
            gameRoomManager.SetQuitStatus();
            LoseAndQuit(true, "no_continue");
            break;
        }
    }

    protected void OnDidShowQuestClear(bool showTip = true)
    {
        if (IsMultiplayer) {
            // クリアの時も Quest から抜ける為、stateを返しておく
            gameRoomManager.SetQuitStatus();
        }
        ReturnToMenu(showTip);
    }

    /// <summary>
    /// The enabled guard keeps a controller disabled by an error popup from winning. Music stops at
    /// once, and the clear banner, with its pause, waits for the win animation. Multiplayer marks
    /// the finish status without waiting for the animation.
    /// </summary>
    protected void OnQuestWon()
    {
        Dbg.Warning(string.Format("Quest Clear {0}({1}) {2}({3})",
                                _dungeonData.name, _dungeonData.number,
                                _questData.name, _questData.number));

        if (enabled) {
            enabled = true;
            // 実績用
            var allyProxies = new List<UserCharacterProxy>();
            if (battle.Allies != null && battle.Allies.Units != null) {
                allyProxies.Capacity = battle.Allies.Units.Length;
                foreach (var unit in battle.Allies.Units) {
                    allyProxies.Add(unit.Proxy);
                }
            }
            // The achievement event is sent before the participation is marked Won.
            // UpdateParticipation then reads the cleared achievements from the previous data.
            BattleEventNotifier.Instance.OnClearQuest(battle.Allies.HitPoints, battle.Allies.MaxHitPoints, allyProxies);

            WinAnalytics();
            UpdateParticipation(UserCurrentQuestParticipationState.Won);
            StopBGM();

            battle.WinDirection(() => {
                SetPausedState();
                SimpleSE.Play(bossSE, string.Empty);
                ShowQuestClear();
            });

            if (IsMultiplayer) {
                gameRoomManager.SetFinishStatus();
            }
        }
    }

    /// <summary>
    /// Records the loss and its reason, writes the Lost state, then leaves for the menu, with a tip
    /// when showTip is true.
    /// </summary>
    protected void LoseAndQuit(bool showTip, string context)
    {
        LoseAnalytics(context);
        UpdateParticipation(UserCurrentQuestParticipationState.Lost);
        ReturnToMenu(showTip);
    }

    /// <summary>
    /// Shows the game over banner and, where per-turn saving is on, saves the state so it can be
    /// continued.
    /// </summary>
    protected void OnQuestLost()
    {
        if (enabled) {
            enabled = true;
            ShowQuestGameOver();

            if (IsEnableSavePerTurn) {
                SaveBattleStateData();
            }
        }
    }

    /// <summary>
    /// Hides the game over banner, which must exist under gameOverAnchor. Allies are revived, the
    /// enemies' turn counters recovered and the puzzle resumed before the state is saved.
    /// </summary>
    void OnQuestContinue()
    {
        var banner = gameOverAnchor.GetComponentInChildren<QuestGameOverBanner>();
        QuestGameOverBanner.OnDidDisappearHandler onDisappear = null;
        onDisappear = (QuestGameOverBanner) => {
            if (banner != null) {
                banner.OnDidDisappear -= onDisappear;
                banner = null;
            }
        };
        banner.Hide();

        // パーティの死亡状態を解除しておく
        battle.Allies.Recover(null);

        battle.RecoveryEnemiesTurn();
        puzzle.ContinuePuzzle();

        if (IsEnableSavePerTurn) {
            SaveBattleStateData();
        }
    }

    /// <summary>
    /// Forfeiting counts as a loss with a tip. The forced pause makes it go through even when play
    /// is already paused.
    /// </summary>
    public void Forfeit()
    {
        if (enabled) {
            Dbg.Warning("Forfeit Battle battleCount:" + battle.Count);
            if (IsMultiplayer) {
                // Questを抜けるからStateを返しておく
                gameRoomManager.SetQuitStatus();
            }
            Pause(() => {
                LoseAndQuit(true, "forfeit");
            }, true);
        }
    }

    /// <summary>
    /// With isPause false this starts fresh input and clears the previous successful chains; with
    /// true it resumes after a pause or a puzzle-only disable, and skill boot returns only outside
    /// super chain mode. Puzzle events are subscribed only when the puzzle was disabled, which
    /// pairs with DisablePuzzle so handlers are never added twice.
    /// </summary>
    public void EnablePuzzle(bool isPause = false)
    {
        if (!isPause) {
            puzzle.ClearSuccessChains();
            battle.Allies.EnableUISkillBoot();
        }
        else if (!_isSuperChainMode) {
            battle.Allies.EnableUISkillBoot();
        }
        battle.Enemies.EnableTargeting();

        // While another player holds the turn, the guide is reset to the normal sprite.
        if (IsMultiplayer && (gameRoomManager.IsMyTurn == false)) {
            ChangeWeakElementsAffinityGuide(0);
        }

        if (!puzzle.enabled) {
            puzzle.enabled = true;
            superChain.TapEnabled = true;
            puzzle.OnWillStartChain += OnPuzzleWillStartChain;
            puzzle.OnWillSucceedChain += OnPuzzleWillSucceedChain;
            puzzle.OnDidSucceedChain += OnPuzzleDidSucceedChain;
            puzzle.OnWillFailChain += OnPuzzleWillFailChain;
            puzzle.OnDidConnect += OnPuzzleDidConnect;
            puzzle.OnDidDisConnect += OnPuzzleDidDisConnect;
            puzzle.OnDidActiveGimmick += OnPuzzleDidActiveGimmick;
        }
    }

    /// <summary>
    /// Unsubscribes only when the puzzle is enabled, matching EnablePuzzle. isPause true keeps the
    /// chain in progress; false fails it. Null checks let UnloadAll call this while tearing down.
    /// </summary>
    public void DisablePuzzle(bool isPause = false)
    {
        if (battle != null) {
            battle.Allies.DisableUISkillBoot();
            battle.Enemies.DisableTargeting(false);
        }
        if (superChain != null) {
            superChain.TapEnabled = false;
        }
        if (puzzle != null && puzzle.enabled) {
            puzzle.OnWillStartChain -= OnPuzzleWillStartChain;
            puzzle.OnWillSucceedChain -= OnPuzzleWillSucceedChain;
            puzzle.OnDidSucceedChain -= OnPuzzleDidSucceedChain;
            puzzle.OnWillFailChain -= OnPuzzleWillFailChain;
            puzzle.OnDidConnect -= OnPuzzleDidConnect;
            puzzle.OnDidDisConnect -= OnPuzzleDidDisConnect;
            puzzle.OnDidActiveGimmick -= OnPuzzleDidActiveGimmick;

            puzzle.enabled = false;
            if (!isPause) {
                puzzle.FailCurrentChain();
            }
        }
    }

    /// <summary>
    /// Gathers battle, puzzle and super chain state into battleStateData, which is part of the
    /// user's data, then saves the whole user record.
    /// </summary>
    public void SaveBattleStateData()
    {
        var state = _participation.battleStateData;
        battle.UpdateUserCurrentBattleQuestData(state);
        puzzle.UpdateUserCurrentBattleQuestData(state);
        state.puzzleData.superChainChargePoints = superChain.ChargePoints;
        state.puzzleData.superChainOneTimeMaxCountDownTimeExtension = superChain.OneTimeMaxCountDownTimeExtension;

        SG2Instance.User.Save(true);
    }

    protected void ShowElementsAffinityGuide()
    {
        FadeElementsAffinityGuide(true);
    }

    protected void HideElementsAffinityGuide()
    {
        FadeElementsAffinityGuide(false);
    }

    /// <summary>
    /// Does nothing when the enabled flag already equals the target. Showing starts from alpha 0
    /// with the widget enabled, and either direction tweens from the current alpha.
    /// </summary>
    protected void FadeElementsAffinityGuide(bool show)
    {
        if (elementsAffinityGuide.enabled == show) {
            return;
        }

        if (show) {
            elementsAffinityGuide.alpha = 0f;
            elementsAffinityGuide.enabled = true;
        }

        var to = show ? 1f : 0f;
        _elementsAffinityGuideTween.from = elementsAffinityGuide.alpha;
        _elementsAffinityGuideTween.to = to;
        _elementsAffinityGuideTween.Reset();
        _elementsAffinityGuideTween.enabled = true;
        _elementsAffinityGuideTween.Play(true);
    }

    /// <summary>
    /// After a fade-in alpha ends at 1 and the widget stays enabled; after a fade-out alpha ends at
    /// 0 and it is disabled, using 0.5 as the threshold.
    /// </summary>
    protected void OnDidFadeElementsAffinityGuide(UITweener tweener)
    {
        elementsAffinityGuide.enabled = (elementsAffinityGuide.alpha > 0.5f);
    }

    /// <summary>
    /// Any other value, including the 0 callers pass when there is no target, selects the normal
    /// sprite. MakePixelPerfect resizes the widget to the chosen sprite.
    /// </summary>
    protected void ChangeSpriteElementsAffinityGuide(uint weakType)
    {
        if (weakType == 2) { //火属性
            elementsAffinityGuide.spriteName = "attribute_purple";
        }
        else if (weakType == 1) { //水属性
            elementsAffinityGuide.spriteName = "attribute_orange";
        }
        else if (weakType == 3) { //風属性
            elementsAffinityGuide.spriteName = "attribute_blue";
        }
        else {
            elementsAffinityGuide.spriteName = "attribute_normal";
        }
        elementsAffinityGuide.MakePixelPerfect();
    }

    protected void ChangeWeakElementsAffinityGuide(uint weaponType)
    {
        var weakType = BattleUtils.GetWeakWeaponType(weaponType);
        ChangeSpriteElementsAffinityGuide(weakType);
    }

    // 最初の戦闘開始時の処理
    protected void OnWillStartBattle()
    {
        // 最初の戦闘開始時にはパズルを初期化する
        var initialized = puzzle.IsInitialized;
        var tutorialQuest = tutorial.IsEnabled;

        // The puzzle is initialized once per quest. Tutorial quests use the cell-map producer with
        // the tutorial index and the leader's weapon; normal quests use the normal producer. Saved
        // cell probabilities are restored when present.
        if (initialized == false) {
            if (tutorialQuest) {
                puzzle.Initialize(Puzzle.ProducerType.Cellmap, tutorial.Index, battle.Allies.Units[0].weaponType, _participation.battleStateData);
            }
            else {
                puzzle.Initialize(Puzzle.ProducerType.Normal, -1, (uint)WeaponType.Bit, _participation.battleStateData);
            }
            // 確率関連をBattleStateからの復元に対応させる
            var prob = _participation.battleStateData.puzzleData.cellProbability;
            if (prob != null) {
                puzzle.ResetProbability(prob[0], prob[2], prob[1], prob[3], prob[4], prob[5]);
            }
            if (IsMultiplayer) {
                puzzle.CoverActive(true, 0.55f);
            }
        }

        // The tutorial is told the battle's position in the quest every time, even when the puzzle
        // already exists.
        tutorial.OnWillStartBattle(this, battle.Count, battle.TotalCount);
        ShowElementsAffinityGuide();

        _isFirstPuzzleTouch = false;
        // The first turn of the quest starts with StartTurn(false), and later battles with
        // StartTurn(true).
        if (!initialized) {
            battle.StartTurn(false);
        }
        else {
            battle.StartTurn(true);
        }

        if (!IsMultiplayer) {
            StartShowEnemyDialogEvent();
        }
    }

    /// <summary>
    /// Leaves super chain mode, restores targeting and the skill-point view, then marks the battle
    /// as PROGRESS so a save from here resumes this battle. A failed checksum stops here. Dead
    /// allies go straight to game over; otherwise the state is saved, the preemptive-attack check
    /// runs unless the tutorial is in progress, and danger zones are shown.
    /// </summary>
    protected void OnDidStartBattleTurn()
    {
        _isSuperChainMode = false;

        EnemyRetargeting();

        if (IsEnableSkillUI) {
            battle.Allies.ShowSimpleSkillPointsView();
        }
        else {
            battle.Allies.HideSimpleSkillPointsView();
        }
        battle.Allies.ResetDetailedSkillPointsExtension();

        bool skippableTutorial = false;
        if (tutorial.IsEnabled && !tutorial.IsComplete) {
            skippableTutorial = true;
            tutorial.OnDidStartBattleTurn(this);
        }

        _participation.battleStateData.progressData.progressState = UserCurrentQuestBattleStateData.State.PROGRESS;

        // とりあえずゴリ押しでチェックサム。
        if (!Checksumable()) {
            return;
        }

        if (!battle.Allies.IsAlive) {
            EnablePuzzle(false);
            ShowQuestGameOver();
        }
        else {
            if (IsEnableSavePerTurn) {
                SaveBattleStateData();
            }

            if (skippableTutorial == false) {
                StartCoroutine(this._StartBattleTurnPreemptiveAttarck());
            }

            puzzle.ShowDangerZones();
        }
    }

    /// <summary>
    /// Waits for the battle plan's receive state. When the master is in receive mode and the same
    /// bit is set in the error state, the preemptive check is skipped and input is enabled
    /// directly. Otherwise any enemy preemptive attack runs with the puzzle covered, and a wipe-out
    /// leads to game over.
    /// </summary>
    private IEnumerator _StartBattleTurnPreemptiveAttarck()
    {
        if (battle.BattlePlan.IsMultiplayRecvModeForMaster == true) {
            yield return StartCoroutine(battle.BattlePlan.WaitPreemtiveRecvState(1u));
            if ((battle.BattlePlan.ReceivePreemtiveDataError.recvState & 1u) > 0) {
                Dbg.Error("################ ERROR _StartBattleTurnPreemptiveAttarck WaitRecvState :" + battle.BattlePlan.ReceivePreemtiveDataError.errorFlg);
                StartCoroutine(this.StartTurnInputEnable());
                yield break;
            }

        }
        else {
            yield return StartCoroutine(battle.BattlePlan.WaitPreemtiveRecvState(1u));
        }

        if (battle.BattlePlan.IsEnemiesPreemtiveAttack()) {
            puzzle.CoverActive(true, 0.2f);
            battle.EnemiesPreemptiveAttack(() => {
                if (!battle.Allies.IsAlive) {
                    EnablePuzzle(false);
                    ShowQuestGameOver();
                }
                else {
                    StartCoroutine(this.StartTurnInputEnable());
                }
            });
        }
        else {
            StartCoroutine(this.StartTurnInputEnable());
        }
    }

    /// <summary>
    /// Multiplayer refreshes the turn repeatedly while the current turn user is offline, so offline
    /// players are passed over. The turn banner shows whose turn it is and how many turns until
    /// this player's, and OnTurnBannerCompleted enables input. Solo play enables input at once.
    /// </summary>
    public IEnumerator StartTurnInputEnable()
    {
        if (IsMultiplayer) {
            yield return StartCoroutine(gameRoomManager.UpdateTurn());
            while (gameRoomManager.CurrentTurnUser.networkState == MultiplayGameUserInfo.NetworkState.OFFLINE) {
                yield return StartCoroutine(gameRoomManager.UpdateTurn());
            }

            if (gameRoomManager.IsMyTurn == true) {
                battle.Allies.CloseSkillFirePopup();
            }
            // 誰のターンか？を表示する
            menuBar.MultiplayIconManager.SwitchPlayerTurn(gameRoomManager.CurrentTurnIdx, gameRoomManager.IsMyTurn);
            if (gameRoomManager.PlayerCount == 1) {
                // 自分しかいなかった場合はコントロールなし
                menuBar.MultiplayIconManager.FinishContollCountDown();
            }
            int remainTurn = gameRoomManager.RemainForMyTurn;
            UITexture tex = menuBar.MultiplayIconManager.GetIconTexture(gameRoomManager.CurrentTurnIdx);
            GameObject banner = (GameObject)GameObject.Instantiate(this.bannerTurnChangePrefab);
            banner.name = "bannerTurnChange";
            banner.transform.parent = puzzle.transform.parent;
            banner.transform.localPosition = new Vector3(0f, 200f, -1f);
            banner.transform.localScale = new Vector3(1f, 1f, 1f);
            banner.GetComponent<TurnChangeBanner>().Play(gameRoomManager.IsMyTurn, remainTurn, this.gameRoomManager.CurrentTurnUser.userName, tex, this.OnTurnBannerCompleted);
        }
        else {
            EnablePuzzle(false);
        }
    }

    public void ShowLeaveBanner(string userName)
    {
        GameObject leaveBanner = this._setupLeaveBanner();
        leaveBanner.GetComponent<LeaveBanner>().PlayLeaveMessage(userName, null);
    }

    public void ShowTurnSkipBanner(string userName)
    {
        GameObject leaveBanner = this._setupLeaveBanner();
        leaveBanner.GetComponent<LeaveBanner>().PlaySkipMessage(userName, null);
    }

    /// <summary>
    /// Stacks up to four leave banners by name. The first free "bannerLeaveN" slot is used, and
    /// each occupied slot moves the position 90 lower. For example, with slots 0 and 1 taken the
    /// banner becomes bannerLeave2 at y = 70 - 180 = -110; with all four taken it becomes
    /// bannerLeave4 at y = -290.
    /// </summary>
    private GameObject _setupLeaveBanner()
    {
        GameObject leaveBanner = (GameObject)GameObject.Instantiate(this.bannerLeavePrefab);
        Transform turnChangeBanner = this.puzzle.transform.parent.FindChild("bannerTurnChange");
        leaveBanner.name = "bannerLeave";
        leaveBanner.transform.parent = puzzle.transform.parent;
        Vector3 position = new Vector3(0f, 70f, -1f);
        if (turnChangeBanner == null) {
            position = new Vector3(0f, 70f, -1f);
        }
        else {
            position = new Vector3(0f, 70f, -1f);
        }
        int idx = 0;
        for (idx = 0; idx < 4; ++idx) {
            if (this.puzzle.transform.parent.FindChild("bannerLeave" + idx) == null) {
                break;
            }
            position.y += -90f;
        }
        leaveBanner.name = "bannerLeave" + idx;
        leaveBanner.transform.localPosition = position;
        leaveBanner.transform.localScale = new Vector3(1f, 1f, 1f);

        return leaveBanner;
    }

    /// <summary>
    /// The puzzle is enabled in both cases. On this player's turn the cover is lifted and the
    /// control countdown runs only with two or more players; otherwise the puzzle stays covered at
    /// 0.55.
    /// </summary>
    private void OnTurnBannerCompleted()
    {
        if (gameRoomManager.IsMyTurn == true) {
            this.EnablePuzzle(false);
            this.puzzle.CoverActive(false, 0.2f);
            if (gameRoomManager.PlayerCount >= 2) {
                this.menuBar.MultiplayIconManager.StartContollCountDown();
            }
            else {
                this.menuBar.MultiplayIconManager.FinishContollCountDown();
            }
        }
        else {
            this.EnablePuzzle(false);
            this.puzzle.CoverActive(true, 0.55f);
        }
    }

    /// <summary>
    /// Only the player whose turn expired sends the turn skip, so one message goes out per timeout.
    /// </summary>
    private void MultiplayControllTimeup(MultiplayerIcon timeupIcon)
    {
        if (gameRoomManager.IsMyTurn == false) {
            return;
        }
        gameRoomManager.SendTurnSkip();
    }

    /// <summary>
    /// Closes the normal-turn record and any super chain backdrop, then adds one gauge point. It
    /// stops on a checksum failure. The tutorial can hold progression by returning false and later
    /// resume it through TutorialNextBattle.
    /// </summary>
    protected void OnDidWinBattle()
    {
        Dbg.Warning("Win Battle battleCount:" + battle.Count);
        WinBattleAnalytics();
        _turnQueue.Next(); // normal の記録を終わる

        if (_isSuperChainMode) {
            SuperchainBannerBackgroundClose();
        }

        if (IsEnableSuperChainModeCharge) {
            superChain.Charge(1);
        }

        // とりあえずゴリ押しでチェックサム。
        if (!Checksumable()) {
            return;
        }

        HideElementsAffinityGuide();
        DisablePuzzle(false);
        if (tutorial.IsEnabled && !tutorial.OnDidWinBattle(this)) {
            return;
        }

        GoToNextBattleAfterWin();
    }

    /// <summary>
    /// Gimmicks and danger zones are cleared only when another battle follows. Forcing RUNNING
    /// around NextBattle makes it advance the count, and PROGRESS is restored afterwards for the
    /// save below.
    /// </summary>
    protected void GoToNextBattleAfterWin()
    {
        if (battle.Count + 1 <= battle.TotalCount) {
            gimmick.removeGimmickOnPuzzle();
            puzzle.ResetDangerZones();
        }

        battle.StorePods();
        _participation.battleStateData.progressData.progressState = UserCurrentQuestBattleStateData.State.RUNNING;
        NextBattle();
        _participation.battleStateData.progressData.progressState = UserCurrentQuestBattleStateData.State.PROGRESS;

        if (IsEnableSavePerTurn) {
            SaveBattleStateData();
        }
    }

    protected void OnDidLoseBattle()
    {
        Dbg.Warning("Lose Battle battleCount:" + battle.Count);
        LoseBattleAnalytics();

        if (_isSuperChainMode) {
            SuperchainBannerBackgroundClose();
        }

        OnQuestLost();
    }

    /// <summary>
    /// Each finished turn adds one gauge point when charging is allowed, then the next turn starts.
    /// </summary>
    protected void OnDidEndBattleTurn()
    {
        if (IsEnableSuperChainModeCharge) {
            superChain.Charge(1);
        }

        _isFirstPuzzleTouch = false;
        battle.StartTurn(true);
    }

    /// <summary>
    /// After a super chain the enemies always act. Otherwise they act only when the battle reports
    /// pending enemy actions, and if not the turn just ends.
    /// </summary>
    protected void OnDidAlliesAttack()
    {
        if (_isSuperChainMode) {
            SuperchainBannerBackgroundClose();
            ExecuteEnemiesTurn();
        }
        else if (battle.IsEnemiesActions) {
            ExecuteEnemiesTurn();
        }
        else {
            battle.EndTurn();
        }
    }

    /// <summary>
    /// Ends super chain mode here as well, because the enemies' attack closes the turn.
    /// </summary>
    protected void OnDidEnemiesAttack()
    {
        _isSuperChainMode = false;

        if (tutorial.IsEnabled) {
            tutorial.OnDidEnemiesAttack(this);
        }
        battle.EndTurn();
    }

    /// <summary>
    /// Every chain start locks skill boot and targeting and notifies the super chain gauge. Only
    /// the first chain of a touch poses the allies for the chain's cell value and picks the
    /// detailed, simple or hidden skill-point view.
    /// </summary>
    protected void OnPuzzleWillStartChain(Puzzle.Chain chain)
    {
        if (tutorial.IsEnabled) {
            tutorial.OnPuzzleWillStartChain(this, chain);
        }

        // スタートボタン押せないように
        battle.Allies.DisableUISkillBoot();
        battle.Enemies.DisableTargeting(false);
        superChain.StartChain();

        if (!_isFirstPuzzleTouch) {
            battle.Allies.AttackPose(chain.CellValue);
            battle.Allies.ResetDetailedSkillPointsExtension();
            if (IsEnableSkillUI) {
                if (IsEnableSkillCharge) {
                    battle.Allies.ShowDetailedSkillPointsView(chain.CellValue);
                }
                else {
                    battle.Allies.ShowSimpleSkillPointsView();
                }
            }
            else {
                battle.Allies.HideSimpleSkillPointsView();
            }
            _isFirstPuzzleTouch = true;
        }
    }
    /*
     * Gimmick Logic.
     *****************************************************/
    void InitGimmickLogic()
    {
        gimmick.Initialize();
    }

    /// <summary>
    /// Plays two sound effects, dims the scenario, and halves time for 0.2 scaled seconds, which is
    /// 0.4 real seconds, before restoring the saved time scale and lifting the dim.
    /// </summary>
    public IEnumerator AbilityBoot()
    {
        SoundManager sm = SoundManager.Instance;
        sm.PlaySE("554", 1, 1, 0);
        sm.PlaySE("571", 1, 1, 0);

        battle.UI.SetScenarioFadeColor(new Color(0.4f, 0.4f, 0.4f, 1.0f), 0.1f);
        var bakTimeScale = Time.timeScale;
        Time.timeScale *= 0.5f;
        yield return new WaitForSeconds(0.2f);
        Time.timeScale = bakTimeScale;
        yield return new WaitForSeconds(0.2f);
        battle.UI.SetScenarioFadeColor(Color.white, 0.1f);
    }

    /// <summary>
    /// The gimmick controller's answer is returned to the puzzle unchanged.
    /// </summary>
    protected bool OnPuzzleDidActiveGimmick(WeaponType gimmmick_type, Puzzle.CellList cells)
    {
        return gimmick.DidActiveGimmick(gimmmick_type, cells);
    }

    /*
     *************************************************** Gimmick Logic.
     */
    public void OnPuzzleWillSucceedChain(Puzzle.Chain chain)
    {
        // A successful chain cuts off any dialog still showing or queued.
        StopQuestDialogLine();
        if (tutorial.IsEnabled) {
            tutorial.OnPuzzleWillSucceedChain(this, chain);
        }

        int totalChain = puzzle.SuccessChains.Count;

        battle.Allies.DisableUISkillBoot();

        // In super chain mode the countdown starts with the first successful chain of the window,
        // not when the mode is entered.
        if (_isSuperChainMode && totalChain == 1) {
            superChain.StartCountDown();
        }

        // The clamped count only names the chain sound effect: a 20-chain plays the same "13"
        // sound as a 13-chain.
        if (totalChain >= 13) {
            totalChain = 13;
        }

        // Counts the successful chains this phase; multiplayer reports this count for the blood
        // burst result.
        _turnQueue.BloodBurstChainCut++;

        var weaponTypes = new List<int> {
            (int)WeaponType.Gun,
            (int)WeaponType.Bit,
            (int)WeaponType.Sword,
            (int)WeaponType.Shield,
        };
        // Each of the four weapon types in the chain adds its cell count to the turn queue, along
        // with the chain count and the biggest chain seen so far.
        foreach (var weaponType in weaponTypes) {
            if (!chain.IsContainsWeaponType(weaponType)) {
                continue;
            }

            _turnQueue.AddChain(weaponType, chain.GetCellCountByWeaponType(weaponType, true));
        }
        _turnQueue.TotalChainCount += chain.GetChainCount();
        _turnQueue.UpdateBiggestChainCount(chain.GetChainCount());

        if (_chainSound != null) {
            _chainSound.Stop();
        }
        _chainSound = SimpleSE.Play(chainSE, totalChain.ToString());
        // Erase notifications go out only for weapon types whose count with the false flag is
        // non-zero; the count reported uses the true flag.
        for (var i = 0; i < weaponTypes.Count; ++i) {
            if (chain.GetCellCountByWeaponType(weaponTypes[i], false) == 0) {
                continue;
            }

            BattleEventNotifier.Instance.OnErasePanel((uint)weaponTypes[i], (uint)chain.GetCellCountByWeaponType(weaponTypes[i], true), _turnQueue.BiggestChainCount);
        }
        OnPuzzleDidCompleteChain(chain, true);
    }

    /// <summary>
    /// Reports every cell's current value after the board refills. If the allies died during the
    /// chain, the battle is lost here.
    /// </summary>
    protected void OnPuzzleDidSucceedChain()
    {
        var changedCellValues = new List<uint>();

        foreach (var cell in puzzle.PuzzleCells) {
            changedCellValues.Add((uint)cell.Cell.Value);
        }

        BattleEventNotifier.Instance.OnChangePuzzle(changedCellValues);

        if (!battle.Allies.IsAlive) {
            battle.LoseBattle();
        }
    }

    protected void OnPuzzleWillFailChain(Puzzle.Chain chain)
    {
        if (tutorial.IsEnabled) {
            tutorial.OnPuzzleWillFailChain(this, chain);
        }

        battle.Allies.EnableUISkillBoot();
        EnemyRetargeting();

        _isFirstPuzzleTouch = false;

        // Outside super chain mode a failed chain restores the idle skill view and poses. Inside
        // it, an ally keeps its attack pose if any successful chain in the window matches its
        // weapon value; for example, with chains of values 1 and 3, an ally of weapon 2 returns to
        // idle.
        if (!_isSuperChainMode) {
            if (IsEnableSkillUI) {
                battle.Allies.ShowSimpleSkillPointsView();
            }
            else {
                battle.Allies.HideSimpleSkillPointsView();
            }
            battle.Allies.ResetDetailedSkillPointsExtension();
            battle.Allies.IdlePose();
        }
        else {
            var chains = puzzle.SuccessChains;
            var allies = battle.Allies.Units;
            {
                bool isStopPose;
                for (int i = 0; i < allies.Length; ++i) {
                    isStopPose = true;
                    for (int j = 0; j < chains.Count; ++j) {
                        if (allies[i].WeaponTypeNumber == chains[j].CellValue) {
                            isStopPose = false;
                            break;
                        }
                    }
                    if (isStopPose) {
                        allies[i].IdlePose();
                    }
                }
            }
        }

        OnPuzzleDidCompleteChain(chain, false);
    }

    /// <summary>
    /// In super chain mode each chain feeds the gauge's tally and may trigger leader-skill banners.
    /// A successful normal chain ends input for the turn: enemies advance, the chain moves into
    /// battle.Turn, the plan is built once the puzzle is valid, and the turn runs after the cell
    /// balls land and gimmicks finish.
    /// </summary>
    protected void OnPuzzleDidCompleteChain(Puzzle.Chain chain, bool didSucceed)
    {
        if (_isSuperChainMode) {
            superChain.CompleteChain(chain, didSucceed);
            if (didSucceed) {
                foreach (var ally in this.battle.Allies.Units) {
                    if (this.IsShowSuperChainRemovePanelBoostAttackPointsBanner(ally)) {
                        this.ShowSuperChainRemovePanelBoostAttackPointsBanner(ally);
                    }
                }
            }
        }

        _isFirstPuzzleTouch = false;

        if (didSucceed && !_isSuperChainMode) {
            battle.EnemiesStepTurn();

            if (puzzle.IsMapEnabled) {
                puzzle.ShowCellEnableMap(false);
            }
            battle.Allies.HideSimpleSkillPointsView();

            DisablePuzzle(true);

            battle.Turn.OverwriteChain(_turnQueue);
            battle.Turn.TotalChainCount = _turnQueue.TotalChainCount;
            _turnQueue.Next(); // Battle用にためておいたデータでターンを更新
            StartCoroutine(_createBattleTurnPlans(true));

            InstantiateCellBall(chain, () => {
                StartCoroutine(gimmickWaitToChianComplete(chain));
            });
        }

        // Solo play charges skills on success only. Multiplayer charges on success or failure
        // outside super chain; its blood burst charging happens once, in
        // _OnSuperChainCountDownTimeUp.
        if (!IsMultiplayer) {
            if (didSucceed) {
                battle.ChargeSkillTurnsWeaponType(chain);
            }
        }
        else {
            if (!_isSuperChainMode) {
                battle.ChargeSkillTurnsWeaponType(chain);
            }
        }
    }

    /// <summary>
    /// In multiplayer only the turn owner builds the full plan against the targeted enemy; other
    /// clients build a minimum plan.
    /// </summary>
    private IEnumerator _createBattleTurnPlans(bool checkPuzzleValid)
    {
        if (checkPuzzleValid) {
            yield return this.StartCoroutine(puzzle.WaitPuzzleValid());
        }
        if (IsMultiplayer) {
            if (gameRoomManager.IsMyTurn) {
                battle.BattlePlan.CreateBattlePlanInfomation(battle, battle.Turn, battle.Enemies.TargetingEnemy);
            }
            else {
                battle.BattlePlan.CreateMinimumPlan(battle);
            }
        }
        else {
            battle.BattlePlan.CreateBattlePlanInfomation(battle, battle.Turn, battle.Enemies.TargetingEnemy);
        }
    }

    private IEnumerator gimmickWaitToChianComplete(Puzzle.Chain chain)
    {
        yield return this.StartCoroutine(gimmick.WaitGimmickTime());
        this.ExecuteTurn();
    }

    /// <summary>
    /// The leader skill applies only when leader skills are enabled and the skill type matches.
    /// effectValue2 holds two required counts: for example 1203 means 12 fire panels and 3 water
    /// panels. These are checked against the panel counts collected this window, including the
    /// count for cell type 4.
    /// </summary>
    protected bool IsShowSuperChainRemovePanelBoostAttackPointsBanner(AllyController ally)
    {
        if (ally.IsEnableLeaderSkill == false) {
            return false;
        }
        var skillType = ally.Proxy.LeaderSkill.skillType;
        if (skillType != (uint)MasterDataLeaderSkill.Type.SUPER_CHAIN_REMOVE_PANEL_BOOST_ATTACK) {
            return false;
        }

        var waterPanelCount = _turnQueue.GetCellTypeLength((int)WeaponType.Bit);
        var firePanelCount = _turnQueue.GetCellTypeLength((int)WeaponType.Gun);
        var windPanelCount = _turnQueue.GetCellTypeLength((int)WeaponType.Sword);
        var otherPanelCount = _turnQueue.GetCellTypeLength(4);

        var useSkill = false;
        var effectValue2 = ally.Proxy.LeaderSkill.effectValue2;
        var requiredFirePanelCount = effectValue2 / 100;
        var requiredWaterPanelCount = effectValue2 % 100;

        useSkill = BuffSkill.UseSuperChainRemovePanelBoostAttackPointsSkill(requiredFirePanelCount, requiredWaterPanelCount, waterPanelCount, firePanelCount, windPanelCount, otherPanelCount);

        return useSkill;
    }

    /// <summary>
    /// effectValue3 is a percentage bonus: 30 gives a ratio of 1.3, shown in the translated cut-in
    /// text.
    /// </summary>
    protected void ShowSuperChainRemovePanelBoostAttackPointsBanner(AllyController ally)
    {
        var skillData = ally.Proxy.LeaderSkill;
        var skillType = skillData.skillType;
        if (skillType != (uint)MasterDataLeaderSkill.Type.SUPER_CHAIN_REMOVE_PANEL_BOOST_ATTACK) {
            return;
        }

        var skillName = (string)ally.Proxy.leaderSkillName;
        var boostRatio = (100 + skillData.effectValue3) / 100f;
        var skillCutinDescription = I18nInstance.Translate("quest.battle.superchain_cutin_skill." + skillType, boostRatio.ToString());
        battle.UI.ShowSuperChainLeaderSkillBanner(ally, skillName, skillCutinDescription);
    }

    /// <summary>
    /// Sends one ball per matching cell to each ally whose weapon is in the chain. countMax counts
    /// the balls and complete runs when the last one lands, or at once when none were sent.
    /// animationDelay counts only the allies that took part, so their balls start one after
    /// another.
    /// </summary>
    protected void InstantiateCellBall(Puzzle.Chain chain, TweenCallback complete)
    {
        var cellBallsParent = puzzle.gridContainer.transform;
        var cellBallsUIParent = battle.UI.UILayer;
        var units = battle.Allies.Units;

        var countNow = 0;
        var countMax = 0;
        var animationDelay = 0;
        TweenCallback cellBallCompleteCallbackDelegate = null;
        cellBallCompleteCallbackDelegate = () => {
            ++countNow;
            if (countNow == countMax && complete != null) {
                complete();
            }
        };

        for (var i = 0; i < units.Length; ++i) {
            var unit = units[i];
            if (!chain.IsContainsWeaponType(unit.WeaponTypeNumber)) {
                continue;
            }

            var baseDelay = battle.UI.cellBallEffectDuration;
            for (var j = 0; j < chain.CellList.Count; ++j) {
                // Rainbow cells send a ball to every ally in the chain, not only to allies of the
                // matching weapon.
                if (chain.CellList[j].Value != unit.WeaponTypeNumber &&
                    chain.CellList[j].Value != (uint)WeaponType.Rainbow) {
                    continue;
                }
                var cell = chain.CellList[j];
                var cellsPos = cellBallsParent.TransformPoint(puzzle.GetPositionForCell(cell.Row, cell.Column));
                var cellsPosUI = cellBallsUIParent.InverseTransformPoint(cellsPos);
                Vector2 destPos = new Vector2(cellsPosUI.x, cellsPosUI.y);
                Vector2 startPos = (Vector2)unit.transform.localPosition + (Vector2)unit.TransformShadow.localPosition;
                var delay = baseDelay;

                var lodLevel = battle.UI.CalculateBallEffectLODLevel(chain);
                var ballEffect = battle.UI.InstantiateCellBallsEffect(destPos, lodLevel, chain.GetCellCountByWeaponType(unit.WeaponTypeNumber, true), unit.WeaponTypeNumber);
                ballEffect.transform.localScale = UIRootHelper.Instance.InverseLocal2DScale;
                ballEffect.transform.localPosition = destPos;
                ballEffect.Play(unit.transform, animationDelay * battle.UI.cellBallEffectAllyDelayTime + j * battle.UI.cellBallEffectCellDelayTime, delay, 0f, destPos, startPos, unit.weaponType, cellBallCompleteCallbackDelegate);
                ++countMax;
            }
            ++animationDelay;
        }
        if (countMax == 0 && complete != null) {
            complete();
        }
    }

    /*
     * SUPER CHAIN
     *********************************************/
    protected void OnSuperChainCountDownTimeUp()
    {
        StartCoroutine(_OnSuperChainCountDownTimeUp());
    }

    /// <summary>
    /// In multiplayer this client sends its result, waits for every member, merges the results into
    /// _turnQueue, and charges skills once for the total. Both modes then copy the queue into
    /// battle.Turn, build the plan without waiting for the puzzle, and run the turn. The end
    /// notification is sent with battle.Turn's chains.
    /// </summary>
    protected IEnumerator _OnSuperChainCountDownTimeUp()
    {
        if (IsMultiplayer) {
            gameRoomManager.SendResultBloodBurst(_turnQueue);
            DisablePuzzle(false);
            if (_chainBanner != null) {
                _chainBanner.Close();
                _chainBanner = null;
            }
            _instantiateWaitBB();

            yield return StartCoroutine(gameRoomManager.waitBloodBurstFinished());

            _turnQueue = gameRoomManager.CombineBloodBurstResult(_turnQueue);

            _deleteWaitBB();

            // 合計結果分の共通スキル溜まりを反映
            battle.ChargeSkillTurnsForMultiplayBloodBurst(gameRoomManager, _turnQueue);
        }

        battle.Turn.OverwriteChain(_turnQueue);
        battle.Turn.TotalChainCount = _turnQueue.TotalChainCount;

        _turnQueue.Next();
        battle.EnemiesStepTurn();

        if (_chainBanner != null) {
            _chainBanner.Close();
            _chainBanner = null;
        }

        puzzle.EnableChainCounterView = false;
        battle.UI.ResetSuperChainLeaderSkillBanner();

        DisablePuzzle(false);
        StartCoroutine(_createBattleTurnPlans(false));
        ExecuteTurn(); // SUPER CHAIN で発生させた攻撃を実行する

        BattleEventNotifier.Instance.OnEndSuperChainMode(battle.Turn.Chains, battle.Turn.TotalChainCount);
    }

    public void ReceiveBloodBurstResultMember(string userId, BattleTurn memberResult)
    {
        menuBar.MultiplayIconManager.ShowBloodBurstChain(userId, memberResult.BloodBurstChainCut);
    }

    /// <summary>
    /// Replaces the displayed super chain total with the value received from the room.
    /// </summary>
    public void ReceiveBloodBurstTotalDamage(int totalDamage)
    {
        battle.ResetSuperChainTotalValue();
        battle.AddSuperChainTotalValue((uint)totalDamage);
    }

    /// <summary>
    /// Outside super chain mode, connecting or disconnecting a cell updates the skill-charge
    /// preview for the chain in progress.
    /// </summary>
    protected void OnPuzzleDidConnect(Puzzle.Chain chain, Puzzle.Cell cell)
    {
        if (!_isSuperChainMode && IsEnableSkillCharge) {
            battle.Allies.UpdateDetailedSkillPointsExtension(chain);
        }
    }

    protected void OnPuzzleDidDisConnect(Puzzle.Chain chain, Puzzle.Cell cell)
    {
        if (!_isSuperChainMode && IsEnableSkillCharge) {
            battle.Allies.UpdateDetailedSkillPointsExtension(chain);
        }
    }

    /// <summary>
    /// A failed checksum or the tutorial can stop the turn; the tutorial resumes it later through
    /// TutorialResumeExecuteTurn, which skips both checks.
    /// </summary>
    protected void ExecuteTurn()
    {
        if (!Checksumable()) {
            return;
        }

        if (tutorial.IsEnabled && !tutorial.IsComplete) {
            if (!tutorial.OnWillExecuteTurn(this)) {
                return;
            }
        }

        _ExecuteTurn();
    }

    protected void _ExecuteTurn()
    {
        battle.ExecuteTurn();
    }

    /// <summary>
    /// A tutorial delay above 0.01 seconds postpones the enemies' turn by that many scaled seconds.
    /// </summary>
    protected void ExecuteEnemiesTurn()
    {
        if (tutorial.IsEnabled) {
            var delay = tutorial.OnWillExecuteEnemiesTurn(this);
            if (delay > 0.01f) {
                StartCoroutine(_ExecuteEnemiesTurnDelayed(delay));
                return;
            }
        }

        _ExecuteEnemiesTurn();
    }

    protected IEnumerator _ExecuteEnemiesTurnDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        _ExecuteEnemiesTurn();
    }

    protected void _ExecuteEnemiesTurn()
    {
        DisablePuzzle(true);
        battle.AttackAllies();
    }

    /// <summary>
    /// A defeated enemy that drops a pod adds one to the character count.
    /// </summary>
    protected void OnDidDefeatEnemy(EnemyController enemy, uint coins, Pod pod)
    {
        if (coins > 0) {
            menuBar.Coins += (int)coins;
        }
        if (pod != null) {
            menuBar.Characters++;
        }

        if (tutorial.IsEnabled) {
            tutorial.OnDidDefeatEnemy(this, enemy, coins, pod);
        }
    }

    /// <summary>
    /// Opening a skill popup locks the puzzle in solo play or on this player's turn; on another
    /// player's turn the puzzle is left as it is.
    /// </summary>
    protected void OnBeforeSkillPopup(SkillFirePopup popup)
    {
        tutorial.OnBeforeSkillPopup(popup);

        if (IsMultiplayer) {
            if (gameRoomManager.IsMyTurn) {
                DisablePuzzle(false);
            }
            else {
                // 他人のターンなので何もしない
            }
        }
        else {
            DisablePuzzle(false);
        }
    }

    /// <summary>
    /// A cancelled skill gives input back. A confirmed one runs immediately when no cut-in prefab
    /// is set; otherwise the plan is made when the cut-in is ready and the skill executes after it
    /// plays. On this player's turn the control countdown stops.
    /// </summary>
    protected void OnWillExecuteSkill(bool isConfirmed, AllyController ally)
    {
        if (tutorial.IsEnabled && !tutorial.IsComplete) {
            if (!tutorial.OnWillExecuteSkill(this, isConfirmed, ally)) {
                return;
            }
        }

        if (!isConfirmed) {
            EnablePuzzle(false);
            return;
        }

        battle.skillFireSE.Play(string.Empty);

        if (cutinCharacterSkillBannerPrefab == null) {
            battle.Enemies.DisableTargeting(true);
            battle.CreateSkillPlan(ally);
            battle.ExecuteSkill(ally, OnDidExecuteSkill);
            if (this.IsMultiplayer && gameRoomManager.IsMyTurn) {
                this.menuBar.MultiplayIconManager.StopContollCountDown();
            }
            return;
        }

        var bannerGameObject = NGUIUtils.Instantiate(cutinCharacterSkillBannerPrefab, bannerAnchor);
        var cutinBanner = bannerGameObject.GetComponent<CutinCharacterSkillBanner>();
        TweenCallback completeCallback = null;

        completeCallback = () => {
            if (this.IsMultiplayer && gameRoomManager.IsMyTurn) {
                this.menuBar.MultiplayIconManager.StopContollCountDown();
            }
            battle.CreateSkillPlan(ally);

            cutinBanner.Play(() => {
                cutinBanner.Unload();
                battle.Enemies.DisableTargeting(true);
                battle.ExecuteSkill(ally, OnDidExecuteSkill);
            });
        };

        cutinBanner.Create(puzzle.puzzleUIEdge, ally.Proxy, completeCallback);
    }

    /// <summary>
    /// A skill used by another player: the ally is found by name, its charge and skill UI are
    /// reset, and the boot effect plays so it cannot be fired twice. The received plan is used
    /// instead of building a new one.
    /// </summary>
    public void ReceiveSkillExecute(SocketSkillData socketData)
    {
        var ally = battle.Allies.FindUnit(socketData.allyName);
        ally.SkillTurns = 0;
        ally.UISkill.Reset();

        // 同期したタイミングでの二度押し防止
        ally.UISkill.EmitBootEffect();

        battle.ReceiveSkillPlan(socketData);

        battle.skillFireSE.Play(string.Empty);

        if (cutinCharacterSkillBannerPrefab == null) {
            battle.Enemies.DisableTargeting(true);
            battle.ExecuteSkill(ally, OnDidExecuteSkill);
            return;
        }

        var bannerGameObject = NGUIUtils.Instantiate(cutinCharacterSkillBannerPrefab, bannerAnchor);
        var cutinBanner = bannerGameObject.GetComponent<CutinCharacterSkillBanner>();
        TweenCallback completeCallback = null;

        completeCallback = () => {
            cutinBanner.Play(() => {
                cutinBanner.Unload();
                battle.Enemies.DisableTargeting(true);
                battle.ExecuteSkill(ally, OnDidExecuteSkill);
            });
        };

        cutinBanner.Create(puzzle.puzzleUIEdge, ally.Proxy, completeCallback);
    }

    protected void OnDidExecuteSkill(AllyController ally, bool enemiesAlive)
    {
        StartCoroutine(_OnDidExecuteSkill(ally, enemiesAlive));
    }

    /// <summary>
    /// Multiplayer waits until every member finishes the skill and stops on any error code. If
    /// enemies remain, expected damage is cleared, buffs are updated, the current HP becomes the
    /// turn-start HP, and input returns unless the tutorial is in progress; the target is restored
    /// unless it is another player's turn.
    /// </summary>
    protected IEnumerator _OnDidExecuteSkill(AllyController ally, bool enemiesAlive)
    {
        if (IsMultiplayer) {
            this.gameRoomManager.SetStateFinishSkill();
            yield return StartCoroutine(this.gameRoomManager.waitForAllMemberMultiplayState(262144,
                new RealTimeNetworkBase.RealTimeNetworkExceptionHandler(this.gameRoomManager.OnWaitStateError),
                new RealTimeNetworkBase.RealTimeNetworkHandler(this.gameRoomManager.OnWaitStateDelay),
                new RealTimeNetworkBase.RealTimeNetworkHandler(this.gameRoomManager.OnWaitStateComplete)));
            if (gameRoomManager.LastError.ErrorCode != 0) {
                yield break;
            }
        }
        if (!enemiesAlive) {
            if (IsMultiplayer && gameRoomManager.IsMyTurn) {
                this.menuBar.MultiplayIconManager.FinishContollCountDown();
            }

            if (tutorial.IsEnabled && !tutorial.IsComplete) {
                tutorial.OnDidExecuteSkill(this, enemiesAlive);
            }
        }
        else {
            battle.Enemies.ClearExpactedDamage();
            if (IsMultiplayer && gameRoomManager.IsMyTurn) {
                this.menuBar.MultiplayIconManager.StartContollCountDown();
            }

            battle.UpdateAllBuffState();
            battle.Allies.TurnAtStartHitPoints = battle.Allies.HitPoints;

            if (tutorial.IsEnabled && !tutorial.IsComplete) {
                tutorial.OnDidExecuteSkill(this, enemiesAlive);
            }
            else {
                EnablePuzzle(false);
            }

            if (IsEnableSavePerTurn) {
                SaveBattleStateData();
            }

            battle.Allies.EnableUISkillBoot();
            if (IsMultiplayer && !gameRoomManager.IsMyTurn) {
            }
            else {
                EnemyRetargeting();
            }
        }
    }

    /// <summary>
    /// Resets all targeting, then restores the previous target if it is still alive and updates the
    /// guide for it; otherwise the guide shows the normal sprite.
    /// </summary>
    protected void EnemyRetargeting()
    {
        var enemy = battle.Enemies.TargetingEnemy;
        battle.Enemies.ResetTargeting();
        if (enemy != null && enemy.IsAlive) {
            enemy.TargetButton = true;
            enemy.TargetView = true;
            battle.Enemies.TargetingEnemy = enemy;
            ChangeWeakElementsAffinityGuide(enemy.weaponType);
        }
        else {
            ChangeWeakElementsAffinityGuide(0);
        }
    }

    /// <summary>
    /// Blood burst can start only with the UI enabled, a full gauge, no active mode, and no chains
    /// pending in the queue or the battle turn. In multiplayer only the turn owner may start it and
    /// must announce it to the room.
    /// </summary>
    public void OnSuperChainTapped()
    {
        if (!IsEnableSuperChainModeUI || _isSuperChainMode || !superChain.IsFullyCharged || _turnQueue.Chains.Count > 0 || battle.Turn.Chains.Count > 0) {
            return;
        }
        if (IsMultiplayer && !gameRoomManager.IsMyTurn) {
            return;
        }
        
        if (tutorial.IsEnabled && !tutorial.IsComplete) {
            tutorial.OnWillActivateSuperChainMode(this);
        }
        SetupBloodBurstMode();

        if (IsMultiplayer) {
            gameRoomManager.SendStartBloodBurst();
            menuBar.MultiplayIconManager.StopContollCountDown();
            menuBar.MultiplayIconManager.ShowBloodBurstMode();
        }
    }

    /// <summary>
    /// The other clients uncover their puzzles and enter the same mode. Their results are merged
    /// when the countdown ends.
    /// </summary>
    public void ReceiveStartBloodBurst()
    {
        puzzle.CoverActive(false, 0.2f);
        SetupBloodBurstMode();
        menuBar.MultiplayIconManager.ShowBloodBurstMode();
    }

    /// <summary>
    /// The one-time countdown extension is the sum of the active time-increase buffs, for example 2
    /// + 3 = 5. Those buffs are marked counted and decremented. The previous chain banner is
    /// removed before a new one opens, and in multiplayer it sits at a relative Y offset of 0.25.
    /// </summary>
    private void SetupBloodBurstMode()
    {
        battle.Allies.DisableUISkillBoot();

        var states = battle.Allies.Buff.GetBuffStates((uint)SkillType.SuperChainTimeIncrease, true, true);
        superChain.OneTimeMaxCountDownTimeExtension = 0f;
        if (states != null) {
            for (var i = 0; i < states.Length; ++i) {
                superChain.OneTimeMaxCountDownTimeExtension += states[i].state.combineSkill.effectValue1;
                states[i].countMarked = true;
            }
            battle.Allies.Buff.DecreaseCount(SkillType.SuperChainTimeIncrease, battle);
        }

        superChain.TapEnabled = false;
        superChain.PrepareCountDown();

        if (cutinSuperchainBannerPrefab != null) {
            if (_chainBanner != null) {
                Destroy(_chainBanner);
                _chainBanner = null;
            }

            SuperchainBannerBackgroundShow();

            if (IsMultiplayer) {
                superChainBannerAnchor.GetComponent<UIAnchorEx>().relativeOffset = new Vector2(0f, 0.25f);
            }
            var bannerGameObject = NGUIUtils.Instantiate(cutinSuperchainBannerPrefab, superChainBannerAnchor);
            _chainBanner = bannerGameObject.GetComponentInChildren<SuperchainBanner>();
            _chainBanner.Open();
        }

        puzzle.EnableChainCounterView = true;

        _isSuperChainMode = true;
        puzzle.ResetDangerZones();

        BattleEventNotifier.Instance.OnStartSuperChainMode();
    }
    /**********************************************************
     * END SUPER CHAIN
     *
     */

    protected void _OnUITargetting(EnemyController enemy)
    {
        EnemyRetargeting();
    }

// Show super chain background
    public void SuperchainBannerBackgroundShow()
    {
        if (_chainBannerBackground != null) {
            Destroy(_chainBannerBackground);
            _chainBannerBackground = null;
        }

        battle.UI.SetScenarioFadeColor(new Color(0.2f, 0.2f, 0.2f, 1.0f), 0.2f);
    }

// Close super chain background
    public void SuperchainBannerBackgroundClose()
    {
        battle.UI.SetScenarioFadeColor(Color.white, 0.1f);
        if (IsMultiplayer) {
            this.menuBar.MultiplayIconManager.HydeBloodBurstChain();
        }
    }

    /// <summary>
    /// The first call pauses after the frame ends and then runs complete. While already paused,
    /// complete runs at once only when force is true and is otherwise dropped.
    /// </summary>
    public void Pause(TweenCallback complete, bool force = false)
    {
        if (!_isPaused) {
            _isPaused = true;
            StartCoroutine(PauseDelayed(complete));
        }
        else if (force) {
            complete();
        }
    }

// フレーム終了まで待ちたい
    protected IEnumerator PauseDelayed(TweenCallback complete)
    {
        // Time stops before and again after the end-of-frame wait, which timeScale does not
        // affect, so anything that changed it during the frame is overridden.
        Time.timeScale = 0f;
        yield return new WaitForEndOfFrame();
        Time.timeScale = 0f;
        SetPausedState();
        complete();
    }

    /// <summary>
    /// Also called directly by OnQuestWon, which locks the puzzle without stopping time.
    /// </summary>
    protected void SetPausedState()
    {
        _isPaused = true;

        _pausePuzzleEnabled = puzzle.enabled;
        if (_pausePuzzleEnabled) {
            DisablePuzzle(true);
        }
    }

    /// <summary>
    /// Restores the battle's own time scale rather than 1, and re-enables the puzzle only if it was
    /// enabled when paused.
    /// </summary>
    public void Resume()
    {
        if (_isPaused) {
            if (_pausePuzzleEnabled) {
                EnablePuzzle(true);
            }

            Time.timeScale = battle.BattleTimeScale;
            _isPaused = false;
        }
    }

    /// <summary>
    /// complete runs once, when the tip starts closing; clearing screen.enabled keeps it from
    /// running twice. The popup is moved under bottomPopupAnchor after it is shown.
    /// </summary>
    protected void ShowTip(TweenCallback complete)
    {
        TipPopup popup = ScreenController.Instance.CreateTipPopup();
        var screen = (SimpleScreen)popup;
        SimpleScreen.OnWillCloseHandler del = null;
        del = (SimpleScreen) => {
            if (screen.enabled) {
                screen.enabled = false;
                screen.OnWillClose -= del;
                complete();
            }
        };
        screen.OnWillClose += del;
        popup.Show();
        popup.transform.parent = bottomPopupAnchor;
        popup.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Writes a copy of the current participation with the new state, keeping the battle state from
    /// the previous data. On a win, cleared achievement ids are recorded, and only when there is at
    /// least one.
    /// </summary>
    public void UpdateParticipation(UserCurrentQuestParticipationState state)
    {
        SG2Instance.User.UpdateData((prevData, curData, now) => {
            UserCurrentQuestParticipationData d = new UserCurrentQuestParticipationData(curData.currentQuestParticipation);
            d.state = state;
            d.battleStateData = prevData.currentQuestParticipation.battleStateData;

            // 実績達成数をローカルデータに記録する
            if (state == UserCurrentQuestParticipationState.Won &&
                prevData.currentQuestParticipation != null &&
                prevData.currentQuestParticipation.battleStateData != null &&
                prevData.currentQuestParticipation.battleStateData.battleAchievementData != null &&
                prevData.currentQuestParticipation.battleStateData.battleAchievementData.conditionState != null) {
                var clearedIds = new List<uint>();
                foreach (var kv in prevData.currentQuestParticipation.battleStateData.battleAchievementData.conditionState) {
                    if (!kv.Value.isCleared) {
                        continue;
                    }
                    clearedIds.Add(kv.Key);
                }
                if (clearedIds.Count > 0) {
                    d.clearedAchievements = clearedIds;
                }
            }

            curData.currentQuestParticipation = d;
            return true;
        }, true);
    }

    protected void ReturnToMenu(bool showTip = true)
    {
        if (showTip) {
            ShowTip(PrepareLoadMenuScene);
        }
        else {
            PrepareLoadMenuScene();
        }
    }

    protected void ReturnToEntrance()
    {
        PrepareLoadEntranceScene();
    }

    /// <summary>
    /// Waits until the loading popup is visible. A smooth fade is used when time runs at battle
    /// speed; when it does not, as after Pause set it to 0, a hard cut is used.
    /// </summary>
    protected void PrepareLoadMenuScene()
    {
        SimplePopup loading = ScreenController.Instance.CreateCommunicationsLoadingPopup(true);
        SimpleScreen.OnDidShowHandler del = null;

        del = (screen) => {
            if (del != null) {
                loading.OnDidShow -= del;
                del = null;
                if (Time.timeScale == battle.BattleTimeScale) {
                    FadeOut(() => {
                        LoadMenuScene();
                    });
                }
                else {
                    CutOut(() => {
                        LoadMenuScene();
                    });
                }
            }
        };

        loading.OnDidShow += del;
        loading.Show();
    }

    protected void PrepareLoadEntranceScene()
    {
        SimplePopup loading = ScreenController.Instance.CreateCommunicationsLoadingPopup(true);
        SimpleScreen.OnDidShowHandler del = null;

        del = (screen) => {
            if (del != null) {
                loading.OnDidShow -= del;
                del = null;
                if (Time.timeScale == battle.BattleTimeScale) {
                    FadeOut(() => {
                        LoadEntranceScene();
                    });
                }
                else {
                    CutOut(() => {
                        LoadEntranceScene();
                    });
                }
            }
        };

        loading.OnDidShow += del;
        loading.Show();
    }

    /// <summary>
    /// Hides the battle, tears down the controller's resources, stops all sound over 1.5 seconds,
    /// and loads the "Menu" scene by name.
    /// </summary>
    public void LoadMenuScene()
    {
        battle.gameObject.SetActive(false);
        UnloadAll();
        SoundManager.Instance.UnloadAndStopAll(1.5f);
        Application.LoadLevel("Menu");
    }

    public void LoadEntranceScene()
    {
        battle.gameObject.SetActive(false);
        UnloadAll();
        SoundManager.Instance.UnloadAndStopAll(1.5f);
        Application.LoadLevel("Entrance");
    }

    protected Transform GetSpeechBalloonAttachAllyTarget(int allyIndex)
    {
        return null;
    }

    protected Transform GetSpeechBalloonAttachEnemyTarget(int enemyIndex)
    {
        return null;
    }

    /// <summary>
    /// Unmuting with no music loaded loads it first and then applies the state; any other change
    /// just applies it.
    /// </summary>
    protected void OnDidUpdateBGMMuteState(bool isMuted)
    {
        if (!isMuted && _bgms == null) {
            InitializeBGMs(ApplyBGMMuteState);
        }
        else {
            ApplyBGMMuteState();
        }
    }

    /// <summary>
    /// Unmuting replays the last requested entry with force, and muting stops playback at once.
    /// </summary>
    protected void ApplyBGMMuteState()
    {
        var soundManager = SoundManager.Instance;

        if (soundManager == null || _bgms == null) {
            return;
        }

        if (!soundManager.IsBGMMuted) {
            PlayBGM(_lastPlayedBGMIndex, true);
        }
        else {
            StopBGM(true);
        }
    }

    /// <summary>
    /// The index is recorded even when muted, so unmuting replays it. Unless forced, it returns
    /// when that entry, or its loop track, is already playing; for example, PlayBGM(0) while entry
    /// 0's loop plays does nothing.
    /// </summary>
    protected void PlayBGM(int index, bool force = false)
    {
        if (index < 0) {
            return;
        }

        var soundManager = SoundManager.Instance;
        _lastPlayedBGMIndex = index;

        if (soundManager != null && !soundManager.IsBGMMuted &&
            _bgms != null && 0 <= index && index < _bgms.Length) {
            var bgm = _bgms[index];
            if (bgm == null || (!force && _bgm == bgm)) {
                return;
            }

            if (!force && bgm.ResourceId != null) {
                var loopBgm = _GetLoopBgm(bgm.ResourceId);
                if (loopBgm != null && _bgm == loopBgm) {
                    return;
                }
            }

            StartCoroutine(_PlayBGM(bgm, _bgmOverlaps[index]));
        }
    }

    /// <summary>
    /// Looks up a loaded track by resource id; returns null when none matches.
    /// </summary>
    protected AudioSound _GetBgm(string name)
    {
        if (_bgms != null) {
            foreach (var bgm in _bgms) {
                if (bgm != null && bgm.ResourceId != null && bgm.ResourceId == name) {
                    return bgm;
                }
            }
        }
        return null;
    }

    /**
     * リソース名を "name_ext" の形式で指定し、可能であれば  "name_loop_ext" のオブジェクトを返す。
     * 存在しない場合は null を返す
     **/
    protected AudioSound _GetLoopBgm(string name)
    {
        if (name == null) {
            return null;
        }

        var index = name.LastIndexOf('.');
        if (index < 0) {
            return null;
        }

        name = name.Substring(0, index) + "_loop" + name.Substring(index);
        return _GetBgm(name);
    }

    /// <summary>
    /// Waits for the previous track to stop. With a loop track, the intro plays once after 0.01
    /// seconds and the loop is scheduled for when the intro ends minus the overlap: a 30-second
    /// intro with a 0.5 overlap schedules the loop at 29.51 seconds.
    /// </summary>
    protected IEnumerator _PlayBGM(AudioSound bgm, double overlap)
    {
        yield return StartCoroutine(_StopBGM());
        var loopBgm = _GetLoopBgm(bgm.ResourceId);
        if (loopBgm != null) {
            bgm.Loop = false;
            bgm.IsBGM = true;
            bgm.RepeatCount = 0;
            bgm.PlayDelayed(0.01);

            loopBgm.Loop = true;
            loopBgm.IsBGM = true;
            loopBgm.PlayDelayed(0.01 + bgm.Length - overlap);

            _bgmOrigin = bgm;
            _bgm = loopBgm;
        }
        else {
            _bgmOrigin = bgm;
            _bgm = bgm;
            _bgm.Play();
        }
    }

    /// <summary>
    /// Forced stops are immediate and clear both tracks; otherwise the current track fades out in a
    /// coroutine.
    /// </summary>
    protected void StopBGM(bool force = false)
    {
        if (force) {
            if (_bgmOrigin != null && _bgmOrigin != _bgm) {
                _bgmOrigin.Stop();
                _bgmOrigin = null;
            }
            if (_bgm != null) {
                _bgm.Stop();
                _bgm = null;
            }
        }
        else {
            StartCoroutine(_StopBGM());
        }
    }

    /// <summary>
    /// If the intro is still playing, the intro fades out and its scheduled loop stops at once;
    /// otherwise the current track fades out. The caller then waits bgmFadeOutWaitNext seconds.
    /// </summary>
    protected IEnumerator _StopBGM()
    {
        if (_bgm != null) {
            AudioSound bgm = null;
            if (_bgmOrigin != null && _bgmOrigin.State == AudioSound.PlayingState.Playing) {
                bgm = _bgmOrigin;
                _bgmOrigin = null;
                _bgm.Stop();
                _bgm = null;
            }
            else {
                bgm = _bgm;
                _bgm = null;
            }
            StartCoroutine(bgm.FadeOutAndStop(bgmFadeOutDuration));
            yield return new WaitForSeconds(bgmFadeOutWaitNext);
        }
    }

    #region チュートリアル

    /// <summary>
    /// A tutorial quest turns every feature off and a normal quest turns every feature on. The
    /// tutorial then re-enables features step by step through the public Tutorial methods.
    /// </summary>
    protected void InitializeTutorialOrNormalMode()
    {
        tutorial.Initialize(_participation);
        if (!tutorial.IsEnabled) {
            IsEnableSkillUI = true;
            IsEnableSkillCharge = true;
            IsEnableUITargetting = true;
            IsEnableSuperChainModeUI = true;
            IsEnableSuperChainModeCharge = true;
            IsEnableSavePerTurn = true;
            IsEnableLeaderSkill = true;
            IsEnableCritical = true;
        }
        else {
            IsEnableSkillUI = false;
            IsEnableSkillCharge = false;
            IsEnableUITargetting = false;
            IsEnableSuperChainModeUI = false;
            IsEnableSuperChainModeCharge = false;
            IsEnableSavePerTurn = false;
            IsEnableLeaderSkill = false;
            IsEnableCritical = false;
        }
    }

    /// <summary>
    /// The first call shows the current cell map without advancing it, and later calls advance
    /// first.
    /// </summary>
    public void TutorialNextEnableCellMap()
    {
        if (_isTutorialFirstEnable == false) {
            puzzle.NextCellEnableMap();
        }
        else {
            _isTutorialFirstEnable = false;
        }
        puzzle.ShowCellEnableMap(true);
        EnablePuzzle();
    }

    public void TutorialEnablePuzzle()
    {
        EnablePuzzle(false);
        puzzle.CoverActive(false, 0.2f);
    }

    public void TutorialEnablePuzzleInput()
    {
        puzzle.EnableGestures();
    }

    public void TutorialDisablePuzzle()
    {
        DisablePuzzle(false);
        puzzle.CoverActive(true, 0.2f);
    }

    public void TutorialDisablePuzzleInput()
    {
        puzzle.DisableGestures();
    }

    /// <summary>
    /// Resumes the win flow that OnDidWinBattle stopped when the tutorial returned false.
    /// </summary>
    public void TutorialNextBattle()
    {
        GoToNextBattleAfterWin();
    }

    public Vector3 TutorialGetLeaderPanelPosition()
    {
        var leaderPanel = battle.Allies.Units[0].TransformShadow;
        return NGUIMath.CalculateAbsoluteWidgetBounds(leaderPanel).center;
    }

    /// <summary>
    /// The point is shifted a quarter of the bounds width toward the team's outer side: left for
    /// allies, right for enemies.
    /// </summary>
    public Vector3 TutorialGetAlliesPosition()
    {
        var bounds = TutorialGetTeamBounds(battle.Allies.Units);
        return bounds.center - new Vector3(bounds.size.x * 0.25f, 0, 0);
    }

    public Vector3 TutorialGetEnemiesPosition()
    {
        var bounds = TutorialGetTeamBounds(battle.Enemies.Units);
        return bounds.center + new Vector3(bounds.size.x * 0.25f, 0, 0);
    }

    /// <summary>
    /// The first living unit's bounds replace the empty start bounds, so the origin is not swept
    /// in. With no living unit the result is zero-size bounds at the origin.
    /// </summary>
    protected Bounds TutorialGetTeamBounds(TeamUnitController[] units)
    {
        var bounds = new Bounds(Vector3.zero, Vector3.zero);
        Bounds unitBounds;
        var numAlive = 0;
        for (var i = 0; i < units.Length; ++i) {
            var unit = units[i];
            if (unit == null || !unit.IsAlive) {
                continue;
            }

            unitBounds = NGUIMath.CalculateAbsoluteWidgetBounds(unit.transform);
            if (numAlive == 0) {
                bounds = unitBounds;
            }
            else {
                bounds.Encapsulate(unitBounds);
            }
            ++numAlive;
        }

        return bounds;
    }

    public Vector3 TutorialGetHPBarPosition()
    {
        var bar = battle.Allies.hpGauge.transform;
        return NGUIMath.CalculateAbsoluteWidgetBounds(bar).center;
    }

    /// <summary>
    /// yOffset is measured in half-heights: 1 places the point on the gauge's top edge and -1 on
    /// its bottom edge.
    /// </summary>
    public Vector3 TutorialGetSuperChainPosition(float yOffset = 0f)
    {
        var gauge = superChain.gaugeSprite.transform;
        var bounds = NGUIMath.CalculateAbsoluteWidgetBounds(gauge);
        var center = bounds.center;
        center.y += (bounds.extents.y * yOffset);
        return center;
    }

    /// <summary>
    /// Picks the living enemy with the fewest turns left, keeping the first one on ties. A living
    /// enemy must exist for the final lookup.
    /// </summary>
    public Vector3 TutorialGetEnemyTurnCountPosition()
    {
        var enemies = battle.Enemies.Units;
        var mostCloseIndex = -1;
        for (var i = 0; i < enemies.Length; ++i) {
            var enemy = enemies[i];
            if (enemy == null || !enemy.IsAlive) {
                continue;
            }

            if (mostCloseIndex < 0 || enemy.TurnsLeft < enemies[mostCloseIndex].TurnsLeft) {
                mostCloseIndex = i;
            }
        }

        var label = enemies[mostCloseIndex].UIStatus.LabelTurnsLeftValue.transform;
        return NGUIMath.CalculateAbsoluteWidgetBounds(label).center;
    }

    public Bounds TutorialGetEnableCellMapBounds()
    {
        return puzzle.CalculateCellEnableMapBounds();
    }

    public Vector3 TutorialGetCoinsPosition()
    {
        return menuBar.CoinsLabel.transform.position;
    }

    public Vector3 TutorialGetCharactersPosition()
    {
        return menuBar.CharactersLabel.transform.position;
    }

    public Vector3 TutorialGetElementsAffinityGuide()
    {
        var guide = elementsAffinityGuide.transform;
        return NGUIMath.CalculateAbsoluteWidgetBounds(guide).center;
    }

    /// <summary>
    /// Starts from the first living enemy, replaces it with any enemy whose affinity is not Low,
    /// and stops at the first High. For example, Low, Equal, High picks the third enemy; Equal,
    /// Equal picks the second; Low, Low keeps the first.
    /// </summary>
    public EnemyController TutorialGetEnemyWeakerThanLeader()
    {
        var leaderWeaponType = battle.Allies.Units[0].Proxy.weaponType;
        WeaponAffinity affinity;

        var enemies = battle.Enemies.Units;
        EnemyController weakest = null;
        for (var i = 0; i < enemies.Length; ++i) {
            var enemy = enemies[i];
            if (enemy == null || !enemy.IsAlive) {
                continue;
            }

            if (weakest == null) {
                weakest = enemy;
            }

            // 相性 Low < Equal < High
            affinity = BattleUtils.CompareAttackerWeaponAffinity(leaderWeaponType, enemy.Proxy.weaponType);
            if (affinity != WeaponAffinity.Low) {
                weakest = enemy;
                if (affinity == WeaponAffinity.High) {
                    break;
                }
            }
        }

        return weakest;
    }

    public Vector3 TutorialGetEnemyHPBarPosition(EnemyController enemy)
    {
        var bar = enemy.UIStatus.hpforeground.transform;
        return NGUIMath.CalculateAbsoluteWidgetBounds(bar).center;
    }

    public Vector3 TutorialGetEnemyTargettingPosition(EnemyController enemy)
    {
        var target = enemy.UITarget.uiTargetRoot;
        return NGUIMath.CalculateAbsoluteWidgetBounds(target).center;
    }

    public Vector3 TutorialGetLeaderPosition()
    {
        var leaderModel = battle.Allies.Units[0].transform;
        return NGUIMath.CalculateAbsoluteWidgetBounds(leaderModel).center;
    }

    /// <summary>
    /// After targeting is reset, only the given enemy accepts target taps.
    /// </summary>
    public void TutorialEnableTargettingOnEnemyOnly(EnemyController enemy)
    {
        var enemies = battle.Enemies.Units;
        battle.Enemies.ResetTargeting();
        for (var i = 0; i < enemies.Length; ++i) {
            var controller = enemies[i];
            if (controller != null) {
                controller.IsEnableUITargetting = (controller == enemy);
            }
        }
    }
    /// <summary>
    /// Fills the leader's skill charge and enables skill boot for the leader alone.
    /// </summary>
    public void TutorialChargeAndEnableSkillOnLeaderOnly()
    {
        var leader = battle.Allies.Units[0];
        battle.Allies.DisableUISkillBoot();
        leader.SkillTurns = leader.RequiredSkillTurns;
        leader.SetSkillPointsViewMode(UIAllyStatus.SkillPointsViewModeType.Detailed);
        leader.EnableUISkillBoot();
    }

    public void TutorialEnableTargettingOnAllEnemies()
    {
        var enemies = battle.Enemies.Units;
        if (enemies != null) {
            for (var i = 0; i < enemies.Length; ++i) {
                var controller = enemies[i];
                if (controller != null) {
                    controller.IsEnableUITargetting = true;
                }
            }
        }
        this.IsEnableUITargetting = true;
    }

    /// <summary>
    /// Charges the gauge so that pointsLeft points remain. For example, max 10, charge 3 and
    /// pointsLeft 2 give chargeLeft 7, so 5 is charged, leaving 2. Nothing is charged when the
    /// gauge is already that close to full.
    /// </summary>
    public void TutorialEnableEasySuperChain(int pointsLeft)
    {
        var chargePoints = superChain.ChargePoints;
        var maxChargePoints = superChain.MaxChargePoints;
        var chargeLeft = maxChargePoints - chargePoints;
        if (maxChargePoints >= chargePoints && chargeLeft > pointsLeft) {
            chargePoints = (uint)((long)chargeLeft - pointsLeft);
            superChain.Charge(chargePoints);
        }
        IsEnableSuperChainModeCharge = true;
    }

    public void TutorialFullChargeSuperChain()
    {
        superChain.FullCharge();
    }

    /// <summary>
    /// Remaining countdown as a fraction clamped to 0 to 1.
    /// </summary>
    public float TutorialGetSuperChainCountDownProgress()
    {
        return Mathf.Clamp01(superChain.CountDownTime / superChain.MaxCountDownTime);
    }

    public bool TutorialIsSuperChainFullyCharged()
    {
        return superChain.IsFullyCharged;
    }

    public void TutorialForceEnableSuperChainTap()
    {
        superChain.TapEnabled = true;
    }

    /// <summary>
    /// Runs the held turn directly, skipping the checksum and the tutorial gate in ExecuteTurn.
    /// </summary>
    public void TutorialResumeExecuteTurn()
    {
        _ExecuteTurn();
    }

    #endregion

    #region Quest Dialog

    /// <summary>
    /// Dialog data is keyed by the current battle count. Each missing level of data simply means no
    /// dialog.
    /// </summary>
    protected void StartWillStartDialogEvent()
    {
        var _questBattleIndex = (uint)this.battle.Count;
        var _questDialogDataMap = _questData.dialog;
        if (_questDialogDataMap == null) {
            return;
        }
        MasterQuestBattleDialogData questDialogData = _questDialogDataMap[_questBattleIndex];
        if (questDialogData == null) {
            return;
        }
        MasterQuestDialogWillStartBattleEventData eventData = questDialogData.onWillStartBattle;
        if (eventData == null) {
            return;
        }
        this.EnqueueDialogLineData(eventData);
        this.ShowQuestDialogLine();
    }

    /// <summary>
    /// The saved isPlayedChaban flag is set before the talk starts, so while it stays true later
    /// calls skip the talk.
    /// </summary>
    protected void StartShowEnemyDialogEvent()
    {
        var _questBattleIndex = (uint)this.battle.Count;
        var _questDialogDataMap = _questData.dialog;
        if (_questDialogDataMap == null) {
            return;
        }
        MasterQuestBattleDialogData questDialogData = _questDialogDataMap[_questBattleIndex];
        if (questDialogData == null) {
            return;
        }
        MasterQuestDialogDidShowEnemyEventData[] eventDataArray = questDialogData.onDidShowEnemy;
        if (eventDataArray == null || eventDataArray.Length == 0) {
            return;
        }
        if (_participation.battleStateData.progressData.isPlayedChaban == false) {
            _participation.battleStateData.progressData.isPlayedChaban = true;
            chabanController.SetTalkData(eventDataArray);
            chabanController.StartTalk();
        }
    }

// 敵さんが死んだら一緒に会話が出るイベント
    protected float StartDidDefeatEnemyEvent(EnemyController enemy)
    {
        var _questBattleIndex = (uint)this.battle.Count;
        var _questDialogDataMap = _questData.dialog;
        if (_questDialogDataMap == null) {
            return 0f;
        }
        MasterQuestBattleDialogData questDialogData = _questDialogDataMap[_questBattleIndex];
        if (questDialogData == null) {
            return 0f;
        }
        MasterQuestDialogDidDefeatEnemyEventData[] eventDataArray = questDialogData.onDidDefeatEnemy;
        if (eventDataArray == null || eventDataArray.Length == 0) {
            return 0f;
        }

        if (_usedDialogDidDefeatEnemeyEvents == null) {
            _usedDialogDidDefeatEnemeyEvents = new List<MasterQuestDialogDidDefeatEnemyEventData>();
        }

        var sortedDataList = new List<MasterQuestDialogDidDefeatEnemyEventData>();
        foreach (var data in eventDataArray) {
            if (_usedDialogDidDefeatEnemeyEvents.Contains(data)) {
                continue;
            }

            sortedDataList.Add(data);
        }

        sortedDataList.Sort(delegate(MasterQuestDialogDidDefeatEnemyEventData x, MasterQuestDialogDidDefeatEnemyEventData y) {
            var xfget = x.actor != null ? 1 : 0;
            var yfget = y.actor != null ? 1 : 0;
            return yfget - xfget;
        });

        var dieDelay = 0f;

        sortedDataList.ForEach(delegate(MasterQuestDialogDidDefeatEnemyEventData data) {
            if (data.actor == null || (data.actor.useId != true && data.actor.usePosition != true) ) {
                EnqueueDialogLineData(data);
                _usedDialogDidDefeatEnemeyEvents.Add(data);
            }
            else if (data.actor.usePosition || data.actor.useId) {
                bool defeatFlg = true;
                bool dialogFlg = true;
                if (data.actor.usePosition) {
                    if (data.actor.position < battle.Enemies.Units.Length) {
                        defeatFlg = (enemy == battle.Enemies.Units[data.actor.position]);
                    }
                    else {
                        defeatFlg = false;
                    }
                }
                if (data.actor.useId) {
                    dialogFlg = (enemy.Proxy.enemyId == data.actor.id);
                }

                if (defeatFlg && dialogFlg) {
                    EnqueueDialogLineData(data);
                    _usedDialogDidDefeatEnemeyEvents.Add(data);
                    if (data.delay >= 1) {
                        dieDelay = data.delay / 1000f;
                    }
                    else {
                        dieDelay = 0f;
                    }
                }
            }
        });

        ShowQuestDialogLine();

        return dieDelay;
    }

    /// <summary>
    /// Shows one line at a time. Empty lines and lines whose actor matches no ally or enemy are
    /// skipped, and each balloon's close callback shows the next line. Clearing the flag stops that
    /// chain.
    /// </summary>
    protected void ShowQuestDialogLine()
    {
        if (this._questDialogLineQueue == null ||
            this._questDialogLineQueue.Count == 0) {
            this._isPlayingQuestDialog = false;
            return;
        }
        if (this._isPlayingQuestDialog == true) {
            return;
        }
        MasterQuestDialogLineData dialogLine = null;
        while (this._questDialogLineQueue.Count > 0) {
            dialogLine = this._questDialogLineQueue.Dequeue();
            if (dialogLine == null || string.IsNullOrEmpty((string)dialogLine.line)) {
                continue;
            }
            AllyController allyController = battle.Allies.GetQuestDialogActorTarget(dialogLine.actor);
            if (allyController != null) {
                this._isPlayingQuestDialog = true;
                allyController.CreateSpeechBalloon(battle, dialogLine, delegate() {
                    if (this._isPlayingQuestDialog == true) { //勝手にフラグ置換したときとかに下記の処理勝手に起動しないよに
                        this._isPlayingQuestDialog = false;
                        this.ShowQuestDialogLine();
                    }
                });
                return;
            }
            EnemyController enemyController = battle.Enemies.GetQuestDialogActorTarget(dialogLine.actor);
            if (enemyController != null) {
                this._isPlayingQuestDialog = true;
                enemyController.CreateSpeechBalloon(battle, dialogLine, delegate() {
                    if (this._isPlayingQuestDialog == true) { //勝手にフラグ置換したときとかに下記の処理勝手に起動しないよに
                        this._isPlayingQuestDialog = false;
                        this.ShowQuestDialogLine();
                    }
                });
                return;
            }
        }
        this._isPlayingQuestDialog = false;
    }

    /// <summary>
    /// Clearing the used list lets defeat dialogs already shown fire again later.
    /// </summary>
    protected void StopQuestDialogLine()
    {
        this._isPlayingQuestDialog = false;
        battle.UI.HideSpeechBalloon();
        if (this._questDialogLineQueue != null) {
            this._questDialogLineQueue.Clear();
        }
        if (this._usedDialogDidDefeatEnemeyEvents != null) {
            this._usedDialogDidDefeatEnemeyEvents.Clear();
        }
    }

    /// <summary>
    /// Events with no lines add nothing; the queue is created on first use.
    /// </summary>
    protected void EnqueueDialogLineData(IMasterQuestDialogEventData eventData)
    {
        if (eventData == null || eventData.lines == null || eventData.lines.Length == 0) {
            return;
        }
        if (this._questDialogLineQueue == null) {
            this._questDialogLineQueue = new Queue<MasterQuestDialogLineData>();
        }
        foreach (var lineData in eventData.lines) {
            this._questDialogLineQueue.Enqueue(lineData);
        }
    }
    #endregion

    #region TGマン（演出管理マネージャー）
    public uint GetScenarioId()
    {
        return _questData.scenarioId;
    }
    #endregion

    #region Analytics

    /// <summary>
    /// Each event is named from AddAnalyticsSegmentation's base name, for example
    /// "quest.win_battle", or "tutorial_quest_12.win_battle" in the tutorial.
    /// </summary>
    protected void WinBattleAnalytics()
    {
        var segmentation = new Dictionary<string, string>(4);
        SG2Instance.AddUserSegmentation(segmentation);
        var baseName = AddAnalyticsSegmentation(segmentation, true);

        CountlyManager.Emit(baseName + ".win_battle", 1, segmentation);
    }

    protected void LoseBattleAnalytics()
    {
        var segmentation = new Dictionary<string, string>(4);
        SG2Instance.AddUserSegmentation(segmentation);
        var baseName = AddAnalyticsSegmentation(segmentation, true);

        CountlyManager.Emit(baseName + ".lose_battle", 1, segmentation);
    }

    protected void ContinueBattleAnalytics(UserQuestContinueRequest request)
    {
        var segmentation = new Dictionary<string, string>(5);
        SG2Instance.AddUserSegmentation(segmentation);
        segmentation["use_tickets"] = request.useTickets ? "yes" : "no";
        var baseName = AddAnalyticsSegmentation(segmentation, true);

        CountlyManager.Emit(baseName + ".continue", 1, segmentation);
    }

    protected void WinAnalytics()
    {
        var segmentation = new Dictionary<string, string>(4);
        SG2Instance.AddUserSegmentation(segmentation);
        var baseName = AddAnalyticsSegmentation(segmentation, true);

        CountlyManager.Emit(baseName + ".win", 1, segmentation);
    }

    protected void LoseAnalytics(string context)
    {
        var segmentation = new Dictionary<string, string>(5);
        SG2Instance.AddUserSegmentation(segmentation);
        if (!string.IsNullOrEmpty(context)) {
            segmentation["context"] = context;
        }
        var baseName = AddAnalyticsSegmentation(segmentation, true);

        CountlyManager.Emit(baseName + ".lose", 1, segmentation);
    }

    /// <summary>
    /// Adds the turn, battle and dungeon to segmentation and returns the event base name. Tutorial
    /// quests put the quest id in the name instead of a "quest_id" entry. Without a battle
    /// controller, turns and battle are reported as 0.
    /// </summary>
    public string AddAnalyticsSegmentation(Dictionary<string, string> segmentation, bool tutorialAware)
    {
        var questId = _participation.request.questId;
        var dungeonId = _participation.request.dungeonId;
        var battleCount = 0;
        var turnNumber = 0;

        if (battle != null) {
            battleCount = battle.Count;
            if (battle.Turn != null) {
                turnNumber = battle.Turn.RelativeNumber;
            }
        }
        segmentation["turns"] = turnNumber.ToString();
        segmentation["battle"] = battleCount.ToString();

        segmentation["dungeon_id"] = dungeonId.ToString();
        if (tutorialAware && IsTutorialEnabled) {
            return "tutorial_quest_" + questId;
        }
        else {
            segmentation["quest_id"] = questId.ToString();
            return "quest";
        }
    }
    #endregion

    public void Update()
    {
    }

}
