/*
 * Keeps an enemy's active buffs grouped by skill type and merges them into one SkillBuffData when
 * asked. Add appends to the list for a type, and GetCombineSkillBuff folds every buff through
 * Combine. GetSkillStatusIconTypes reads that merged result to choose status icons. TurnNext and
 * DecreaseValidCount count buffs down and drop each one when its counter reaches zero, while a
 * negative counter never counts down.
 */
using System.Collections.Generic;
using SG2;

public class SkillBuffController
{
	/// <summary>
	/// Lists are never removed from the dictionary, even after expiry empties them, so a key can
	/// map to an empty list.
	/// </summary>
	protected Dictionary<uint, List<UserQuestSkillBuffData>> _buffs = new Dictionary<uint, List<UserQuestSkillBuffData>>();

	public SkillBuffController() { }

	public void Add(UserQuestSkillBuffData buff)
	{
		List<UserQuestSkillBuffData> list = null;
		if (!_buffs.TryGetValue(buff.skillType, out list))
		{
			list = new List<UserQuestSkillBuffData>();
			_buffs[buff.skillType] = list;
		}
		list.Add(buff);
	}

	public Dictionary<uint, List<UserQuestSkillBuffData>>.ValueCollection GetValues()
	{
		// Returns null instead of an empty collection only when no type was ever added, since keys
		// remain after their lists empty.
		if (_buffs.Count == 0) return null;
		return _buffs.Values;
	}

	public Dictionary<uint, List<UserQuestSkillBuffData>>.KeyCollection GetSkillTypes()
	{
		if (_buffs.Count == 0) return null;
		return _buffs.Keys;
	}

	public SkillBuffData GetCombineSkillBuff()
	{
		SkillBuffData combineBuff = new SkillBuffData();
		// Starting with an empty map means the merged result is never null, even with no buffs.
		// The reduction rates start at 0.
		combineBuff.skillEffectReduction = new Dictionary<uint, uint>();
		foreach (List<UserQuestSkillBuffData> buffs in _buffs.Values)
		{
			foreach (UserQuestSkillBuffData buff in buffs)
			{
				Combine(ref combineBuff, buff);
			}
		}

		return combineBuff;
	}

	public List<EnemySkillStatusIconType> GetSkillStatusIconTypes()
	{
		List<EnemySkillStatusIconType> retVal = new List<EnemySkillStatusIconType>();
		SkillBuffData total = GetCombineSkillBuff();
		if (total.damageReductionGun > 0f)
		{
			retVal.Add(EnemySkillStatusIconType.ReductionDamageGun);
		}

		if (total.damageReductionSword > 0f)
		{
			retVal.Add(EnemySkillStatusIconType.ReductionDamageSword);
		}

		if (total.damageReductionBit > 0f)
		{
			retVal.Add(EnemySkillStatusIconType.ReductionDamageBit);
		}

		if (total.isInvincible)
		{
			retVal.Add(EnemySkillStatusIconType.Invincible);
		}

		if ((total.skillEffectReduction != null) && (total.skillEffectReduction.Count > 0))
		{
			retVal.Add(EnemySkillStatusIconType.ReductionSkillEffect);
		}

		return retVal;
	}

	public void TurnNext()
	{
		foreach (List<UserQuestSkillBuffData> buffs in _buffs.Values)
		{
			// Looping backwards keeps RemoveAt from skipping the next entry. A buff with turnLeft
			// 2 survives one call with 1 left and is removed on the next. A buff entering with 0
			// drops to -1 and is kept from then on.
			for (int index = buffs.Count - 1; index >= 0; index--)
			{
				if (buffs[index].turnLeft < 0)
				{
					continue;
				}
				buffs[index].turnLeft--;
				if (buffs[index].turnLeft == 0)
				{
					buffs.RemoveAt(index);
				}
			}
		}
	}

	public void DecreaseValidCount(uint skillType)
	{
		List<UserQuestSkillBuffData> buffs;
		if (_buffs.TryGetValue(skillType, out buffs))
		{
			// Only buffs of the given skill type count down, using the same backward removal. A
			// negative validCount is never decremented.
			for (int index = buffs.Count - 1; index >= 0; index--)
			{
				if (buffs[index].validCount < 0)
				{
					continue;
				}
				buffs[index].validCount--;
				if (buffs[index].validCount == 0)
				{
					buffs.RemoveAt(index);
				}
			}
		}
	}

	public void UpdateUserCurrentBattleQuestData(ref List<UserQuestSkillBuffData> list)
	{
		// The caller's list is cleared and reused, or created when null. It receives the same buff
		// objects held here, not copies.
		if (list == null) list = new List<UserQuestSkillBuffData>();
		list.Clear();
		foreach (List<UserQuestSkillBuffData> buffs in _buffs.Values)
		{
			foreach (UserQuestSkillBuffData buff in buffs)
			{
				list.Add(buff);
			}
		}
	}

	protected void Combine(ref SkillBuffData dst, UserQuestSkillBuffData src)
	{
		// Rates are folded pairwise. A buff with a non-positive rate leaves the total unchanged.
		dst.damageReductionBit = CombineReductionValue(dst.damageReductionBit, src.damageReductionBit);
		dst.damageReductionGun = CombineReductionValue(dst.damageReductionGun, src.damageReductionGun);
		dst.damageReductionShield = CombineReductionValue(dst.damageReductionShield, src.damageReductionShield);
		dst.damageReductionSword = CombineReductionValue(dst.damageReductionSword, src.damageReductionSword);

		if (dst.skillEffectReduction == null)
		{
			dst.skillEffectReduction = new Dictionary<uint, uint>();
		}
		if (src.skillEffectReduction != null)
		{
			foreach (var item in src.skillEffectReduction)
			{
				if (dst.skillEffectReduction.ContainsKey(item.Key))
				{
					continue;
				}
				// Only the set of keys matters here. The stored value is the key itself, and later
				// duplicates are skipped.
				dst.skillEffectReduction.Add(item.Key, item.Key);
			}
		}

		dst.isInvincible = dst.isInvincible | src.isInvincible;
	}

	/// <summary>
	/// A non-positive src keeps dst, and a dst of 0 takes src. Otherwise the two are multiplied, so
	/// 0.8 and 0.5 give 0.4.
	/// </summary>
	protected float CombineReductionValue(float dst, float src)
	{
		if (src <= 0f)
		{
			return dst;
		}

		if (dst == 0f)
		{
			return src;
		}

		dst *= src;
		return dst;
	}

	/// <summary>
	/// Zeroes one reduction field on every buff: 1 is gun, 2 bit, 3 sword and 4 shield. It returns
	/// true if any buff had a nonzero value, and any other type does nothing.
	/// </summary>
	public bool ClearDamageReduction(int clearDamageReductionType)
	{
		bool retVal = false;

		foreach (List<UserQuestSkillBuffData> buffs in _buffs.Values)
		{
			foreach (UserQuestSkillBuffData buff in buffs)
			{
				switch (clearDamageReductionType)
				{
					case 1:
						if (buff.damageReductionGun == 0f) continue;
						buff.damageReductionGun = 0f;
						retVal = true;
						break;
					case 2:
						if (buff.damageReductionBit == 0f) continue;
						buff.damageReductionBit = 0f;
						retVal = true;
						break;
					case 3:
						if (buff.damageReductionSword == 0f) continue;
						buff.damageReductionSword = 0f;
						retVal = true;
						break;
					case 4:
						if (buff.damageReductionShield == 0f) continue;
						buff.damageReductionShield = 0f;
						retVal = true;
						break;
					default: break;
				}
			}
		}

		return retVal;
	}
}
