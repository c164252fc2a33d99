/*
 * Deals a fixed damage amount from EffectValue3 to the whole party unless an absolute-defense buff
 * blocks the enemy's weapon type. The damage step lives in onDamaged, which AttackDelayed receives
 * along with the wrapped complete callback; knock-back, a party-wide effect and a loss check
 * follow the damage.
 */
using UnityEngine;
using SG2;
using Holoville.HOTween.Core;
using TweenCallback = Holoville.HOTween.Core.TweenDelegate.TweenCallback;

public class EnemySkillAbsoluteDamageAttack : AbstractEnemySkill
{
	protected override void ExecuteProcess(BattleTurnAlliesPlan.PlanEnemyInfomation ePlan, EnemyController enemy, BattleController battle, TweenCallback complete)
	{

		int aditional = 2;

		// complete is wrapped with a count of 2, and the same wrapper goes to AttackDelayed and to
		// both branches of onDamaged.
		complete = CallbackUtils.CompleteCountDelegate(complete, aditional);

		TweenCallback onDamaged = () =>
		{
			var allies = battle.Allies;
			var enemies = battle.Enemies;
			uint damageWeaponType = enemy.weaponType;
			enemies.PlayDamageSound();
			// 攻撃阻止バフを確認
			if (allies.InflictAbsoluteDefense(damageWeaponType))
			{
				allies.InflictDamage(0);
				complete();
			}
			else
			{
				// Negative EffectValue3 becomes 0 before the uint cast; with EffectValue4 other
				// than 1 the amount ignores buffs, e.g. 500 stays 500.
				uint baseDmg = (uint)Mathf.Max(0, EffectValue3);
				if (EffectValue4 == 1)
				{
					// バフ・デバフによる最終キャラへのダメージを计算
					baseDmg = allies.CalculateActualDefenseDamage(baseDmg, damageWeaponType);
				}
				// 攻撃を受けたときのダメージを受ける
				allies.InflictDamage(baseDmg);
				allies.OnDamageInflicted(battle, baseDmg);

				// パーティ全体にエフェクトを発生させる
				string[] effPath = enemy.GetSkillEffects(SkillType);
				if (effPath != null && effPath.Length > 0 && !string.IsNullOrEmpty(effPath[0]))
				{
					Vector2 allyPos = SkillAlliesPlan.CalculatePositionAlliesCenter(allies);
					enemy.InstantiateSkillEffectParticle(effPath[0], allyPos);
				}

				allies.KnockBack(complete);

				// Zero-HP recovery gets a chance first; the battle is lost only when it reports no
				// effect.
				if (!allies.IsAlive)
				{
					bool zeroHitpointsEffect = allies.ZeroHitPointsRecovery(battle, null);
					if (!zeroHitpointsEffect)
					{
						battle.LoseBattle();
					}
				}
			}
			enemy.StartCoroutine(WaitForFinish(0.3f));
		};

		enemy.StartCoroutine(enemy.AttackDelayed(battle.Enemies, 0.5f, onDamaged, complete));
	}
}
