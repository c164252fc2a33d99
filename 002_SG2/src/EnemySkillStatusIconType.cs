/// <summary>
/// 敵のステータスアイコンの種類
/// </summary>
public enum EnemySkillStatusIconType
{
	/// <summary>
	/// Marks a hidden slot; the icons count from 0 in the order of UIEnemyStatusTester's buttons.
	/// </summary>
	None = -1,
	ReductionDamageGun = 0,
	ReductionDamageSword,
	ReductionDamageBit,
	ReductionDamageShield,
	ReflectionGun,
	ReflectionSword,
	ReflectionBit,
	ReflectionShield,
	AbsorptionGun,
	AbsorptionSword,
	AbsorptionBit,
	AbsorptionShield,
	BoostAttack,
	Heal,
	Invincible,
	ReductionSkillEffect,
}
