/*
 * Shared helpers for enemy skills: master data lookups chained from skill to meta to condition,
 * factories for the buff records that skills add to an enemy's buff store, target selection for
 * enemies and allies from a SkillTargetData, and effect path and size lookups. The effect lookup
 * is the fallback the skill classes use when an enemy has no effect list of its own, and the size
 * type indexes into that list.
 */
using UnityEngine;
using System.Collections.Generic;
using SG2;
using Holoville.HOTween.Core;
using TweenCallback = Holoville.HOTween.Core.TweenDelegate.TweenCallback;

public static class EnemySkillUtils
{
	public static IMasterEnemySkillData GetEnemySkill(uint skillId)
	{
		return SG2Instance.Master.Data.enemySkills[skillId];
	}

	/// <summary>
	/// Returns null when the skill is missing, so GetEnemySkillCondition stops early as well.
	/// </summary>
	public static IMasterEnemySkillMetaData GetEnemySkillMeta(uint skillId)
	{
		IMasterEnemySkillData enemySkillData = GetEnemySkill(skillId);
		if (enemySkillData == null)
		{
			return null;
		}
		return SG2Instance.Master.Data.enemySkillMetas[enemySkillData.enemySkillMetaId];
	}

	public static IMasterEnemySkillConditionData GetEnemySkillCondition(uint skillId)
	{
		IMasterEnemySkillMetaData metaData = GetEnemySkillMeta(skillId);
		if (metaData == null)
		{
			return null;
		}
		return SG2Instance.Master.Data.enemySkillConditions[metaData.conditionId];
	}

	/// <summary>
	/// The percent is clamped to 0-100 and turned into a damage multiplier, e.g. 30 gives 0.7; each
	/// decimal digit of weaponType picks a field, so 12 sets bit and gun.
	/// </summary>
	public static UserQuestSkillBuffData CreateReductionDamageBuff(uint skillType, uint weaponType, float parsent, int turnLeft, int validCount)
	{
		var skillBuff = new UserQuestSkillBuffData();
		skillBuff.skillType = skillType;
		// 入力値保障
		parsent = Mathf.Clamp(parsent, 0, 100);
		// 軽減率から倍率に変換する
		float parcent = ((100.0f - parsent) / 100.0f);	//軽減率から倍率に変換する
		// ダメージ量が 0 だとバグるので対応
		if (parcent == 0)
		{
			parcent = 1e-07f;
		}
		// 指定枠分行う
		while (weaponType > 0)
		{
			switch (weaponType % 10)
			{
			case 2: // BIT
				skillBuff.damageReductionBit = parcent;
				break;
			case 1: // GUN
				skillBuff.damageReductionGun = parcent;
				break;
			case 3: // SWORD
				skillBuff.damageReductionSword = parcent;
				break;
			case 4: // SHIELD
				skillBuff.damageReductionShield = parcent;
				break;
			}
			weaponType /= 10;
		}
		skillBuff.turnLeft = turnLeft;
		skillBuff.validCount = validCount;
		return skillBuff;
	}

	/// <summary>
	/// Records the player skill type as a key; HasSkillEffectResistance looks that key up on the
	/// combined buff.
	/// </summary>
	public static UserQuestSkillBuffData CreateReductionSkillEffectBuff(uint skillType, uint playerSkillType, int validCount)
	{
		var skillBuff = new UserQuestSkillBuffData();
		skillBuff.skillType = skillType;
		skillBuff.skillEffectReduction = new UserQuestEnemySkillSkillEffectReductionDataMap();
		skillBuff.skillEffectReduction.Add(playerSkillType, playerSkillType);
		skillBuff.validCount = validCount;
		return skillBuff;
	}

	public static UserQuestSkillBuffData CreateTurnLeftUpEffectBuff(uint skillType, uint playerSkillType, int turnLeft)
	{
		var skillBuff = new UserQuestSkillBuffData();
		skillBuff.skillType = skillType;
		skillBuff.skillEffectReduction = new UserQuestEnemySkillSkillEffectReductionDataMap();
		skillBuff.skillEffectReduction.Add(playerSkillType, playerSkillType);
		skillBuff.turnLeft = turnLeft;
		skillBuff.validCount = -1;
		return skillBuff;
	}

	public static UserQuestSkillBuffData CreateInvincibleBuff(uint skillType, uint weaponType, int turnLeft, int validCount)
	{
		return new UserQuestSkillBuffData()
		{
			skillType = skillType,
			isInvincible = true,
			turnLeft = turnLeft,
			validCount = validCount,
		};
	}

	/// <summary>
	/// With no units or a disabled target setting, every unit is returned, self included. Position
	/// targets are 1-based indexes, e.g. 2 picks units[1] and is skipped with one unit; weapon
	/// targets match weaponType. Self is then added or removed by IsSelfFlag, an empty result gives
	/// null, and IsRandom cuts the list to one random entry.
	/// </summary>
	public static EnemyController[] GetEnemyTarget(EnemyController selfEnemy, EnemyController[] units, SkillTargetData targetData)
	{
		if (units == null || units.Length == 0)
		{
			return units;
		}
		if (!targetData.Enable)
		{
			return units;
		}
		var list = new List<EnemyController>(units.Length);
		foreach (var skillTarget in targetData.Targets)
		{
			if (skillTarget == 0) continue;
			if (targetData.Type == SkillTargetData.SkillTargetType.Position)
			{
				// skillTarget is never 0 here, so the clamp leaves skillTarget - 1.
				int index = Mathf.Clamp((int)skillTarget - 1, 0, (int)skillTarget);
				if (units.Length <= index) continue;
				list.Add(units[index]);
			}
			else if (targetData.Type == SkillTargetData.SkillTargetType.Weapon)
			{
				foreach (var unit in units)
				{
					if (unit.weaponType == skillTarget) list.Add(unit);
				}
			}
		}
		if (targetData.IsSelfFlag)
		{
			if (!(list.Contains(selfEnemy))) list.Add(selfEnemy);
		}
		else
		{
			list.Remove(selfEnemy);
		}
		if (list.Count == 0)
		{
			return null;
		}
		if (!targetData.IsRandom || list.Count == 1)
		{
			return list.ToArray();
		}
		int randomIndex = Random.Range(0, list.Count);
		return new EnemyController[] { list[randomIndex] };
	}

	/// <summary>
	/// Same selection as GetEnemyTarget, without the self handling.
	/// </summary>
	public static AllyController[] GetAllyTarget(AllyController[] units, SkillTargetData targetData)
	{
		if (units == null || units.Length == 0)
		{
			return units;
		}
		if (!targetData.Enable)
		{
			return units;
		}
		var list = new List<AllyController>(units.Length);
		foreach (var skillTarget in targetData.Targets)
		{
			if (skillTarget == 0) continue;
			if (targetData.Type == SkillTargetData.SkillTargetType.Position)
			{
				int index = Mathf.Clamp((int)skillTarget - 1, 0, (int)skillTarget);
				if (units.Length <= index) continue;
				list.Add(units[index]);
			}
			else if (targetData.Type == SkillTargetData.SkillTargetType.Weapon)
			{
				foreach (var unit in units)
				{
					if (unit.weaponType == skillTarget) list.Add(unit);
				}
			}
		}
		if (list.Count == 0)
		{
			return null;
		}
		if (!targetData.IsRandom || list.Count == 1)
		{
			return list.ToArray();
		}
		int randomIndex = Random.Range(0, list.Count);
		return new AllyController[] { list[randomIndex] };
	}

	public static bool HasSkillEffectResistance(SkillBuffData combineSkillBuff, uint playerSkillType)
	{
		if (combineSkillBuff == null || combineSkillBuff.skillEffectReduction == null)
		{
			return false;
		}
		return combineSkillBuff.skillEffectReduction.ContainsKey(playerSkillType);
	}

	/// <summary>
	/// Returns an empty callback for null so callers can invoke it without a check.
	/// </summary>
	public static TweenCallback CreateNullSafeCallback(TweenCallback callback)
	{
		if (callback != null)
		{
			return callback;
		}
		else
		{
			callback = () => { };
			return callback;
		}
	}

	/// <summary>
	/// 敵のスキルエフェクトを取得する
	/// </summary>
	public static string[] GetEffectFromEnemiesController(uint skillType, EnemiesController enemies)
	{
		// Resolves setting, then group, then paths, returning null at any missing link.
		var skillEffect = enemies.GetSkillEffectSetting(skillType);
		if (skillEffect == null)
		{
			return null;
		}
		var skillEffectGroup = enemies.GetSkillEffectGroup(skillEffect.effectGroupId);
		if (skillEffectGroup == null || skillEffectGroup.effectPath == null)
		{
			return null;
		}
		return skillEffectGroup.effectPath.path;
	}

	/// <summary>
	/// Uses the larger of the body's x and y scale: above 310 gives 2, above 230 gives 1, so a
	/// scale of 300 by 250 gives 1.
	/// </summary>
	public static int GetEnemySizeType(EnemyController enemy)
	{
		int enemySize = 0;
		float maxBodySize = Mathf.Max(enemy.TransformBody.localScale.x, enemy.TransformBody.localScale.y);
		if (maxBodySize > 310)
		{
			enemySize = 2; // 大サイズ
		}
		else if (maxBodySize > 230)
		{
			enemySize = 1; // 中サイズ
		}
		else
		{
			enemySize = 0; // デフォルト
		}
		return enemySize;
	}
}
