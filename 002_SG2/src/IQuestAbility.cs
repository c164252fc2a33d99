/// <summary>
/// Ally ability in a quest; QuestAbility realizes it.
/// </summary>
public interface IQuestAbility
{
	string AbilityId { get; }
	AllyController Ally { get; }

	void SetUp(SG2.IMasterCharacterAbility ability, AllyController ally);
	void Active(QuestAbilityParam param, QuestAbility.ActiveCallBack call_back = null);
}
