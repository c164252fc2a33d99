public static class SpecialPanel
{
	/// <summary>
	/// Weapon type of a damage panel, numbered as WeaponType.
	/// </summary>
	public enum Damage : uint
	{
		ARMS_TYPE_GUN = 1,
		ARMS_TYPE_BIT = 2,
		ARMS_TYPE_SWORD = 3,
	}
}
