/// <summary>
/// Dungeon type numbers of the master dungeon data.
/// </summary>
public enum StageType : uint
{
	DUNGEON_TYPE_HUNT = 3,
}
