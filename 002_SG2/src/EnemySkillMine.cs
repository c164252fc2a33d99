/*
 * Turns puzzle cells into mines. CreatePlan chooses cells by a priority of cell values and stores
 * their columns and rows as JSON; the coroutine started by ExecuteProcess reads them back, plays
 * the attack animation, waits, converts each cell to type 7 with the mine's attack value, marks
 * the danger zones around it and emits a setup particle. The plan's x holds columns and y holds
 * rows.
 */
using Holoville.HOTween.Core;
using JsonFx.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TweenCallback = Holoville.HOTween.Core.TweenDelegate.TweenCallback;

public class EnemySkillMine : AbstractEnemySkill
{

	/// <summary>
	/// Floor for the mine's attack value: EffectValue5 of 30 becomes 50.
	/// </summary>
	private const int MINIMUM_ATTACK = 50;	// #17475

	/// <summary>
	/// Cell values that a priority digit may name; any other digit is treated as 0.
	/// </summary>
	private int[] _validCells = new int[] { 1, 2, 3, 5, 6 };	// 機雷にはハイパー (Cell.Value = 0) は適用されない

	public override string CreatePlan(EnemyController enemy, BattleController battle, BattleTurnAlliesPlan.PlanEnemyInfomation eInfo)
	{
		PlanData planData = new PlanData();
		string result = string.Empty;

		Dictionary<int, UIPuzzleCell> targets = ChooseChangeCells();

		if (targets.Count <= 0)
		{
			planData.enable = false;
		}
		else
		{
			planData.enable = true;
			planData.x = new int[targets.Count];
			planData.y = new int[targets.Count];
			int i = 0;
			foreach (int key in targets.Keys)
			{
				planData.x[i] = targets[key].Cell.Column;
				planData.y[i] = targets[key].Cell.Row;
				++i;
			}
		}

		result = JsonWriter.Serialize(planData);
		return result;
	}

	public override bool CanExecute(EnemyController enemy, EnemiesController enemies)
	{
		if (IsUseCountLimitOver(enemy))
		{
			Dbg.Error("############## EnemySkillMine IsUseCountLimitOver:false");
			return false;
		}

		return _condition.CanSkillExecute(enemy, enemies);
	}



	protected override void ExecuteProcess(BattleTurnAlliesPlan.PlanEnemyInfomation ePlan, EnemyController enemy, BattleController battle, TweenCallback complete)
	{
		enemy.StartCoroutine(_execute(ePlan, enemy, battle, complete));
	}

	private IEnumerator _execute(BattleTurnAlliesPlan.PlanEnemyInfomation ePlan, EnemyController enemy, BattleController battle, TweenCallback complete)
	{
		if (ePlan == null)
		{
			complete();
			FinishExecute();
			yield break;
		}

		PlanData plan = JsonReader.Deserialize<PlanData>(ePlan.skillEffectJson);
		if (!plan.enable)
		{
			complete();
			FinishExecute();
			yield break;
		}

		EnemiesController enemies = battle.Enemies;
		QuestController qc = QuestController.Instance;

		// １歩目でパネル脇にガジェット置けキャラのアニメーションをを再生
		// 次に生成するプレハブ内のSEが再生遅いので
		// #20639対応
		enemy.PlayAttackSpriteAnimation();

		// 地雷設置エフェクト再生終了後
		yield return new WaitForSeconds(0.5f);

		int mineAttack = EffectValue5;
		if (mineAttack <= MINIMUM_ATTACK)
		{
			mineAttack = MINIMUM_ATTACK;
		}

		int cellCount = plan.x.Length;
		for (int i = 0; i < cellCount; i++)
		{
			// GetPuzzleCellAt takes the row first, so y is passed before x.
			UIPuzzleCell cell = qc.puzzle.GetPuzzleCellAt(plan.y[i], plan.x[i]);
			cell.CellTypeChangeForGimmick(7, mineAttack);
			qc.puzzle.PutDanagerZonesWithNeighbours(cell.Cell);

			// 機雷設置エフェクト
			Vector3 eff_pos = QuestController.Instance.puzzle.GetPositionForCell(cell.Cell.Row, cell.Cell.Column);
			eff_pos = cell.transform.position;
			eff_pos.z = -2.0f;  // パネルよりさらに手前にオブジェクトを配置する
			qc.gimmick.EmitParticle(GimmickEffectData.KIND.MINE_SETUP, eff_pos);
		}

		complete();
		FinishExecute();
	}

	/// <summary>
	/// Walks the priorities in order and takes EffectValue4 cells in total, spread across values.
	/// For each value it starts at a random matching cell and steps forward cyclically to the first
	/// one not yet chosen. A value's turn ends when nothing new is found or all its cells are
	/// taken: three mines wanted with two cells of value 1 takes both and leaves one for the next
	/// value.
	/// </summary>
	protected Dictionary<int, UIPuzzleCell> ChooseChangeCells()
	{
		int[] validCells = CreateChangePriority();

		int rows = QuestController.Instance.puzzle.rows;
		int columns = QuestController.Instance.puzzle.columns;
		// Keys are row * 1000 + column, which keeps cells distinct while columns stay under 1000.
		Dictionary<int, UIPuzzleCell> result = new Dictionary<int, UIPuzzleCell>(); // key : row * 1000 + column
		result.Clear();
		int distanceMine = EffectValue4;
		QuestController pController = QuestController.Instance;
		foreach (int validCell in validCells)
		{
			// A 0 priority takes the rest at random from any cell with value 6 or less, trying up
			// to 30 positions per mine, and then ends the search so later priorities are ignored.
			if (validCell == 0)
			{
				// Hyper
				// for 文の回数は移動指定箇所分
				for (int j = 0; j < distanceMine; j++)
				{
					// チャレンジマニア対応
					// 地雷として仕込めないとっても可能性もあるので
					// チェンジセル数に関しては保障しない
					UIPuzzleCell cell = null;
					int switch_check = 0;
					while (switch_check++ < 30)
					{
						int row = Random.Range(0, rows);
						int col = Random.Range(0, columns);
						int key = row * 1000 + col;
						if (!result.ContainsKey(key))
						{
							cell = pController.puzzle.GetPuzzleCellAt(row, col);
							if (cell == null)
							{
								continue;
							}
							if (cell.Cell.Value > 6)
							{
								continue;
							}
							result.Add(key, cell);
							break;
						}
					}
				}
				distanceMine = 0;   // 移動ボードが無ければペナルティ
				break;
			}

			Puzzle.Cell [] cells = pController.puzzle.FindCells(validCell);
			if (cells.Length <= 0)
			{
				continue;
			}
			int disCount = 0;
			while (distanceMine > 0)
			{
				int randStart = Random.Range(0, cells.Length);
				bool added = false;
				for (int i = 0; i < cells.Length; i++)
				{
					int key = cells[randStart].Row * 1000 + cells[randStart].Column;
					if (!result.ContainsKey(key))
					{
						UIPuzzleCell destCell = pController.puzzle.GetPuzzleCellAt(cells[randStart].Row, cells[randStart].Column);
						result.Add(key, destCell);
						++disCount;
						--distanceMine;
						added = true;
						break;
					}
					else
					{
						randStart = (randStart + 1) % cells.Length;
					}
				}

				if (!added || disCount >= cells.Length)
				{
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Reads EffectValue3 digit by digit from the lowest, one per priority slot, so 321 gives 1, 2,
	/// 3, 0, 0; a digit not in _validCells becomes 0.
	/// </summary>
	private int[] CreateChangePriority()
	{
		int[] result = new int[_validCells.Length];
		int value = EffectValue3;
		for (int i = 0; i < result.Length; i++)
		{
			int div = value % 10;
			if (checkValidCellValue(div))
			{
				result[i] = div;
			}
			else
			{
				result[i] = 0;  // ハイパー指定
			}
			value /= 10;
		}
		return result;
	}

	private bool checkValidCellValue(int value)
	{
		for (int i = 0; i < _validCells.Length; i++)
		{
			if (value == _validCells[i])
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the first effect path from the enemy's own list or the shared setting, or null.
	/// </summary>
	protected string GetMineEffect(EnemyController target, uint skillType, EnemiesController enemies)
	{
		string[] effPath = target.GetSkillEffects(skillType);
		if (effPath == null)
		{
			effPath = EnemySkillUtils.GetEffectFromEnemiesController(skillType, enemies);
		}
		if (effPath == null || effPath.Length == 0)
		{
			return null;
		}
		return effPath[0];
	}

	public class PlanData
	{
		public bool enable;
		public int[] x;
		public int[] y;
	}
}
