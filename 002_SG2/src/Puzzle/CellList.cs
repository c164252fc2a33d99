/*
 * A List of cells whose First and Last return null instead of throwing when empty. Capacity
 * defaults to six, the most neighbours a grid cell gets.
 */
using System;
using System.Collections.Generic;

namespace Puzzle
{
	public class CellList : List<Cell>
	{
		public Cell First
		{
			get
			{
				if (base.Count <= 0)
				{
					return null;
				}
				return base[0];
			}
		}

		public Cell Last
		{
			get
			{
				if (base.Count <= 0)
				{
					return null;
				}
				return base[base.Count - 1];
			}
		}

		public CellList(int defaultCapacity = 6) : base(defaultCapacity)
		{
		}
	}
}
