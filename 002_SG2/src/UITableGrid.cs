/*
 * A virtualized grid: _count items are placed maxPerLine to a row, and only rows that meet the
 * panel's clip area get GameObjects. AdjustVisibleLine finds the scroll offset, destroys cells
 * that went out of range, creates missing ones and places them all. Update loads content one cell
 * at a time, Waiting to Loading to Loaded, gated by OnWillLoadCell. Each completion records a
 * cache id, and AddCell uses it to load that id at once through OnLoadCacheCell. RemoveCell
 * reports a cancel or an unload depending on the cell's state.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 多数のセルを maxPerLine 個ずつの行に並べ、見えている行のセルだけを GameObject にするグリッド。
/// 縦に cellHeight ずつ並び、スクロールはスクロールバーの値 (yScrollBar、無ければ xScrollBar) か OnDrag で行う。
/// セルの中身の読み込みは1つずつ (OnWillLoadCell が true のときに OnLoadCell)。
/// 一度読み込んだもの (OnWillLoadCacheCell の id) は OnLoadCacheCell ですぐに読み込む。
/// セルの GameObject は行ごとに新しく作り、外したら捨てる (前の行の見た目を次の行に持ち越さない)。
/// </summary>
public class UITableGrid : MonoBehaviour
{
	public delegate uint OnWillLoadCacheCellHandler(int index);
	public delegate void OnCellHandler(int key, GameObject go);
	public delegate bool OnWillLoadCellHandler();
	public delegate void OnLoadCellCompleteHandler(uint cacheId);
	public delegate void OnLoadCellHandler(int key, GameObject go, OnLoadCellCompleteHandler complete);
	public delegate void OnLoadCacheCellCompleteHandler(uint cacheId);
	public delegate void OnLoadCacheCellHandler(int key, GameObject go, OnLoadCacheCellCompleteHandler complete);

	protected enum CellState
	{
		Waiting,
		Loading,
		Loaded,
	}

	protected class Cell
	{
		public int key;
		public GameObject go;
		public CellState state;
	}

	public float cellWidth = 100f;
	public float cellHeight = 100f;
	public int maxPerLine = 1;
	public UIScrollBar xScrollBar;
	public UIScrollBar yScrollBar;

	public event OnWillLoadCacheCellHandler OnWillLoadCacheCell;
	public event OnCellHandler OnPreloadCell;
	public event OnWillLoadCellHandler OnWillLoadCell;
	public event OnLoadCellHandler OnLoadCell;
	public event OnLoadCacheCellHandler OnLoadCacheCell;
	public event OnCellHandler OnCancelLoadCell;
	public event OnCellHandler OnUnloadCell;

	/// <summary>
	/// Total item count, not the number of live cells.
	/// </summary>
	protected int _count;
	protected GameObject _prefab;
	/// <summary>
	/// Pixels scrolled down from the top, kept within 0 to MaxScroll.
	/// </summary>
	protected float _scroll;
	protected List<Cell> _cells = new List<Cell>();
	/// <summary>
	/// Cache ids reported by finished normal loads. Only ClearDisplayCell(true) empties it; cells
	/// that scroll away keep their ids here.
	/// </summary>
	protected HashSet<uint> _cachedIds = new HashSet<uint>();

	protected UIScrollBar ScrollBar
	{
		get { return (yScrollBar != null) ? yScrollBar : xScrollBar; }
	}

	protected int LineCount
	{
		// Ceiling division, with maxPerLine below 1 treated as 1. For example, 10 items at 3 per
		// line gives (10 + 2) / 3 = 4 lines.
		get { return (_count + Mathf.Max(maxPerLine, 1) - 1) / Mathf.Max(maxPerLine, 1); }
	}

	// 見えている範囲の大きさ (パネルのクリップ範囲)
	protected Vector2 Area
	{
		get
		{
			UIPanel panel = GetComponent<UIPanel>();
			if (panel == null || panel.clipRange.w <= 0f) {
				// With no panel or no clip height, the visible area is a single row.
				return new Vector2(cellWidth * Mathf.Max(maxPerLine, 1), cellHeight);
			}
			return new Vector2(panel.clipRange.z, panel.clipRange.w);
		}
	}

	protected float MaxScroll
	{
		// For example, 4 lines of 100 with a visible height of 250 gives 150. Content shorter than
		// the area gives 0, so it cannot scroll.
		get { return Mathf.Max(0f, LineCount * cellHeight - Area.y); }
	}

	// セルはまだ作らない: 呼び出し側が並べ替えてから、次の AdjustVisibleLine で作る
	public void Initialize(int count, GameObject prefab)
	{
		ClearDisplayCell(true);
		_count = count;
		_prefab = prefab;
		_scroll = 0f;
		if (ScrollBar != null) {
			ScrollBar.scrollValue = 0f;
		}
	}

	public void ForceUpdate()
	{
		AdjustVisibleLine();
	}

	public void ResetScrollPosition()
	{
		if (ScrollBar != null) {
			ScrollBar.scrollValue = 0f;
		}
		AdjustVisibleLine();
	}

	/// <summary>
	/// スクロールバーの値から見える行を決め、見えなくなったセルを外し、見えるようになったセルを作る
	/// </summary>
	public void AdjustVisibleLine()
	{
		if (ScrollBar != null) {
			// When there is a scroll bar, its 0 to 1 value sets _scroll. barSize is the visible
			// fraction, for example 250 / 400 = 0.625.
			_scroll = ScrollBar.scrollValue * MaxScroll;
			ScrollBar.barSize = (LineCount * cellHeight > 0f) ? Mathf.Clamp01(Area.y / (LineCount * cellHeight)) : 1f;
		}
		_scroll = Mathf.Clamp(_scroll, 0f, MaxScroll);

		int perLine = Mathf.Max(maxPerLine, 1);
		int firstLine = Mathf.FloorToInt(_scroll / cellHeight);
		int lastLine = Mathf.CeilToInt((_scroll + Area.y) / cellHeight);
		int first = firstLine * perLine;
		int last = Mathf.Min(_count, lastLine * perLine);

		// The list is walked backwards so that RemoveAt does not skip an entry.
		for (int i = _cells.Count - 1; i >= 0; --i) {
			if (_cells[i].key < first || _cells[i].key >= last) {
				// Cells that scroll away are unloaded, but their ids stay in _cachedIds, so
				// scrolling back takes the cache path.
				RemoveCell(_cells[i], true);
				_cells.RemoveAt(i);
			}
		}
		for (int key = first; key < last; ++key) {
			if (FindCell(key) == null) {
				// AddCell does nothing while _prefab is null, so no cells appear before Initialize
				// has been given a prefab.
				AddCell(key);
			}
		}

		Vector2 area = Area;
		foreach (Cell cell in _cells) {
			int line = cell.key / perLine;
			int column = cell.key % perLine;
			// The origin is the panel's centre. x runs from the left edge to the centre of the
			// column, and y runs down from the top edge, raised by _scroll. For example, area
			// (300, 250) with 100 cells: key 0 at scroll 0 sits at (-100, 75).
			cell.go.transform.localPosition = new Vector3(
				-area.x * 0.5f + (column + 0.5f) * cellWidth,
				area.y * 0.5f - (line + 0.5f) * cellHeight + _scroll,
				0f);
		}
	}

	/// <summary>
	/// 表示中のセルをすべて外す。unload なら読み込んだ中身も解放する
	/// </summary>
	public void ClearDisplayCell(bool unload)
	{
		// With unload false, only cells still loading report a cancel, and loaded content is not
		// unloaded; the cache ids are also kept.
		foreach (Cell cell in _cells) {
			RemoveCell(cell, unload);
		}
		_cells.Clear();
		if (unload) {
			_cachedIds.Clear();
		}
	}

	/// <summary>
	/// 読み込み中のセルが中止されたので、もう一度読み込む
	/// </summary>
	public void NotificationLoadCanceled(int key)
	{
		Cell cell = FindCell(key);
		if (cell != null && cell.state == CellState.Loading) {
			// The cell goes back to Waiting so that Update requests it again. Cells in any other
			// state are left as they are.
			cell.state = CellState.Waiting;
		}
	}

	public void OnDrag(Vector2 delta)
	{
		// A positive y drag increases the scroll and shows later rows.
		ScrollTo(_scroll + delta.y);
	}

	public void OnScroll(float delta)
	{
		// One wheel unit moves one row, with the sign inverted.
		ScrollTo(_scroll - delta * cellHeight);
	}

	protected void ScrollTo(float scroll)
	{
		_scroll = Mathf.Clamp(scroll, 0f, MaxScroll);
		if (ScrollBar != null) {
			// The bar is written back first, because AdjustVisibleLine reads _scroll from the bar
			// again. Without this step the old bar value would overwrite the new scroll.
			ScrollBar.scrollValue = (MaxScroll > 0f) ? _scroll / MaxScroll : 0f;
		}
		AdjustVisibleLine();
	}

	protected void Update()
	{
		foreach (Cell cell in _cells) {
			if (cell.state == CellState.Loading) {
				// 読み込み側が空いた (OnWillLoadCell が true) なら、キャッシュする id の無いセル (空のセル) も読み込み済み
				if (OnWillLoadCell == null || !OnWillLoadCell()) {
					return;
				}
				cell.state = CellState.Loaded;
			}
		}
		foreach (Cell cell in _cells) {
			if (cell.state != CellState.Waiting) {
				continue;
			}
			// At most one new load starts per frame: the method returns right after the first
			// Waiting cell.
			if (OnWillLoadCell != null && !OnWillLoadCell()) {
				return;
			}
			cell.state = CellState.Loading;
			Cell loading = cell;
			if (OnLoadCell != null) {
				// The callback may come in a later frame. It marks the captured Cell and records
				// cacheId, so a later AddCell for that id takes the cache path.
				OnLoadCell(cell.key, cell.go, (uint cacheId) => {
					loading.state = CellState.Loaded;
					_cachedIds.Add(cacheId);
				});
			} else {
				cell.state = CellState.Loaded;
			}
			return;
		}
	}

	protected Cell FindCell(int key)
	{
		foreach (Cell cell in _cells) {
			if (cell.key == key) {
				return cell;
			}
		}
		return null;
	}

	protected void AddCell(int key)
	{
		if (_prefab == null) {
			return;
		}
		GameObject go = NGUIUtils.Instantiate(_prefab, transform);
		go.SetActive(true);

		Cell cell = new Cell();
		cell.key = key;
		cell.go = go;
		cell.state = CellState.Waiting;
		_cells.Add(cell);

		if (OnPreloadCell != null) {
			OnPreloadCell(key, go);
		}
		// Zero means no cache id. All three conditions are needed to take the cache path. Setting
		// Loading here keeps Update from also starting a normal load.
		uint cacheId = (OnWillLoadCacheCell != null) ? OnWillLoadCacheCell(key) : 0;
		if (cacheId != 0 && _cachedIds.Contains(cacheId) && OnLoadCacheCell != null) {
			cell.state = CellState.Loading;
			OnLoadCacheCell(key, go, (uint id) => {
				cell.state = CellState.Loaded;
			});
		}
	}

	protected void RemoveCell(Cell cell, bool unload)
	{
		// A loading cell reports a cancel, and a loaded one reports an unload only when unload is
		// true; a waiting cell reports nothing. SetActive(false) hides the object at once, because
		// Destroy only takes effect at the end of the frame.
		if (cell.state == CellState.Loading) {
			if (OnCancelLoadCell != null) {
				OnCancelLoadCell(cell.key, cell.go);
			}
		} else if (cell.state == CellState.Loaded && unload) {
			if (OnUnloadCell != null) {
				OnUnloadCell(cell.key, cell.go);
			}
		}
		cell.state = CellState.Waiting;
		if (cell.go != null) {
			cell.go.SetActive(false);
			Destroy(cell.go);
		}
	}
}
