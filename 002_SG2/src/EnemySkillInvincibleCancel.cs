/*
 * Removes invincibility from each target enemy by clearing isInvincible on every buff entry in
 * every list of its buff store, then refreshes its state UI and plays a sound.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween.Core;
using JsonFx.Json;
using SG2;
using TweenCallback = Holoville.HOTween.Core.TweenDelegate.TweenCallback;

public class EnemySkillInvincibleCancel : AbstractEnemySkill
{
	protected override void ExecuteProcess(BattleTurnAlliesPlan.PlanEnemyInfomation ePlan, EnemyController enemy, BattleController battle, TweenCallback complete)
	{
		EnemyController[] targets = null;
		// With no target the skill still calls complete and FinishExecute so the turn continues.
		if (!TryGetEnemyTarget(enemy, battle.Enemies, ref targets))
		{
			complete();
			FinishExecute();
			return;
		}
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
						data.isInvincible = false;
					}
				}
			}

			// #8382
			target.UpdateStateUI();
		}

		SoundManager.Instance.PlaySE("572", 1.0f, 1.0f, 0);

		complete();
		FinishExecute();
	}
}
