using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

namespace Puzzle
{
	/// <summary>
	/// Tutorial producer: cells come from a map of values per row, so the board is the same every
	/// time. Cells the map does not cover are left to the normal producer.
	/// </summary>
	public class MapCellProducer : CellProducer
	{
		// Map lines count from the top of the board, like the enable map; each line holds the
		// values still to come into that row, first value first.
		protected List<List<int>>		_map;

		// Map colours to cell values, set per base weapon type.
		protected Dictionary<int, int>	_translateColors;

		public MapCellProducer(CellPop[] defaultSet, PuzzleController puzzleCtrl)
			: base(defaultSet, puzzleCtrl)
		{
			_map = new List<List<int>>();
			_translateColors = new Dictionary<int, int>();
		}

		/// <summary>
		/// What is left of the map, in the form Load reads back (saved with the battle state).
		/// </summary>
		public string[] ProduceMap
		{
			get
			{
				string[] lines = new string[_map.Count];
				for(int i = 0; i < _map.Count; i++)
				{
					lines[i] = string.Join(",", _map[i].ConvertAll(v => v.ToString()).ToArray());
				}
				return lines;
			}
		}

		/// <summary>
		/// Reads Resources/tutorial/{index}/cellmap: one line of comma separated values per row,
		/// lines starting with '#' are comments.
		/// </summary>
		public bool Load(int dataFileIndex)
		{
			string fileName = string.Format("tutorial/{0}/cellmap", dataFileIndex);
			TextAsset textMap = (TextAsset)Resources.Load(fileName, typeof(TextAsset));
			if(textMap == null)
			{
				Dbg.Error("load failed:" + fileName, null);
				return false;
			}

			List<string> lines = new List<string>();
			string line;
			using(StringReader sr = new StringReader(textMap.text))
			{
				while((line = sr.ReadLine()) != null)
				{
					if(line.Length <= 0 || line[0] == '#')
					{
						continue;
					}
					lines.Add(line);
				}
			}
			Resources.UnloadAsset(textMap);

			Load(lines.ToArray());
			return true;
		}

		public void Load(string[] produceMap)
		{
			_map.Clear();
			char[] delimiter = new char[] { ',' };
			foreach(string line in produceMap)
			{
				List<int> values = new List<int>();
				if(line != null)
				{
					foreach(string s in line.Split(delimiter, StringSplitOptions.RemoveEmptyEntries))
					{
						values.Add(Convert.ToInt32(s.Trim()));
					}
				}
				_map.Add(values);
			}
		}

		public void SetTranslateColor(int mapColor, int cellValue)
		{
			_translateColors[mapColor] = cellValue;
		}

		/// <summary>
		/// Fills each row's vacant cells from the right, taking values from the map; a 0 in the map
		/// leaves its cell to the normal producer, which then fills what remains.
		/// </summary>
		public override void Produce(Grid grid)
		{
			int rows = grid.Rows;
			for(int r = 0; r < rows; r++)
			{
				int line = rows - r - 1;
				if(line >= _map.Count)
				{
					continue;
				}
				List<int> values = _map[line];

				int rightColumn = -1;
				for(int c = grid.Columns - 1; c >= 0 && values.Count > 0; c--)
				{
					Cell cell = grid.GetCellAt(r, c);
					if(cell == null || cell.Value != 0)
					{
						continue;
					}
					if(rightColumn < 0)
					{
						rightColumn = c;
					}

					int value = values[0];
					values.RemoveAt(0);
					if(value == 0)
					{
						continue;
					}
					cell.Value = TranslateColor(value);
					grid.ProduceCell(cell, rightColumn);
				}
			}

			base.Produce(grid);
		}

		protected int TranslateColor(int mapColor)
		{
			int cellValue;
			if(_translateColors.TryGetValue(mapColor, out cellValue))
			{
				return cellValue;
			}
			return mapColor;
		}
	}
}
