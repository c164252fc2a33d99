/*
 * Reacts when a player skill hits an enemy whose combined buffs resist that skill type. It picks a
 * barrier particle matched to the enemy's size and spawns it next to the enemy's aim point. Every
 * path calls complete exactly once, including the early exits for no resistance or no effect.
 */
using SG2;
using UnityEngine;
using Holoville.HOTween.Core;

public class EnemyPassiveSkillReductionSkillEffectAction : AbstractEnemyPassiveSkillAction
{
	public EnemyPassiveSkillReductionSkillEffectAction() { }

	protected override void OnSkillSufferProcess(EnemyController enemy, AllyController ally, BattleController.DamageInformation dmgInfo,
		BattleController battle, uint playerSkillType, TweenDelegate.TweenCallback complete)
	{
		SkillBuffData skillBuffs = enemy.EnemySkillBuff.GetCombineSkillBuff();
		if (!EnemySkillUtils.HasSkillEffectResistance(skillBuffs, playerSkillType))
		{
			complete();
			return;
		}

		EnemiesController enemies = battle.Enemies;
		string barrierEffect = GetBarrierEffect(enemy, 6u, enemies);
		if (string.IsNullOrEmpty(barrierEffect))
		{
			Dbg.Error("EnemyPassiveSkillReductionDamage#OnDamageProcess empty effect " + enemy.Proxy.enemyId);
			complete();
			return;
		}

		Vector2 pos = enemy.BodyAimPos;
		// The particle sits 60 units to the right of the body aim point.
		pos.x += 60f;
		enemies.InstantiateSkillEffectParticle(barrierEffect, pos);
		complete();
	}

	protected string GetBarrierEffect(EnemyController target, uint skillType, EnemiesController enemies)
	{
		// The enemy's own effect list is preferred. The shared list from the enemies controller is
		// used only when that list is null; an empty array is not replaced.
		string[] barrierEffects = target.GetSkillEffects(skillType);
		if (barrierEffects == null)
		{
			barrierEffects = EnemySkillUtils.GetEffectFromEnemiesController(skillType, enemies);
		}

		if ((barrierEffects == null) || (barrierEffects.Length == 0))
		{
			return null;
		}

		int type = EnemySkillUtils.GetEnemySizeType(target);
		// A size type outside the array falls back to the first entry. For example, type 3 with
		// two effects returns index 0.
		if ((type < 0) || (barrierEffects.Length <= type))
		{
			return barrierEffects[0];
		}

		return barrierEffects[type];
	}
}
