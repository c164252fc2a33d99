/*
 * Pages through a row or column of cloned cells under a grid transform, one cell per page, by
 * dragging or with the prev/next buttons. CreateCell clones cells and keeps _maxIndex at the last
 * cell's index, Reposition lays the cells out and sets the drag bounds, and InitialIndex snaps the
 * grid to a starting page. Drags move the grid directly while momentum is tracked; on release a
 * SpringPosition pulls the grid to the nearest cell. Each LateUpdate derives the current index
 * from the grid position, reports any change, and refreshes the buttons.
 */
using UnityEngine;
using System.Collections.Generic;

public class PartySlider : MonoConstructable
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}
	
	public delegate void OnDidChangeIndexHandler(uint index);
	public delegate bool OnWillSlideHandler();
	
	public string gridCellName = string.Empty;
	public PagingIconManager pagingIconManager;
	public Transform grid;
	
	/// <summary>
	/// Read from the outline's local scale; page positions are whole multiples of this size.
	/// </summary>
	protected Vector2 _cellSize;
	/// <summary>
	/// Drag bounds set by GridReposition: x and z are the horizontal upper and lower limits, and y
	/// and w are the vertical lower and upper limits.
	/// </summary>
	protected Vector4 _dragArea;
	protected List<GameObject> cellList;
	
	public UIStretchEx outline;
	public SimpleButton prevButton;
	public TweenPosition prevButtonTweenPos;
	public SimpleButton nextButton;
	public TweenPosition nextButtonTweenPos;
	protected int _maxIndex;
	/// <summary>
	/// Fractional page position derived from the grid; 1.7 means most of the way from page 1 to
	/// page 2.
	/// </summary>
	protected float _center;
	protected float _centerCoord;
	protected int _currentIndex;
	protected SpringPosition _spring;
	
	public float scrollClamp = 0.5f;
	public float scrollMomentumAmount = 35f;
	protected bool _pressing;
	protected Vector2 _scrollMomentum;
	/// <summary>
	/// Set when the object is disabled while the spring is short of its target, so OnEnable can
	/// restart it.
	/// </summary>
	protected bool _resumeScroll;
	
	public Arrangement arrangement;
	public bool xScrollEnabled;
	public bool yScrollEnabled;
	
	public OnWillSlideHandler OnWillSlide;
	protected OnDidChangeIndexHandler _onDidChangeIndexHandler;
	public OnDidChangeIndexHandler OnDidChangeIndexDelegate
	{
		get { return this._onDidChangeIndexHandler; }
		set { this._onDidChangeIndexHandler = value; }
	}

	protected bool _isSlider = true;
	public bool isSlider
	{
		get { return this._isSlider; }
		set
		{
			this._isSlider = value;
			if(this.pagingIconManager != null)
				this.pagingIconManager.IsPagingIconPress = this._isSlider;
		}
	}
	
	/// <summary>
	/// Rounds the fractional page and clamps it to 0.._maxIndex, so dragging past either end still
	/// reports a valid page.
	/// </summary>
	protected int CurrentIndex
	{
		get
		{
			return Mathf.Clamp(Mathf.RoundToInt(this._center), 0, this._maxIndex);
		}
	}
	
	protected override bool OnConstruct()
	{
		this.cellList = new List<GameObject>();
		this.InitializeActions();
		
		return true;
	}
	
	protected void InitializeCellSize()
	{
		// Forces the outline and panel to recompute first, so that the scale read below reflects
		// the current layout.
		UIPanelClipRangeAdapt panel = this.GetComponent<UIPanelClipRangeAdapt>();
		if(panel != null)
		{
			this.outline.ForceRecursiveUpdate();
			panel.ForceUpdate();
		}
			
		this._cellSize = (Vector2)this.outline.transform.localScale;
	}
	
	protected void InitializeActions()
	{
		this.prevButton.OnPressDelegate = this.OnPrevButtonPressed;
		this.nextButton.OnPressDelegate = this.OnNextButtonPressed;
		
		if(this.pagingIconManager != null)
			this.pagingIconManager.OnPagePressDelegate = this.CenterOnCell;
		
		this.UpdateActions();
	}
	
	public void InitialIndex(int index)
	{
		this._currentIndex = Mathf.Clamp(index, 0, this._maxIndex);
		this.InitializeCellSize();
		this.InitialGridPosition(this._currentIndex);
		
		if(this.pagingIconManager != null)
			this.pagingIconManager.UpdatePagingIcon(this._currentIndex);
	}
	
	protected void InitialGridPosition(int index)
	{
		// Destroys any running spring so it cannot pull the grid back toward an old target after
		// this snap.
		if(this._spring != null)
		{
			UnityEngine.Object.Destroy(this._spring);
			this._spring = null;
		}
			
		Vector3 pos = this.ArrangementFilter(this._cellSize * index);
		
		// Cells lie at positive x, so the grid must move left; with a cell width of 100, index 2
		// puts the grid at x -200.
		if(this.arrangement == Arrangement.Horizontal)
			pos.x = -pos.x;
		
		this.grid.localPosition = pos;
	}
	
	public GameObject CreateCell(GameObject clonePrefab, UIWidget background)
	{
		this.Construct();
		
		if(this._maxIndex < 0)
		{
			this.InitializeCellSize();
			this.InitialGridPosition(this._currentIndex);
			this.InitializeActions();
		}
	
		// Assigned before the Add, so it equals the new cell's index; after three cells it is 2.
		this._maxIndex = this.cellList.Count;
		GameObject go = NGUIUtils.Instantiate(clonePrefab, this.grid, clonePrefab.transform);
		go.name = this.gridCellName + this._maxIndex;
		
		if(background != null)
		{
			// A background requires the prefab to have a child named CellSize carrying a
			// UIStretchEx.
			Transform cellSize = go.transform.Find("CellSize");
			UIStretchEx cellSizeStretch = cellSize.GetComponent<UIStretchEx>();
			cellSizeStretch.widget = background;
		}
		
		this.cellList.Add(go);
		
		if(this.pagingIconManager != null)
			this.pagingIconManager.AddPaging();
		
		this.UpdateActions();
		return go;
	}
	
	public void Reposition()
	{
		this.Construct();
		this.GridReposition();
		if(this.pagingIconManager != null)
			this.pagingIconManager.Reposition();
		this.UpdateActions();
	}
	
	void OnEnable()
	{
		if(this._resumeScroll == true && this._spring != null)
		{
			this._spring.enabled = true;
			this._resumeScroll = false;
		}
	}
	
	void OnDisable()
	{
		if(this.grid != null && this._spring != null && this.grid.localPosition != this._spring.target)
		{
			this._resumeScroll = true;
		}
	}
	
	protected void GridReposition()
	{
		Vector3 pos = Vector3.zero;
		int length = this.cellList.Count;
		
		this.outline.ForceRecursiveUpdate();
		this._cellSize = (Vector2)this.outline.transform.localScale;
		
		for(int i = 0; i < length; i++)
		{
			pos = this.ArrangementFilter( this._cellSize * i );
			
			// Horizontal cells go to positive x and vertical cells to negative y, mirroring the
			// grid offsets used to center them.
			if(this.arrangement == Arrangement.Vertical)
				pos.y = - pos.y;
			
			this.cellList[i].transform.localPosition = pos;
		}
		
		this._dragArea.x = 0f;
		this._dragArea.y = 0f;
		// With three horizontal cells 100 wide, z is -200, so the grid's x normally stays between
		// 0 and -200.
		this._dragArea.z = this.arrangement == Arrangement.Horizontal ? -(this._cellSize.x * (length - 1)) : this._cellSize.x;
		this._dragArea.w = this.arrangement == Arrangement.Vertical ? this._cellSize.y * (length - 1) : this._cellSize.y;
	}
	
	public void AddPartySliderDragger(CharacterThumb thumb)
	{
		PartySliderDragger pd = thumb.character.gameObject.AddComponent<PartySliderDragger>();
		pd.slider = this;
	}
	
	protected void UpdateActions()
	{
		// Prev is shown past the first page and Next before the last page, and neither is shown
		// when sliding is off.
		bool activatePrev = this.isSlider && 0 < this._currentIndex;
		bool activateNext = this.isSlider && this._currentIndex < this._maxIndex;
		
		this.prevButtonTweenPos.enabled = true;	
		this.nextButtonTweenPos.enabled = true;
		
		UISprite[] prevButton_UISprite = this.prevButton.gameObject.GetComponentsInChildren<UISprite>();
		BoxCollider[] prevButton_Collider = this.prevButton.gameObject.GetComponentsInChildren<BoxCollider>();
		
		foreach(var sprite in prevButton_UISprite)
			sprite.enabled = activatePrev;
		
		foreach(var collider in prevButton_Collider)
			collider.enabled = activatePrev;
		
		UISprite[] nextButton_UISprite = this.nextButton.gameObject.GetComponentsInChildren<UISprite>();
		BoxCollider[] nextButton_Collider = this.nextButton.gameObject.GetComponentsInChildren<BoxCollider>();
		
		foreach(var sprite in nextButton_UISprite)
			sprite.enabled = activateNext;
		
		foreach(var collider in nextButton_Collider)
			collider.enabled = activateNext;
	}
	
	public void OnPress( bool pressed )
	{
		if(this.enabled)
		{
			// if slider false, no action
			if(this.isSlider == false) return;
			
			// Check Pressed
			if(pressed)
			{
				this._pressing = true;
				this._scrollMomentum = Vector2.zero;
				// Stops the spring so it does not fight the finger while the user drags.
				this.StopCentering();
			}
			else
			{
				// Pressed Relax
				this._pressing = false;
				
				// handle momentum
				Vector2 absCoord = -Vector2.zero;
				
				if(this.arrangement == Arrangement.Horizontal)
				{
					// Momentum is scaled and limited to scrollClamp cells. With width 100,
					// momentum -3 gives -105, which is clamped to -50; a grid at -120 then targets
					// -170, which rounds to page 2.
					absCoord.x = this._scrollMomentum.x * this.scrollMomentumAmount;
					absCoord.x = Mathf.Clamp(absCoord.x, -this.scrollClamp * this._cellSize.x, this.scrollClamp * this._cellSize.x);
				}
				else if(this.arrangement == Arrangement.Vertical)
				{
					absCoord.y = this._scrollMomentum.y * this.scrollMomentumAmount;
					absCoord.y = Mathf.Clamp(absCoord.y, -this.scrollClamp * this._cellSize.y, this.scrollClamp * this._cellSize.y);
				}
				
				this.CenterOnNearestCellAtPosition((Vector2)this.grid.localPosition + absCoord);
			}
		}
	}
	
	public void OnDrag( Vector2 delta )
	{
		if(this.enabled)
		{
			// if slider false, no action
			if(this.isSlider == false) return;
			
			// filter arrangement
			delta = this.ArrangementFilter( delta, true );
			
			this.UpdateMomentum(delta);
			this.ScrollBy(delta);
		}
	}
	
	protected void OnPrevButtonPressed(bool isDown, SimpleButton button)
	{
		this.UpdateActions();
		
		// Acts only on release; CenterOnCell clamps the target, so pressing Prev on page 0 stays
		// on page 0.
		if(this.enabled && this.prevButton.enabled)
		{
			if(isDown == false)
			{
				this.CenterOnCell(this._currentIndex - 1);
			}
		}
	}
	
	protected void OnNextButtonPressed(bool isDown, SimpleButton button)
	{
		this.UpdateActions();
		
		if(this.enabled && this.nextButton.enabled)
		{
			if(isDown == false)
			{
				this.CenterOnCell(this._currentIndex + 1);
			}
		}
	}
	
	protected void LateUpdate()
	{
		this.UpdateVisibility();
	}
	
	protected void UpdateVisibility()
	{
		// Example: a grid at x -260 with width 100 gives a center of 2.6, which becomes page 3 if
		// that many cells exist.
		Vector3 pos = this.grid.localPosition;
		
		if(this.arrangement == Arrangement.Horizontal)
			pos.x = -pos.x;
		
		this._centerCoord = this.GetElementByArrangement(pos);
		this._center = this._centerCoord / this.GetElementByArrangement(this._cellSize);
		
		int prevIndex = this._currentIndex;
		this._currentIndex = this.CurrentIndex;
		
		if(-1 < this._currentIndex && this._currentIndex <= this._maxIndex)
		{
			// The delegate and paging icons fire only when the rounded page actually changes, not
			// on every frame of a drag.
			if(prevIndex != this._currentIndex)
			{
				if(this._onDidChangeIndexHandler != null)
					this._onDidChangeIndexHandler((uint)this._currentIndex);

				if(this.pagingIconManager != null)
					this.pagingIconManager.UpdatePagingIcon(this._currentIndex);
			}
		}
		
		this.UpdateActions();
	}
	
	protected void CenterOnNearestCellAtPosition(Vector2 position)
	{
		float element = this.GetElementByArrangement(position);
		float size = this.GetElementByArrangement(this._cellSize);
		
		if(this.arrangement == Arrangement.Horizontal)
			element = -element;
		
		// Negating the horizontal coordinate turns the grid offset back into a page count before
		// rounding.
		int nearestIndex = Mathf.RoundToInt(element / size );
		this.CenterOnCell(nearestIndex);
	}
	
	protected void CenterOnCell(int index)
	{
		index = Mathf.Clamp(index, 0, this._maxIndex);
		this.CenterOnPosition(this._cellSize * index);
	}
	
	protected void CenterOnPosition(Vector2 position)
	{
		Vector3 pos = Vector3.zero;
		
		pos = this.ArrangementFilter( position, false );
		
		if(this.arrangement == Arrangement.Horizontal)
		{
			pos.x = -pos.x;
			// Horizontal centering keeps the grid's current y and moves only x.
			pos.y = this.grid.localPosition.y;
		}
		
		this.StopCentering();
		// Starts a new spring toward the page with strength 8; LateUpdate tracks the index as the
		// spring moves the grid.
		this._spring = SpringPosition.Begin(this.grid.gameObject , pos, 8f);
	}
	
	protected void StopCentering()
	{
		if(this._spring != null)
			this._spring.enabled = false;
	}
	
	protected void UpdateMomentum(Vector2 delta)
	{
		// With the default amount of 35, each drag adds about 0.23 of its delta to the momentum.
		this._scrollMomentum = Vector2.Lerp(this._scrollMomentum, this._scrollMomentum + delta * (0.01f * this.scrollMomentumAmount), 0.67f );
	}
	
	protected void ScrollBy(Vector2 delta)
	{
		Vector3 go = this.grid.localPosition;
		Vector3 next = new Vector3(go.x + delta.x, go.y + delta.y, 0);
		
		// Movement outside the drag bounds is halved, so dragging past the first or last cell
		// feels resistant instead of stopping hard.
		if( next.x > this._dragArea.x || next.x < this._dragArea.z )
			delta.x = delta.x * 0.5f;
		
		if( next.y < this._dragArea.y || next.y > this._dragArea.w )
			delta.y = delta.y * 0.5f;
		
		go.x += delta.x;
		go.y += delta.y;
		this.ScrollTo(go);
	}
	
	protected void ScrollTo(Vector2 pos2)
	{
		if(this.xScrollEnabled == false && this.yScrollEnabled == false) return;
		
		Vector3 pos = this.grid.localPosition;
		
		if(this.xScrollEnabled) pos.x = pos2.x;
		
		// y changes only when it is positive and no greater than the constant minus the cell
		// height; otherwise the old y is kept.
		if(this.yScrollEnabled && 0 < pos2.y)
		{
			float clamp = 723f - this._cellSize.y;
			if(pos2.y <= clamp)
				pos.y = pos2.y;
		}
		
		if(pos != this.grid.localPosition)
		{
			this.grid.localPosition = pos;
		}
	}
	
	protected Vector2 ArrangementFilter(Vector2 vec, bool isFree)
	{
		// Free mode keeps both axes; otherwise the off-axis component is zeroed.
		if(isFree) return vec;
		
		if(this.arrangement == Arrangement.Horizontal)
		{
			vec.y = 0f;
		}
		else if(this.arrangement == Arrangement.Vertical)
		{
			vec.x = 0f;
		}
		
		return vec;
	}
	
	protected Vector3 ArrangementFilter(Vector3 vec)
	{
		if(this.arrangement == Arrangement.Horizontal)
		{
			vec.y = 0f;
		}
		else if(this.arrangement == Arrangement.Vertical)
		{
			vec.x = 0f;
		}
		
		return vec;
	}
	
	protected float GetElementByArrangement(Vector2 vec)
	{
		return this.arrangement == Arrangement.Horizontal ? vec.x : vec.y;
	}
	
	protected float GetElementByArrangement(Vector3 vec)
	{
		return this.arrangement == Arrangement.Horizontal ? vec.x : vec.y;
	}
	
}
