/*
 * Builds an enemy skill from its id. The skill class is chosen by the metadata's skillType. A
 * condition class is then chosen by the condition record's conditionType and initialized with the
 * same id. Finally the skill is initialized with the id, weight and condition. An unknown skill or
 * condition type logs an error and yields null, so a partly built skill is never returned.
 */
using UnityEngine;

public static class EnemySkillFactory
{
	public static IEnemySkill CreateSkill(uint skillId, uint weight)
	{
		AbstractEnemySkill enemySkill = null;

		var meta = EnemySkillUtils.GetEnemySkillMeta(skillId);
		
		switch( meta.skillType )
		{
		case 1://スキルゲージ回避枠無視
			enemySkill = new EnemySkillSkillClear();
			break;
		case 2://スキルゲージをMAXから減らす
			enemySkill = new EnemySkillSkillGaugeDecriment();
			break;
		case 3://被ダメージ軽減
			enemySkill = new EnemySkillReductionDamage();
			break;
		case 4://固定ダメージ
			enemySkill = new EnemySkillAbsoluteDamageAttack();
			break;
		case 5://回避確定枠カウントダウン
			enemySkill = new EnemySkillReductionDamageCancel();
			break;
		case 6://スキルの効果軽減
			enemySkill = new EnemySkillReductionSkillEffect();
			break;
		case 7://無敵
			enemySkill = new EnemySkillInvincible();
			break;
		case 8://無敵キャンセラー
			enemySkill = new EnemySkillInvincibleCancel();
			break;
		case 9://回復アップ
			enemySkill = new EnemySkillHeal();
			break;
		case 11:
			enemySkill = new EnemySkillMine();
			break;
		case 0:
		default:
			Dbg.Error("EnemySkillFactory#CreateSkill invalid skillType:" + meta.skillType);
			return null;
		}

		// A valid skill object is still discarded when its condition type is unknown; skillType 4
		// with conditionType 0 returns null.
		var condition = CreateCondition(skillId);
		if( condition == null )
		{
			return null;
		}

		// Initialize must get a condition, because IsPassive and IsPreemptive on the skill read
		// it.
		enemySkill.Initialize(skillId, weight, condition);
		return enemySkill;
	}

#region conditions
	private static IEnemySkillCondition CreateCondition(uint skillId)
	{
		var condition = EnemySkillUtils.GetEnemySkillCondition(skillId);
		
		AbstractEnemySkillCondition skill = null;
		
		switch( condition.conditionType )
		{
		case 1://封印
			skill = new EnemySkillPassiveCondition();
			break;
		case 2://先制
			skill = new EnemySkillPreemptiveCondition();
			break;
		case 3://攻撃回数
			skill = new EnemySkillAttackCountCondition();
			break;
		case 4://敵味方HP割合
			skill = new EnemySkillHpLessThanCondition();
			break;
		case 5://生存者数
			skill = new EnemySkillEnemyCountLessThanCondition();
			break;
		case 0:
		default:
			Dbg.Error("EnemySkillFactory#CreateCondition invalid conditionType:" + condition.conditionType);
			return null;
		}
		
		// The condition loads its own record here, before the skill receives it.
		skill.Initialize(skillId);
		return skill;
	}
#endregion
}
