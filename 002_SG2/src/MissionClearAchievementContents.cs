/*
 * Shows, one at a time, the achievements that a mission clear granted. UpdateAchievement builds a
 * queue of granted entries: quest conditions first, then the quest-complete entry, then the
 * dungeon-complete entry. It also lays out a grid of condition icons and positions the sections,
 * and it must run before Appear for anything to show. Appear fades the panel in and then calls
 * Show, which hands the first entry to Next. Each later Next destroys the previous banner and
 * contents and builds new ones from a coroutine, while _isWaiting blocks further calls until that
 * coroutine re-enables the tap prompt. Close fades the info panel, the current contents' extension
 * panels and the tap prompt together, then destroys the object once every fade has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I18n;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using TweenCallback = Holoville.HOTween.Core.TweenDelegate.TweenCallback;

public class MissionClearAchievementContents : BaseBanner
{
	/// <summary>
	/// One queued entry. Its data field holds the conditional master record for QuestAchievement,
	/// the quest record for QuestCompleteAchievement and the dungeon record for
	/// DungeonCompleteAchievement, and each coroutine casts it back to that type.
	/// </summary>
	protected class ClearedAchievementData
	{
		public AchievementType type;
		public uint achievementId;
		public object data;
	}
	/// <summary>
	/// Chooses which coroutine Next runs and which component Close reads extension panels from.
	/// </summary>
	protected enum AchievementType
	{
		Invalid,
		QuestAchievement,
		QuestCompleteAchievement,
		DungeonCompleteAchievement,
	}
	
	/// <summary>
	/// Prefabs instantiated per entry; each one is used only when it and its target container are
	/// both assigned.
	/// </summary>
	public GameObject getBunnerPrefab;
	public GameObject completeBunnerPrefab;
	public GameObject questDetailPrefab;
	public GameObject questIconPrefab;
	public GameObject questRewardPrefab;
	public GameObject dungeonIconPrefab;
	public GameObject dungeonRewardPrefab;
	public GameObject tapToNext;
	/// <summary>
	/// Layout targets positioned by AdjustQuestLayout and AdjustDungeonLayout; containsContainer is
	/// shifted last to centre the whole stack.
	/// </summary>
	public Transform containsContainer;
	public Transform indexBunnerContainer;
	public Transform getContainer;
	public Transform getBunnerContainer;
	public Transform getContainsContainer;
	public Transform completeContainer;
	public Transform completeBunnerContainer;
	public Transform completeContainsContainer;
	public Transform iconsContainer;
	
	/// <summary>
	/// Queue consumed from the front by Next and rebuilt by every UpdateAchievement call.
	/// </summary>
	protected List<ClearedAchievementData> _clearedAchievements;
	/// <summary>
	/// Condition icons keyed by achievement id, so that Next can light the icon matching each
	/// dequeued entry.
	/// </summary>
	protected Dictionary<uint, GameObject> _icons;
	protected AchievementType _currentType;
	/// <summary>
	/// The objects shown for the current entry; the next call to Next destroys them, and Close
	/// reads extension panels from _currentContains.
	/// </summary>
	protected GameObject _currentBunner;
	protected GameObject _currentContains;
	/// <summary>
	/// Icon whose effect is playing; it is stopped when Next moves on.
	/// </summary>
	protected MissionClearAchievementQuestIcon _currentIcon;
	/// <summary>
	/// Set by Open so that only the first quest-condition entry after opening blocks input for
	/// waitTime.
	/// </summary>
	protected bool _isFirst;
	/// <summary>
	/// True while a display coroutine runs with the tap prompt hidden; Next ignores calls and
	/// IsQuit reports false until it clears.
	/// </summary>
	protected bool _isWaiting;
	
	/// <summary>
	/// Fades of the extension panels, started by Close.
	/// </summary>
	protected List<Tweener> _extensionTweener;
	protected Tweener _tweener;
	/// <summary>
	/// Guards Open and Close, so a repeated call is ignored until the opposite call has run.
	/// </summary>
	protected bool _isOpen;
	
	/// <summary>
	/// InfoPanel
	/// </summary>
	/// <value>The info panel.</value>
	protected UIPanel InfoPanel {
		// Fetched lazily from this object and cached.
		get {
			if (_infoPanel == null) {
				_infoPanel = GetComponent<UIPanel>();
			}
			return _infoPanel;
		}
	}
	protected UIPanel _infoPanel = null;
	
	
	#region Padding
	/// <summary>
	/// Fixed heights and grid sizes in local units; the layout methods stack sections from these
	/// values rather than from measured sizes.
	/// </summary>
	protected float padding = 16;
	protected float indexBunnerHeight = 100;
	protected float getBunnerHeight = 140;
	protected float completeBunnerHeight = 72;
	protected float questDetailHeight = 130;
	protected float questRewardHeight = 240;
	protected float dungeonIconHeight = 50;
	protected float dungeonRewardHeight = 240;
	/// <summary>
	/// The icon grid uses at most 5 columns, and at most 4 rows count toward the layout height.
	/// </summary>
	protected int questIconMaxColumnCount = 5;
	protected int questIconMaxRowCount = 4;
	protected float questIconWidth = 120;
	protected float questIconHeight = 120;
	#endregion
	
	/// <summary>
	/// Seconds a display coroutine waits before showing the tap prompt again.
	/// </summary>
	public float waitTime = 1.0f;
	
	
	#region public
	/// <summary>
	/// Show is Open's completion callback, so the first entry appears only after the fade-in
	/// finishes.
	/// </summary>
	public override void Appear()
	{
		Construct();
		
		Open(Show);
	}
	
	/// <summary>
	/// Stops any display coroutine that is still waiting before the base teardown runs.
	/// </summary>
	protected override void OnDestroy()
	{
		StopAllCoroutines();
		base.OnDestroy();
	}
	
	/// <summary>
	/// Runs from Close's completion callback and removes the whole banner.
	/// </summary>
	protected override void Disappear()
	{
		Destroy(gameObject);
	}
	
	public void Open(TweenCallback complete)
	{
		if (_isOpen == true) {
			return;
		}
		
		// Hides the tap prompt during the fade-in; the display coroutines reveal it later.
		if (tapToNext.activeSelf == true) {
			NGUIUtils.SetActiveDownwards(tapToNext, false);
		}
		
		// Starts fully transparent and fades to 1 over 0.7 seconds, killing any running fade first
		// so that two tweens never drive the alpha.
		InfoPanel.alpha = 0.0f;
		_isOpen = true;
		HOTweenUtils.Kill(ref _tweener);
		_tweener = Fade(InfoPanel, 1.0f, 0.7f, complete);
		
		// Resets per-opening state so that the first entry waits again.
		_isFirst = true;
		_isWaiting = false;
	}
	
	public void Close(TweenCallback complete)
	{
		if (_isOpen == false) {
			return;
		}
		_isOpen = false;
		
		
		// Gathers extra panels to fade. The component read depends on the current entry's type,
		// and the list stays null if nothing is shown or no panels are set.
		List<UIPanel> targets = null;
		if (_currentContains != null) {
			if (_currentType == AchievementType.QuestAchievement) {
				MissionClearAchievementQuestDetail achievementInfo = _currentContains.GetComponent<MissionClearAchievementQuestDetail>();
				if (achievementInfo != null && achievementInfo.extensionPanels != null) {
					targets = new List<UIPanel>(achievementInfo.extensionPanels);
				}
			
			} else if (_currentType == AchievementType.QuestCompleteAchievement) {
				MissionClearAchievementQuestCompleteReward questCompleteInfo = _currentContains.GetComponent<MissionClearAchievementQuestCompleteReward>();
				if (questCompleteInfo != null && questCompleteInfo.extensionPanels != null) {
					targets = new List<UIPanel>(questCompleteInfo.extensionPanels);
				}
			
			} else if (_currentType == AchievementType.DungeonCompleteAchievement) {
				MissionClearAchievementDungeonCompleteReward dungeonCompleteInfo = _currentContains.GetComponent<MissionClearAchievementDungeonCompleteReward>();
				if (dungeonCompleteInfo != null && dungeonCompleteInfo.extensionPanels != null) {
					targets = new List<UIPanel>(dungeonCompleteInfo.extensionPanels);
				}
			}
		}
		// The tap prompt has its own panel, so it fades with the rest.
		if (tapToNext != null) {
			UIPanel uiPanel = tapToNext.GetComponent<UIPanel>();
			if (uiPanel != null) {
				if (targets == null) {
					targets = new List<UIPanel>();
				}
				targets.Add(uiPanel);
			}
		}
		
		
		// One completion is counted for the info panel fade, plus one per extra panel. This must
		// equal the number of fades given the callback below, or the completion runs at the wrong
		// time; for example, two extension panels plus the tap prompt give 4.
		int targetsCount = 1;
		if (targets != null) {
			targetsCount += targets.Count;
		}
		TweenCallback callback = CallbackUtils.CompleteCountDelegate(() => {
			complete();
			Disappear();
		}, targetsCount);
		
		if (targets != null) {
			_extensionTweener = new List<Tweener>(targets.Count);
			foreach (UIPanel panel in targets) {
				_extensionTweener.Add(Fade(panel, 0.0f, 0.7f, callback));
			}
		}
		
		HOTweenUtils.Kill(ref _tweener);
		_tweener = Fade(InfoPanel, 0.0f, 0.7f, callback);
	}
	
	/// <summary>
	/// Fills the queue and icon grid from the dungeon and quest master data. An achievement is
	/// queued only when grant contains its id, while achievements only tells whether it is already
	/// held.
	/// </summary>
	public void UpdateAchievement(uint dungeonId, uint questId, SG2.UserAchievementDataMap achievements, SG2.UserAchievementGrantDataMap grant)
	{
		SG2.MasterDungeonData dungeon = MissionUtils.GetMasterDungeonData(dungeonId);
		SG2.MasterQuestData quest = MissionUtils.GetMasterQuestData(dungeon, questId);
		
		// Both collections are rebuilt on each call. Entries are queued as conditions in master
		// order, then quest complete, then dungeon complete; the dungeon entry comes last because
		// Next destroys all icons when it handles it.
		_clearedAchievements = new List<ClearedAchievementData>();
		_icons = new Dictionary<uint, GameObject>();
		
		SG2.MasterDungeonCompleteAchievementData dungeonCompleteAchievement = null;
		SG2.MasterQuestCompleteAchievementData questCompleteAchievement = null;
		List<SG2.MasterQuestConditionalAchievementData> conditionalAchievements = null;
		
		if (dungeon != null) {
			dungeonCompleteAchievement = dungeon.completeAchievement;
		}
		if (quest != null) {
			questCompleteAchievement = quest.completeAchievement;
			conditionalAchievements = quest.conditionalAchievements;
		}
		
		
		
		//クリアしているconditionalAchievements
		if (conditionalAchievements != null) {
			foreach (SG2.MasterQuestConditionalAchievementData conditional in conditionalAchievements) {
				// A null grant queues nothing.
				if (grant == null || grant.ContainsKey(conditional.achievementId) == false) {
					continue;
				}
				
				ClearedAchievementData d = new ClearedAchievementData();
				d.type = AchievementType.QuestAchievement;
				d.achievementId = conditional.achievementId;
				d.data = conditional;
				_clearedAchievements.Add(d);
			}
		}
		
		//クリアしているquestCompleteAchievement
		if (questCompleteAchievement != null && grant != null && grant.ContainsKey(questCompleteAchievement.achievementId) == true) {
			ClearedAchievementData d = new ClearedAchievementData();
			d.type = AchievementType.QuestCompleteAchievement;
			d.achievementId = questCompleteAchievement.achievementId;
			d.data = quest;
			_clearedAchievements.Add(d);
		}
		
		//クリアしているdungeonCompleteAchievement
		if (dungeonCompleteAchievement != null && grant != null && grant.ContainsKey(dungeonCompleteAchievement.achievementId) == true) {
			ClearedAchievementData d = new ClearedAchievementData();
			d.type = AchievementType.DungeonCompleteAchievement;
			d.achievementId = dungeonCompleteAchievement.achievementId;
			d.data = dungeon;
			_clearedAchievements.Add(d);
		}
		
		
		//Icon生成
		int conditionalAchievementsCount = 0;
		if (conditionalAchievements != null) {
			conditionalAchievementsCount = conditionalAchievements.Count;
		}
		// The column count is min(count, questIconMaxColumnCount); for example, 3 conditions give
		// 3 columns and 7 give 5.
		int columnCount;
		if (conditionalAchievementsCount < questIconMaxColumnCount) {
			columnCount = conditionalAchievementsCount;
		} else {
			columnCount = questIconMaxColumnCount;
		}
		if (conditionalAchievementsCount > 0 && questIconPrefab != null && iconsContainer != null) {
			for (int index = 0; index < conditionalAchievements.Count; index++) {
				SG2.MasterQuestConditionalAchievementData masterAchievement = conditionalAchievements[index];
				GameObject go = NGUIUtils.Instantiate(questIconPrefab, iconsContainer, null);
				
				// With 7 icons over 5 columns, index 6 lands in column 1, row 1, at x = 1*120 -
				// 4*120/2 = -120 and y = -120; the grid is centred horizontally and grows
				// downward.
				int columnIndex = index % columnCount;
				int rowIndex = index / columnCount;
				
				Vector3 pos = go.transform.localPosition;
				pos.x = (columnIndex * questIconWidth) - (columnCount - 1) * questIconWidth / 2;
				pos.y = (rowIndex * questIconHeight) * -1;
				go.transform.localPosition = pos;
				
				
				MissionClearAchievementQuestIcon icon = go.GetComponent<MissionClearAchievementQuestIcon>();
				if (icon != null) {
					// An icon starts lit only if it is held and not new this time; new icons start
					// unlit so that Next can light them with an effect.
					bool isCleared = false;
					bool isNew = false;
					
					if (achievements != null && achievements.ContainsKey(masterAchievement.achievementId) == true) {
						isCleared = true;
					}
					if (grant != null && grant.ContainsKey(masterAchievement.achievementId) == true) {
						isNew = grant[masterAchievement.achievementId].isNew;
					}
					
					bool cleared = isCleared && !isNew;
					icon.UpdateClearedState(cleared);
				}
				
				// Dictionary.Add throws if two conditions share an achievement id.
				_icons.Add(masterAchievement.achievementId, go);
			}
		}
		
		// The row count is the ceiling of icons over columns, capped at questIconMaxRowCount; 7
		// icons over 5 columns give 2 rows.
		int iconRowCount = 0;
		if (columnCount > 0) {
			iconRowCount = _icons.Count / columnCount;
			if (_icons.Count % columnCount != 0) {
				iconRowCount += 1;
			}
		}
		if (iconRowCount > questIconMaxRowCount) {
			iconRowCount = questIconMaxRowCount;
		}
		// The reward section's height depends on whether the quest-complete reward exists, even if
		// that achievement was not granted.
		bool isRewardEnabled = false;
		if (questCompleteAchievement != null && questCompleteAchievement.reward != null && questCompleteAchievement.reward.type != 0) {
			isRewardEnabled = true;
		}
		AdjustQuestLayout(isRewardEnabled, iconRowCount);
	}
	#endregion
	
	
	#region Types
	/// <summary>
	/// Shows the first queued entry unless nothing is queued.
	/// </summary>
	public void Show()
	{
		if (IsQuit() == false) {
			Next();
		}
	}
	
	/// <summary>
	/// True when no coroutine holds input and the queue is empty. Check this before calling Next,
	/// because Next takes the first entry without checking.
	/// </summary>
	public bool IsQuit()
	{
		return (_isWaiting == false && (_clearedAchievements == null || _clearedAchievements.Count == 0));
	}
	
	public void Next()
	{
		// Calls are ignored while a coroutine holds input.
		if (_isWaiting == true) {
			return;
		}
		
		
		//前のBunner,Containsの破棄
		if (_currentBunner != null) {
			Destroy(_currentBunner);
		}
		if (_currentContains != null) {
			Destroy(_currentContains);
		}
		
		//前のIconの点灯演出を消す
		if (_currentIcon != null) {
			_currentIcon.StopEffect();
		}

		
		//次のクリア済み情報を取得
		ClearedAchievementData clearedAchievement = _clearedAchievements[0];
		_clearedAchievements.RemoveAt(0);
		
		
		_currentType = clearedAchievement.type;
		if (clearedAchievement.type == AchievementType.QuestAchievement) {	//クエスト達成条件
			bool wait = false;
			// Only the first condition entry after Open hides the prompt and blocks input. Later
			// entries pass needsWait as false, so _isWaiting stays false and the user can advance
			// at once.
			if (_isFirst) {
				_isFirst = false;
				wait = true;
				_isWaiting = true;
				NGUIUtils.SetActiveDownwards(tapToNext, false);
			}
			StartCoroutine(_ShowAchievement(clearedAchievement, wait));
			
			// Lights the matching icon and keeps it in _currentIcon so that the following Next
			// stops its effect.
			if (_icons.ContainsKey(clearedAchievement.achievementId)) {
				GameObject go = _icons[clearedAchievement.achievementId];
				MissionClearAchievementQuestIcon icon = go.GetComponent<MissionClearAchievementQuestIcon>();
				if (icon != null) {
					icon.UpdateClearedState(true);
					icon.PlayEffect();
					
					_currentIcon = icon;
				}
			}
			
			
		} else if (clearedAchievement.type == AchievementType.QuestCompleteAchievement) {	//クエスト報酬（アイコン作成しない）
			// Blocks input until the coroutine re-enables the prompt after waitTime.
			_isWaiting = true;
			NGUIUtils.SetActiveDownwards(tapToNext, false);
			StartCoroutine(_ShowQuestCompleteBunner(clearedAchievement));
			
			//全アイコンの点灯演出
			foreach (GameObject go in _icons.Values) {
				// Every condition icon plays its effect, not only the new ones.
				MissionClearAchievementQuestIcon icon = go.GetComponent<MissionClearAchievementQuestIcon>();
				icon.PlayEffect();
			}
			
			//SE（Icon点灯がさみしいのでここで入れる）
			SoundManager.Instance.PlaySE("604", 1.0f, 1.0f, 0);
			
			
		} else if (clearedAchievement.type == AchievementType.DungeonCompleteAchievement) {	//ダンジョン報酬（最後、ここで全Iconを消す）
			//全Icon削除
			foreach (GameObject go in _icons.Values) {
				// All condition icons are destroyed here; the coroutine then places a single
				// dungeon icon in iconsContainer.
				Destroy(go);
			}
			
			_isWaiting = true;
			NGUIUtils.SetActiveDownwards(tapToNext, false);
			StartCoroutine(_ShowDungeonCompleteBunner(clearedAchievement));
			
			//SE（Icon点灯がさみしいのでここで入れる）
			SoundManager.Instance.PlaySE("604", 1.0f, 1.0f, 0);
		}
	}
	
	/// <summary>
	/// Creates the get banner only when the condition's reward has a nonzero type, then the detail
	/// row, then waits waitTime. Only when needsWait is set does it show the prompt and release
	/// input.
	/// </summary>
	protected IEnumerator _ShowAchievement(ClearedAchievementData data, bool needsWait)
	{
		// An entry without data ends at once, with no banner or row.
		if (data == null || data.data == null) {
			yield break;
		}
		SG2.MasterQuestConditionalAchievementData achievement = (SG2.MasterQuestConditionalAchievementData)data.data;
		
		//Bunner生成
		bool rewardEnabled = (achievement != null && achievement.reward != null && achievement.reward.type != 0);
		if (rewardEnabled == true && getBunnerPrefab != null && getBunnerContainer != null) {
			GameObject go = NGUIUtils.Instantiate(getBunnerPrefab, getBunnerContainer, null);
			_currentBunner = (GameObject)go;
			
			//ヘッダー部（獲得！）
			SoundManager.Instance.PlaySE("416", 0.7f, 1.0f, 0);
		}
		
		//Header部アニメーション
		SoundManager.Instance.PlaySE("1b", 0.85f, 1.0f, 0);
		SoundManager.Instance.PlaySE("501", 0.85f, 1.3f, 0);
		
		//Contains生成
		if (achievement != null && questDetailPrefab != null && getContainsContainer != null) {
			GameObject go = NGUIUtils.Instantiate(questDetailPrefab, getContainsContainer, null);
			MissionClearAchievementQuestDetail row = go.GetComponent<MissionClearAchievementQuestDetail>();
			if (row != null) {
				// Title and description stay empty when no translator matches the condition type;
				// the description is produced from the condition data.
				string title = string.Empty;
				string description = string.Empty;
				SG2.MasterQuestAchievementConditionDataUtils.Data translator = SG2.MasterQuestAchievementConditionDataUtils.GetById(achievement.condition.type);
				if (translator != null) {
					if (achievement.name != null) {
						title = (string)achievement.name;
					}
					description = translator.Translate(achievement.condition);
				}
				
				SG2.MasterRewardData reward = null;
				if (achievement != null) {
					reward = achievement.reward;
				}
				
				row.Initialize(title, description, reward, achievement.hasLimit);
			}
			_currentContains = go;
		}
		
		yield return new WaitForSeconds(waitTime);
		if (needsWait == true) {
			NGUIUtils.SetActiveDownwards(tapToNext, true);
			_isWaiting = false;
		}
	}
	
	/// <summary>
	/// Shows the complete banner, then the reward row only when the quest-complete reward type is
	/// nonzero, then re-enables the prompt after waitTime.
	/// </summary>
	protected IEnumerator _ShowQuestCompleteBunner(ClearedAchievementData data)
	{
		if (data == null || data.data == null) {
			yield break;
		}
		
		SG2.MasterQuestCompleteAchievementData questCompleteAchievement = null;
		SG2.MasterQuestData quest = (SG2.MasterQuestData)data.data;
		if (quest != null) {
			questCompleteAchievement = quest.completeAchievement;
		}
		
		//Bunner生成
		if (completeBunnerPrefab != null && completeBunnerContainer != null) {
			GameObject go = NGUIUtils.Instantiate(completeBunnerPrefab, completeBunnerContainer, null);
			_currentBunner = (GameObject)go;
		}
		
		if (quest != null && questCompleteAchievement != null && questCompleteAchievement.reward != null && questCompleteAchievement.reward.type != 0 && questRewardPrefab != null && completeContainsContainer != null) {
			GameObject go = NGUIUtils.Instantiate(questRewardPrefab, completeContainsContainer, null);
			if (go != null) {
				MissionClearAchievementQuestCompleteReward reward = go.GetComponent<MissionClearAchievementQuestCompleteReward>();
				if (reward != null) {
					reward.Initialize((string)quest.name, questCompleteAchievement.reward);
				}
			}
			_currentContains = go;
		}
		
		yield return new WaitForSeconds(waitTime);
		NGUIUtils.SetActiveDownwards(tapToNext, true);
		_isWaiting = false;
	}
	
	/// <summary>
	/// Reuses the complete banner and adds the dungeon reward row when its reward type is nonzero.
	/// It then adds a progress icon and switches to the dungeon layout, replacing the quest layout
	/// set by UpdateAchievement.
	/// </summary>
	protected IEnumerator _ShowDungeonCompleteBunner(ClearedAchievementData data)
	{
		if (data == null || data.data == null) {
			yield break;
		}
		
		SG2.MasterDungeonCompleteAchievementData dungeonCompleteAchievement = null;
		SG2.MasterDungeonData dungeon = (SG2.MasterDungeonData)data.data;
		if (dungeon != null) {
			dungeonCompleteAchievement = dungeon.completeAchievement;
		}
		
		//Bunner生成（Quest達成と同じものを使用）
		if (completeBunnerPrefab != null && completeBunnerContainer != null) {
			GameObject go = NGUIUtils.Instantiate(completeBunnerPrefab, completeBunnerContainer, null);
			_currentBunner = (GameObject)go;
		}
		
		
		
		//Reward
		if (dungeon != null && dungeonCompleteAchievement != null && dungeonCompleteAchievement.reward != null && dungeonCompleteAchievement.reward.type != 0 && dungeonRewardPrefab != null && completeContainsContainer != null) {
			GameObject go = NGUIUtils.Instantiate(dungeonRewardPrefab, completeContainsContainer, null);
			if (go != null) {
				MissionClearAchievementDungeonCompleteReward reward = go.GetComponent<MissionClearAchievementDungeonCompleteReward>();
				if (reward != null) {
					reward.Initialize((string)dungeon.name, dungeonCompleteAchievement.reward);
				}
			}
			_currentContains = go;
		}
		
		//Icon（収集率）生成
		if (dungeonIconPrefab != null && iconsContainer != null) {
			GameObject go = NGUIUtils.Instantiate(dungeonIconPrefab, iconsContainer, null);
			if (go != null) {
				MissionClearAchievementDungeonIcon icon = go.GetComponent<MissionClearAchievementDungeonIcon>();
				if (icon != null) {
					// Both counts stay 0 when dungeon is null.
					uint masterCount = 0;
					uint clearedCount = 0;
					if (dungeon != null) {
						MissionUtils.GetDungeonAchievementProgress(dungeon, out masterCount, out clearedCount);
					}
					icon.UpdateCount(masterCount, clearedCount);
				}
			}
		}
		
		
		bool rewardEnabled = false;
		if (dungeonCompleteAchievement != null && dungeonCompleteAchievement.reward != null && dungeonCompleteAchievement.reward.type != 0) {
			rewardEnabled = true;
		}
		// Runs after the icon swap so that the stack fits the single 50-unit icon row instead of
		// the quest grid.
		AdjustDungeonLayout(rewardEnabled);
		
		yield return new WaitForSeconds(waitTime);
		NGUIUtils.SetActiveDownwards(tapToNext, true);
		_isWaiting = false;
	}
	
	#endregion
	
	
	#region Layout
	
	/// <summary>
	/// Stacks sections downward from y = 0, placing each container at the centre of its block, y =
	/// -(top + height/2), and adding to the running height. The get and complete sections start at
	/// the same height, and the shorter one is centred against the taller.
	/// </summary>
	protected void AdjustQuestLayout(bool isRewardEnabled, int iconRowCount)
	{
		//達成条件（ヘッダー部）
		float getHeight = 0;
		if (indexBunnerContainer != null) {
			Vector3 position = indexBunnerContainer.localPosition;
			// With the default sizes the header centre is at -50, and the running height becomes
			// 116.
			position.y = (getHeight + indexBunnerHeight / 2) * -1;
			indexBunnerContainer.localPosition = position;
		}
		getHeight += indexBunnerHeight + padding;
		
		//達成条件（達成条件部分）
		float getMainHeight = 0;
		// Positions inside the get section are measured from its own top: the banner centre is at
		// -70, the detail centre at -(156 + 65) = -221, and the section height is 286.
		if (getBunnerContainer != null) {
			Vector3 position = getBunnerContainer.localPosition;
			position.y = (getMainHeight + getBunnerHeight / 2) * -1;
			getBunnerContainer.localPosition = position;
		}
		getMainHeight += getBunnerHeight + padding;
		if (getContainsContainer != null) {
			Vector3 position = getContainsContainer.localPosition;
			position.y = (getMainHeight + questDetailHeight / 2) * -1;
			getContainsContainer.localPosition = position;
		}
		getMainHeight += questDetailHeight;
		
		//報酬部分
		float completeHeight = 0;
		// With a reward the section is banner, padding and reward, 72 + 16 + 240 = 328; without
		// one it is only the 72-unit banner.
		if (isRewardEnabled == true) {
			if (completeBunnerContainer != null) {
				Vector3 position = completeBunnerContainer.localPosition;
				position.y = (completeHeight + completeBunnerHeight / 2) * -1;
				completeBunnerContainer.localPosition = position;
			}
			completeHeight += completeBunnerHeight + padding;
			if (completeContainsContainer != null) {
				Vector3 position = completeContainsContainer.localPosition;
				position.y = (completeHeight + questRewardHeight / 2) * -1;
				completeContainsContainer.localPosition = position;
			}
			completeHeight += questRewardHeight;
			
		} else {
			if (completeBunnerContainer != null) {
				Vector3 position = completeBunnerContainer.localPosition;
				position.y = (completeHeight + completeBunnerHeight / 2) * -1;
				completeBunnerContainer.localPosition = position;
			}
			completeHeight += completeBunnerHeight;
		}
		
		
		//高さをそろえる
		if (getMainHeight >= completeHeight) {
			if (getContainer != null) {
				Vector3 position = getContainer.localPosition;
				position.y = getHeight * -1;
				getContainer.localPosition = position;
			}
			if (completeContainer != null) {
				Vector3 position = completeContainer.localPosition;
				position.y = (getHeight + (getMainHeight - completeHeight) / 2) * -1;
				completeContainer.localPosition = position;
			}
			getHeight += getMainHeight;
			
		} else {
			if (getContainer != null) {
				Vector3 position = getContainer.localPosition;
				position.y = (getHeight + (completeHeight - getMainHeight) / 2) * -1;
				getContainer.localPosition = position;
			}
			if (completeContainer != null) {
				Vector3 position = completeContainer.localPosition;
				position.y = getHeight * -1;
				completeContainer.localPosition = position;
			}
			getHeight += completeHeight;
		}
		
		getHeight += padding;
		
		
		//アイコン部分
		if (iconsContainer != null) {
			// iconsContainer sits at the centre of the first icon row; for example it is placed at
			// -(460 + 60) = -520, then 2 rows add 240.
			Vector3 position = iconsContainer.localPosition;
			position.y = (getHeight + questIconHeight / 2) * -1;
			iconsContainer.localPosition = position;
		}
		getHeight += questIconHeight * iconRowCount;
		
		//コンテナ下部を表示位置に合わせる
		if (containsContainer != null) {
			// Shifts the stack up by half its total height to centre it; a total of 700 gives y =
			// 350.
			Vector3 position = containsContainer.localPosition;
			position.y = getHeight / 2;
			containsContainer.localPosition = position;
		}
	}
	
	//ダンジョン完了時のみのパターン
	protected void AdjustDungeonLayout(bool isRewardEnabled)
	{
		//達成条件（ヘッダー部）
		float getHeight = 0;
		// This follows the same stacking as the quest layout but without the get section. Worked
		// with a reward: completeContainer at -116, icons at -(460 + 25) = -485, total 510,
		// containsContainer at 255.
		if (indexBunnerContainer != null) {
			Vector3 position = indexBunnerContainer.localPosition;
			position.y = (getHeight + indexBunnerHeight / 2) * -1;
			indexBunnerContainer.localPosition = position;
		}
		getHeight += indexBunnerHeight + padding;
		
		//ダンジョン完了部分
		float completeHeight = 0;
		if (isRewardEnabled == true) {
			if (completeBunnerContainer != null) {
				Vector3 position = completeBunnerContainer.localPosition;
				position.y = (completeHeight + completeBunnerHeight / 2) * -1;
				completeBunnerContainer.localPosition = position;
			}
			completeHeight += completeBunnerHeight + padding;
			if (completeContainsContainer != null) {
				Vector3 position = completeContainsContainer.localPosition;
				position.y = (completeHeight + dungeonRewardHeight / 2) * -1;
				completeContainsContainer.localPosition = position;
			}
			completeHeight += dungeonRewardHeight;
			
		} else {
			if (completeBunnerContainer != null) {
				Vector3 position = completeBunnerContainer.localPosition;
				position.y = (completeHeight + completeBunnerHeight / 2) * -1;
				completeBunnerContainer.localPosition = position;
			}
			completeHeight += completeBunnerHeight;
		}
		// The complete section sits directly under the header, with no side-by-side balancing.
		if (completeContainer != null) {
			Vector3 position = completeContainer.localPosition;
			position.y = getHeight * -1;
			completeContainer.localPosition = position;
		}
		getHeight += completeHeight + padding;
		
		
		//アイコン部分
		if (iconsContainer != null) {
			Vector3 position = iconsContainer.localPosition;
			position.y = (getHeight + dungeonIconHeight / 2) * -1;
			iconsContainer.localPosition = position;
		}
		getHeight += dungeonIconHeight;
		
		//コンテナ下部を表示位置に合わせる
		if (containsContainer != null) {
			Vector3 position = containsContainer.localPosition;
			position.y = getHeight / 2;
			containsContainer.localPosition = position;
		}
	}
	#endregion
}
