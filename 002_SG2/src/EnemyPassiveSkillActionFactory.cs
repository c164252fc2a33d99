/*
 * Maps a skill type to a new passive action. Only types 3, 6 and 7 are handled. Any other value,
 * including 0 to 2, logs an error and returns null, which callers must handle.
 */
using UnityEngine;

public static class EnemyPassiveSkillActionFactory
{
	public static IEnemyPassiveSkillAction CreateSkill(uint skillType)
	{
		IEnemyPassiveSkillAction passive = null;
		switch( skillType )
		{
		case 3://被ダメージ軽減
			passive = new EnemyPassiveSkillReductionDamageAction();
			break;
		case 6://スキルの効果軽減
			passive = new EnemyPassiveSkillReductionSkillEffectAction();
			break;
		case 7://無敵
			passive = new EnemyPassiveSkillInvincibleAction();
			break;
		case 0:
		case 1:
		case 2:
		default:
			Dbg.Error("EnemyPassiveSkillFactory#CreateSkill invalid skillType:" + skillType);
			return null;
		}
		return passive;
	}
}
