/*
 * Keeps a vertical stack of cells under one panel and scrolls it by moving this transform while
 * shifting the panel's clip center the opposite way, so the visible window stays in place. Cells
 * are appended through AddCell, each placed below the previous one. ForceUpdate then rebuilds the
 * raw scroll bounds, a side-dependent offset and the clamped bounds, reclamps the current position
 * and refreshes the scroll bars, in that order, since each step reads fields the previous one
 * wrote. Press, drag and wheel input build a momentum vector that LateUpdate dampens and applies
 * after release; LateUpdate also fades the scroll bars and raises OnListScroll every frame.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Basic draggable grid component.
/// This component is also a good sample using the NGUI system with some customized code.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Simple Grid")]
[ExecuteInEditMode]
public class UISimpleGrid : MonoConstructable
{
    /// <summary>
    /// Vertical is the only value; it drives the downward stacking in CalculateOffsetForIndex,
    /// where x stays at the first cell's zero.
    /// </summary>
    public Arrangement arrangement;
    /// <summary>
    /// Read by UpdateScrollOffset: the Left and Right variants pin x to half the area, the Top
    /// variants pin y to the top, and Center, Left and Right center the content vertically when it
    /// fits.
    /// </summary>
    public Side side = Side.Center;
    
    // Momentum (when scrolling by dragging)
	public float scrollMomentumAmount = 35f;
	
	// Don't touch
	protected Vector2 _scrollMomentum = Vector2.zero;

    // Scrollbars, which will follow the moves of the grid
    public UIScrollBar xScrollBar;
    public UIScrollBar yScrollBar;
    
    // Scroll enabled for each axis
    public bool xScrollEnabled = false;
    /// <summary>
    /// ScrollTo writes only enabled axes to the transform and clip center; a disabled axis keeps
    /// its current value.
    /// </summary>
    public bool yScrollEnabled = false;
    
    public delegate void ListScrollHandler(UISimpleGrid grid);
    
    public enum ShowCondition
    {
        Always,
        OnlyIfNeeded,
        WhenDragging,
        No
    }
    
    /// <summary>
	/// Visbility (auto-managed)
	/// </summary>
    public ShowCondition showScrollBars = ShowCondition.OnlyIfNeeded;
    
    /// <summary>
	/// Whether to disable the dragging if item fits on each given axis
	/// </summary>
	public bool disableDragIfFits = true;
    
    /// <summary>
	/// Mouse wheel scroll factor
	/// </summary>
	public float scrollWheelFactor = -50f;
    
    /// <summary>
	/// Internal states
	/// </summary>
    protected bool _pressing = false;
	protected bool _scrollAnimating = false;

    /// <summary>
    /// When true, UpdateScrollBounds takes calculatedMinScroll and calculatedMaxScroll instead of
    /// deriving the bounds from the first and last cells.
    /// </summary>
    public bool useCalculateScroll = false;
    
    // Minimum and maximum dimensions of the actual scrollable area
	protected Vector2 _minScroll = Vector2.zero;               
	/// <summary>
	/// Content extent in grid space; for two cells 100 high with padding 10 and no margin, y runs
	/// from 0 to 210.
	/// </summary>
	protected Vector2 _maxScroll = Vector2.zero;               
	
    // Minimum and maximum dimensions of the constrained scrollable area (final bounds)
	protected Vector2 _minScrollConstrained = Vector2.zero;          
	/// <summary>
	/// The raw bounds narrowed by _scrollOffset; the transform position is clamped into this range.
	/// </summary>
	protected Vector2 _maxScrollConstrained = Vector2.zero;
	
	protected Vector2 _scrollOffset = Vector2.zero;            

    public Vector2 calculatedMinScroll = Vector2.zero;
    public Vector2 calculatedMaxScroll = Vector2.zero;
    
    protected UIPanel _panel;
	/// <summary>
	/// Visible size taken from the panel clip range (z, w), read once in Initialize.
	/// </summary>
	protected Vector2 _area;
	
	protected List<UISimpleGridCell> _cells;
	
	protected event ListScrollHandler _onListScroll;
	
	/// <summary>
	/// In UpdateScrollBounds, x and y widen the minimum bound, and z and w widen the maximum bound.
	/// </summary>
	public Vector4 margin;
	public Vector2 padding;
	
	public bool FitsX
	{
		get 
		{
			// Content fits when its extent is no larger than the visible area; an extent of 210 in
			// an area of 400 fits.
			return Mathf.Abs(_maxScroll.x - _minScroll.x) <= _area.x;
		}
	}
	
	public bool FitsY
	{
		get 
		{
			return Mathf.Abs(_maxScroll.y - _minScroll.y) <= _area.y;
		}
	}
	
	public Vector2 Area
	{
		get 
		{
			return _area;
		}
	}

	public bool DraggingAllowed
	{
		get 
		{
			// With disableDragIfFits set, dragging is allowed only if at least one enabled axis
			// overflows; otherwise it is always allowed.
			return disableDragIfFits ? xScrollEnabled && !FitsX || yScrollEnabled && !FitsY : true;
		}
	}
	
	public ListScrollHandler OnListScroll
	{
		get
		{
			return _onListScroll;
		}
		
		set
		{
			_onListScroll = value;
		}
	}
	
	public List<UISimpleGridCell> Cells
	{
		get
		{
			return _cells;
		}
	}

    public void Initialize()
    {
		// Replaces the cell list, so calling this again drops any cells already added.
		_cells = new List<UISimpleGridCell>(8);

	    _panel = GetComponent<UIPanel>();

	    UIPanelClipRangeAdapt adapt = GetComponent<UIPanelClipRangeAdapt>();

	    // Runs the clip adaptation first so that _area below reads the clip size after adaptation.
	    if (adapt != null)
	    {
		    adapt.ForceUpdate();
	    }

        _area = new Vector2(_panel.clipRange.z,  _panel.clipRange.w);
    }
	
	public int AddCell(UISimpleGridCell cell, bool update)
	{
		if (_cells == null)
		{
			Initialize();
		}
		
		// Each offset is derived from the previous cell, so cells must be appended in display
		// order.
		int currentCellIndex = _cells.Count;
		
		_cells.Add(cell);
		
		Vector2 offset = CalculateOffsetForIndex(currentCellIndex);
		
		cell.Offset = offset;
		
		PositionCellAtIndex(currentCellIndex);
		
		// Pass false when adding many cells, then call ForceUpdate once at the end.
		if (update) 
		{
			ForceUpdate();
		}
		
		return currentCellIndex;
	}

    public override void ForceUpdate()
    {
        // Update the scroll bounds in case we added children or something
	    UpdateScrollBounds();
        // Must follow UpdateScrollBounds, because the centering case reads FitsY, which depends on
        // the new bounds.
        UpdateScrollOffset();
	    UpdateConstrainedScrollBounds();
        // A zero scroll reclamps the current position into the new constrained bounds and resyncs
        // the clip center.
        ScrollBy(Vector2.zero);
	    UpdateScrollBars();
    }
	
	protected void PositionCellAtIndex(int index)
	{
		UISimpleGridCell cell = _cells[index];
		
		Transform trans = cell.Transform;
		// Reparents the cell under the grid so it moves with scrolling.
		trans.parent = _transform;
		
		Vector2 offset = cell.Offset;
		
		trans.localPosition = new Vector3(
			offset.x,
			offset.y,
			0f
		);
	}
	
	protected Vector2 CalculateOffsetForIndex(int index)
	{
		UISimpleGridCell cell = _cells[index];
		
		// Only the new cell is asked to refresh its stretch; the previous cell's size is read as
		// it is.
		Vector2 cellSize = cell.GetSize(true);
		
		Vector2 offset;
		
		if (index == 0)
		{
			offset = Vector2.zero;
			
			if (arrangement == Arrangement.Vertical)
			{
				offset.y -= cellSize.y * 0.5f;
			}
		}
		else
		{
			UISimpleGridCell lastCell = _cells[index - 1];
			offset = lastCell.Offset;
			
			Vector2 lastCellSize = lastCell.GetSize(false);
			
			if (arrangement == Arrangement.Vertical)
			{
				// Each center sits below the previous one by half of each height plus padding.y;
				// heights of 100 and 100 with padding 10 give -50, then -160.
				offset.y -= lastCellSize.y * 0.5f + padding.y + cellSize.y * 0.5f;
			}
		}
		
		// Round offset
		offset.x = Mathf.RoundToInt(offset.x);
		offset.y = Mathf.RoundToInt(offset.y);
		
		return offset;
	}

    protected void UpdateScrollBounds()
    {
	    if (!useCalculateScroll)
	    {
		    if (_cells.Count > 0)
		    {
			    UISimpleGridCell child = _cells[0];
			    Vector2 cellSize = child.GetSize(false);

			    // For the first vertical cell, offset.y is minus half its height, so _minScroll.y
			    // comes to 0 before the margin is applied.
			    _minScroll = -child.Offset;
			    _minScroll.x += cellSize.x * 0.5f;
			    _minScroll.y -= cellSize.y * 0.5f;

			    // Take margin case into account
			    _minScroll.x -= margin.x;
			    _minScroll.y -= margin.y;

			    child = _cells[_cells.Count - 1];
			    cellSize = child.GetSize(false);

			    // Negating the last center and adding half its height gives the total content
			    // height, for example 160 + 50 = 210.
			    _maxScroll = -child.Offset;
			    _maxScroll.x -= cellSize.x * 0.5f;
			    _maxScroll.y += cellSize.y * 0.5f;

			    // Take margin case into account
			    _maxScroll.x += margin.z;
			    _maxScroll.y += margin.w;

			    // Round min and max max scroll position
			    _minScroll.x = Mathf.RoundToInt(_minScroll.x);
			    _minScroll.y = Mathf.RoundToInt(_minScroll.y);
			    _maxScroll.x = Mathf.RoundToInt(_maxScroll.x);
			    _maxScroll.y = Mathf.RoundToInt(_maxScroll.y);
		    }
		    else
		    {
			    // An empty grid gets a zero extent, which counts as fitting on both axes.
			    _minScroll = Vector2.zero;
			    _maxScroll = Vector2.zero;
		    }
	    }
	    else
	    {
		    _minScroll = calculatedMinScroll;
		    _maxScroll = calculatedMaxScroll;
	    }
    }

    protected void UpdateScrollOffset()
    {
	    // Sides other than these four leave x as it was.
	    if (side == Side.Right || side == Side.TopRight)
	    {
		    _scrollOffset.x = _area.x * 0.5f;
	    }
	    else if (side == Side.Left || side == Side.TopLeft)
	    {
		    _scrollOffset.x = -_area.x * 0.5f;
	    }

	    if (side == Side.Top || side == Side.TopLeft || side == Side.TopRight)
	    {
		    _scrollOffset.y = -_area.y * 0.5f;
	    }
	    else if (side == Side.Center || side == Side.Left || side == Side.Right)
	    {
		    // When the content fits, the offset is minus half the content height, so the
		    // constrained min and max y coincide and the content is pinned in the center; an area
		    // of 400 with content of 210 gives an offset of -105 and both bounds at 105.
		    if (FitsY)
		    {
			    _scrollOffset.y = (_minScroll.y - _maxScroll.y) * 0.5f;
		    }
		    else
		    {
			    // Overflowing content is aligned to the top: an area of 400 with content of 1000
			    // gives a constrained y range of 200 to 800.
			    _scrollOffset.y = -_area.y * 0.5f;
		    }
	    }
    }

    protected void UpdateConstrainedScrollBounds()
    {
	    _minScrollConstrained = _minScroll - _scrollOffset;
	    _maxScrollConstrained = _maxScroll + _scrollOffset;
	    
	    // When the offsets exceed the content, max collapses onto min, leaving a single valid
	    // position on that axis.
	    if (_maxScrollConstrained.x < _minScrollConstrained.x)
	    {
		    _maxScrollConstrained.x = _minScrollConstrained.x;
	    }
	    
	    if (_maxScrollConstrained.y < _minScrollConstrained.y)
	    {
		    _maxScrollConstrained.y = _minScrollConstrained.y;
	    }
    }

    public void OnPress(bool pressed)
	{
		if (enabled && gameObject.activeSelf)
		{
			if (pressed)
			{
				// Prepare to start moving stuff
				
				_pressing = true;
				// A new press clears any leftover momentum, which stops the current fling.
				_scrollAnimating = false;
				_scrollMomentum = Vector2.zero;
			}
			else
			{
				// Remember that we need to calculate animations before checking if the mouse isn't scrolling stuff
				
				_pressing = false;
				// Release hands control to LateUpdate, which keeps scrolling on the accumulated
				// momentum.
				_scrollAnimating = true;
			}
		}
	}
	
	public void OnDrag(Vector2 delta)
	{
		if (enabled && gameObject.activeSelf && DraggingAllowed)
		{
			UpdateMomentum(delta);
			
			ScrollBy(delta);
		}
	}

	public void OnScroll(float delta)
	{
		if (enabled && gameObject.activeSelf && DraggingAllowed)
		{
			// Wheel input scrolls only vertically; with the default factor of -50, a delta of 0.1
			// moves -5 units.
			Vector2 deltaVec = new Vector2(0, delta * scrollWheelFactor);
			
			// Update momentum for wheel scroll and scroll by delta
			
			UpdateMomentum(deltaVec);
			ScrollBy(deltaVec);
		}
	}

    protected void UpdateMomentum(Vector2 delta)
    {
	    // Adds 0.67 of the delta scaled by 0.01 * scrollMomentumAmount; with the default 35, a
	    // drag of 10 adds about 2.35.
	    _scrollMomentum = Vector2.Lerp(
		    _scrollMomentum, 
		    _scrollMomentum + delta * (0.01f * scrollMomentumAmount),
		    0.67f
	    );
    }

    protected void ScrollBy(Vector2 delta)
    {
	    Vector3 pos = _transform.localPosition;
	    pos.x += delta.x;
	    pos.y += delta.y;

	    ScrollTo(pos);
    }

	protected void ScrollTo(Vector2 pos2)
	{
        // Rounding before clamping keeps positions on whole units, matching the rounded bounds.
        pos2.x = Mathf.RoundToInt(pos2.x);
		pos2.y = Mathf.RoundToInt(pos2.y);
		
		pos2 = GetConstrainedScrollOffset(pos2);

        Vector3 pos = _transform.localPosition;

        if (xScrollEnabled)
        {
            pos.x = pos2.x;
        }

        if (yScrollEnabled)
        {
            pos.y = pos2.y;
        }
		
		// The transform and scroll bars change only on a real move, but the clip center below is
		// rewritten every time.
		if (pos != _transform.localPosition)
        {
            _transform.localPosition = pos;
            UpdateScrollBars();
        }
	    
	    Vector4 range = _panel.clipRange;
	    
	    if (xScrollEnabled)
	    {
	        // The clip center moves opposite to the transform, so the clipped window stays fixed
	        // while the content slides under it.
	        range.x = -pos.x;
	    }
	    
	    if (yScrollEnabled)
	    {
	        range.y = -pos.y;
	    }

	    _panel.clipRange = range;
    }
	
	protected Vector2 GetConstrainedScrollOffset(Vector2 pos)
	{
		if (pos.x < _minScrollConstrained.x)
		{
			pos.x = _minScrollConstrained.x;
		}
		else if (pos.x > _maxScrollConstrained.x)
		{
			pos.x = _maxScrollConstrained.x;
		}
		
		if (pos.y < _minScrollConstrained.y)
		{
			pos.y = _minScrollConstrained.y;
		}
		else if (pos.y > _maxScrollConstrained.y)
		{
			pos.y = _maxScrollConstrained.y;
		}
		
		return pos;
	}

    protected void LateUpdate()
    {   
	    if (_scrollAnimating)
	    {
	        // Applies the displacement SpringDampen returns, then calls it again, so the momentum
	        // is dampened twice per frame.
	        if (_scrollMomentum.sqrMagnitude > 0.0001f)
	        {
		        float delta = RealTimeManager.realTimeDelta;

				var dampen = NGUIMath.SpringDampen(ref _scrollMomentum, 9f, delta);
				
				ScrollBy(dampen);
				
				NGUIMath.SpringDampen(ref _scrollMomentum, 9f, delta);
	        }
	        
	        // Below the threshold the fling ends and the momentum is set exactly to zero.
	        if (!(_scrollMomentum.sqrMagnitude > 0.0001f))
	        {
		        _scrollAnimating = false;
				_scrollMomentum = Vector3.zero;
	        }
	    }
	    else if (_pressing)
	    {
	        // Smooth out stuff
	        NGUIMath.SpringDampen(ref _scrollMomentum, 9f, RealTimeManager.realTimeDelta);
	    }
	    
	    UpdateScrollBarsVisibility();
	
        // Raised on every LateUpdate, whether or not the position changed.
        if (_onListScroll != null)
        {
            _onListScroll(this);
        }
	}

    protected void UpdateScrollBarsVisibility()
    {
	    bool xScrollBarVisible = false;
	    bool yScrollBarVisible = false;
	    
	    if (showScrollBars == ShowCondition.No)
	    {
		    xScrollBarVisible = yScrollBarVisible = false;
	    }
	    else if (showScrollBars == ShowCondition.Always)
	    {
		    xScrollBarVisible = yScrollBarVisible = true;
	    }
	    else if (showScrollBars == ShowCondition.WhenDragging)
	    {
	        // Bars show while the grid is held, or while a fling still has squared momentum above
	        // 0.01, and only for axes that overflow.
	        if (_pressing || (_scrollAnimating && _scrollMomentum.sqrMagnitude > 0.01f))
	        {
	            xScrollBarVisible = !FitsX;
		        yScrollBarVisible = !FitsY;
	        }
	    }
	    else
	    {
		    // OnlyIfNeeded: a bar shows whenever its axis overflows.
		    xScrollBarVisible = !FitsX;
		    yScrollBarVisible = !FitsY;
	    }
	    
	    UpdateScrollBarVisibility(xScrollBar, xScrollBarVisible);
        UpdateScrollBarVisibility(yScrollBar, yScrollBarVisible);
    }

    protected void UpdateScrollBars()
    {    
        UpdateScrollBar(xScrollBar, _minScrollConstrained.x, _maxScrollConstrained.x, _transform.localPosition.x, _area.x, _maxScroll.x - _minScroll.x);
        UpdateScrollBar(yScrollBar, _minScrollConstrained.y, _maxScrollConstrained.y, _transform.localPosition.y, _area.y, _maxScroll.y - _minScroll.y);
    }

    protected void UpdateScrollBar(UIScrollBar scrollbar, float min, float max, float cur, float areaSize, float totalSize)
    {
	    if (scrollbar != null)
	    {
		    // Position maps to 0..1 across the constrained range; bar size is the area over the
		    // content extent, so 400 of 1000 gives 0.4, clamped to 1 when the content fits.
		    scrollbar.scrollValue = Mathf.InverseLerp(min, max, cur);
		    scrollbar.barSize = Mathf.InverseLerp(0f, totalSize, areaSize);
	    }
    }

    protected void UpdateScrollBarVisibility(UIScrollBar scrollbar, bool isEnabled)
    {
        if (scrollbar != null)
		{
			float delta = RealTimeManager.realTimeDelta;
			float visible = scrollbar.alpha;
			// Alpha fades in at 6 per second and out at 3, so a full fade-in takes about a sixth
			// of a second and a fade-out about a third.
			visible += isEnabled ? delta * 6f : -delta * 3f;
            visible = Mathf.Clamp01(visible);
			
			if (scrollbar.alpha != visible) scrollbar.alpha = visible;
		}
    }
	
	public void UpdateCellsPosition()
	{
		// Recomputes in index order, since each offset builds on the previous cell's new offset;
		// each cell's stretch is refreshed and ForceUpdate is not called.
		for (int cellIndex = 0; cellIndex < _cells.Count; ++cellIndex)
		{
			Vector2 offset = CalculateOffsetForIndex(cellIndex);
			
			_cells[cellIndex].Offset = offset;
			PositionCellAtIndex(cellIndex);
		}
	}

    public enum Arrangement
    {
	    Vertical
    }

    public enum Side
    {
	    Left,
	    TopLeft,
	    Top,
	    TopRight,
	    Right,
	    Center
    }
}
