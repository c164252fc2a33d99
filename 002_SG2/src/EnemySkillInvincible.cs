/*
 * Gives each target enemy an invincible buff in two phases: CreatePlan stores the chosen targets'
 * names as JSON, and ExecuteProcess reads them back, finds each unit by name and adds the buff. A
 * null or disabled plan finishes at once.
 */
using UnityEngine;
using SG2;
using Holoville.HOTween.Core;
using JsonFx.Json;
using TweenCallback = Holoville.HOTween.Core.TweenDelegate.TweenCallback;

public class EnemySkillInvincible : AbstractEnemySkill
{
	public override string CreatePlan(EnemyController enemy, BattleController battle, BattleTurnAlliesPlan.PlanEnemyInfomation eInfo)
	{
		PlanData planData = new PlanData();
		string result = string.Empty;

		EnemyController[] targets = null;
		if (!TryGetEnemyTarget(enemy, battle.Enemies, ref targets))
		{
			planData.enable = false;
		}
		else
		{
			planData.enable = true;
			planData.enemy = new string[targets.Length];
			for (int i = 0; i < targets.Length; i++)
			{
				EnemyController target = targets[i];
				planData.enemy[i] = target.name;
			}
		}

		result = JsonWriter.Serialize(planData);
		return result;
	}

	protected override void ExecuteProcess(BattleTurnAlliesPlan.PlanEnemyInfomation ePlan, EnemyController enemy, BattleController battle, TweenCallback complete)
	{
		if (ePlan == null)
		{
			complete();
			FinishExecute();
			return;
		}

		PlanData planData = JsonReader.Deserialize<PlanData>(ePlan.skillEffectJson);
		if (!planData.enable)
		{
			complete();
			FinishExecute();
			return;
		}

		for (int i = 0; i < planData.enemy.Length; i++)
		{
			EnemyController target = battle.Enemies.FindUnit(planData.enemy[i]);
			uint weaponType = (uint)EffectValue3;
			// EffectValue4 of 0 or less becomes -1; a positive count is raised by one for
			// non-passive, non-preemptive conditions, e.g. 2 becomes 3.
			int validCount = EffectValue4 > 0 ? EffectValue4 : -1;
			// バフスキルは基本ターン終了で数を減らすため、自分発動以外はここで +1 したものではないと意図した効果と異なるものになる
			if (validCount > 0 && !_condition.IsPassive() && !_condition.IsPreemptive())
			{
				validCount++;
			}
			// The count goes in as the buff's turnLeft; CreateInvincibleBuff does not use
			// weaponType.
			UserQuestSkillBuffData buff = EnemySkillUtils.CreateInvincibleBuff(SkillType, weaponType, validCount, -1);
			target.EnemySkillBuff.Add(buff);

			// #8382
			target.UpdateStateUI();
		}

		// #12924 敵の行動終了・味方の行動開始「スタイラス（シールド）」
		if (!_condition.IsPassive())
		{
			SoundManager.Instance.PlaySE("556");    // ガードアップ「取得」
		}

		complete();

		// 効果発動から少し待つ
		enemy.StartCoroutine(WaitForFinish(0.75f));
	}

	public class PlanData
	{
		public bool enable;
		public string[] enemy;
	}
}
