/*
 * Static helpers for battle controllers. A fixed table decides whether the attacker's attribute
 * value is strong, weak or neutral against the defender's. Damage is then doubled or halved by
 * that result unless the hit is critical.
 */
using SG2;

/// <summary>
/// コントローラ系から使用されるメソッドを纏めたクラス。
/// </summary>
public class BattleUtils
{
	#region 属性まわり

	/// <summary>
	/// 属性による差を比較します。
	/// </summary>
	/// <returns>攻撃者から見た属性の相性</returns>
	/// <param name="attacker">攻撃者の属性</param>
	/// <param name="defender">防御者の属性</param>
	public static WeaponAffinity CompareAttackerWeaponAffinity(uint attacker, uint defender)
	{
		// Values 1, 2 and 3 form a cycle: 3 beats 2, 2 beats 1 and 1 beats 3, and the reverse
		// pairs are Low. Equal values, or any value outside 1 to 3, give Equal.
		if(attacker == 3u && defender == 2u) {
            return WeaponAffinity.High;
        }
        if(attacker == 1u && defender == 3u) {
            return WeaponAffinity.High;
        }
        if(attacker == 2u && defender == 1u) {
            return WeaponAffinity.High;
        }
        if(attacker == 2u && defender == 3u) {
            return WeaponAffinity.Low;
        }
        if(attacker == 3u && defender == 1u) {
            return WeaponAffinity.Low;
        }
        if(attacker == 1u && defender == 2u) {
            return WeaponAffinity.Low;
        }
		return WeaponAffinity.Equal;
	}

	/// <summary>
	/// Returns the attribute that scores High against defender in the table above, or 0 for any
	/// other input.
	/// </summary>
	public static uint GetWeakWeaponType(uint defender)
	{
		if(defender == 2u) {
			return 3u;
		}
		if(defender == 1u) {
			return 2u;
		}
		if(defender == 3u) {
			return 1u;
		}
		return 0;
	}

	/// <summary>
	/// ダメージに属性を掛け合わせます。
	/// </summary>
	/// <returns>属性を加味したダメージ</returns>
	/// <param name="ally">攻撃味方</param>
	/// <param name="damageOriginal">属性を加味していないダメージ</param>
	/// <param name="affi">属性の相性</param>
	public static uint CalculateAffinityDamagePoints(AllyController ally, uint damageOriginal, WeaponAffinity affi, bool isCritical )
	{
        // For example, 7 damage becomes 14 with High and 3 with Low, since the integer division
        // truncates.
        if (isCritical) return damageOriginal;           // クリティカル判定の場合、属性補正を無視して返す

        if (affi == WeaponAffinity.High) {
            damageOriginal = damageOriginal * 2u;
        }
        else if (affi == WeaponAffinity.Low) {
            damageOriginal = damageOriginal / 2u;
        }
        return damageOriginal;
	}

	#endregion
}
