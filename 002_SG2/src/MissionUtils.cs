/*
 * Static helpers that look up dungeons and quests in the SG2Instance master tables and in the
 * user's dungeon participation lists, check characters against quest restrictions, build localized
 * restriction text through I18nInstance.Translate, and count achievement progress. Lookups return
 * null or zero counts when any link in the data chain is absent. Higher-level methods build on
 * lower ones: quest lookups resolve the dungeon through GetMasterDungeonData, a dungeon proxy is
 * created only once the dungeon exists in master data, and dungeon progress is the sum of quest
 * progress. The message builders join translated fragments in a fixed order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SG2;

public class MissionUtils
{
	/// <summary>
	/// Searches participation list 0 and then list 1 for the given dungeon, returning null when
	/// neither holds it.
	/// </summary>
	public static UserDungeonParticipationListProxy.DungeonParticipation
		GetDungeonParticipationFromDungeonId(uint dungeonId)
	{
		UserDungeonParticipationListProxy.DungeonParticipation result = null;
		UserDungeonParticipationListProxy mainList = new UserDungeonParticipationListProxy(0);

		// The scan of list 0 runs downward, starting at the last participation.
		int tutorialIndex = mainList.Participations.Count - 1;
		int limitIndex = 0;
		// Once the tutorial is cleared, entry 0 is skipped unless it is the only entry. With Count
		// 4 the loop visits 3, 2, 1; with Count 1 both bounds become 0 and only entry 0 is
		// visited.
		if (mainList.IsTutorialCleared) {
			limitIndex = Mathf.Min(tutorialIndex, 1);
		} else {
			// Before the tutorial is cleared, only entry 0 is examined.
			tutorialIndex = limitIndex = 0;
		}

		for (int i = tutorialIndex; i >= limitIndex; i--) {
			var p = mainList.Participations[i];
			if (p.proxy.DungeonId != dungeonId) {
				continue;
			}

			result = p;
			break;
		}

		// List 1 is scanned after list 0, and a match here overwrites any result from list 0, so
		// list 1 takes precedence.
		UserDungeonParticipationListProxy extraList = new UserDungeonParticipationListProxy(1);
		foreach (var p in extraList.Participations) {
			if (p.proxy.DungeonId != dungeonId) {
				continue;
			}

			result = p;
			break;
		}

		return result;
	}

	/// <summary>
	/// Runs the full lookup, so both participation lists are built on every call.
	/// </summary>
	public static bool ExistsDungeonParticipationFromDungeonId(uint dungeonId)
	{
		return GetDungeonParticipationFromDungeonId (dungeonId) != null;
	}

	public static MasterDungeonData GetMasterDungeonData(uint dungeonId)
	{
		MasterDungeonData result = null;

		// Each level is null-checked, so an unloaded master or an unknown id yields null instead
		// of throwing.
		if (SG2Instance.Master != null &&
			SG2Instance.Master.Data != null &&
			SG2Instance.Master.Data.dungeons != null &&
			SG2Instance.Master.Data.dungeons.ContainsKey(dungeonId)) {
			result = SG2Instance.Master.Data.dungeons[dungeonId];
		}

		return result;
	}

	/// <summary>
	/// Resolves the dungeon by id first; the overload below takes already-fetched dungeon data and
	/// skips that lookup.
	/// </summary>
	public static MasterQuestData GetMasterQuestData(uint dungeonId, uint questId)
	{
		MasterQuestData result = null;

		MasterDungeonData dungeon = GetMasterDungeonData (dungeonId);
		if (dungeon != null &&
			dungeon.quests != null &&
			dungeon.quests.ContainsKey (questId)) {
			result = dungeon.quests [questId];
		}

		return result;
	}

	public static MasterQuestData GetMasterQuestData(MasterDungeonData dungeon, uint questId)
	{
		MasterQuestData result = null;

		if (dungeon != null &&
			dungeon.quests != null &&
			dungeon.quests.ContainsKey (questId)) {
			result = dungeon.quests [questId];
		}

		return result;
	}

	/// <summary>
	/// A proxy is created only when master data contains the dungeon; the proxy itself is given
	/// just the id.
	/// </summary>
	public static MasterDungeonProxy GetMasterDungeonProxy(uint dungeonId)
	{
		MasterDungeonProxy result = null;

		MasterDungeonData data = GetMasterDungeonData(dungeonId);
		if (data != null) {
			result = new MasterDungeonProxy(dungeonId);
		}

		return result;
	}

	/// <summary>
	/// True only when questId is the quest with the highest number in the dungeon; a missing
	/// dungeon or an empty quest map gives false.
	/// </summary>
	public static bool IsLastQuestOfDungeon(uint dungeonId, uint questId)
	{
		bool result = false;

		MasterDungeonProxy dungeon = GetMasterDungeonProxy(dungeonId);
		if (dungeon != null && dungeon.quests != null) {
			// uint.MaxValue marks that no quest has been picked yet, so the first key is always
			// taken.
			uint lastQuestId = uint.MaxValue;
			foreach (uint qid in dungeon.quests.Keys) {
				// A quest replaces the current pick only with a strictly higher number, so on a
				// tie the first key seen stays. For numbers {a:1, b:3, c:2} the result is b.
				if (lastQuestId != uint.MaxValue &&
					dungeon.quests[qid].number <= dungeon.quests[lastQuestId].number) {
					continue;
				}
				lastQuestId = qid;
			}
			if (lastQuestId != uint.MaxValue && questId == lastQuestId) {
				result = true;
			}
		}

		return result;
	}

	#region restriction

	/// <summary>
	/// Returns true when either argument is null. Otherwise the proxy must hold a character whose
	/// rarity and weapon type are both accepted by the restriction.
	/// </summary>
	public static bool UserCharacterRestriction(UserCharacterProxy proxy, IMasterQuestRestrictionData rest)
	{
		if (rest == null || proxy == null) {
			return true;
		}

		if (proxy!=null && (!proxy.HasCharacter)) {
			return false;
		}

		uint rarity = proxy.rarityLevel;
		if (!rest.RestrictByCharacterRarity (rarity)) {
			return false;
		}

		int weaponType = proxy.WeaponTypeNumber;
		if (!rest.RestrictByCharacterWeaponType((uint)weaponType)) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Builds the quest selection text from rank, rarity, weapon and helper sections, appended in
	/// that order with no separator added in code.
	/// </summary>
	public static string BuildQuestRestrictionMessage(MasterQuestRestrictionData rest)
	{
		if (rest == null) {
			return string.Empty;
		}

		string result = string.Empty;

		// Zero means no bound. With max 0 the "more" key gets min, with min 0 the "less" key gets
		// max, and equal bounds use "only". For min 3 and max 0 the "more" text gets 3. When both
		// are 0 the section is left out.
		if (rest.minUserRank != 0 || rest.maxUserRank != 0) {
			string rankStr = string.Empty;
			uint min = rest.minUserRank;
			uint max = rest.maxUserRank;
			if (max == 0) {
				rankStr += I18nInstance.Translate("menu.quest_selection.restriction.rank.more", min);
			} else if (min == 0) {
				rankStr += I18nInstance.Translate("menu.quest_selection.restriction.rank.less", max);
			} else if (min == max) {
				rankStr += I18nInstance.Translate("menu.quest_selection.restriction.rank.only", min);
			} else {
				rankStr += I18nInstance.Translate("menu.quest_selection.restriction.rank.range", min, max);
			}
			result += rankStr;
		}

		if (rest.minCharacterRarity != 0 || rest.maxCharacterRarity != 0) {
			string rarityStr = string.Empty;
			uint min = rest.minCharacterRarity;
			uint max = rest.maxCharacterRarity;
			if (max == 0) {
				rarityStr += I18nInstance.Translate("menu.quest_selection.restriction.rarity.more", min);
			} else if (min == 0) {
				rarityStr += I18nInstance.Translate("menu.quest_selection.restriction.rarity.less", max);
			} else if (min == max) {
				rarityStr += I18nInstance.Translate("menu.quest_selection.restriction.rarity.only", min);
			} else {
				rarityStr += I18nInstance.Translate("menu.quest_selection.restriction.rarity.range", min, max);
			}
			result += rarityStr;
		}

		//all allow じゃなかったら
		if ((rest.allowGunCharacter == false) ||
		    (rest.allowBitCharacter == false) ||
		    (rest.allowSwordCharacter == false) ||
		    (rest.allowShieldCharacter == false)) {
			string weaponTypeStr = string.Empty;
			// The flags and resourceStr must stay in the same order, because entry i of one pairs
			// with entry i of the other.
			bool[] flgStr = {
				rest.allowGunCharacter,
				rest.allowBitCharacter,
				rest.allowSwordCharacter,
				rest.allowShieldCharacter
			};
			string[] resourceStr = {
				"menu.quest_selection.restriction.weapon.gun",
				"menu.quest_selection.restriction.weapon.bit",
				"menu.quest_selection.restriction.weapon.sword",
				"menu.quest_selection.restriction.weapon.shield"
			};
			for (int i = 0; i < flgStr.Length; i++) {
				// Only the weapon types that are still allowed are listed inside the "weapon.only"
				// text.
				if (flgStr [i]) {
					weaponTypeStr += I18nInstance.Translate (resourceStr [i]);
				}
			}
			result += I18nInstance.Translate ("menu.quest_selection.restriction.weapon.only", weaponTypeStr);
		}

		if (!rest.allowHelper) {
			result += I18nInstance.Translate ("menu.quest_selection.restriction.helper");
		}

		return result;
	}

	/// <summary>
	/// Lists which restriction kinds a dungeon has and wraps the joined list in the "restrict"
	/// text, or returns empty when it has none.
	/// </summary>
	public static string BuildDungeonRestrictionMessage(MasterDungeonProxy.RestrictionData restriction)
	{
		if (restriction == null) {
			return string.Empty;
		}

		string result = string.Empty;

		if (restriction.restrictUserRank) {
			// The bundler returns only the new fragment, so += appends it. The current result
			// decides whether the "new" key or the "separator" key is used.
			result += DungeonMessageBundler (result, "menu.dungeon_selection.restriction.rank");
		}

		if (restriction.restrictCharacterRarity) {
			result += DungeonMessageBundler (result, "menu.dungeon_selection.restriction.rarity");
		}

		if (restriction.restrictWeaponType) {
			result += DungeonMessageBundler (result, "menu.dungeon_selection.restriction.weapon");
		}

		if (restriction.restrictHelper) {
			result += DungeonMessageBundler (result, "menu.dungeon_selection.restriction.helper");
		}

		if (!string.IsNullOrEmpty (result)) {
			result = I18nInstance.Translate ("menu.dungeon_selection.restriction.restrict", result);
		}

		return result;
	}
	
	/// <summary>
	/// Returns null when there is no restriction or every non-null character passes. Otherwise it
	/// describes the rarity and/or weapon rules that at least one character breaks. charaList
	/// itself is iterated without a null check.
	/// </summary>
	public static string BuildQuestConfirmRestrictionMessage(List<UserCharacterProxy> charaList, IMasterQuestRestrictionData rest)
	{
		if (rest == null) {
			return null;
		}

		bool rarityRestResult = true;
		bool weaponRestResult = true;

		foreach (var chara in charaList) {
			if (chara == null) {
				continue;
			}
			
			if (!rest.RestrictByCharacterRarity (chara.rarityLevel)) {
				rarityRestResult = false;
			}
			
			if (!rest.RestrictByCharacterWeaponType ((uint)chara.WeaponTypeNumber)) {
				weaponRestResult = false;
			}
		}

		if (rarityRestResult && weaponRestResult) {
			return null;
		}

		string resultStr = string.Empty;

		if (!rarityRestResult) {
			string rarityStr = string.Empty;
			uint min = rest.minCharacterRarity;
			uint max = rest.maxCharacterRarity;
			// Equality is tested before the zero-bound cases here, the reverse of the order in
			// BuildQuestRestrictionMessage.
			if (min==max) {
				rarityStr = I18nInstance.Translate("menu.quest_confirmation.restriction.rarity.only", min);
			} else if (max==0) {
				rarityStr = I18nInstance.Translate("menu.quest_confirmation.restriction.rarity.more", min);
			} else if (min==0) {
				rarityStr = I18nInstance.Translate("menu.quest_confirmation.restriction.rarity.less", max);
			} else {
				rarityStr = I18nInstance.Translate("menu.quest_confirmation.restriction.rarity.range", min, max);
			}
			
			if (!string.IsNullOrEmpty (rarityStr)) {
				resultStr += rarityStr;
			}
		}
		
		if (!weaponRestResult) {
			bool[] restArray = {
				rest.allowGunCharacter,
				rest.allowBitCharacter,
				rest.allowSwordCharacter,
				rest.allowShieldCharacter
			};
			string[] msgKeyArray = {
				"menu.quest_confirmation.restriction.weapon.gun",
				"menu.quest_confirmation.restriction.weapon.bit",
				"menu.quest_confirmation.restriction.weapon.sword",
				"menu.quest_confirmation.restriction.weapon.shield"
			};

			string weaponRestStr = string.Empty;
			// The first allowed weapon is wrapped with the "new" key and each later one with
			// "separator", the same pattern DungeonMessageBundler uses.
			for (int weaponIndex = 0; weaponIndex < restArray.Length; weaponIndex++) {
				if (restArray[weaponIndex]) {
					if (string.IsNullOrEmpty(weaponRestStr)) {
						weaponRestStr += I18nInstance.Translate("menu.quest_confirmation.restriction.new", I18nInstance.Translate (msgKeyArray [weaponIndex]));
					} else {
						weaponRestStr += I18nInstance.Translate("menu.quest_confirmation.restriction.separator", I18nInstance.Translate (msgKeyArray [weaponIndex]));
					}
				}
			}
			
			if (!string.IsNullOrEmpty (weaponRestStr)) {
				resultStr += I18nInstance.Translate ("menu.quest_confirmation.restriction.weapon.only", weaponRestStr);
			}
		}

		return resultStr;
	}

	/// <summary>
	/// message is used only to tell whether this is the first fragment; the return value is the
	/// fragment alone, not the joined text.
	/// </summary>
	protected static string DungeonMessageBundler(string message, string restYamlKey)
	{
		string restMsg = I18nInstance.Translate (restYamlKey);
		if (string.IsNullOrEmpty (message)) {
			return I18nInstance.Translate("menu.dungeon_selection.restriction.new", restMsg);
		}
		return I18nInstance.Translate ("menu.dungeon_selection.restriction.separator", restMsg);
	}

	#endregion // restriction

	#region Achievement Util

	/// <summary>
	/// Both counts come out as zero when the dungeon id is not in master data.
	/// </summary>
	public static void GetDungeonAchievementProgress(uint dungeonId, out uint masterCount, out uint clearedCount)
	{
		var data = GetMasterDungeonData(dungeonId);
		if (data != null) {
			GetDungeonAchievementProgress(data, out masterCount, out clearedCount);
		} else {
			masterCount = 0;
			clearedCount = 0;
		}
	}

	/// <summary>
	/// Sums the per-quest counts over every quest in the dungeon. For quests with 2/1 and 3/3, the
	/// result is masterCount 5 and clearedCount 4.
	/// </summary>
	public static void GetDungeonAchievementProgress(MasterDungeonData dungeon, out uint masterCount, out uint clearedCount)
	{
		masterCount = 0;
		clearedCount = 0;

		if (dungeon != null && dungeon.quests != null) {
			foreach (var quest in dungeon.quests.Values) {
				uint mc = 0, cc = 0;
				GetQuestAchievementProgress (quest, out mc, out cc);
				masterCount += mc;
				clearedCount += cc;
			}
		}
	}

	public static void GetQuestAchievementProgress(uint dungeonId, uint questId, out uint masterCount, out uint clearedCount)
	{
		var data = GetMasterQuestData(dungeonId, questId);
		if (data != null) {
			GetQuestAchievementProgress(data, out masterCount, out clearedCount);
		} else {
			masterCount = 0;
			clearedCount = 0;
		}
	}

	public static void GetQuestAchievementProgress(MasterDungeonData dungeon, uint questId, out uint masterCount, out uint clearedCount)
	{
		var data = GetMasterQuestData(dungeon, questId);
		if (data != null) {
			GetQuestAchievementProgress(data, out masterCount, out clearedCount);
		} else {
			masterCount = 0;
			clearedCount = 0;
		}
	}

	/// <summary>
	/// masterCount counts every conditional achievement of the quest. clearedCount counts those
	/// whose achievementId is a key in the user's achievement map. For 3 conditions with 2 owned,
	/// the result is 3 and 2.
	/// </summary>
	public static void GetQuestAchievementProgress(MasterQuestData quest, out uint masterCount, out uint clearedCount)
	{
		masterCount = 0;
		clearedCount = 0;

		UserAchievementDataMap userAchievementMap = null;
		// Without loaded user data the map stays null, so achievements are still counted toward
		// masterCount while clearedCount stays 0.
		if (SG2Instance.User != null && SG2Instance.User.Data != null) {
			userAchievementMap = SG2Instance.User.Data.achievements;
		}

		if (quest != null && quest.conditionalAchievements != null) {
			foreach (var a in quest.conditionalAchievements) {
				masterCount++;

				if (userAchievementMap == null || !userAchievementMap.ContainsKey (a.achievementId)) {
					continue;
				}

				clearedCount++;
			}
		}
	}
	#endregion // Achievement Util
}
