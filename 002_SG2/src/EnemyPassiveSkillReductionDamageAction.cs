/*
 * Shows a barrier particle on every third non-critical hit when the enemy's combined buff reduces
 * damage from the incoming weapon type. The weapon type picks which reduction field is tested, and
 * each path, including a missing effect, ends by calling complete once.
 */
using UnityEngine;
using Holoville.HOTween.Core;
using TweenCallback = Holoville.HOTween.Core.TweenDelegate.TweenCallback;

public class EnemyPassiveSkillReductionDamageAction : AbstractEnemyPassiveSkillAction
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
		// クリティカルのときは、なし
		if (dmgInfo.isCritical)
		{
			complete();
			return;
		}

		SkillBuffData skillBuff = enemy.EnemySkillBuff.GetCombineSkillBuff();
		bool playEffectFlag = false;
		// A weapon type outside 1 to 4 leaves the flag false, so no effect is shown.
		switch ((int)dmgInfo.attackWeaponType)
		{
		case 1: // GUN
			playEffectFlag = skillBuff.damageReductionGun > 0;
			break;
		case 3: // SWORD
			playEffectFlag = skillBuff.damageReductionSword > 0;
			break;
		case 2: // BIT
			playEffectFlag = skillBuff.damageReductionBit > 0;
			break;
		case 4: // SHIELD
			playEffectFlag = skillBuff.damageReductionShield > 0;
			break;
		}

		// A reduction field of 0 means no buff for that weapon, so nothing is drawn.
		if (!playEffectFlag)
		{
			complete();
			return;
		}

		// バリアエフェクトを作る
		EnemiesController enemies = battle.Enemies;

		string barrierEffect = GetBarrierEffect(enemy, 3, enemies);
		if (string.IsNullOrEmpty(barrierEffect))
		{
			Dbg.Error("EnemyPassiveSkillReductionDamage#OnDamageProcess empty effect " + enemy.Proxy.enemyId);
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
	/// Same lookup as the invincible action: the enemy's own effects first, then the shared
	/// setting, indexed by size with index 0 as fallback.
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
