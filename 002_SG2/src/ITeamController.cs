/// <summary>
/// A team on the battle field (allies or enemies): loading, layout and state shared by both sides.
/// </summary>
public interface ITeamController
{
	bool IsAlive { get; }
	BuffController Buff { get; }

	void Load(BattleController battle);
	void PrepareBattle(BattleController battle);
	void UpdateStateUI();
	void UnloadAll(bool destroy, bool destroyUnits);
}

/// <summary>
/// A team and its units.
/// </summary>
public interface ITeamController<T> where T : class, ITeamUnitController
{
	T[] Units { get; }
}
