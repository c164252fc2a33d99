/*
 * Collects battle statistics into the user's current quest battle achievement data and forwards
 * each battle event to the quest's uncleared achievement conditions. Initialize must run first: it
 * prepares that data, builds one AchievementData per trackable achievement through the factory,
 * and hooks each condition's clear callback. Each public OnDid method updates counters or maxima
 * on _battleAchievement and then calls the matching hook on every condition whose state is not
 * cleared, so hooks see the updated values. A cleared condition queues a notification, and each
 * shown notification raises the quest menu bar's achievement count.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleAchievementController : MonoBehaviourBase
{
	public GameObject notification;
	
	public GameObject questMenuBar;
	
	/// <summary>
	/// The object held by the quest participation's battle state, so the counts gathered here are
	/// written into that state.
	/// </summary>
	protected SG2.UserBattleAchievementData _battleAchievement;
	
	/// <summary>
	/// Holds only achievements for which the factory returned a condition; every event loop walks
	/// this list.
	/// </summary>
	protected List<AchievementData> _achievements;
	
	protected BattleEventNotificationManager _notificationManager;
	
	protected QuestMenuBarController _questMenuBarController;
	
	/// <summary>
	/// All of the quest's conditional achievements by id, including those skipped from tracking. It
	/// is used to look up the record for clear notifications.
	/// </summary>
	protected Dictionary<uint, SG2.MasterQuestConditionalAchievementData> _conditionalAchievements;
	
	protected SG2.UserAchievementDataMap _userAchievements;
	
	/// <summary>
	/// Must run before any OnDid method, because those use _achievements and _battleAchievement
	/// without null checks. Existing battle achievement data and state entries are reused, so a
	/// resumed battle keeps its counters and cleared flags.
	/// </summary>
	public void Initialize(uint dungeonId, uint questId)
	{
		this._achievements = new List<AchievementData>();
		if (this.notification != null) {
			this._notificationManager = this.notification.GetComponent<BattleEventNotificationManager>();
			if (this._notificationManager != null) {
				this._notificationManager.Initialize();
				this._notificationManager.OnDidShowNotification = new BattleEventNotificationManager.OnDidShowNotificationHandler(this.OnDidShowNotification);
			}
		}
		if (this.questMenuBar != null) {
			this._questMenuBarController = this.questMenuBar.GetComponent<QuestMenuBarController>();
		}
		if (SG2Instance.User.Data.currentQuestParticipation.battleStateData.battleAchievementData == null) {
			SG2Instance.User.Data.currentQuestParticipation.battleStateData.battleAchievementData = new SG2.UserBattleAchievementData();
		}
		this._battleAchievement = SG2Instance.User.Data.currentQuestParticipation.battleStateData.battleAchievementData;
		if (this._battleAchievement.conditionState == null) {
			this._battleAchievement.conditionState = new SG2.UserBattleAchievementConditionStateDataMap();
		}
		List<SG2.MasterQuestConditionalAchievementData> list = null;
		SG2.MasterQuestData masterQuestData = MissionUtils.GetMasterQuestData(dungeonId, questId);
		if (masterQuestData != null) {
			list = masterQuestData.conditionalAchievements;
		}
		if (SG2Instance.User != null && SG2Instance.User.Data != null) {
			this._userAchievements = SG2Instance.User.Data.achievements;
		}
		if (list != null) {
			foreach (SG2.MasterQuestConditionalAchievementData current in list) {
				// An achievement is skipped only when the user already holds it and its record has
				// hasLimit set. Otherwise it is tracked, even if already earned.
				if (!(this._userAchievements != null && this._userAchievements.ContainsKey(current.achievementId) && current.hasLimit)) {
					// The state entry must exist before CreateAchievementData runs, because that
					// method reads it with the indexer and would throw KeyNotFoundException
					// otherwise.
					this.CreateAchievementConditionStateData(this._battleAchievement, current.achievementId);
					AchievementData achievementData = this.CreateAchievementData(this._battleAchievement, current);
					if (achievementData != null && achievementData.condition != null) {
						achievementData.condition.OnDidClearCondition = new AbstractBattleAchievementCondition.OnDidClearConditionHandler(this.OnDidClearCondition);
						this._achievements.Add(achievementData);
					}
				}
			}
		}
		// Dictionary.Add throws ArgumentException if the master list holds the same achievementId
		// twice.
		if (list != null) {
			this._conditionalAchievements = new Dictionary<uint, SG2.MasterQuestConditionalAchievementData>();
			foreach (SG2.MasterQuestConditionalAchievementData current2 in list) {
				this._conditionalAchievements.Add(current2.achievementId, current2);
			}
		}
	}
	
	/// <summary>
	/// Does nothing for ids missing from _conditionalAchievements, or when no notification manager
	/// was found. isNew is true when the user has no record of the achievement, and it only affects
	/// the warning log.
	/// </summary>
	protected void OnDidClearCondition(uint achievementId)
	{
		if (this._notificationManager != null && this._conditionalAchievements != null && this._conditionalAchievements.ContainsKey(achievementId)) {
			SG2.MasterQuestConditionalAchievementData masterQuestConditionalAchievementData = this._conditionalAchievements[achievementId];
			bool flag = false;
			if (this._userAchievements == null || !this._userAchievements.ContainsKey(achievementId)) {
				flag = true;
			}
			Dbg.Warning(string.Concat(new object[]
			{
				"Achievement Clear. achievementId = ",
				masterQuestConditionalAchievementData.achievementId,
				" name = ",
				(string)masterQuestConditionalAchievementData.name,
				" isNew = ",
				flag
			}), null);
			this._notificationManager.AddAchievementNotification(masterQuestConditionalAchievementData);
		}
	}
	
	/// <summary>
	/// Handler set on the notification manager in Initialize; each call adds one to the menu bar's
	/// Achievements count.
	/// </summary>
	protected void OnDidShowNotification(BattleEventNotificationManager manager)
	{
		if (this._questMenuBarController != null) {
			QuestMenuBarController questMenuBarController;
			(questMenuBarController = this._questMenuBarController).Achievements = questMenuBarController.Achievements + 1;
		}
	}
	
	/// <summary>
	/// Adds an uncleared state only when none exists, so a cleared flag already in the battle data
	/// is not reset.
	/// </summary>
	protected void CreateAchievementConditionStateData(SG2.UserBattleAchievementData battleAchievementData, uint achievementId)
	{
		if (!battleAchievementData.conditionState.ContainsKey(achievementId)) {
			SG2.UserBattleAchievementConditionStateData userBattleAchievementConditionStateData = new SG2.UserBattleAchievementConditionStateData();
			userBattleAchievementConditionStateData.isCleared = false;
			battleAchievementData.conditionState.Add(achievementId, userBattleAchievementConditionStateData);
		}
	}
	
	/// <summary>
	/// Returns null when the factory gives no condition for the record's type, and the caller then
	/// leaves the achievement untracked.
	/// </summary>
	protected AchievementData CreateAchievementData(SG2.UserBattleAchievementData battleAchievementData, SG2.MasterQuestConditionalAchievementData achievement)
	{
		AchievementData result = null;
		AbstractBattleAchievementCondition abstractBattleAchievementCondition = BattleAchievementConditionFactory.CreateBattleAchievementCondition(achievement.achievementId, achievement.condition);
		if (abstractBattleAchievementCondition != null) {
			result = new AchievementData();
			result.achievementId = achievement.achievementId;
			result.condition = abstractBattleAchievementCondition;
			result.state = battleAchievementData.conditionState[achievement.achievementId];
		}
		return result;
	}
	
	/// <summary>
	/// Records one erase of count panels of weaponType. Example: erasing 5 panels of type 3 adds 1
	/// to eraseCount, 5 to erasePanelCount, and 1 each to connectPanelCount[5] and
	/// connectPanelCountWeaponType[3][5].
	/// </summary>
	public void OnDidErasePanel(uint weaponType, uint count, uint biggestChainCount)
	{
		this._battleAchievement.eraseCount += 1u;
		if (this._battleAchievement.eraseCountWeaponType == null) {
			this._battleAchievement.eraseCountWeaponType = this.CreateWeaponTypeDictionary();
		}
		// Weapon type maps are seeded with keys 1 to 7 only. Any other weaponType still updates
		// the overall totals but no per-type entry.
		if (this._battleAchievement.eraseCountWeaponType.ContainsKey(weaponType)) {
			this._battleAchievement.eraseCountWeaponType[weaponType] += 1u;
		}
		this._battleAchievement.erasePanelCount += count;
		if (this._battleAchievement.erasePanelCountWeaponType == null) {
			this._battleAchievement.erasePanelCountWeaponType = this.CreateWeaponTypeDictionary();
		}
		if (this._battleAchievement.erasePanelCountWeaponType.ContainsKey(weaponType)) {
			this._battleAchievement.erasePanelCountWeaponType[weaponType] += count;
		}
		if (this._battleAchievement.connectPanelCount == null) {
			this._battleAchievement.connectPanelCount = new Dictionary<uint, uint>();
		}
		if (!this._battleAchievement.connectPanelCount.ContainsKey(count)) {
			this._battleAchievement.connectPanelCount.Add(count, 0u);
		}
		Dictionary<uint, uint> connectPanelCount;
		(connectPanelCount = this._battleAchievement.connectPanelCount)[count] = connectPanelCount[count] + 1u;
		if (this._battleAchievement.connectPanelCountWeaponType == null) {
			this._battleAchievement.connectPanelCountWeaponType = this.CreateWeaponTypeDictionaries();
		}
		if (this._battleAchievement.connectPanelCountWeaponType.ContainsKey(weaponType)) {
			// A null inner histogram for a known type is replaced with an empty one before
			// counting.
			if (this._battleAchievement.connectPanelCountWeaponType[weaponType] == null) {
				this._battleAchievement.connectPanelCountWeaponType[weaponType] = new Dictionary<uint, uint>();
			}
			if (!this._battleAchievement.connectPanelCountWeaponType[weaponType].ContainsKey(count)) {
				this._battleAchievement.connectPanelCountWeaponType[weaponType].Add(count, 0u);
			}
			Dictionary<uint, uint> dictionary;
			(dictionary = this._battleAchievement.connectPanelCountWeaponType[weaponType])[count] = dictionary[count] + 1u;
		}
		// Both erase hooks are called for each uncleared condition, the overload with
		// biggestChainCount first. The cleared check runs once, so a condition cleared by the
		// first call still receives the second.
		foreach (AchievementData current in this._achievements) {
			if (!current.state.isCleared) {
				current.condition.OnDidErasePanel(this._battleAchievement, current.state, biggestChainCount);
				current.condition.OnDidErasePanel(this._battleAchievement, current.state);
			}
		}
	}
	
	/// <summary>
	/// Rebuilds the field panel counts from scratch on each call, one per cell value. Every value
	/// in cells must be 1 to 7; any other value throws KeyNotFoundException, because += through the
	/// indexer does not add missing keys.
	/// </summary>
	public void OnDidChangePuzzle(List<uint> cells)
	{
		this._battleAchievement.fieldPanelCountWeaponType = this.CreateWeaponTypeDictionary();
		foreach (uint current in cells) {
			this._battleAchievement.fieldPanelCountWeaponType[current] += 1u;
		}
		foreach (AchievementData current2 in this._achievements) {
			if (!current2.state.isCleared) {
				current2.condition.OnDidChangePuzzle(this._battleAchievement, current2.state);
			}
		}
	}
	
	public void OnDidStartSuperChainMode()
	{
		this._battleAchievement.superChainCount += 1u;
		foreach (AchievementData current in this._achievements) {
			if (!current.state.isCleared) {
				current.condition.OnDidStartSuperChainMode(this._battleAchievement, current.state);
			}
		}
	}
	
	/// <summary>
	/// Recomputes the super-chain erase totals for this super chain only, discarding the previous
	/// ones. chains maps a weapon type to its chains' panel counts. For example, {2: [3, 4], 5:
	/// [6]} gives a total of 13, with 7 for type 2 and 6 for type 5.
	/// </summary>
	public void OnDidEndSuperChainMode(Dictionary<int, List<int>> chains, uint allWeaponTypeCount)
	{
		this._battleAchievement.erasePanelCountOnSuperChain = 0u;
		this._battleAchievement.erasePanelCountWeaponTypeOnSuperChain = this.CreateWeaponTypeDictionary();
		foreach (int current in chains.Keys) {
			foreach (int current2 in chains[current]) {
				this._battleAchievement.erasePanelCountOnSuperChain += (uint)current2;
				// Weapon types outside 1 to 7 add to the total only.
				if (this._battleAchievement.erasePanelCountWeaponTypeOnSuperChain.ContainsKey((uint)current)) {
					this._battleAchievement.erasePanelCountWeaponTypeOnSuperChain[(uint)current] += (uint)current2;
				}
			}
		}
		foreach (AchievementData current3 in this._achievements) {
			if (!current3.state.isCleared) {
				current3.condition.OnDidEndSuperChainMode(this._battleAchievement, current3.state, allWeaponTypeCount);
			}
		}
	}
	
	public void OnDidDisplaySuperChainTotalChain(uint totalChain)
	{
		// Keeps the largest total chain shown for any super chain, not a sum.
		if (this._battleAchievement.chainOnSuperChain < totalChain) {
			this._battleAchievement.chainOnSuperChain = totalChain;
		}
		foreach (AchievementData current in this._achievements) {
			if (!current.state.isCleared) {
				current.condition.OnDidDisplaySuperChainTotalChain(this._battleAchievement, current.state);
			}
		}
	}
	
	public void OnDidDisplaySuperChainTotalDamage(uint totalDamage)
	{
		// Likewise keeps the largest super chain damage shown.
		if (this._battleAchievement.damageOnSuperChain < totalDamage) {
			this._battleAchievement.damageOnSuperChain = totalDamage;
		}
		foreach (AchievementData current in this._achievements) {
			if (!current.state.isCleared) {
				current.condition.OnDidDisplaySuperChainTotalDamage(this._battleAchievement, current.state);
			}
		}
	}
	
	public void OnDidExecuteAllySkill()
	{
		this._battleAchievement.allySkillCount += 1u;
		foreach (AchievementData current in this._achievements) {
			if (!current.state.isCleared) {
				current.condition.OnDidExecuteAllySkill(this._battleAchievement, current.state);
			}
		}
	}
	
	public void OnDidAllyDamage(uint damage)
	{
		// allyDamage keeps the largest single ally damage while allyTotalDamage sums them all;
		// damage of 30 and then 50 gives 50 and 80.
		if (this._battleAchievement.allyDamage < damage) {
			this._battleAchievement.allyDamage = damage;
		}
		this._battleAchievement.allyTotalDamage += damage;
		foreach (AchievementData current in this._achievements) {
			if (!current.state.isCleared) {
				current.condition.OnDidAllyDamage(this._battleAchievement, current.state);
			}
		}
	}
	
	public void OnDidAllyHeal(uint heal, bool isSuperChainMode)
	{
		if (this._battleAchievement.allyHeal < heal) {
			this._battleAchievement.allyHeal = heal;
		}
		this._battleAchievement.allyTotalHeal += heal;
		// healOnSuperChain is the largest single heal received while super chain mode is active.
		// Heals outside that mode count only toward allyHeal and allyTotalHeal.
		if (isSuperChainMode && this._battleAchievement.healOnSuperChain < heal) {
			this._battleAchievement.healOnSuperChain = heal;
		}
		foreach (AchievementData current in this._achievements) {
			if (!current.state.isCleared) {
				current.condition.OnDidAllyHeal(this._battleAchievement, current.state);
			}
		}
	}
	
	public void OnDidEnemyDamage(uint damage, bool isCritical, SG2.WeaponAffinity weaponAffinity, bool isBossBattle)
	{
		if (this._battleAchievement.enemyDamage < damage) {
			this._battleAchievement.enemyDamage = damage;
		}
		if (isCritical) {
			this._battleAchievement.criticalCount += 1u;
		}
		// Affinity counts are seeded for the values 0, 1 and 2 only, so any other WeaponAffinity
		// value is not counted.
		if (this._battleAchievement.weaponAffinityCount == null) {
			this._battleAchievement.weaponAffinityCount = new Dictionary<uint, uint>();
			this._battleAchievement.weaponAffinityCount.Add(0u, 0u);
			this._battleAchievement.weaponAffinityCount.Add(1u, 0u);
			this._battleAchievement.weaponAffinityCount.Add(2u, 0u);
		}
		if (this._battleAchievement.weaponAffinityCount.ContainsKey((uint)weaponAffinity)) {
			this._battleAchievement.weaponAffinityCount[(uint)weaponAffinity] += 1u;
		}
		this._battleAchievement.enemyTotalDamage += damage;
		// Boss maxima and totals are updated only when isBossBattle is true, alongside the overall
		// ones.
		if (isBossBattle) {
			if (this._battleAchievement.bossEnemyDamage < damage) {
				this._battleAchievement.bossEnemyDamage = damage;
			}
			this._battleAchievement.bossEnemyTotalDamage += damage;
		}
		foreach (AchievementData current in this._achievements) {
			if (!current.state.isCleared) {
				current.condition.OnDidEnemyDamage(this._battleAchievement, current.state);
			}
		}
	}
	
	public void OnDidDefeatEnemy(uint enemyId, bool isCritical, bool isSkillAttack, bool isLastAttack)
	{
		if (this._battleAchievement.defeatEnemyIds == null) {
			this._battleAchievement.defeatEnemyIds = new Dictionary<uint, uint>();
		}
		if (!this._battleAchievement.defeatEnemyIds.ContainsKey(enemyId)) {
			this._battleAchievement.defeatEnemyIds.Add(enemyId, 0u);
		}
		this._battleAchievement.defeatEnemyIds[enemyId] += 1u;
		if (isCritical) {
			this._battleAchievement.enemyDefeatCriticalCount += 1u;
			// The last-attack flags are only ever set to true here. Once a finishing blow is
			// critical or a skill attack, that flag stays set for the rest of the battle.
			if (isLastAttack) {
				this._battleAchievement.lastAttackCritical = true;
			}
		}
		if (isSkillAttack) {
			this._battleAchievement.enemyDefeatSkillAttackCount += 1u;
			if (isLastAttack) {
				this._battleAchievement.lastAttackSkillAttack = true;
			}
		}
		foreach (AchievementData current in this._achievements) {
			if (!current.state.isCleared) {
				current.condition.OnDidDefeatEnemy(this._battleAchievement, current.state);
			}
		}
	}
	
	public void OnDidAlliesAttack(uint totalDamage, uint criticalCount)
	{
		// turnTotalDamage keeps the best single value passed in. turnContinuousCriticalCount is
		// the current run of calls with criticalCount above 0: critical, critical, none gives 1,
		// 2, then 0.
		if (this._battleAchievement.turnTotalDamage < totalDamage) {
			this._battleAchievement.turnTotalDamage = totalDamage;
		}
		if (criticalCount > 0u) {
			this._battleAchievement.turnContinuousCriticalCount += 1u;
		}
		else {
			this._battleAchievement.turnContinuousCriticalCount = 0u;
		}
		foreach (AchievementData current in this._achievements) {
			if (!current.state.isCleared) {
				current.condition.OnDidAlliesAttack(this._battleAchievement, current.state);
			}
		}
	}
	
	/// <summary>
	/// Advances the turn counts and adds progressRealtimeCount to the float realtimeCount.
	/// </summary>
	public void OnDidStepTurn(bool isBossBattle, float progressRealtimeCount)
	{
		this._battleAchievement.turnCount += 1u;
		if (isBossBattle) {
			this._battleAchievement.bossTurnCount += 1u;
		}
		this._battleAchievement.realtimeCount += progressRealtimeCount;
		foreach (AchievementData current in this._achievements) {
			if (!current.state.isCleared) {
				current.condition.OnDidStepTurn(this._battleAchievement, current.state);
			}
		}
	}
	
	public void OnDidClearQuest(uint remainingHitPoint, uint maxHitPoint, List<SG2.UserCharacterProxy> allyProxies)
	{
		// Remaining hit points as a percentage: 250 of 1000 gives 25. A maxHitPoint of 0 yields
		// infinity or NaN from the float division instead of throwing.
		this._battleAchievement.relativeRemainingHitPoint = 100f * ((float)remainingHitPoint / (float)maxHitPoint);
		if (allyProxies != null) {
			this._battleAchievement.partyMemberCount = (uint)allyProxies.Count;
			// Existing party maps are reused without clearing, so their counts add onto any values
			// already there, while partyMemberCount is overwritten.
			if (this._battleAchievement.partyMemberWeaponTypeCount == null) {
				this._battleAchievement.partyMemberWeaponTypeCount = this.CreateWeaponTypeDictionary();
			}
			if (this._battleAchievement.partyMemberRarityLevelCount == null) {
				this._battleAchievement.partyMemberRarityLevelCount = new Dictionary<uint, uint>();
			}
			if (this._battleAchievement.partyMemberIdCount == null) {
				this._battleAchievement.partyMemberIdCount = new Dictionary<uint, uint>();
			}
			foreach (SG2.UserCharacterProxy current in allyProxies) {
				// Weapon types outside 1 to 7 are not counted, while rarity levels and character
				// ids get entries the first time they appear.
				if (this._battleAchievement.partyMemberWeaponTypeCount.ContainsKey(current.weaponType)) {
					Dictionary<uint, uint> partyMemberWeaponTypeCount;
					(partyMemberWeaponTypeCount = this._battleAchievement.partyMemberWeaponTypeCount)[current.weaponType] = partyMemberWeaponTypeCount[current.weaponType] + 1u;
				}
				if (!this._battleAchievement.partyMemberRarityLevelCount.ContainsKey(current.rarityLevel)) {
					this._battleAchievement.partyMemberRarityLevelCount.Add(current.rarityLevel, 0u);
				}
				Dictionary<uint, uint> partyMemberRarityLevelCount;
				(partyMemberRarityLevelCount = this._battleAchievement.partyMemberRarityLevelCount)[current.rarityLevel] = partyMemberRarityLevelCount[current.rarityLevel] + 1u;
				if (!this._battleAchievement.partyMemberIdCount.ContainsKey(current.characterId)) {
					this._battleAchievement.partyMemberIdCount.Add(current.characterId, 0u);
				}
				Dictionary<uint, uint> partyMemberIdCount;
				(partyMemberIdCount = this._battleAchievement.partyMemberIdCount)[current.characterId] = partyMemberIdCount[current.characterId] + 1u;
			}
		}
		foreach (AchievementData current2 in this._achievements) {
			if (!current2.state.isCleared) {
				current2.condition.OnDidClearQuest(this._battleAchievement, current2.state);
			}
		}
	}
	
	/// <summary>
	/// The fixed key set 1 to 7 acts as a filter: callers check ContainsKey before incrementing, so
	/// other types are dropped.
	/// </summary>
	protected Dictionary<uint, uint> CreateWeaponTypeDictionary()
	{
		Dictionary<uint, uint> dictionary = new Dictionary<uint, uint>();
		uint num = 1u;
		while (num <= 7u) {
			dictionary.Add(num, 0u);
			num += 1u;
		}
		return dictionary;
	}
	
	/// <summary>
	/// Same key set, with an empty histogram for each type, used for connectPanelCountWeaponType.
	/// </summary>
	protected Dictionary<uint, Dictionary<uint, uint>> CreateWeaponTypeDictionaries()
	{
		Dictionary<uint, Dictionary<uint, uint>> dictionary = new Dictionary<uint, Dictionary<uint, uint>>();
		uint num = 1u;
		while (num <= 7u) {
			dictionary.Add(num, new Dictionary<uint, uint>());
			num += 1u;
		}
		return dictionary;
	}
	
	/// <summary>
	/// Pairs a tracked achievement id with its condition object and the entry from conditionState
	/// that the hooks receive and mark cleared.
	/// </summary>
	protected class AchievementData
	{
		public uint achievementId;
		
		public AbstractBattleAchievementCondition condition;
		
		public SG2.UserBattleAchievementConditionStateData state;
	}
}
