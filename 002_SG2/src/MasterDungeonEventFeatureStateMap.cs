/// <summary>
/// Feature state numbers of the master dungeon event data (featureState); 0 is no feature.
/// </summary>
public static class MasterDungeonEventFeatureStateMap
{
	public const uint STATE_BENEFIT_COIN_DROP = 1;					// 小判ドロップ倍率
	public const uint STATE_REDUCE_STAMINA_REQUIRED = 2;			// 消費スタミナ倍率
	public const uint STATE_BOOST_EXPERIENCE_POINTS_RECEIVED = 3;	// 獲得経験値倍率
	public const uint STATE_BOOST_CHARACTER_DROP = 4;				// キャラクタードロップ倍率
}
