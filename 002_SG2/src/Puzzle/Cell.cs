/*
 * Holds one board position: its row, column, index in the grid array, cell value, gimmick value,
 * effect state and neighbour list. Grid creates the cells and fills Neighbours, and Chain reads
 * them to check adjacency.
 */
using System;

namespace Puzzle
{
	public class Cell
	{
		public enum GimmickEffectStatus
		{
			NONE = 0,
			DANGER_ZONE
		}

		protected int _row;
		protected int _column;
		protected int _offset;
		protected int _value;
		protected int _gimmickValue;
		protected CellList _neighbours;
		protected Cell.GimmickEffectStatus _gimmmickEffectState;
		public Cell(int row, int column, int offset, int val = 0)
		{
			this._row = row;
			this._column = column;
			this._offset = offset;
			this._value = val;
			this._neighbours = null;
			this._gimmickValue = 0;
		}

		/// <summary>
		/// The copy keeps position and both values but not neighbours or GimmickEffectState.
		/// HasNeighbour cannot be used on it until Neighbours is set.
		/// </summary>
		public Cell(Cell other)
		{
			this._row = other._row;
			this._column = other._column;
			this._offset = other._offset;
			this._value = other._value;
			this._gimmickValue = other._gimmickValue;
			this._neighbours = null;
		}

		public int Row
		{
			get
			{
				return this._row;
			}
		}

		public int Column
		{
			get
			{
				return this._column;
			}
		}

		public int Offset
		{
			get
			{
				return this._offset;
			}
		}

		public int Value
		{
			get
			{
				return this._value;
			}
			set
			{
				this._value = value;
			}
		}

		public int GimmickValue
		{
			get
			{
				return this._gimmickValue;
			}
			set
			{
				this._gimmickValue = value;
			}
		}

		public CellList Neighbours
		{
			get
			{
				return this._neighbours;
			}
			set
			{
				this._neighbours = value;
			}
		}

		public Cell.GimmickEffectStatus GimmickEffectState
		{
			get
			{
				return this._gimmmickEffectState;
			}
			set
			{
				this._gimmmickEffectState = value;
			}
		}

		public bool HasNeighbour(Cell cell)
		{
			// Needs Neighbours set first, as Grid.SetupCellNeighbours does; on a null list this
			// throws.
			return this._neighbours.Contains(cell);
		}
	}
}
