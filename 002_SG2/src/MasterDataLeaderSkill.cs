public static class MasterDataLeaderSkill
{
	/// <summary>
	/// Leader skill type numbers (MasterCharacterLeaderSkillData.skillType).
	/// </summary>
	public enum Type : uint
	{
		// Attack up during a super chain once enough colours of panels are removed (BuffSkill).
		SUPER_CHAIN_REMOVE_PANEL_BOOST_ATTACK = 26,
	}
}
