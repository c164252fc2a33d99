/// <summary>
/// Feature states of a hunt dungeon event (featureState), after those of
/// MasterDungeonEventFeatureStateMap.
/// </summary>
public enum MasterEventState : uint
{
	HuntPointDropMulti = 5,	// ハントポイント倍率
	HuntTrophyMulti = 6,	// ハントトロフィー倍率
}
