/*
 * Describes which positions or weapons a skill targets, built either from explicit values or by
 * unpacking a bit field. In the bit field, bit 0 enables the data, bit 1 marks random, bit 2 marks
 * self, and each bit from 3 upward selects one target numbered from 1.
 */
using System.Collections.Generic;
public class SkillTargetData
{
	public enum SkillTargetType
	{
		Invalid = 0,
		Position = 1,
		Weapon = 2,
	}

	protected enum BitFlag
	{
		None = 0,
		Enable = 1 << 0,   // 有効化フラグ
		Random = 1 << 1,  // ランダムフラグ
		Self = 1 << 2,  // 利用キャラ除外フラグ
						// 1 << 3 ~ (1 << 3) + positionCount - 1 position bit
						// (1 << 3) + positionCount ~ (1 << 3) + positionCount + weaponCount - 1 weapon bit
	}

	private SkillTargetType _type;
	private bool _enable;
	private bool _random;
	private bool _selfFlag;
	private uint[] _targets;

	public SkillTargetData(SkillTargetType type, bool enable, bool random, bool selfFlag, uint[] targets)
	{
		_type = type;
		_enable = enable;
		_random = random;
		_selfFlag = selfFlag;
		_targets = targets;
	}

	public SkillTargetData(SkillTargetType type, int bitFlagData)
	{
		_type = type;
		_enable = false;
		_random = false;
		_selfFlag = false;
		_targets = null;
		// Without the enable bit, everything stays disabled and Targets stays null.
		if ((bitFlagData & (int)BitFlag.Enable) == 0)
		{
			return;
		}

		int maxCount = 0;
		switch (type)
		{
			case SkillTargetType.Position:
				maxCount = 10;
				break;
			case SkillTargetType.Weapon:
				maxCount = 4;
				break;
			default:
				// An Invalid type stays disabled even when the enable bit is set.
				return;
		}

		List<uint> targetList = new List<uint>(maxCount);
		// Checks 10 position bits or 4 weapon bits, both starting at bit 3. For example, 33 (bits
		// 0 and 5) gives Targets {3}.
		for (int bitOffset = 0; bitOffset < maxCount; bitOffset++)
		{
			if (((bitFlagData >> (3 + bitOffset)) & (int)BitFlag.Enable) != 0)
			{
				targetList.Add((uint)bitOffset + 1);
			}
		}

		_enable = true;
		_random = (bitFlagData & (int)BitFlag.Random) != 0;
		_selfFlag = (bitFlagData & (int)BitFlag.Self) != 0;
		_targets = targetList.ToArray();
	}

	public SkillTargetType Type
	{
		get { return _type; }
	}

	public bool Enable
	{
		get { return _enable; }
	}

	public bool IsRandom
	{
		get { return _random; }
	}

	public bool IsSelfFlag
	{
		get { return _selfFlag; }
	}

	public uint[] Targets
	{
		get { return _targets; }
	}
}
