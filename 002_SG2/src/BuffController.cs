/*
 * Tracks the buffs attached to one battle unit in two lists: character-skill buffs, which expire
 * by turn or use count, and leader-skill buffs, which are never counted down here. A new character
 * buff whose type is already present is queued inside that entry. A new leader buff is merged into
 * a matching entry through a combine handler. Handlers installed by BuffSkill are driven from
 * here: UpdateBuffState folds them into one BuffAdjustState, and WillStartBattleTurn runs them one
 * after another as a callback chain.
 */
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using SG2;
using UnityEngine;

public class BuffController
{
	/// <summary>
	/// Running totals written by each buff's OnBuffStateUpdate handler; UpdateBuffState starts it
	/// at all zero, so a field no handler touches stays 0.
	/// </summary>
	public struct BuffAdjustState
	{
		public int attackPointsIncrease;

		public int hitPointsIncrease;

		public int recoveryPointsIncrease;

		public float healHitPoints;

		public float damageReductionSword;

		public float damageReductionGun;

		public float damageReductionBit;

		public float damageReductionShield;

		public int healHitPointsTurn;

		public int damageReductionCount;

		public int absoluteDefenseCount;
	}

	/// <summary>
	/// The totals come by reference, so each handler adds to what earlier buffs wrote.
	/// </summary>
	public delegate void OnBuffStateUpdate(BuffState state, ref BuffAdjustState adjustState);

	/// <summary>
	/// The handler must invoke complete when done; it receives the chain's next-step callback, so
	/// not calling it stops the chain before the final callback.
	/// </summary>
	public delegate void OnWillStartBattleTurnHandler(BattleController battle, AllyController ally, BuffState state, TweenDelegate.TweenCallback complete);

	/// <summary>
	/// Returns the merged data, or null to refuse, in which case AddLaederBuff attaches the skill
	/// as a separate leader buff.
	/// </summary>
	public delegate CombineSkillData CombineHandler(CombineSkillData one, CombineSkillData two);

	public class BuffState
	{
		public UserQuestBuffState state;

		/// <summary>
		/// Set by MarkAbsoluteDefense or MarkCountBuff and consumed by DecreaseCount, so a use is
		/// counted only for a buff that applied.
		/// </summary>
		public bool countMarked;

		public OnBuffStateUpdate onBuffStateUpdate;

		public OnWillStartBattleTurnHandler onWillStartBattleTurn;

		/// <summary>
		/// Later buffs of the same type queued behind this head; their counters tick alongside the
		/// head's, and the first one replaces the head when it expires.
		/// </summary>
		public List<BuffState> buffStates;

		public BuffState()
		{
			// -1 means not counted: TurnNext only ticks positive turns, and decrementing -1 never
			// reaches the 0 that removal looks for.
			state = new UserQuestBuffState();
			state.skillType = 0u;
			state.combineSkill = null;
			state.turnLeft = -1;
			state.validCount = -1;
			countMarked = false;
			onBuffStateUpdate = null;
			onWillStartBattleTurn = null;
		}

		public void Add(BuffState buffState)
		{
			if (buffState != null)
			{
				if (buffStates == null)
				{
					buffStates = new List<BuffState>();
				}
				buffStates.Add(buffState);
			}
		}

		/// <summary>
		/// Ticks the head and every queued buff; queued ones at 0 or below are dropped, walking
		/// backwards so RemoveAt skips nothing. Promotion is left to the caller.
		/// </summary>
		public int DecrementTurnLeft()
		{
			state.turnLeft--;
			if (IsNotEmptyBuffStates())
			{
				for (int num = buffStates.Count - 1; num >= 0; num--)
				{
					buffStates[num].state.turnLeft--;
					if (buffStates[num].state.turnLeft <= 0)
					{
						buffStates.RemoveAt(num);
					}
				}
			}
			return state.turnLeft;
		}

		public int DecrementValidCount()
		{
			state.validCount--;
			if (IsNotEmptyBuffStates())
			{
				for (int num = buffStates.Count - 1; num >= 0; num--)
				{
					buffStates[num].state.validCount--;
					if (buffStates[num].state.validCount <= 0)
					{
						buffStates.RemoveAt(num);
					}
				}
			}
			return state.validCount;
		}

		/// <summary>
		/// Reports the head's three effect values, then each queued buff's in order; the head's
		/// combineSkill must not be null.
		/// </summary>
		public void ForEachEffectValue(System.Action<int, int, int> callback)
		{
			callback(state.combineSkill.effectValue1, state.combineSkill.effectValue2, state.combineSkill.effectValue3);
			if (IsNotEmptyBuffStates())
			{
				buffStates.ForEach(delegate(BuffState b)
				{
					callback(b.state.combineSkill.effectValue1, b.state.combineSkill.effectValue2, b.state.combineSkill.effectValue3);
				});
			}
		}

		public bool IsNotEmptyBuffStates()
		{
			return !IsEmptyBuffStates();
		}

		public bool IsEmptyBuffStates()
		{
			return buffStates == null || buffStates.Count == 0;
		}
	}

	protected List<BuffState> _attachBuff;

	protected List<BuffState> _attachLeaderBuff;

	public BuffController()
	{
		_attachBuff = new List<BuffState>(4);
		_attachLeaderBuff = new List<BuffState>(4);
	}

	public void AddBuff(UserQuestBuffState state)
	{
		BuffState buffState = new BuffState();
		buffState.state.skillType = state.combineSkill.skillType;
		buffState.state.turnLeft = state.turnLeft;
		buffState.state.validCount = state.validCount;
		buffState.state.intValue = state.intValue;
		buffState.state.combineSkill = new CombineSkillData(state.combineSkill);
		AddBuff(buffState);
	}

	public void AddBuff(MasterCharacterSkillData skill, int timeLeft, int countLeft)
	{
		BuffState buffState = new BuffState();
		buffState.state.skillType = skill.skillType;
		buffState.state.turnLeft = timeLeft;
		buffState.state.validCount = countLeft;
		buffState.state.combineSkill = new CombineSkillData(skill);
		AddBuff(buffState);
	}

	/// <summary>
	/// A buff with a positive turn or use count is queued behind the existing entry of its type;
	/// otherwise it gets its own entry. With several entries of one type, the new buff is logged
	/// and dropped.
	/// </summary>
	private void AddBuff(BuffState buff)
	{
		BuffState[] buffStates = GetBuffStates(buff.state.combineSkill.skillType, true, false);
		if (buffStates != null && (buff.state.turnLeft > 0 || buff.state.validCount > 0))
		{
			if (buffStates.Length == 1)
			{
				buffStates[0].Add(buff);
			}
			else
			{
				Dbg.Error("skill buff combine error:" + buff.state.combineSkill.skillType + "|" + buff.state.combineSkill.characterSkillId);
			}
			return;
		}
		// Only new entries get handlers; queued buffs are reached through the head, for example
		// via ForEachEffectValue.
		BuffSkill.SetSkillHandler(buff);
		_attachBuff.Add(buff);
	}

	public void AddLaederBuff(MasterCharacterLeaderSkillData skill)
	{
		CombineHandler combineHandler = BuffSkill.CombineHandler(skill.skillType);
		if (combineHandler != null)
		{
			BuffState[] buffStates = GetBuffStates(skill.skillType, false, true);
			if (buffStates != null)
			{
				// These types may coexist: a new one merges only into an entry with the same
				// effectValue2, and the first non-null merge ends the search.
				if (skill.skillType == 19 || skill.skillType == 20 || skill.skillType == 21 || skill.skillType == 22)
				{
					for (int i = 0; i < buffStates.Length; i++)
					{
						BuffState buffState = buffStates[i];
						if (buffState.state.combineSkill != null && buffState.state.combineSkill.effectValue2 == skill.effectValue2)
						{
							CombineSkillData combineSkillData = combineHandler(buffState.state.combineSkill, new CombineSkillData(skill));
							if (combineSkillData != null)
							{
								buffState.state.combineSkill = combineSkillData;
								return;
							}
						}
					}
				}
				else
				{
					// Other combinable types expect a single entry; more than one is logged and
					// the skill is dropped.
					if (buffStates.Length != 1)
					{
						Dbg.Error("leader skill buff combine error:" + skill.skillType + "|" + skill.leaderSkillId);
						return;
					}
					BuffState buffState2 = buffStates[0];
					CombineSkillData combineSkillData2 = combineHandler(buffState2.state.combineSkill, new CombineSkillData(skill));
					if (combineSkillData2 != null)
					{
						buffState2.state.combineSkill = combineSkillData2;
						return;
					}
				}
			}
		}
		// Reached when there is no combine handler, no entry of the type, or no accepted merge.
		BuffState buffState3 = new BuffState();
		buffState3.state.skillType = skill.skillType;
		buffState3.state.combineSkill = new CombineSkillData(skill);
		BuffSkill.SetLeaderSkillHandler(buffState3);
		_attachLeaderBuff.Add(buffState3);
	}

	/// <summary>
	/// Only buffs with positive turns tick. A head reaching 0 with queued buffs is replaced by the
	/// first queued state; other expired entries are removed after the loop so indexes stay stable.
	/// </summary>
	public void TurnNext(BattleController battle, AllyController ally = null)
	{
		bool flag = false;
		for (int i = 0; i < _attachBuff.Count; i++)
		{
			BuffState buffState = _attachBuff[i];
			if (buffState.state.turnLeft > 0)
			{
				buffState.DecrementTurnLeft();
				// Example: a 1-turn head with a queued 3-turn buff becomes 0 and 2, so the entry
				// continues with 2 turns.
				if (buffState.state.turnLeft == 0 && buffState.IsNotEmptyBuffStates())
				{
					buffState.state = buffState.buffStates[0].state;
					buffState.buffStates.RemoveAt(0);
				}
				flag = true;
			}
		}
		if (flag)
		{
			_attachBuff.RemoveAll((BuffState s) => s.state.turnLeft == 0);
		}
	}

	/// <summary>
	/// Only marked buffs of the type lose a use, and the mark is cleared so a repeat call does not
	/// count twice; expiry and promotion mirror TurnNext.
	/// </summary>
	public void DecreaseCount(SkillType skillType, BattleController battle, AllyController ally = null)
	{
		bool flag = false;
		for (int i = 0; i < _attachBuff.Count; i++)
		{
			BuffState buffState = _attachBuff[i];
			if (buffState.state.skillType == (uint)skillType && buffState.countMarked)
			{
				buffState.countMarked = false;
				buffState.DecrementValidCount();
				flag = true;
				if (buffState.state.validCount == 0 && buffState.IsNotEmptyBuffStates())
				{
					buffState.state = buffState.buffStates[0].state;
					buffState.buffStates.RemoveAt(0);
				}
			}
		}
		if (flag)
		{
			_attachBuff.RemoveAll((BuffState s) => s.state.validCount == 0);
		}
	}

	/// <summary>
	/// Leader buffs apply first, then character buffs, all into the same totals.
	/// </summary>
	public BuffAdjustState UpdateBuffState()
	{
		BuffAdjustState state = default(BuffAdjustState);
		updateState(ref state, _attachLeaderBuff);
		updateState(ref state, _attachBuff);
		return state;
	}

	private void updateState(ref BuffAdjustState state, List<BuffState> list)
	{
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].onBuffStateUpdate != null)
			{
				list[i].onBuffStateUpdate(list[i], ref state);
			}
		}
	}

	/// <summary>
	/// A type-17 buff's effectValue1 is read as decimal digits, each a weapon value, and 0 matches
	/// any weapon. Example: 23 matches weapon 3 (23 % 10), then weapon 2. Queued buffs are checked
	/// too.
	/// </summary>
	public WeaponAffinity CompareWeakAffinity(uint attackerWeapon)
	{
		for (int i = 0; i < _attachBuff.Count; i++)
		{
			if (_attachBuff[i].state.skillType != 17)
			{
				continue;
			}
			int num = _attachBuff[i].state.combineSkill.effectValue1;
			if (num == 0)
			{
				return WeaponAffinity.High;
			}
			while (num > 0)
			{
				if (num % 10 == attackerWeapon)
				{
					return WeaponAffinity.High;
				}
				num /= 10;
			}
			if (!_attachBuff[i].IsNotEmptyBuffStates())
			{
				continue;
			}
			foreach (BuffState buffState in _attachBuff[i].buffStates)
			{
				num = buffState.state.combineSkill.effectValue1;
				if (num == 0)
				{
					return WeaponAffinity.High;
				}
				while (num > 0)
				{
					if (num % 10 == attackerWeapon)
					{
						return WeaponAffinity.High;
					}
					num /= 10;
				}
			}
		}
		return WeaponAffinity.Equal;
	}

	/// <summary>
	/// Same digit matching on intValue of type-13 buffs, where 0 or less matches any weapon; only
	/// the first matching buff is marked.
	/// </summary>
	public bool MarkAbsoluteDefense(uint attackerWeapon)
	{
		for (int i = 0; i < _attachBuff.Count; i++)
		{
			if (_attachBuff[i].state.skillType != 13)
			{
				continue;
			}
			int num = _attachBuff[i].state.intValue;
			if (num > 0)
			{
				while (num > 0)
				{
					if (num % 10 == attackerWeapon)
					{
						_attachBuff[i].countMarked = true;
						return true;
					}
					num /= 10;
				}
			}
			else
			{
				_attachBuff[i].countMarked = true;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Unlike MarkAbsoluteDefense, marks every buff of the type.
	/// </summary>
	public bool MarkCountBuff(SkillType skillType)
	{
		int num = 0;
		for (int i = 0; i < _attachBuff.Count; i++)
		{
			if (_attachBuff[i].state.skillType == (uint)skillType)
			{
				_attachBuff[i].countMarked = true;
				num++;
			}
		}
		if (num > 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Queued buffs are not counted, only list entries.
	/// </summary>
	public int ContainCount(uint skillType, bool containCharacterSkill, bool containLeaderSkill)
	{
		int num = 0;
		if (containCharacterSkill)
		{
			for (int i = 0; i < _attachBuff.Count; i++)
			{
				if (_attachBuff[i].state.skillType == skillType)
				{
					num++;
				}
			}
		}
		if (containLeaderSkill)
		{
			for (int j = 0; j < _attachLeaderBuff.Count; j++)
			{
				if (_attachLeaderBuff[j].state.skillType == skillType)
				{
					num++;
				}
			}
		}
		return num;
	}

	/// <summary>
	/// Fills character buffs first, then leader buffs; returns null, not an empty array, when
	/// nothing matches.
	/// </summary>
	public BuffState[] GetBuffStates(uint skillType, bool containCharacterSkill, bool containLeaderSkill)
	{
		int num = ContainCount(skillType, containCharacterSkill, containLeaderSkill);
		if (num <= 0)
		{
			return null;
		}
		BuffState[] array = new BuffState[num];
		num = 0;
		if (containCharacterSkill)
		{
			for (int i = 0; i < _attachBuff.Count; i++)
			{
				if (_attachBuff[i].state.skillType == skillType)
				{
					array[num] = _attachBuff[i];
					num++;
				}
			}
		}
		if (containLeaderSkill)
		{
			for (int j = 0; j < _attachLeaderBuff.Count; j++)
			{
				if (_attachLeaderBuff[j].state.skillType == skillType)
				{
					array[num] = _attachLeaderBuff[j];
					num++;
				}
			}
		}
		return array;
	}

	/// <summary>
	/// Each handler gets buffturnNext as its completion callback, which skips buffs without a
	/// handler; leader buffs run the same way afterwards, and complete fires last.
	/// </summary>
	public void WillStartBattleTurn(BattleController battle, AllyController ally, TweenDelegate.TweenCallback complete)
	{
		if (_attachBuff.Count <= 0)
		{
			WillStartBattleTurnLeaderSkill(battle, ally, complete);
			return;
		}
		// -1 because buffturnNext increments before use; the closure keeps index across
		// asynchronous calls.
		int index = -1;
		TweenDelegate.TweenCallback buffturnNext = null;
		buffturnNext = delegate
		{
			index++;
			while (index < _attachBuff.Count && _attachBuff[index].onWillStartBattleTurn == null)
			{
				index++;
			}
			if (index >= _attachBuff.Count)
			{
				WillStartBattleTurnLeaderSkill(battle, ally, complete);
			}
			else
			{
				_attachBuff[index].onWillStartBattleTurn(battle, ally, _attachBuff[index], buffturnNext);
			}
		};
		buffturnNext();
	}

	private void WillStartBattleTurnLeaderSkill(BattleController battle, AllyController ally, TweenDelegate.TweenCallback complete)
	{
		if (_attachLeaderBuff.Count <= 0)
		{
			complete();
			return;
		}
		int index = -1;
		TweenDelegate.TweenCallback buffturnNext = null;
		buffturnNext = delegate
		{
			index++;
			while (index < _attachLeaderBuff.Count && _attachLeaderBuff[index].onWillStartBattleTurn == null)
			{
				index++;
			}
			if (index >= _attachLeaderBuff.Count)
			{
				if (complete != null)
				{
					complete();
				}
			}
			else
			{
				_attachLeaderBuff[index].onWillStartBattleTurn(battle, ally, _attachLeaderBuff[index], buffturnNext);
			}
		};
		buffturnNext();
	}

	/// <summary>
	/// Writes each character buff, then its queued buffs, so passing them back through AddBuff in
	/// order re-queues same-type entries that have positive counters. Leader buffs are not written.
	/// </summary>
	public void UpdateUserCurrentBattleQuestData(UserCurrentQuestBattleStateData battleStateData, ref List<UserQuestBuffState> buff)
	{
		if (buff == null)
		{
			buff = new List<UserQuestBuffState>(10);
		}
		List<UserQuestBuffState> list = new List<UserQuestBuffState>(10);
		for (int i = 0; i < _attachBuff.Count; i++)
		{
			list.Add(_attachBuff[i].state);
			if (_attachBuff[i].IsNotEmptyBuffStates())
			{
				_attachBuff[i].buffStates.ForEach(delegate(BuffState b)
				{
					list.Add(b.state);
				});
			}
		}
		// The caller's list is trimmed to length, then overwritten by index and extended.
		if (list.Count < buff.Count)
		{
			int num = buff.Count - list.Count;
			buff.RemoveRange(buff.Count - num, num);
		}
		for (int j = 0; j < list.Count; j++)
		{
			if (j < buff.Count)
			{
				buff[j] = list[j];
			}
			else
			{
				buff.Add(list[j]);
			}
		}
	}
}
