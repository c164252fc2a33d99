/*
 * Tracks the path of cells a player drags across the grid and resolves it. ConnectCell grows the
 * path or backs it off one cell at a time and raises connect and disconnect events. Complete
 * discards a path shorter than RequireChainCount. Otherwise, outside super chain mode, it triggers
 * adjacent mines; it then consumes the path cells, shifts and refills the Grid and raises the
 * will/did events. CompleteForMultiplayerRecvData runs the same resolution for a path received
 * over the network, and the count helpers read path values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Puzzle
{
	public class Chain
	{
		public delegate bool OnDidActiveGimmickCellHandler(SG2.WeaponType gimmick_type, CellList cells);

		public delegate void OnDidConnectCellHandler(Cell cell);

		public delegate void OnDidDisconnectCellHandler(Cell cell);

		public delegate void OnDidSucceedCompleteHandler();

		public delegate void OnWillFailCompleteHandler();

		public delegate void OnWillSucceedCompleteHandler();

		public const int DefaultRequireChainCount = 3;

		protected Grid _grid;

		protected CellList _cellList;

		public int RequireChainCount { get; set; }
		public event Chain.OnDidConnectCellHandler OnDidConnectCell;

		public event Chain.OnDidDisconnectCellHandler OnDidDisconnectCell;

		public event Chain.OnWillSucceedCompleteHandler OnWillSucceedComplete;

		public event Chain.OnDidSucceedCompleteHandler OnDidSucceedComplete;

		public event Chain.OnWillFailCompleteHandler OnWillFailComplete;

		public event Chain.OnDidActiveGimmickCellHandler OnDidActiveGimmickCell;

		public CellList CellList
		{
			get
			{
				return this._cellList;
			}
		}

		/// <summary>
		/// This is the first cell's value; on an empty path First is null, so this throws.
		/// </summary>
		public int CellValue
		{
			get
			{
				return this._cellList.First.Value;
			}
		}

		public int Length
		{
			get
			{
				return this._cellList.Count;
			}
		}

		public Chain(Grid grid)
		{
			this._grid = grid;
			this._cellList = new CellList(6);
			this.RequireChainCount = 3;
		}

		/// <summary>
		/// Each cell is copied with new Cell, so the copy's cells are separate objects and have no
		/// neighbours.
		/// </summary>
		public Chain(Chain other)
		{
			this._grid = other._grid;
			this._cellList = new CellList(other._cellList.Count);
			foreach (Cell cell in other.CellList)
			{
				this._cellList.Add(new Cell(cell));
			}
		}

		public bool ConnectCell(Cell cell)
		{
			// Value 0 marks an emptied cell, as ConsumeCell and ShiftCell leave it, and such a
			// cell never joins.
			if (cell.Value == 0)
			{
				return false;
			}
			if (this._cellList.Count == 0)
			{
				// Value 7 is the value that Complete treats as a mine, so a path may not start on
				// one.
				if (cell.Value == 7L)
				{
					UnityEngine.Debug.Log("ConnectCell:Mine Panel Disabled.");
					return false;
				}
				this._cellList.Add(cell);
				if (this.OnDidConnectCell != null)
				{
					this.OnDidConnectCell(cell);
				}
				return true;
			}
			else
			{
				Cell lastCell = this._cellList.Last;
				if (lastCell == cell)
				{
					return false;
				}
				// Values are compared only with the last cell, and value 6 matches anything. A
				// path can therefore change value through it: 2, 6, 3 is accepted.
				if (lastCell.Value != cell.Value && lastCell.Value != 6L && cell.Value != 6L)
				{
					return false;
				}
				if (lastCell.Value == 7L || cell.Value == 7L)
				{
					return false;
				}
				// Touching a cell already in the path is allowed only for the second-last one,
				// which backs up one step. With path a, b, c, touching b removes c and reports c
				// as disconnected.
				if (this._cellList.Contains(cell))
				{
					if (this._cellList.Count <= 1)
					{
						return false;
					}
					Cell secondLastCell = this._cellList[this._cellList.Count - 2];
					if (secondLastCell != cell)
					{
						return false;
					}
					this._cellList.RemoveAt(this._cellList.Count - 1);
					if (this.OnDidDisconnectCell != null)
					{
						this.OnDidDisconnectCell(lastCell);
					}
					return true;
				}
				else
				{
					// A new cell must be one of the last cell's neighbours as built by Grid.
					if (cell.HasNeighbour(lastCell))
					{
						this._cellList.Add(cell);
						if (this.OnDidConnectCell != null)
						{
							this.OnDidConnectCell(cell);
						}
						return true;
					}
					return false;
				}
			}
		}

		public void Complete()
		{
			QuestController quest_controller = QuestController.Instance;
			// A short path is dropped without consuming anything. In multiplayer outside super
			// chain mode, the player whose turn it is tells the room to cancel.
			if (this._cellList.Count < this.RequireChainCount)
			{
				if (this.OnWillFailComplete != null)
				{
					this.OnWillFailComplete();
				}
				this._cellList.Clear();
				if (!quest_controller.IsSuperChainMode && quest_controller.IsMultiplayer && quest_controller.gameRoomManager.IsMyTurn)
				{
					quest_controller.gameRoomManager.SendConnectCancel();
				}
				return;
			}
			Dictionary<SG2.WeaponType, CellList> gimmickList = new Dictionary<SG2.WeaponType, CellList>();
			bool disable_consume = true;
			if (!QuestController.Instance.IsSuperChainMode)
			{
				// Each mine next to any path cell is consumed and collected under WeaponType.Mine.
				// Consuming sets its value to 0, so a mine touching several path cells is
				// collected only once.
				foreach (Cell c in this._cellList)
				{
					foreach (Cell nei in c.Neighbours)
					{
						if (nei.Value == 7L)
						{
							this._grid.ConsumeCell(nei);
							if (!gimmickList.ContainsKey(SG2.WeaponType.Mine))
							{
								gimmickList.Add(SG2.WeaponType.Mine, new CellList(6));
							}
							gimmickList[SG2.WeaponType.Mine].Add(nei);
						}
					}
				}
				if (this.OnDidActiveGimmickCell != null)
				{
					foreach (SG2.WeaponType key in gimmickList.Keys)
					{
						bool ret2 = this.OnDidActiveGimmickCell(key, gimmickList[key]);
						// If any gimmick handler returns false, OnWillSucceedComplete is skipped,
						// but consumption below still happens.
						if (disable_consume && !ret2)
						{
							disable_consume = false;
						}
					}
				}
			}
			if (this.OnWillSucceedComplete != null && disable_consume)
			{
				this.OnWillSucceedComplete();
			}
			if (!quest_controller.IsSuperChainMode && quest_controller.IsMultiplayer && quest_controller.gameRoomManager.IsMyTurn)
			{
				// This is sent while the path cells still hold their values; the loop below sets
				// them to 0.
				quest_controller.gameRoomManager.SendConsumeCell(this._cellList);
			}
			foreach (Cell cell2 in this._cellList)
			{
				this._grid.ConsumeCell(cell2);
			}
			this._grid.ShiftCells();
			// In multiplayer outside super chain mode, only the room master creates new cells;
			// otherwise this client always does.
			if (quest_controller.IsMultiplayer && !quest_controller.IsSuperChainMode)
			{
				if (quest_controller.gameRoomManager.IsMaster)
				{
					this._grid.ProduceCells();
				}
			}
			else
			{
				this._grid.ProduceCells();
			}
			if (this.OnDidSucceedComplete != null)
			{
				this.OnDidSucceedComplete();
			}
		}

		public void CompleteForMultiplayerRecvData()
		{
			// Same resolution as Complete but for a received path. There is no length check and
			// nothing is sent back. Refill happens only on the multiplayer master, super chain
			// mode included.
			Dictionary<SG2.WeaponType, CellList> gimmickList = new Dictionary<SG2.WeaponType, CellList>();
			bool disable_consume = true;
			if (!QuestController.Instance.IsSuperChainMode)
			{
				foreach (Cell c in this._cellList)
				{
					foreach (Cell nei in c.Neighbours)
					{
						if (nei.Value == 7L)
						{
							this._grid.ConsumeCell(nei);
							if (!gimmickList.ContainsKey(SG2.WeaponType.Mine))
							{
								gimmickList.Add(SG2.WeaponType.Mine, new CellList(6));
							}
							gimmickList[SG2.WeaponType.Mine].Add(nei);
						}
					}
				}
				if (this.OnDidActiveGimmickCell != null)
				{
					foreach (SG2.WeaponType key in gimmickList.Keys)
					{
						bool ret2 = this.OnDidActiveGimmickCell(key, gimmickList[key]);
						if (disable_consume && !ret2)
						{
							disable_consume = false;
						}
					}
				}
			}
			if (this.OnWillSucceedComplete != null && disable_consume)
			{
				this.OnWillSucceedComplete();
			}
			foreach (Cell cell in this._cellList)
			{
				this._grid.ConsumeCell(cell);
			}
			this._grid.ShiftCells();
			QuestController quest_controller = QuestController.Instance;
			if (quest_controller.IsMultiplayer && quest_controller.gameRoomManager.IsMaster)
			{
				this._grid.ProduceCells();
			}
			if (this.OnDidSucceedComplete != null)
			{
				this.OnDidSucceedComplete();
			}
		}

		public bool IsContainsWeaponType(int weaponType)
		{
			bool ret = false;
			for (int i = 0; i < this.CellList.Count; i++)
			{
				if (this.CellList[i].Value == weaponType)
				{
					ret = true;
					break;
				}
			}
			return ret;
		}

		public uint GetChainCount()
		{
			return (uint)this.CellList.Count;
		}

		/// <summary>
		/// Returns 0 unless some cell matches weaponType exactly. Otherwise it counts exact
		/// matches, plus value-6 cells when isContainsRainbow is set. Values 2, 6, 2, 6 give 4 for
		/// type 2, or 2 with the flag off, and 0 for type 3.
		/// </summary>
		public int GetCellCountByWeaponType(int weaponType, bool isContainsRainbow = true)
		{
			int cellCount = 0;
			if (this.IsContainsWeaponType(weaponType))
			{
				for (int i = 0; i < this.CellList.Count; i++)
				{
					if (this.CellList[i].Value == weaponType)
					{
						cellCount++;
					}
					else if (this.CellList[i].Value == 6 && isContainsRainbow)
					{
						cellCount++;
					}
				}
			}
			return cellCount;
		}
	}
}
