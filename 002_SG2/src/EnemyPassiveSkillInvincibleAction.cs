/*
 * Shows a barrier particle on an enemy hit while its combined skill buff is invincible, on every
 * third hit only. Each path, including a missing effect path, calls complete once so the damage
 * sequence can go on.
 */
using UnityEngine;
using Holoville.HOTween.Core;
using TweenCallback = Holoville.HOTween.Core.TweenDelegate.TweenCallback;

public class EnemyPassiveSkillInvincibleAction : AbstractEnemyPassiveSkillAction
{
	protected override void OnDamageProcess(EnemyController enemy, AllyController ally, BattleController.DamageInformation dmgInfo, BattleController battle, TweenCallback complete)
	{
		// バリアが張られているときはバリアエフェクトを出す
		// 3ヒットに一度出す
		int baseAttackCount = dmgInfo.attackCount - 1;
		if (baseAttackCount % 3 != 0)
		{
			complete();
			return;
		}

		SkillBuffData skillBuff = enemy.EnemySkillBuff.GetCombineSkillBuff();
		if (!skillBuff.isInvincible)
		{
			complete();
			return;
		}

		// バリアエフェクトを作る
		EnemiesController enemies = battle.Enemies;

		string barrierEffect = GetBarrierEffect(enemy, 7, enemies);
		if (string.IsNullOrEmpty(barrierEffect))
		{
			Dbg.Error("EnemyPassiveSkillInvincibleAction#OnDamageProcess empty effect " + enemy.Proxy.enemyId);
			complete();
			return;
		}

		var barrierPosition = enemy.BodyAimPos;
		// 座標がprefabで手動調整すると個別対応になってしまうので対応
		barrierPosition.x += 60.0f;
		enemies.InstantiateSkillEffectParticle(barrierEffect, barrierPosition);
		complete();
	}

	/// <summary>
	/// Uses the enemy's own effect list, else the shared one, indexed by size type; an index past
	/// the end falls back to entry 0.
	/// </summary>
	protected string GetBarrierEffect(EnemyController target, uint skillType, EnemiesController enemies)
	{
		string[] effPath = target.GetSkillEffects(skillType);
		if (effPath == null)
		{
			effPath = EnemySkillUtils.GetEffectFromEnemiesController(skillType, enemies);
		}
		if (effPath == null || effPath.Length == 0)
		{
			return null;
		}
		int enemySize = EnemySkillUtils.GetEnemySizeType(target);
		if (enemySize < 0 || effPath.Length <= enemySize)
		{
			return effPath[0];
		}
		return effPath[enemySize];
	}
}
