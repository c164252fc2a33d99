/*
 * Plays the result sequence shown after a quest is won. Load copies the win response into fields,
 * works out the coin and trophy gains, splits the experience gain into one bar segment per rank,
 * lays out the rows, and then starts a chain of stages. Each stage ends in an OnDid… method that
 * picks the next one: dungeon and quest names, hunt trophies if any, coins, and experience, with a
 * rank-up alert between ranks. After that come the first-clear bonus, hunt point rewards,
 * achievements and character grants. Alerts hold the chain until a tap reaches SkipCurrent, which
 * uses the _skippable flags to close the open alert and resume, or jumps the running tween to its
 * end. One shared _tween field holds the current tween.
 */
using UnityEngine;
using SG2;
using System;
using System.Collections.Generic;
using JsonFx.Json;

public class MissionClearWindow : MonoConstructable {

    #region Delegates

    /// <summary>
    /// Signature of the completion callback raised by OnDidAnimateAll.
    /// </summary>
    public delegate void OnDidCompleteHandler ();

    #endregion

    #region Events

    /// <summary>
    /// Raised once the user taps past the last stage, from OnDidAnimateAll; nothing is raised if no
    /// handler is attached.
    /// </summary>
    public event OnDidCompleteHandler OnDidComplete;

    #endregion

    #region Public Variables

    #region General UI

    public LocalizedUISysFontLabelHelper dungeonLabel;
    public LocalizedUISysFontLabelHelper questLabel;
    public LocalizedUISysFontLabelHelper coinsLabel;
    public LocalizedUILabelHelper coinsValueLabel;
    public LocalizedUILabelHelper huntTrophiesValueLabel;

    /// <summary>
    /// Set from the win response; together with _stones and _tickets it decides whether a
    /// first-clear alert is shown.
    /// </summary>
    protected bool _isFirstClear = false;
    protected uint _stones;
    protected uint _tickets;
    /// <summary>
    /// Coins gained in this quest (middle minus before), not a running total; 0 when the totals
    /// can't be compared.
    /// </summary>
    protected uint _targetCoins;
    /// <summary>
    /// Fraction from 0 to 1 of _targetCoins currently shown; driven by a tween through
    /// CoinsProgress.
    /// </summary>
    protected float _coinsProgress = 0f;
    /// <summary>
    /// Absolute hunt point total after the quest, passed with _beforeHuntPoint to the reward alert;
    /// any nonzero value triggers the reward stage.
    /// </summary>
    protected uint _targetHuntPoint;
    protected uint _beforeHuntPoint;
    /// <summary>
    /// Trophies gained in this quest; 0 skips the trophy row and its stage.
    /// </summary>
    protected uint _targetHuntTrophies;
    protected float _huntTrophyProgress = 0f;

    protected UserAchievementDataMap _achievements;
    protected UserAchievementGrantDataMap _achievementGrants;

    #endregion

    #region Exp Bar

    public LocalizedUISysFontLabelHelper experiencePointsLabel;
    public LocalizedUILabelHelper experiencePointsValueLabel;

    /// <summary>
    /// Rank before the quest; the rank being animated is _rank + _stepIndex.
    /// </summary>
    protected uint _rank;
    /// <summary>
    /// Index into _experiencePointsSteps of the segment currently animated.
    /// </summary>
    protected uint _stepIndex;

    /// <summary>
    /// One rank's segment of the experience bar. from and to are points inside that rank, required
    /// is the rank's total, and startCumulative is the sum of (to - from) over all earlier
    /// segments.
    /// </summary>
    protected class ExperiencePointStep {
        public uint from;
        public uint to;
        public uint required;
        public uint startCumulative;
    }

    public LocalizedUILabelHelper rankValueLabel;

    /// <summary>
    /// Bar fractions of step.required: the segment's start, its end, and the value currently shown.
    /// </summary>
    protected float _experiencePointsProgressFrom = 0;
    protected float _experiencePointsProgressTo = 0;
    protected float _experiencePointsProgress = 0;
    protected ExperiencePointStep[] _experiencePointsSteps;

    public I18n.LocalizableBase nextExperiencePointsValueLabel;
    public UISprite nextExperiencePointsFgSprite;

    #endregion

    #region Characters UI

    protected IUserCharacterGrantDataMap _characterGrants;
    protected IUserDeckData _deck;

    public GameObject coinsGo = null;

    public GameObject expsGo = null;

    public GameObject huntGo = null;

    public GameObject characters = null;

    public Transform grantBoxContainer = null;

    public GameObject grantBoxPrefab = null;

    /// <summary>
    /// Created in OnWillAnimateCharacters only when there are character grants; stays null
    /// otherwise.
    /// </summary>
    protected GrantCharacterBox _grantBox;

    #endregion

    #region Alerts UI

    public Transform alertContainer = null;

    public GameObject rankUpPrefab = null;

    protected MissionClearRankupContents _rankUpAlert = null;

    public GameObject firstTimePrefab = null;

    protected MissionClearFirstTimeContents _firstTimeAlert = null;

    public GameObject achievementPrefab = null;

    protected MissionClearAchievementContents _achievementAlert = null;

    public GameObject huntPointRewardPrefab = null;

    protected MissionClearHuntPointRewardContents _huntPointRewardAlert = null;

    public GameObject animPrefab = null;

    /// <summary>
    /// Creates the rank-up alert under alertContainer on first access and caches it;
    /// CloseRankUpAlert clears the cache, so the next rank-up builds a fresh one.
    /// </summary>
    protected MissionClearRankupContents RankUpAlert {
        get {
            if (_rankUpAlert == null) {
                Transform parent = rankUpPrefab.transform;
                GameObject go = NGUIUtils.Instantiate(rankUpPrefab, alertContainer, parent);
                _rankUpAlert = go.GetComponent<MissionClearRankupContents>();
            }
            return _rankUpAlert;
        }
    }

    /// <summary>
    /// Lazily built and cached like RankUpAlert; CloseFirstTimeAlert clears the cache after
    /// closing.
    /// </summary>
    protected MissionClearFirstTimeContents FirstTimeAlert {
        get {
            if (_firstTimeAlert == null) {
                Transform parent = firstTimePrefab.transform;
                GameObject go = NGUIUtils.Instantiate(firstTimePrefab, alertContainer, parent);
                _firstTimeAlert = go.GetComponent<MissionClearFirstTimeContents>();
            }
            return _firstTimeAlert;
        }
    }

    /// <summary>
    /// Returns null when achievementPrefab is unset, and nothing is instantiated in that case.
    /// </summary>
    protected MissionClearAchievementContents AchievementAlert {
        get {
            if (_achievementAlert == null && achievementPrefab != null) {
                Transform parent = achievementPrefab.transform;
                GameObject go = NGUIUtils.Instantiate(achievementPrefab, alertContainer, parent);
                _achievementAlert = go.GetComponent<MissionClearAchievementContents>();
            }
            return _achievementAlert;
        }
    }

    /// <summary>
    /// Returns null when huntPointRewardPrefab is unset; otherwise instantiates once and caches.
    /// </summary>
    protected MissionClearHuntPointRewardContents HuntPointRewardAlert {
        get {
            if (_huntPointRewardAlert == null && huntPointRewardPrefab != null) {
                Transform parent = huntPointRewardPrefab.transform;
                GameObject go = NGUIUtils.Instantiate(huntPointRewardPrefab, alertContainer, parent);
                _huntPointRewardAlert = go.GetComponent<MissionClearHuntPointRewardContents>();
            }
            return _huntPointRewardAlert;
        }
    }

    #endregion

    /// <summary>
    /// Tweened by name ("CoinsProgress") in TweenProgress, so renaming it breaks the animation. The
    /// setter redraws the label only when the value changes.
    /// </summary>
    public float CoinsProgress {
        get {
            return _coinsProgress;
        }
        set {
            if (_coinsProgress != value) {
                _coinsProgress = value;
                UpdateCoinsLabel();
            }
        }
    }

    /// <summary>
    /// Tweened by name ("HuntTrophyProgress"); each change redraws the trophy count.
    /// </summary>
    public float HuntTrophyProgress {
        get {
            return _huntTrophyProgress;
        }
        set {
            if (_huntTrophyProgress != value) {
                _huntTrophyProgress = value;
                UpdateHuntTrophyLabel();
            }
        }
    }

    /// <summary>
    /// Tweened by name ("ExperiencePointsProgress"); each change redraws the experience labels and
    /// bar for the current step.
    /// </summary>
    public float ExperiencePointsProgress {
        get {
            return _experiencePointsProgress;
        }
        set {
            if (_experiencePointsProgress != value) {
                _experiencePointsProgress = value;
                UpdateExperiencePoints();
            }
        }
    }

    public float dungeonFadeDelay = 0.5f;
    public float dungeonFadeDuration = 0.5f;
    public float questFadeDelay = -1;
    public float questFadeDuration = 0.5f;
    /// <summary>
    /// Seconds passed to TweenProgress for each counter; the character values are the grant box
    /// fade times.
    /// </summary>
    public float coinsDuration = 2f;
    public float huntTrophiesDuration = 2f;
    public float experiencePointsDuration = 2f;
    public float charactersFadeInDuration = 1f;
    public float charactersFadeOutDuration = 0.5f;

    #endregion

    #region Fields

    public SimpleButton outlineButton;
    public UISprite background;
    protected MasterDungeonProxy _dungeon;
    protected uint _questId;
    protected UserProxy _userProxy;
    protected List<uint> _huntPointRewardIds;

    /// <summary>
    /// The single running tween. TweenProgress and Fade kill it before starting another,
    /// SkipCurrent completes it early, and OnDestroy kills it.
    /// </summary>
    protected Holoville.HOTween.Tweener _tween;
    /// <summary>
    /// Each flag marks a stage waiting for a tap; SkipCurrent tests them in a fixed order and the
    /// close helpers clear them.
    /// </summary>
    protected bool _skippableRankUp;
    protected bool _skippableFirstClear;
    protected bool _skippableAchievement;
    protected bool _skippableHuntPointReward;
    protected bool _skippableNoCharacters;
    protected bool _skippableCharacters;

    #endregion

    #region Methods

    /// <summary>
    /// Takes the quest participation and win response, fills every field the stages read, prepares
    /// labels, layout and experience steps, and starts the chain with AnimateDungeon.
    /// _characterGrants and participation must be set before OnWillAnimateCharacters, which reads
    /// both.
    /// </summary>
    public void Load(UserCurrentQuestParticipationData i_participation, IQuestWinResponse response)
    {
        IQuestWinBeforeData before = response.before;

        uint dungeonId = i_participation.request.dungeonId;
        _dungeon = new MasterDungeonProxy(dungeonId);
        _questId = i_participation.request.questId;
        _userProxy = new UserProxy();
        _achievements = response.achievements;
        _achievementGrants = response.achievementGrants;
        _huntPointRewardIds = response.huntPointRewardIds;
        participation = i_participation;
        _characterGrants = response.characterGrants;
        // firstMeetingBase is filled only for multiplayer responses and stays null otherwise.
        if (response.GetType() == typeof(MultiPlayQuestWinResponse)) {
            MultiPlayQuestWinResponse res = (MultiPlayQuestWinResponse)response;
            firstMeetingBase = res.firstMeetingBonus;
        }
        _isFirstClear = response.isFirstClear;
        _stones = i_participation.response.stones;
        _tickets = i_participation.response.tickets;

        // The gain is computed only when the new total is not below the old one, since the uint
        // subtraction would otherwise wrap; e.g. before 1200, middle 1500 gives 300 coins to count
        // up.
        if (before != null && before.score != null && response != null && response.middle != null && response.middle.score != null && response.middle.score.coins >= before.score.coins) {
            _targetCoins = response.middle.score.coins - before.score.coins;
        } else {
            _targetCoins = 0;
        }
        // Stores both totals rather than a difference. When this check fails, only
        // _targetHuntPoint is reset, and that value of 0 skips the reward stage.
        if (before != null && before.huntScore != null && response != null && response.middle != null && response.middle.huntScore != null && response.middle.huntScore.points >= before.huntScore.points) {
            _beforeHuntPoint = before.huntScore.points;
            _targetHuntPoint = response.middle.huntScore.points;
        } else {
            _targetHuntPoint = 0;
        }
        // Same guard as coins: e.g. 3 trophies before and 5 after gives 2; a drop gives 0.
        if (before != null && before.huntScore != null && response != null && response.middle != null && response.middle.huntScore != null && response.middle.huntScore.trophies >= before.huntScore.trophies) {
            _targetHuntTrophies = response.middle.huntScore.trophies - before.huntScore.trophies;
        } else {
            _targetHuntTrophies = 0;
        }

        _rank = before.profile.rank;
        uint targetRank = response.profile.rank;
        uint experiencePoints = before.profile.experiencePoints;
        uint targetExperiencePoints = response.profile.experiencePoints;
        // Accepts a rank increase, or the same rank with non-decreasing experience. In any other
        // case the start and target are both set to the response values, so the bar does not move
        // and InitializeExperiencePointSteps gets targetRank equal to _rank instead of a smaller
        // value.
        if (response.profile.rank > before.profile.rank) {
            // NOP
        } else if (response.profile.rank == before.profile.rank && response.profile.experiencePoints >= before.profile.experiencePoints) {
            // NOP
        } else {
            // Error.
            _rank = targetRank = response.profile.rank;
            experiencePoints = targetExperiencePoints = response.profile.experiencePoints;
        }

        // Shows the starting rank; AnimateRankUp raises it one step at a time.
        rankValueLabel.SetTranslated(_rank.ToString());

        coinsLabel.UpdateTranslation();
        experiencePointsLabel.UpdateTranslation();

        // Lays out rows and builds the grant box before the experience steps, using the trophy
        // gain and character grants set above.
        OnWillAnimateCharacters();
        InitializeExperiencePointSteps(targetRank, experiencePoints, targetExperiencePoints);

        _deck = response.deck;

        // Analytics are sent once per Load, before any animation plays.
        HuntPointGetRewardAnalytics(i_participation);

        AchievementGetAnalytics();
        
        // Hooks the tap handler before the chain starts, so taps can skip from the first tween on.
        InitializeActions();

        // The window's UIAnchorExAnimator must be on the same GameObject; its Play runs alongside
        // the label chain.
        UIAnchorExAnimator anchor = GetComponent<UIAnchorExAnimator>();
        anchor.Play(true);
        AnimateDungeon();
    }

    #region Analytics

    /// <summary>
    /// Emits one hunt_point.get_reward event per reward id, with user segmentation, dungeon id and
    /// dungeon event id; emits nothing when the list is null.
    /// </summary>
    protected void HuntPointGetRewardAnalytics(UserCurrentQuestParticipationData participation)
    {
        if (_huntPointRewardIds != null) {
            uint dungeonEventId = participation.response.dungeonEventId;
            foreach (uint rewardId in _huntPointRewardIds) {
                var specs = new Dictionary<string, string>(4);
                SG2Instance.AddUserSegmentation(specs);
                specs["dungeon_id"] = _dungeon.DungeonId.ToString();
                specs["dungeon_event_id"] = dungeonEventId.ToString();
                specs["hunt_point_reward_id"] = rewardId.ToString();

                CountlyManager.Emit("hunt_point.get_reward", 1, specs);			
            }
        }
    }

    /// <summary>
    /// Emits one event per granted achievement, marking is_new as "yes" or "no"; emits nothing when
    /// there are no grants.
    /// </summary>
    protected void AchievementGetAnalytics()
    {
        if (_achievementGrants != null) {
            foreach (KeyValuePair<uint, UserAchievementGrantData> line in _achievementGrants) {

                var specs = new Dictionary<string, string>(5);
                SG2Instance.AddUserSegmentation(specs);
                specs["achievement_id"] = line.Key.ToString();
                specs["quest_id"] = _questId.ToString();
                specs["dungeon_id"] = _dungeon.DungeonId.ToString();
                specs["is_new"] = (line.Value.isNew ? "yes" : "no");

                CountlyManager.Emit("achivement.get", 1, specs);
            }
        }
    }

    #endregion

    /// <summary>
    /// Builds one step per rank from _rank to targetRank, which needs targetRank &gt;= _rank (Load
    /// ensures it). Example: rank 5 to 6, experience 80 then 30, required 100 and 200. Step 0 is
    /// from 80 to 100 with startCumulative 0. Step 1 is from 0 to 30 with startCumulative 20.
    /// </summary>
    protected void InitializeExperiencePointSteps(uint targetRank, uint experiencePoints, uint targetExperiencePoints)
    {
        ExperiencePointStep step = null;
        uint stepCount = (targetRank - _rank) + 1;
        uint stepIndex = 0;
        uint startCumulative = 0;
        _experiencePointsSteps = new ExperiencePointStep[stepCount];
        for (uint rank = _rank; rank <= targetRank; ++rank) {
            step = new ExperiencePointStep();
            step.from = experiencePoints;
            step.required = _userProxy.GetExperiencePointsRequiredForRank(rank);
            // Intermediate ranks fill to their full requirement, and the next rank starts from 0.
            if (rank < targetRank) {
                step.to = step.required;
                experiencePoints = 0;
            } else {
                step.to = targetExperiencePoints;
                if (step.to > step.required) {
                    step.to = step.required;
                }
            }
            // Keeps from within required and then within to, so to - from below never wraps.
            if (step.from > step.required) {
                step.from = step.required;
            }
            if (step.from > step.to) {
                step.from = step.to;
            }
            step.startCumulative = startCumulative;
            startCumulative += step.to - step.from;
            _experiencePointsSteps[stepIndex++] = step;
        }

        // Clamp the last step so that it stays below the required amount.
        if (step.required <= step.to) {
            // A zero requirement becomes 1 so that required - 1 can't wrap; the last segment then
            // ends at 0. Example: required 100 with to 100 gives to 99.
            if (step.required <= 0) {
                step.required = 1;
            }
            step.to = step.required - 1;
        }

        // Creates the two label parameters if missing and shows the first step's starting value;
        // e.g. 80 of 100 fills the bar to 0.8.
        if (nextExperiencePointsValueLabel.I18nParameters == null) {
            nextExperiencePointsValueLabel.I18nParameters = new string[2];
        }
        nextExperiencePointsValueLabel.I18nParameters[0] = _experiencePointsSteps[0].from.ToString();
        nextExperiencePointsValueLabel.I18nParameters[1] = _experiencePointsSteps[0].required.ToString();
        nextExperiencePointsValueLabel.UpdateTranslation();
        float progress = Mathf.Clamp01((float)_experiencePointsSteps[0].from / (float)_experiencePointsSteps[0].required);
        nextExperiencePointsFgSprite.fillAmount = progress;
    }

    protected void InitializeActions()
    {
        // Acts on press-down only while the component is enabled. Disabling it during SkipCurrent
        // makes a press that arrives mid-skip do nothing.
        outlineButton.OnPressDelegate = (bool isDown, SimpleButton button) => {
            if (isDown && base.enabled) {
                base.enabled = false;
                SkipCurrent();
                base.enabled = true;
            }
        };
    }
    
    /// <summary>
    /// With no alert open, clears the flag and continues at once. While the alert is still listing
    /// its items, a tap only finishes the list and leaves the flag set, so a second tap closes it.
    /// Then the cache is cleared and complete runs.
    /// </summary>
    protected void CloseRankUpAlert(Holoville.HOTween.Core.TweenDelegate.TweenCallback complete)
    {
        if (_rankUpAlert == null) {
            _skippableRankUp = false;
            complete();
        } else {
            if (_rankUpAlert.IsOpeningList()) {
                _rankUpAlert.SkippingList();
            } else {
                _skippableRankUp = false;
                _rankUpAlert.Close(() => {
                   _rankUpAlert = null;
                    complete();
                 });
            }
        }
    }

    /// <summary>
    /// Same two-tap behaviour as CloseRankUpAlert, for the first-clear alert.
    /// </summary>
    protected void CloseFirstTimeAlert(Holoville.HOTween.Core.TweenDelegate.TweenCallback complete)
    {
        if (_firstTimeAlert == null) {
            _skippableFirstClear = false;
            complete();
        } else {
            if (_firstTimeAlert.IsOpeningList()) {
                _firstTimeAlert.SkippingList();
            } else {
                _skippableFirstClear = false;
                _firstTimeAlert.Close(() =>
                {
                    _firstTimeAlert = null;
                    complete();
                });
            }
        }
        
    }

    /// <summary>
    /// While the alert has more entries, a tap moves to the next one and keeps the flag set; once
    /// IsQuit reports true, a tap closes it and continues.
    /// </summary>
    protected void CloseAchievementAlert(Holoville.HOTween.Core.TweenDelegate.TweenCallback complete)
    {
        if (_achievementAlert == null) {
            _skippableAchievement = false;
            complete();
        } else {
            if (_achievementAlert.IsQuit()) {
                _skippableAchievement = false;
                _achievementAlert.Close(() => {
                    _achievementAlert = null;
                    complete();
                });
            } else {
                _achievementAlert.Next();
            }
        }
    }

    /// <summary>
    /// Steps through rewards like CloseAchievementAlert; the cached alert is not cleared after
    /// closing.
    /// </summary>
    protected void CloseHuntPointReward(Holoville.HOTween.Core.TweenDelegate.TweenCallback complete)
    {
        if (_huntPointRewardAlert == null) {
            _skippableHuntPointReward = false;
            complete();
        } else {
            if (_huntPointRewardAlert.IsQuit()) {
                _skippableHuntPointReward = false;
                _huntPointRewardAlert.Close(() => {
                    _skippableHuntPointReward = false;
                    complete();
                });
            } else {
                _huntPointRewardAlert.Next();
            }
        }
    }

    /// <summary>
    /// Stops the running tween so its completion callback, which continues the chain, does not run
    /// after the window is destroyed.
    /// </summary>
    protected void OnDestroy()
    {
        HOTweenUtils.Kill(ref _tween);
    }
    
    protected void AnimateDungeon()
    {
        // Sets the label and moves on at once; no tween runs for the dungeon or quest names.
        dungeonLabel.SetTranslated(_dungeon.name.ToString());
        OnDidAnimateDungeon();
    }
    
    protected void OnDidAnimateDungeon()
    {
        AnimateQuest();
    }
    
    protected void AnimateQuest()
    {
        IMasterQuestData quest = _dungeon.quests[_questId];
        questLabel.SetTranslated(quest.name.ToString());
        OnDidAnimateQuest();
    }
    
    protected void OnDidAnimateQuest()
    {
        // The trophy counter runs before coins only when trophies were gained.
        if (_targetHuntTrophies > 0) {
            AnimateHuntTrophies();
        } else {
            AnimateCoins();
        }
    }
    
    protected void AnimateHuntTrophies()
    {
        // Writes the field directly and redraws, so the tween starts from 0 even if the property
        // already held that value.
        _huntTrophyProgress = 0f;
        UpdateHuntTrophyLabel();
        TweenProgress("HuntTrophyProgress", 1f, huntTrophiesDuration, 0f, OnDidAnimateHuntTrophies);
    }
    
    protected void UpdateHuntTrophyLabel()
    {
        // Rounds the shown fraction of the target; e.g. 0.4 × 7 = 2.8 shows 3, and "#,0" adds
        // thousands separators.
        float valueAsFloat = Mathf.Round(_huntTrophyProgress * _targetHuntTrophies);
        huntTrophiesValueLabel.SetTranslated(valueAsFloat.ToString("#,0"));
    }
    
    protected void OnDidAnimateHuntTrophies()
    {
        AnimateCoins();
    }
    
    protected void AnimateCoins()
    {
        // Runs even when _targetCoins is 0, because the tween target is 1; the label then shows 0
        // throughout.
        _coinsProgress = 0f;
        UpdateCoinsLabel();
        TweenProgress("CoinsProgress", 1f, coinsDuration, 0f, OnDidAnimateCoins);
    }
    
    protected void UpdateCoinsLabel()
    {
        float valueAsFloat = Mathf.Round(_coinsProgress * _targetCoins);
        coinsValueLabel.SetTranslated(valueAsFloat.ToString("#,0"));
    }
    
    protected void OnDidAnimateCoins()
    {
        AnimateExperiencePoints();
    }
    
    protected void AnimateExperiencePoints()
    {
        // Restarts from the first segment; OnDidAnimateRankUp advances the index.
        _stepIndex = 0;
        AnimateExperiencePointsStep();
    }
    
    protected void AnimateExperiencePointsStep()
    {
        ExperiencePointStep step = _experiencePointsSteps[_stepIndex];
        // Converts the segment to bar fractions; e.g. from 80 to 100 of 100 is 0.8 to 1.0.
        _experiencePointsProgressFrom = Mathf.InverseLerp(0, step.required, step.from);
        _experiencePointsProgressTo = Mathf.InverseLerp(0, step.required, step.to);

        // Duration scales with the distance covered but has a floor of 0.5 s; e.g. 0.2 × 2 s = 0.4
        // s becomes 0.5 s.
        float duration = Mathf.Max(Mathf.Clamp01(_experiencePointsProgressTo - _experiencePointsProgressFrom) * experiencePointsDuration, 0.5f);

        _experiencePointsProgress = _experiencePointsProgressFrom;
        UpdateExperiencePoints();

        // A segment ending at 0 skips the tween in TweenProgress, and the step finishes at once.
        TweenProgress("ExperiencePointsProgress", _experiencePointsProgressTo, duration, 0.5f, OnDidAnimateExperiencePointsStep);
    }
    
    protected void UpdateExperiencePoints()
    {
        // The value shown is the experience gained so far: startCumulative - from + currentInStep.
        // The uint subtraction wraps when from exceeds startCumulative, and the int cast turns it
        // back into the negative difference. Example from step 1 above: 20 - 0 + 30 = 50.
        ExperiencePointStep step = _experiencePointsSteps[_stepIndex];
        int currentInStep = Mathf.RoundToInt(Mathf.Lerp(0, step.required, _experiencePointsProgress));
        uint calcilatedExperiencePoints = (uint)Mathf.Max(0, (int)(step.startCumulative - step.from) + currentInStep);
        experiencePointsValueLabel.SetTranslated(calcilatedExperiencePoints.ToString("#,0"));

        // Shows the points inside the current rank against its requirement, e.g. "30" and "200".
        nextExperiencePointsValueLabel.I18nParameters[0] = currentInStep.ToString();
        nextExperiencePointsValueLabel.I18nParameters[1] = step.required.ToString();
        nextExperiencePointsValueLabel.UpdateTranslation();
        nextExperiencePointsFgSprite.fillAmount = _experiencePointsProgress;
    }
    
    protected void OnDidAnimateExperiencePointsStep()
    {
        // Writes the exact end values, without the rounding of the tween updates. It then raises
        // the rank-up alert if more segments follow, or moves on to the rewards.
        ExperiencePointStep step = _experiencePointsSteps[_stepIndex];
        uint calcilatedExperiencePoints = (uint)Mathf.Max(0, (int)(step.startCumulative - step.from + step.to));
        experiencePointsValueLabel.SetTranslated(calcilatedExperiencePoints.ToString("#,0"));

        nextExperiencePointsValueLabel.I18nParameters[0] = step.to.ToString();
        nextExperiencePointsValueLabel.I18nParameters[1] = step.required.ToString();
        nextExperiencePointsValueLabel.UpdateTranslation();
        
        if (_stepIndex + 1 < _experiencePointsSteps.Length) {
            AnimateRankUp();
        } else {
            OnDidAnimateExperiencePoints();
        }
    }
    
    protected void OnDidAnimateExperiencePoints()
    {
        // Shows at most one first-clear alert, with stones taking priority over tickets. The
        // return stops the chain here; it resumes from OnDidAnimateFirstClear once the alert is
        // tapped closed.
        if (_isFirstClear && (_stones > 0 || _tickets > 0)) {
            if (_stones > 0) {
                AnimateFirstClear(MissionClearFirstTimeContents.BonusType.cosmos, (uint)_stones);
            } else if (_tickets > 0) {
                AnimateFirstClear(MissionClearFirstTimeContents.BonusType.tickets, (uint)_tickets);
            }
            return;
        }
        // Hunt point rewards come next, then achievements, then characters; each stage leads on to
        // the following one.
        if (_targetHuntPoint > 0) {
            AnimateHuntPointReward();
        } else if (_achievementGrants != null && _achievementGrants.Count > 0) {
            AnimateAchievement();
        } else {
	        AnimateCharacters();
        }
    }
    
    protected void AnimateRankUp()
    {
        // Compares the limits of the old and new rank; e.g. stamina max 50 at rank 5 and 52 at
        // rank 6 shows +2 and 52.
        uint prevRank = (_rank + _stepIndex);
        uint nextRank = (prevRank + 1);

        uint prevStaminaMax = _userProxy.GetMaxStaminaForRank(prevRank);
        uint nextStaminaMax = _userProxy.GetMaxStaminaForRank(nextRank);

        uint prevPartCostMax = _userProxy.GetMaxPartyCostForRank(prevRank);
        uint nextPartCostMax = _userProxy.GetMaxPartyCostForRank(nextRank);

        uint prevFriendsMax = _userProxy.GetMaxFriendsForRank(prevRank);
        uint nextFriendsMax = _userProxy.GetMaxFriendsForRank(nextRank);

        // The rank label changes before the alert opens.
        rankValueLabel.SetTranslated(nextRank.ToString());
        
        // The next segment starts only after a tap reaches CloseRankUpAlert, which calls
        // OnDidAnimateRankUp.
        _skippableRankUp = true;
        RankUpAlert.RankUp((nextStaminaMax - prevStaminaMax), nextStaminaMax, (nextPartCostMax - prevPartCostMax), nextPartCostMax, (nextFriendsMax - prevFriendsMax), nextFriendsMax);
    }
    
    protected void OnDidAnimateRankUp()
    {
        // Moves to the next rank's segment, which starts from 0 as set in
        // InitializeExperiencePointSteps.
        _stepIndex += 1;
        AnimateExperiencePointsStep();
    }

    protected void AnimateFirstClear(MissionClearFirstTimeContents.BonusType type, uint value)
    {
        // The alert stays open until SkipCurrent closes it and calls OnDidAnimateFirstClear.
        _skippableFirstClear = true;
        FirstTimeAlert.GetBonusPoint(type, value);
    }

    protected void OnDidAnimateFirstClear()
    {
        // Same order as after the experience stage, minus the first-clear bonus.
        if (_targetHuntPoint > 0) {
            AnimateHuntPointReward();
        } else if (_achievementGrants != null && _achievementGrants.Count > 0) {
            AnimateAchievement();
        } else {
	        AnimateCharacters();
        }
    }

    protected void AnimateHuntPointReward()
    {
        // Passes the reward ids with the hunt point totals before and after the quest.
        _skippableHuntPointReward = true;
        HuntPointRewardAlert.GetRewardId(_dungeon.DungeonId, _huntPointRewardIds, _beforeHuntPoint, _targetHuntPoint);
    }

    protected void OnDidAnimateHuntPointReward()
    {
        // Achievements come next if any were granted; otherwise the chain goes to characters.
        if (_achievementGrants != null && _achievementGrants.Count > 0) {
            AnimateAchievement();
        } else {
            AnimateCharacters();
        }
    }

    protected void AnimateAchievement()
    {
        // The achievement alert steps through its entries on taps, via CloseAchievementAlert.
        _skippableAchievement = true;
        AchievementAlert.UpdateAchievement(_dungeon.DungeonId, _questId, _achievements, _achievementGrants);
    }

    protected void OnDidAnimateAchievement()
    {
        AnimateCharacters();
    }

    protected void AnimateCharacters()
    {
        // With grants, cards are flipped one by one. Without grants, the flag lets the next tap
        // raise OnDidComplete directly.
        if (_characterGrants != null && _characterGrants.Count > 0) {
            FlipNextCharacter();
        } else {
            _skippableNoCharacters = true;
        }
    }

    /// <summary>
    /// Lays out the rows before anything animates. A trophy row moves every listed row down by its
    /// height plus a 20 px margin, and grows the background by the same amount. Character grants
    /// add rows of 5 at 150 px each: 7 grants give 2 rows = 300, a box background of 310, and 340
    /// more window height. Each listed object needs a UIAnchorEx.
    /// </summary>
    protected void OnWillAnimateCharacters()
    {
        float buttonMargin = 20f;

        float huntTrophiesHeight = 0f;
        float charactersHeight = 0f;

        bool hasHuntTrophyGrants = false;
        bool hasCharaterGrants = false;

        List<GameObject> objects = new List<GameObject>();

        if (_targetHuntTrophies > 0) {
            hasHuntTrophyGrants = true;
            // The trophy row is shown only when trophies were gained; its Background child's
            // height sets the offset.
            Transform t = huntGo.transform.Find("Background");
            huntTrophiesHeight = t.localScale.y;
            huntGo.gameObject.SetActive(true);
            objects.Add(huntGo);
        }
        
        objects.Add(coinsGo);
        objects.Add(expsGo);

        float characterMargin = 40f;
        
        if (_characterGrants != null && _characterGrants.Count > 0) {

            hasCharaterGrants = true;
            characters.gameObject.SetActive(true);
            const float rowHeight = 150;
            charactersHeight = Mathf.CeilToInt(_characterGrants.Count / 5f) * rowHeight;

            // Update size
            Transform t = characters.transform.Find("Background");
            Vector3 size = t.localScale;
            size.y = charactersHeight + 10;
            t.localScale = size;

            // Load character box
            GameObject go = NGUIUtils.Instantiate(grantBoxPrefab, grantBoxContainer, null);
            _grantBox = go.GetComponent<GrantCharacterBox>();
            _grantBox.Load(background, _characterGrants, participation);

            // Slide in character box
            _grantBox.SlideIn(null);

            objects.Add(characters);
        }

        foreach (GameObject go in objects) {
            UIAnchorEx anchor = go.GetComponent<UIAnchorEx>();
            anchor.pixelOffset.y -= hasHuntTrophyGrants ? huntTrophiesHeight + buttonMargin : 0;
        }

        Vector3 scale = background.transform.localScale;
        scale.y += hasHuntTrophyGrants ? huntTrophiesHeight + buttonMargin : 0;
        scale.y += hasCharaterGrants ? charactersHeight + characterMargin : 0;
        background.transform.localScale = scale;
    }
    
    /// <summary>
    /// Flips cells one at a time. OnDidFlipCharacter either continues here or first plays the grant
    /// animation. When no cell is left, the character stage ends.
    /// </summary>
    protected void FlipNextCharacter()
    {
        GrantCharacterBoxCell cell = _grantBox.GetNextFlipCell();
        if (cell != null) {
            _grantBox.FlipNext(OnDidFlipCharacter);
        } else {
            OnDidFlipCharacters();
        }
    }

    protected void OnWillFlipNewCharacter(GrantCharacterBoxCell cell)
    {
        // Fades the box out before pushing the full-screen animation, and fades it back in in
        // OnDidShowCharacter.
        _grantBox.FadeOut(charactersFadeOutDuration, () => {
            OnWillShowCharacter(cell);
        });
    }

    protected void OnWillShowCharacter(GrantCharacterBoxCell cell)
    {
        ScreenController.Instance.PushScreen(animPrefab, (SimpleScreen screen) => {
            CharacterGrantAnimationScreen grantScreen = (CharacterGrantAnimationScreen)screen;
            SimpleScreen.OnWillDestroyHandler handler = null;
            // The handler clears its own captured variable on first call, so OnDidShowCharacter
            // runs once even if OnWillDestroy fires again.
            handler = (SimpleScreen SimpleScreen) => {
                if (handler != null) {
                    handler = null;
                    OnDidShowCharacter();
                }
            };
            screen.OnWillDestroy += handler;
            grantScreen.LoadCharacter(cell.Proxy);
        });
    }

    protected void OnDidShowCharacter()
    {
        // After the box fades back in, flipping resumes with the next cell.
        _grantBox.FadeIn(charactersFadeInDuration, () => {
            FlipNextCharacter();
        });
    }
    
    protected void OnDidFlipCharacter(GrantCharacterBoxCell cell)
    {
        // For a new character, every other new grant with the same characterId in the deck is
        // marked not new. The full animation then plays once per character rather than once per
        // copy. Grants that are not new just flip and continue.
        if (_characterGrants[cell.Proxy.userCharacterId].isNew) {

            if (_characterGrants != null && _deck != null) {
                foreach (var line in _characterGrants) {
                    if (line.Key == cell.Proxy.userCharacterId) {
                        continue;
                    }
                    if (!line.Value.isNew) {
                        continue;
                    }
                    if (!_deck.ContainsKey(line.Key)) {
                        continue;
                    }
                    UserCharacterData d = _deck[line.Key];
                    if (d.characterId != cell.Proxy.characterId) {
                        continue;
                    }
                    // If the same character is not treated as new character.
                    line.Value.isNew = false;
                }
            }

            OnWillFlipNewCharacter(cell);
        } else {
            FlipNextCharacter();
        }
    }
    
    protected void OnDidFlipCharacters()
    {
        OnDidAnimateCharacters();
    }
    
    protected void OnDidAnimateCharacters()
    {
        // Waits for a tap, which fades the grant box out and then raises OnDidComplete.
        _skippableCharacters = true;
    }
    
    protected void OnDidAnimateAll()
    {
        if (OnDidComplete != null) {
            OnDidComplete();
        }
    }
    
    /// <summary>
    /// Called for each tap. Open alerts are checked first, in this order, then the two end states.
    /// Otherwise the running tween is jumped to its end, and its completion callback starts the
    /// next stage.
    /// </summary>
    protected void SkipCurrent()
    {
        if (_skippableHuntPointReward) {
            CloseHuntPointReward(OnDidAnimateHuntPointReward);
        } else if (_skippableRankUp) {
            CloseRankUpAlert(OnDidAnimateRankUp);
        } else if (_skippableFirstClear) {
            CloseFirstTimeAlert(OnDidAnimateFirstClear);
        } else if (_skippableAchievement) {
            CloseAchievementAlert(OnDidAnimateAchievement);
        } else if (_skippableNoCharacters) {
            _skippableNoCharacters = false;
            OnDidAnimateAll();
        } else if (_skippableCharacters) {
            _skippableCharacters = false;
            _grantBox.FadeOut(charactersFadeOutDuration, OnDidAnimateAll);
        } else {
            Holoville.HOTween.Tweener tween = _tween;
            // Only a tween that is running (started, not paused, not complete, not destroyed) is
            // completed.
            if (tween != null && tween.enabled && !tween.destroyed && tween.hasStarted && !tween.isComplete && !tween.isPaused) {
                tween.Complete();
                // Completing may already have started a new tween; only kill the one that was completed.
                if (_tween == tween) {
                    HOTweenUtils.Kill(ref _tween);
                }
            }
        }
    }

    /// <summary>
    /// Builds a sound for the named resource; TweenProgress plays it when its tween starts and
    /// stops it on completion.
    /// </summary>
    protected AudioSound ProgressBGM(string resourceName)
    {
        SoundManager manager = SoundManager.Instance;
        string resourceId = SoundManager.GetResourceId(resourceName, false);
        AudioClip audioClip = manager.LoadResource(resourceId);
        AudioSound sound = new AudioSound(resourceId, audioClip, true, 1.0f, 1.0f);
        return sound;
    }

    /// <summary>
    /// A target of 0 runs onComplete at once with no sound or tween. Otherwise it tweens the named
    /// public property of this window linearly to the target, after killing any previous tween. The
    /// start always comes from the current value, which the callers reset beforehand.
    /// </summary>
    protected void TweenProgress(string property, float target, float duration, float delay, Holoville.HOTween.Core.TweenDelegate.TweenCallback onComplete)
    {
        if (target == 0f) {
            onComplete();
        } else {
            AudioSound progressBgm = ProgressBGM("417");

            Holoville.HOTween.TweenParms tweenParms = new Holoville.HOTween.TweenParms();
            tweenParms.Prop(property, target);
            tweenParms.Ease(Holoville.HOTween.EaseType.Linear);
            tweenParms.OnStart(() => {
                progressBgm.Play();
            });
            // Stops the sound before continuing, so the next stage's tween starts with its own
            // sound.
            tweenParms.OnComplete(() => {
                progressBgm.Stop();
                onComplete();
            });
            tweenParms.Delay(delay);
            HOTweenUtils.Kill(ref _tween);
            _tween = Holoville.HOTween.HOTween.To(this, duration, tweenParms);
        }
    }

    /// <summary>
    /// Tweens the component's "alpha" property; it shares _tween, so starting a fade cancels any
    /// progress tween still running.
    /// </summary>
    protected void Fade(MonoBehaviour m, float to, float delay, float duration, Holoville.HOTween.Core.TweenDelegate.TweenCallback onComplete)
    {
        Holoville.HOTween.TweenParms tweenParms = new Holoville.HOTween.TweenParms();
        tweenParms.Prop("alpha", to);
        tweenParms.Ease(Holoville.HOTween.EaseType.Linear);
        if (delay > 0f) {
            tweenParms.Delay(delay);
        }
        tweenParms.OnComplete(onComplete);
        HOTweenUtils.Kill(ref _tween);
        _tween = Holoville.HOTween.HOTween.To(m, duration, tweenParms);
    }

    /// <summary>
    /// Filled in Load only for multiplayer responses.
    /// </summary>
    protected List<UInt32> firstMeetingBase;
    /// <summary>
    /// Passed to the grant box when character grants are loaded.
    /// </summary>
    protected SG2.UserCurrentQuestParticipationData participation;
    #endregion
}
