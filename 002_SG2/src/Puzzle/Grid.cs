/*
 * Owns the board as a flat array of rows times columns slots, where odd rows have no cell in their
 * last column. Each cell is linked to up to six neighbours in a staggered pattern. Chain consumes
 * cells here, ShiftCells packs the remaining values toward the right end of each row, and the
 * CellProducer refills the board through ProduceCells. Each step raises an event for listeners.
 * ProduceRecvDataCells applies values received from another player.
 */
using UnityEngine;

namespace Puzzle
{
	public class Grid
	{
		public delegate void OnDidConsumeCellHandler(Cell cell);

		public delegate void OnDidProduceCellHandler(Cell cell, int rightColumn);

		public delegate void OnDidShiftCellHandler(Cell from, Cell to);

		protected Cell[] _cells;

		protected int _rows;

		protected int _columns;

		protected CellProducer _producer;

		public event Grid.OnDidProduceCellHandler OnDidProduceCell;

		public event Grid.OnDidConsumeCellHandler OnDidConsumeCell;

		public event Grid.OnDidShiftCellHandler OnDidShiftCell;

		public Grid(int rows, int columns, CellProducer producer)
		{
			this._rows = rows;
			this._columns = columns;
			this._producer = producer;
			this._cells = new Cell[this._columns * this._rows];
			int offset = 0;
			for (int i = 0; i < rows; i++)
			{
				int j;
				for (j = 0; j < columns - 1; j++)
				{
					this._cells[offset] = new Cell(i, j, offset, 0);
					offset++;
				}
				// Even rows fill the last column and odd rows leave it null, so with 7 columns row
				// 0 has 7 cells and row 1 has 6. offset still advances, keeping index = row *
				// columns + column.
				if (i % 2 == 0)
				{
					this._cells[offset] = new Cell(i, j, offset, 0);
				}
				else
				{
					this._cells[offset] = null;
				}
				offset++;
			}
			this.SetupCellNeighbours();
		}

		public Cell[] Cells
		{
			get
			{
				return this._cells;
			}
		}

		public int Rows
		{
			get
			{
				return this._rows;
			}
		}

		public int Columns
		{
			get
			{
				return this._columns;
			}
		}

		public CellProducer Producer
		{
			get
			{
				return this._producer;
			}
			set
			{
				this._producer = value;
			}
		}

		protected void SetupCellNeighbours()
		{
			for (int i = 0; i < this._rows; i++)
			{
				for (int j = 0; j < this._columns; j++)
				{
					Cell cell = this.GetCellAt(i, j);
					if (cell != null)
					{
						CellList list = new CellList(6);
						Cell neighbour = this.GetCellAt(i - 1, j);
						if (neighbour != null)
						{
							list.Add(neighbour);
						}
						neighbour = this.GetCellAt(i + 1, j);
						if (neighbour != null)
						{
							list.Add(neighbour);
						}
						neighbour = this.GetCellAt(i, j - 1);
						if (neighbour != null)
						{
							list.Add(neighbour);
						}
						neighbour = this.GetCellAt(i, j + 1);
						if (neighbour != null)
						{
							list.Add(neighbour);
						}
						int diagonalDirection;
						// Rows are staggered, so the two diagonal neighbours lie to the left on
						// even rows and to the right on odd rows. Cell (2,3) gets (1,2) and (3,2),
						// while (1,3) gets (0,4) and (2,4).
						if (i % 2 == 0)
						{
							diagonalDirection = -1;
						}
						else
						{
							diagonalDirection = 1;
						}
						neighbour = this.GetCellAt(i - 1, j + diagonalDirection);
						if (neighbour != null)
						{
							list.Add(neighbour);
						}
						neighbour = this.GetCellAt(i + 1, j + diagonalDirection);
						if (neighbour != null)
						{
							list.Add(neighbour);
						}
						cell.Neighbours = list;
					}
				}
			}
		}

		public int GetIndexForCellAt(int row, int column)
		{
			if (row < 0 || row >= this._rows || column < 0 || column >= this._columns)
			{
				return -1;
			}
			int index = this._columns * row + column;
			// Null slots, the last column of odd rows, count as off the board.
			if (this._cells[index] == null)
			{
				return -1;
			}
			return index;
		}

		public Cell GetCellAt(int row, int column)
		{
			int index = this.GetIndexForCellAt(row, column);
			if (index < 0)
			{
				return null;
			}
			return this._cells[index];
		}

		public void ConsumeCell(Cell cell)
		{
			// The event fires before the value is cleared, so handlers still see the consumed
			// value.
			if (this.OnDidConsumeCell != null)
			{
				this.OnDidConsumeCell(cell);
			}
			cell.Value = 0;
		}

		public void ReproduceCells()
		{
			// Every existing cell first reports a produce event at its own column, then the
			// producer is asked to fill the board.
			foreach (Cell cell in this._cells)
			{
				if (cell != null)
				{
					this.ProduceCell(cell, cell.Column);
				}
			}
			this.ProduceCells();
		}

		public void ShiftCells()
		{
			for (int i = 0; i < this._rows; i++)
			{
				Cell row_firstNoEmptyCell = null;
				Cell column_lastInsertedCell = null;
				// Scans right to left and moves each non-empty value into the next slot left of
				// those already kept. The first value lands in row_firstNoEmptyCell, the rightmost
				// existing cell, empty or not. With columns 0 to 3 holding A, 0, B, 0, B moves to
				// column 3 and A to column 2.
				for (int j = this._columns - 1; j >= 0; j--)
				{
					Cell cell = this.GetCellAt(i, j);
					if (cell != null)
					{
						if (row_firstNoEmptyCell == null)
						{
							row_firstNoEmptyCell = cell;
						}
						if (cell.Value != 0)
						{
							if (column_lastInsertedCell == null)
							{
								if (cell == row_firstNoEmptyCell)
								{
									column_lastInsertedCell = cell;
								}
								else
								{
									column_lastInsertedCell = row_firstNoEmptyCell;
									this.ShiftCell(cell, column_lastInsertedCell);
								}
							}
							else
							{
								int next_column = column_lastInsertedCell.Column - 1;
								if (next_column == j)
								{
									column_lastInsertedCell = cell;
								}
								else
								{
									column_lastInsertedCell = this.GetCellAt(i, next_column);
									this.ShiftCell(cell, column_lastInsertedCell);
								}
							}
						}
					}
				}
			}
		}

		protected void ShiftCell(Cell from, Cell to)
		{
			// The gimmick value moves with the value, and the source is cleared before the event
			// so handlers see the final state of both cells.
			to.Value = from.Value;
			to.GimmickValue = from.GimmickValue;
			from.Value = 0;
			from.GimmickValue = 0;
			if (this.OnDidShiftCell != null)
			{
				this.OnDidShiftCell(from, to);
			}
		}

		public void ProduceCells()
		{
			this._producer.Produce(this);
		}

		public void ReProduceCellsForMulti()
		{
			this._producer.ReProduceForMulti(this);
		}

		public void ProduceCell(Cell cell, int rightColumn)
		{
			if (this.OnDidProduceCell != null)
			{
				this.OnDidProduceCell(cell, rightColumn);
			}
		}

		public void ProduceRecvDataCells(SocketProducePuzzleData recvData)
		{
			foreach (SocketPuzzleData producedData in recvData.puzzleData)
			{
				Cell cell = this.GetCellAt(producedData.row, producedData.column);
				if (cell == null)
				{
					continue;
				}
				cell.Value = producedData.value;
				cell.GimmickValue = producedData.gimmickValue;
				this.ProduceCell(cell, producedData.rightCol);
			}
			// Positions with no cell were skipped above; neighbour lists are rebuilt after all
			// data is applied.
			this.SetupCellNeighbours();
		}
	}
}
