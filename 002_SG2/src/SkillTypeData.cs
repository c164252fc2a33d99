public static class SkillTypeData
{
	/// <summary>
	/// Skill type numbers of the buffs (UserQuestBuffState.skillType).
	/// </summary>
	public enum CATEGORY : uint
	{
		COMBINE_BATTLE_START = 24,	// バトル開始効果複合（全員に発動）
	}
}
