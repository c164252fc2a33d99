/*
 * Fills the empty cells of a grid with new panel values. Produce and ReProduceForMulti both call
 * _produce, which caches the grid, lists each row's rightmost empty cell with its qualifying empty
 * neighbours, and then repeatedly picks a random row list. For each pick it tries candidate
 * values, scores the whole board with Evaluate and writes the best values through
 * Grid.ProduceCell, stopping once no row has an empty cell. Rainbow counters limit candidate index
 * 5, both within one call and across calls. When sending is enabled, each placed cell is recorded
 * and the full list is sent once at the end.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Puzzle
{
	public class CellProducer
	{
		public class CellPop
		{
			public int cellValue;
			public float probability;
			public float probabilityNormal;
		}

		/// <summary>
		/// At most two cells are placed per step; this sizes _newCells and _bestValues.
		/// </summary>
		protected const int NEWCELLMAX = 2;
		
		/// <summary>
		/// Target number of connected same-value groups; Evaluate awards up to 100 *
		/// goodGroupCountFactor points, more the closer the group count is to this target.
		/// </summary>
		public int	goodGroupCount;
		public int	goodGroupCountFactor;
		
		public int	goodTwoCount;
		public int	goodTwoCountFactor;

		public int	goodThreeCount;
		public int	goodThreeCountFactor;

		/// <summary>
		/// Multiplies the random term in Evaluate; 0 makes the choice fully deterministic apart
		/// from ties.
		/// </summary>
		public int	goodRandomFactor;

		
		
		/// <summary>
		/// Only the set at _currentCellPopSet is read; the constructor puts the default set at
		/// index 0.
		/// </summary>
		protected List<CellPop[]>	_cellPopSets;
		protected int				_currentCellPopSet;

		protected Grid				_grid;
		protected int				_rows;
		protected int				_columns;
		protected Cell[]			_cells;

		/// <summary>
		/// Per row: the rightmost empty cell first, then those of its empty neighbours that
		/// FindVacantCellGroups accepts.
		/// </summary>
		protected CellList[]		_vacants;
		/// <summary>
		/// Column of each row's rightmost empty cell, captured once per _produce before any
		/// placement and passed to ProduceCell.
		/// </summary>
		protected int[]				_rightColumns;
		protected CellList[]		_selected;
		protected Cell[]			_newCells;

		/// <summary>
		/// Scratch space for FindAllGroups: one list per possible group, plus visited flags indexed
		/// by cell offset.
		/// </summary>
		protected CellList[]		_groups;
		protected bool[]			_gridGroups;
		
		protected int[]				_bestValues;
		protected int				_bestScore;

		//追加パネルフラグ
		private uint				_rainbowProduceCount;	// 1オーダー内での虹パネルの発生カウントの間隔
		private PuzzleController	_puzzleCtrl;
		private uint				_rainbowProgressTurn;	// ある一定のタイミング以降虹パネルの発生を阻害するためのカウント

		// パネル発生を送信できる形で持っておく
		private SocketProducePuzzleData _sendProduceData;
		
		// パネルの送信データ
		private List<SocketPuzzleData> _socketPuzzleData;

		public CellProducer(CellPop[] defaultSet, PuzzleController puzzleCtrl)
		{
			_newCells		= new Cell[NEWCELLMAX];
			_bestValues	= new int[NEWCELLMAX];

			_cellPopSets	= new List<CellProducer.CellPop[]>(4);

			_vacants		= null;
			_groups			= null;

			_puzzleCtrl = puzzleCtrl;
			ResetRainbowProgressTurn();
			_cellPopSets.Add(defaultSet);
		}
		
		public virtual void Produce(Grid grid)
		{
			QuestController questCtrl = QuestController.Instance;
			bool isSendProduce = false;
			// Only the multiplayer master outside super chain mode records and sends placements.
			if(questCtrl.IsMultiplayer
				&& questCtrl.gameRoomManager.IsMaster
				&& !questCtrl.IsSuperChainMode
			)
			{
				isSendProduce = true;
				_sendProduceData = new SocketProducePuzzleData();
				_socketPuzzleData = new List<SocketPuzzleData>();
			}
			
			_produce( grid, isSendProduce );
		}
		
		/// <summary>
		/// Unlike Produce, this sends even in super chain mode, and does nothing when not the
		/// master.
		/// </summary>
		public virtual void ReProduceForMulti(Grid grid)
		{
			QuestController questCtrl = QuestController.Instance;
			bool isSendProduce = true;
			
			if(questCtrl.IsMultiplayer
				&& questCtrl.gameRoomManager.IsMaster
			)
			{
				//パネル生成の再設定
				_sendProduceData = new SocketProducePuzzleData();
				_socketPuzzleData = new List<SocketPuzzleData>();
				
				_produce( grid, isSendProduce );
			}
		}
		
		protected void _produce(Grid grid, bool isSendProduce)
		{
			QuestController questCtrl = QuestController.Instance;
			
			Reset(grid);
			FindVacantCellGroups();
			
			int r,c;
			for(r=0;r<_rows;r++)
			{
				if(_vacants[r].Count > 0)
				{
					// Later placements in this row still use this value, even after the row's
					// vacant list changes.
					_rightColumns[r] = _vacants[r].First.Column;
				}
			}
			
			// Rows with two candidates are preferred so pairs are placed; the loop falls back to
			// single cells once none remain.
			CellList group = SelectRandomCellGroup(NEWCELLMAX);

			InitProduceRainbowFlag();
			IncrementRainbowProgressTurn();

			while(true)
			{
				if(group == null){
					group = SelectRandomCellGroup(1);
					if(group == null){
						// Producing any rainbow value in this call restarts the turn count that
						// gates rainbow panels.
						if(_rainbowProduceCount > 0)
						{
							ResetRainbowProgressTurn();
						}
						if(isSendProduce)
						{
							// パネル生成データを送信する
							_sendProduceData.puzzleCount = _socketPuzzleData.Count;
							_sendProduceData.puzzleData = new SocketPuzzleData[_socketPuzzleData.Count];
							for(int i=0;i<_socketPuzzleData.Count;i++)
							{
								_sendProduceData.puzzleData[i] = _socketPuzzleData[i];
							}
							questCtrl.gameRoomManager.SendProduceCell(_sendProduceData);
						}
						return;
					}
				}
				// Reset for every group, so the first scored candidate beats it unless Evaluate
				// returns int.MinValue.
				_bestScore = int.MinValue;
				int countNewCells = ComputeBestCells(group);
				
				for(r=0;r<countNewCells;r++)
				{
					_newCells[r].Value = _bestValues[r];
					
					// c holds the row here, which indexes _rightColumns.
					c = _newCells[r].Row;
					
					_grid.ProduceCell(_newCells[r], _rightColumns[c]);
					
					if(isSendProduce)
					{
						// パネル生成データを保存しておく
						SocketPuzzleData cellData = new SocketPuzzleData();
						cellData.column = _newCells[r].Column;
						cellData.row = _newCells[r].Row;
						cellData.value = _newCells[r].Value;
						cellData.gimmickValue = 0;
						cellData.rightCol = _rightColumns[c];
						_socketPuzzleData.Add(cellData);
					}
				}
				
				FindVacantCellGroups();
				
				group = null;
			}
		}

		/// <summary>
		/// Buffers are reallocated only when the grid's dimensions change; otherwise they are
		/// reused.
		/// </summary>
		protected void Reset(Grid grid)
		{
			_grid		= grid;
			_rows		= grid.Rows;
			_columns	= grid.Columns;
			_cells		= grid.Cells;
			
			if(_vacants == null || _vacants.Length != _rows)
			{
				_vacants		= new CellList[_rows];
				_selected		= new CellList[_rows];
				_rightColumns	= new int[_rows];
				for(int row = 0; row < _rows; row++)
					_vacants[row] = new CellList(6);
			}

			if(_groups == null || _groups.Length != (_rows * _columns))
			{
				_groups = new CellList[_rows * _columns];
				_gridGroups = new bool[_groups.Length];
				
				int i = 0, imax = _groups.Length;
				
				while(i < imax){
					_groups[i++] = new CellList(6);
				}
			}
		}
		
		protected void FindVacantCellGroups()
		{
			// 各列で 最右列の空パネルを探す
			int r = 0;
			for(; r < _rows; r++)
			{
				_vacants[r].Clear();

				// o is the last cell of row r in row-major _cells; with 6 columns and r = 1, o
				// starts at 11 and scans left to 6.
				int o = (r + 1) * _columns - 1;
				int i = _columns - 1;
				
				while(i >= 0)
				{
					Cell vCell = _cells[o];
					if(vCell != null && vCell.Value == 0)
					{
						_vacants[r].Add(vCell);
						break;
					}
					i--;
					o--;
				}
			}
			
			r = 0;
			for(; r < _rows; r++)
			{
				if(_vacants[r].Count == 0)
					continue;
				
				Cell vCell = _vacants[r].First;

				foreach(Cell c in vCell.Neighbours)
				{
					if(c.Value != 0) continue;
					
					int row = c.Row;
					
					// Accepts an empty neighbour in the same row, or one that is another row's
					// rightmost empty cell.
					if(r == row || 
					   (row > r && row < _rows && _vacants[row].First == c) || 
					   (row < r && row >= 0 && _vacants[row].First == c))
					{
						_vacants[r].Add(c);
					}
				}
			}
		}
		
		protected CellList SelectRandomCellGroup(int minCount)
		{
			int countSelected = 0;
			
			int i = 0;
			foreach(CellList vacant in _vacants)
			{
				if(vacant.Count >= minCount)
				{
					_selected[countSelected] = vacant;
					countSelected++;
				}
				i++;
			}
			
			switch(countSelected)
			{
			case 0:
				return null;
			case 1:
				i = 0;
				break;
			default:
				// Random.Range with int arguments excludes the maximum, so each selected row is
				// equally likely.
				i = Random.Range(0, countSelected);
				break;
			}
			
			return _selected[i];
		}
		
		protected int ComputeBestCells(CellList group)
		{
			int countNewCells = (group.Count >= 2)?(2):(1);
			int i, j, k;
			
			CellPop[] m_CellPops = _cellPopSets[_currentCellPopSet];
			
			_bestValues[0]	= m_CellPops[0].cellValue;
			_newCells[0]	= group[0];
			
			if(countNewCells == 2)
			{
				_bestValues[1]	= m_CellPops[0].cellValue;
				_newCells[1]	= group[1];
				
				// Tries every ordered pair except index 3, the pair 5 and 5, and indices blocked
				// by the rainbow rules. Values are written into the cells so that Evaluate scores
				// the real board.
				for(i=0;i<m_CellPops.Length;i++)
				{
					if(i == 3)
					{
						continue;
					}

					if(!IsEnableProduceRainbowPanel(i))
					{
						continue;
					}
					
					_newCells[0].Value = m_CellPops[i].cellValue;
					
					for(j=0;j<m_CellPops.Length;j++)
					{
						if(j == 3)
						{
							continue;
						}

						if(i == 5 && j == 5)
						{
							continue;
						}

						if(!IsEnableProduceRainbowPanel(j))
						{
							continue;
						}
						
						_newCells[1].Value = m_CellPops[j].cellValue;
						k = Evaluate(m_CellPops[i],m_CellPops[j]);

						if(k > _bestScore)
						{
							_bestScore		= k;
							_bestValues[0]	= m_CellPops[i].cellValue;
							_bestValues[1]	= m_CellPops[j].cellValue;
						}
					}
				}
			}
			else
			{
				for(j=0;j<m_CellPops.Length;j++)
				{
					if(j == 3)
					{
						continue;
					}

					if(!IsEnableProduceRainbowPanel(j))
					{
						continue;
					}

					_newCells[0].Value = m_CellPops[j].cellValue;
					
					k = Evaluate(m_CellPops[j],null);
					
					if(k > _bestScore)
					{
						_bestScore		= k;
						_bestValues[0]	= m_CellPops[j].cellValue;
					}
				}
			}

			// If every candidate scored int.MinValue, the defaults from m_CellPops[0] remain. A
			// step counts once even if both cells get 6.
			if(_bestValues[0] == 6 ||
			   (countNewCells == 2 && _bestValues[1] == 6) )
			{
				_rainbowProduceCount++;
			}

			return countNewCells;
		}

		/// <summary>
		/// Index 5 is allowed only while fewer than rainbowProduceMax have been produced in this
		/// call and at least rainbowRequireTurn calls have passed since the last reset.
		/// </summary>
		private bool IsEnableProduceRainbowPanel(int weaponTypeNumber)
		{
			bool ret = true;

			if(weaponTypeNumber == 5)
			{
				// 虹パネルの最大発生数を超えているか調べる
				
				if(_rainbowProduceCount >= _puzzleCtrl.rainbowProduceMax)
				{
					ret = false;
				}
				else
				{
					// 一定以上ターンが経過しているか調べる
					if(_rainbowProgressTurn < _puzzleCtrl.rainbowRequireTurn)
					{
						ret = false;
					}
				}
			}

			return ret;
		}
		
		/// <summary>
		/// Flood fill over Neighbours by equal value. It returns the number of groups, with each
		/// group's cells stored in _groups.
		/// </summary>
		protected int FindAllGroups()
		{
			int i,j;
			int count_groups = 0;
			int total_grid = _rows*_columns;

			i = total_grid;

			while(i > 0){_gridGroups[--i] = false;}
			
			for(i=0;i<total_grid;i++)
			{
				Cell cell = _cells[i];
				
				if (cell != null && cell.Value != 0 && !_gridGroups[i])
				{
					CellList group = _groups[count_groups++];
					
					group.Clear();
					group.Add(cell);
					
					_gridGroups[i] = true;
					
					j = 0;
					
					// The group list doubles as the queue; j walks it while new matches are
					// appended.
					while(j < group.Count)
					{
						cell = group[j++];

						foreach(Cell c in cell.Neighbours)
						{
							if(c.Value == cell.Value && !_gridGroups[c.Offset])
							{
								_gridGroups[c.Offset] = true;
								group.Add(c);
							}
						}
					}
				}
			}
			
			return count_groups;
		}
		
		/// <summary>
		/// Returns int.MinValue if no group has 3 or more cells, or if any candidate's probability
		/// is not positive. Example: 30 cells, 12 groups, goodGroupCount 10, factor 2: i = 30 - 2 =
		/// 28, giving 28 * 100 * 2 / 30 = 186 points.
		/// </summary>
		protected int Evaluate(CellPop cellPop1, CellPop cellPop2)
		{
			int d,i;
			int total_grid	= _rows*_columns;
			int total_third	= total_grid/3;
			int total_half	= total_grid/2;
			
			int count_groups = FindAllGroups();

			int count_three = 0;
			int count_two = 0;
			for(i=0;i<count_groups;i++)
			{
				if(_groups[i].Count > 2)
					count_three++;
				else
				if(_groups[i].Count > 1)
					count_two++;
			}

			int score = 0;
			
			if(count_three == 0)
			{
				return int.MinValue;
			}
			
			d = 0;
			
			float allProb = cellPop1.probabilityNormal;
			
			if(cellPop1.probability <= 0)	return int.MinValue;
			
			if(cellPop2 != null)
			{
				if(cellPop2.probability <= 0)	return int.MinValue;
				
				// For a pair, the weight is the mean of both normalised probabilities.
				allProb = (allProb + cellPop2.probabilityNormal)/2.0f;
			}
			
			i = total_grid - Mathf.Abs(count_groups - goodGroupCount);
			if(i > 0)
			{
				i = (i * 100 * goodGroupCountFactor)/total_grid;
				d += i;
			}
			
			i = total_half - Mathf.Abs(count_two - goodTwoCount);
			if(i > 0){
				i = (i * 100 * goodTwoCountFactor)/total_half;
				d += i;
			}
			
			i = total_third - Mathf.Abs(count_three - goodThreeCount);
			if(i > 0){
				i = (i * 100 * goodThreeCountFactor)/total_third;
				d += i;
			}
			
			// Example: with allProb 0.4, the range is Random.Range(0, 202), so 0 to 201 times
			// goodRandomFactor, then scaled by 0.4 on the next line.
			i = goodRandomFactor*Random.Range(0,Mathf.CeilToInt(allProb * 5.0f * 101));
			i = (int)( i * 1.0f * allProb );//出現率が低い候補のランダム影響を少々下げる
			d += i;

			score = d;
			
			return score;
		}

		// 追加パネルフラグ(虹)処理

		protected void InitProduceRainbowFlag()
		{
			_rainbowProduceCount = 0;
		}

		protected void ResetRainbowProgressTurn()
		{
			_rainbowProgressTurn = 0;
		}

		protected void IncrementRainbowProgressTurn()
		{
			_rainbowProgressTurn++;
		}

	}
}
