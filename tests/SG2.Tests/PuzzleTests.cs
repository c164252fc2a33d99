using System.Collections.Generic;
using Puzzle;
using UnityEngine;
using Xunit;

namespace SG2.Tests
{
	// Job 25: the puzzle board (grid, chain, producers) as the quest's PuzzleController drives it.
	public class PuzzleTests
	{
		// The quest scene's controller, left unawakened: the puzzle only asks it for the play mode.
		internal static QuestController Quest()
		{
			GameStart.NewData();
			new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
			var go = new GameObject("Quest");
			go.SetActive(false);
			var quest = go.AddComponent<QuestController>();
			quest.topPopupContainer = new GameObject("TopPopupContainer").transform;
			new GameObject("Shade", typeof(UISprite)).transform.parent = quest.topPopupContainer;
			QuestController.Instance = quest;
			return QuestController.Instance;
		}

		// The controller as the quest scene holds it; the cell prefab is a blank object with the cell view.
		internal static PuzzleController PuzzleOnStage()
		{
			new GameObject("UI Camera", typeof(Camera), typeof(UICamera));
			var go = new GameObject("Puzzle");
			go.SetActive(false);
			var puzzle = go.AddComponent<PuzzleController>();
			puzzle.gridContainer = new GameObject("Grid").transform;
			puzzle.gridContainer.parent = go.transform;
			puzzle.disabledCover = new GameObject("DisabledCover");
			puzzle.cellPrefab = new GameObject("Cell", typeof(UISprite));
			puzzle.cellPrefab.AddComponent<UIPuzzleCell>().clearEffectPrefabs = new GameObject[0];
			puzzle.cellOverlayLOD = new UIPuzzleCellOverlayLOD[0];
			go.SetActive(true);
			return puzzle;
		}

		static int[] Row(Grid grid, int row)
		{
			var values = new List<int>();
			for (int column = 0; column < grid.Columns; column++) {
				Cell cell = grid.GetCellAt(row, column);
				if (cell != null) values.Add(cell.Value);
			}
			return values.ToArray();
		}

		[Fact]
		public void ChainJoinsSameWeaponNeighboursTriggersMinesAndTheMapRefills()
		{
			Quest();
			var producer = new MapCellProducer(new CellProducer.CellPop[] { new CellProducer.CellPop { cellValue = 1, probability = 1f } }, PuzzleOnStage());
			// Map lines run from the top row down, each filled from the right.
			producer.Load(new string[] { "2,2,2", "3,2,3,3", "3,7,6,4", "2,1,1,1,5,5,5" });
			var grid = new Grid(4, 4, producer);
			grid.ProduceCells();
			Assert.Equal(new int[] { 1, 1, 1, 2 }, Row(grid, 0));
			Assert.Equal(new int[] { 6, 7, 3 }, Row(grid, 1));
			Assert.Equal(new int[] { 3, 3, 2, 3 }, Row(grid, 2));

			Cell a = grid.GetCellAt(0, 0), b = grid.GetCellAt(0, 1), c = grid.GetCellAt(0, 2), rainbow = grid.GetCellAt(1, 0), mine = grid.GetCellAt(1, 1);
			var chain = new Chain(grid);
			bool failed = false;
			chain.OnWillFailComplete += () => failed = true;
			Assert.False(chain.ConnectCell(mine));                  // a mine never starts a chain
			Assert.True(chain.ConnectCell(a));
			Assert.False(chain.ConnectCell(grid.GetCellAt(0, 3)));  // another weapon
			Assert.False(chain.ConnectCell(c));                     // same weapon, not a neighbour
			Assert.True(chain.ConnectCell(rainbow));                // the rainbow joins any weapon
			Assert.False(chain.ConnectCell(mine));
			chain.Complete();                                       // two cells are too few
			Assert.True(failed);
			Assert.Equal(0, chain.Length);
			Assert.Equal(new int[] { 6, 7, 3 }, Row(grid, 1));

			chain = new Chain(grid);
			Assert.True(chain.ConnectCell(a));
			Assert.True(chain.ConnectCell(rainbow));
			Assert.True(chain.ConnectCell(a));                      // going back drops the last cell
			Assert.Equal(1, chain.Length);
			Assert.True(chain.ConnectCell(b));
			Assert.True(chain.ConnectCell(c));
			CellList triggered = null;
			bool succeeded = false;
			chain.OnDidActiveGimmickCell += (type, cells) => { Assert.Equal(WeaponType.Mine, type); triggered = cells; return true; };
			chain.OnDidSucceedComplete += () => succeeded = true;
			chain.Complete();
			Assert.True(succeeded);
			Assert.Contains(mine, triggered);
			// The row's remaining cells pack to the right and the map fills the gaps.
			Assert.Equal(new int[] { 5, 5, 5, 2 }, Row(grid, 0));
			Assert.Equal(new int[] { 4, 6, 3 }, Row(grid, 1));
			Assert.Equal(new string[] { "", "", "", "" }, producer.ProduceMap);
		}

		[Fact]
		public void PuzzleControllerFillsTheBoardOrRestoresASavedOneAndSavesItBack()
		{
			Quest();
			PuzzleController fresh = PuzzleOnStage();
			fresh.Initialize();
			Assert.Empty(fresh.FindCells(0));
			Assert.Empty(fresh.FindCells((int)WeaponType.Rainbow));   // not before rainbowRequireTurn refills

			var saved = new UserCurrentQuestBattleStateData { puzzleData = new UserQuestPuzzleData() };
			saved.puzzleData.gridCellValue = new int[36];
			saved.puzzleData.gridCellGimmickValue = new int[36];
			for (int i = 0; i < 36; i++)
				saved.puzzleData.gridCellValue[i] = (i / 6 % 2 == 1 && i % 6 == 5) ? 0 : 1 + i % 5;
			saved.puzzleData.gridCellGimmickValue[7] = 9;
			PuzzleController puzzle = PuzzleOnStage();
			puzzle.Initialize(ProducerType.Normal, -1, 1, saved);
			for (int row = 0; row < 6; row++)
				for (int column = 0; column < 6; column++) {
					UIPuzzleCell view = puzzle.GetPuzzleCellAt(row, column);
					if (view == null) continue;
					Assert.Equal(saved.puzzleData.gridCellValue[row * 6 + column], view.Cell.Value);
					Assert.Equal(view.Cell.Value.ToString(), view.GetComponent<UISprite>().spriteName);
				}
			Assert.Equal(9, puzzle.GetPuzzleCellAt(1, 1).Cell.GimmickValue);

			puzzle.ChangeProbability(WeaponType.Sword, 1f);
			var back = new UserCurrentQuestBattleStateData { puzzleData = new UserQuestPuzzleData() };
			puzzle.UpdateUserCurrentBattleQuestData(back);
			Assert.Equal(saved.puzzleData.gridCellValue, back.puzzleData.gridCellValue);
			Assert.Equal(saved.puzzleData.gridCellGimmickValue, back.puzzleData.gridCellGimmickValue);
			Assert.Equal(new float[] { 2f, 1f, 1f, 1f, 1f, 1f }, back.puzzleData.cellProbability);   // sword, gun, bit, shield, heal, rainbow
		}
	}
}
