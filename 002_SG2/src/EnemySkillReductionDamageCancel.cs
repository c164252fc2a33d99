/*
 * Cancels damage reduction on target enemies for the weapon types named by the digits of
 * EffectValue3, by multiplying the matching reduction field of every buff entry by zero.
 */
using UnityEngine;
using System.Collections.Generic;
using SG2;
using Holoville.HOTween.Core;
using JsonFx.Json;
using TweenCallback = Holoville.HOTween.Core.TweenDelegate.TweenCallback;

public class EnemySkillReductionDamageCancel : AbstractEnemySkill
{
	protected override void ExecuteProcess(BattleTurnAlliesPlan.PlanEnemyInfomation ePlan, EnemyController enemy, BattleController battle, TweenCallback complete)
	{
		EnemyController[] targets = null;
		if (!TryGetEnemyTarget(enemy, battle.Enemies, ref targets))
		{
			complete();
			FinishExecute();
			return;
		}

		float gunRate = 1.0f;
		float bitRate = 1.0f;
		float swordRate = 1.0f;
		float shieldRate = 1.0f;
		// Each decimal digit clears one weapon: 31 zeroes gun and sword; digits other than 1 to 4
		// change nothing, and 0 leaves every rate at 1.
		for (uint weaponType = (uint)EffectValue3; weaponType > 0; weaponType /= 10)
		{
			switch (weaponType % 10)
			{
			case 1: // GUN
				gunRate = 0;
				break;
			case 2: // BIT
				bitRate = 0;
				break;
			case 3: // SWORD
				swordRate = 0;
				break;
			case 4: // SHIELD
				shieldRate = 0;
				break;
			}
		}

		// Cancel Buff
		foreach (EnemyController target in targets)
		{
			Dictionary<uint, List<UserQuestSkillBuffData>>.ValueCollection buffs = target.EnemySkillBuff.GetValues();
			if (buffs != null)
			{
				foreach (List<UserQuestSkillBuffData> buff in buffs)
				{
					if (buff == null)
					{
						continue;
					}
					foreach (UserQuestSkillBuffData data in buff)
					{
						// Fields for weapons not named are multiplied by 1 and stay as they were.
						data.damageReductionGun *= gunRate;
						data.damageReductionBit *= bitRate;
						data.damageReductionSword *= swordRate;
						data.damageReductionShield *= shieldRate;
					}
				}
			}

			// #8382
			target.UpdateStateUI();
		}

		SoundManager.Instance.PlaySE( "572", 1.0f, 1.0f, 0 );

		complete();
		FinishExecute();
	}
}
