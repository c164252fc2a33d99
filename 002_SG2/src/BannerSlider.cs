/*
 * Runs a wrapping, horizontally scrolling carousel of banner images. LoadBanners copies the banner
 * list, padding short lists with repeats. It measures the cell width from the outline and creates
 * three reusable texture holders, plus optional frame and button textures, then wires the arrow,
 * texture and detail buttons. Each LateUpdate turns the grid's x offset into a fractional center
 * index and maps the current, previous and next virtual indices onto real banner indices. It frees
 * holders whose banner left that trio, loads the current banner at once and loads neighbours after
 * the view has been still for lazyLoadDelay, and it advances by itself after four idle seconds.
 * Press and drag input moves the grid, and release springs it to the nearest cell.
 * UpdateVisibility does nothing until Construct and LoadBanners have run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 
/// Banner Slider
///   
/// </summary>
public class BannerSlider : MonoConstructable 
{
	/*
	 * Public Parameters
	 */
	public delegate void OnDidBannerLoadedHandler( BannerSlider slider );
	/// <summary>
	/// Raised by CreateButtonPosition after the first successful banner load has built the anchor
	/// and attached the buttons; not raised when there are neither button textures nor a detail
	/// button.
	/// </summary>
	public event OnDidBannerLoadedHandler OnDidLoadedBannder;
	/*
	 * Public Fields
	 */
	public GameObject texturePrefab;
    public GameObject btnTexturePrefab;

	public SimpleButton prevButton;
	public TweenPosition prevButtonTweenPos;
	public SimpleButton nextButton;
	public TweenPosition nextButtonTweenPos;
	public SimpleButton textureButton;

	public SimpleButton detailButton;
	
	/*
	 * Propertyies
	 */

    public UIStretchEx Outline
    {
        get 
        {
            // Construct ensures the child lookups in OnConstruct have filled _outline before it is
            // returned.
            Construct();
            return _outline; 
        }
    }

    public UITexture DummyAnchor
    {
        get { return _dummyAnchor; }
    }

	public UITexture FrameTexture
	{
		// _frameTexture is only created by LoadFrameTexture during LoadBanners.
		get { return _frameTexture.Texture; }
	}

	public bool AllowLazyLoad
	{
		get { return _allowLazyLoad; }
		set { _allowLazyLoad = value; }
	}

	/*
	 * Protected Parameters
	 */
	// Autoscroll and lazy load
	protected const int CREATE_TEXTURE_COUNT = 3;
	protected const float AUTO_SCROLL_WAIT_TIME = 4f;
	
	/*
	 * Propertyies
	 */
	protected bool ButtonsVisible
	{ 
		set
		{
			_buttonsVisible = value;
			// Reapplies UpdateActions so arrow colliders follow the new visibility at once; sprite
			// alpha fades separately in UpdateVisibility.
			UpdateActions();
		}
	}
	
	// current/fixed index
	protected int CurrentIndex
	{ get { return Mathf.RoundToInt(_center); } }
	
	protected int CurrentFloorIndex
	{ get { return Mathf.FloorToInt(_center); } }

	// has virtual banners
	protected bool HasManyTextures
	{
		// After InitializeBanners any list of two or more entries holds at least four, so this is
		// false only for zero or one banner.
		get { return _banners != null && 3 <= _banners.Count; }
	}
	
	/*
	 * Protected Fields
	 */
	protected UIAnchorExAnimator _animator;
	protected UIStretchEx _outline;
	protected Transform _grid;
	
	protected List<IBannerInfo> _banners;
	protected IBannerInfo _frame;
	protected List<IBannerButtonInfo> _buttons;

	protected List<BannerTexture> _textures;
	protected List<ButtonTexture> _buttonTextures;
	protected BannerTexture _frameTexture;

	protected UITexture _dummyAnchor;	// for position button
	/// <summary>
	/// Parallel to _textures: slot i holds the real banner index shown by _textures[i], or -1 when
	/// the slot is free.
	/// </summary>
	protected int[] _usedTextures;

	// grid & cell
	protected Vector2 _cellSize = Vector2.zero;		// getting from outline size

	/// <summary>
	/// side margins
	/// </summary>
	public float cellSizeWidthMargin;

	// Lazy load
	public float lazyLoadDelay = 0.2f;
	/// <summary>
	/// True lets neighbours load; ResetLazyLoadTextureTimer clears it and UpdateLazyLoadTexture
	/// sets it again once the delay has run out.
	/// </summary>
	protected bool _canLazyLoadTexture = true;
	protected int _lastWaitFrameCount;
	protected float _waitUntilLoadTexture = -1f;
	protected bool _allowLazyLoad = true;
	
	// Drag movement
	public float scrollMomentumAmount = 35f;
	public float scrollClamp = 0.5f;
	/// <summary>
	/// Fractional virtual index of the centred cell, unbounded in both directions; FixIndex wraps
	/// it onto the banner list.
	/// </summary>
	protected float _center = 0f;
	protected float _centerCoord = 0f;
	/// <summary>
	/// Negative infinity guarantees a mismatch on the next UpdateVisibility, so neither timer
	/// counts down in that frame.
	/// </summary>
	protected float _lastCenterCoord = float.NegativeInfinity;
	
	// Textures
	protected int _textureIndex;
	protected int _lastTextureIndex = 0;

	protected int _textureDataIndex = 0;

	protected int _currentIndexFloorRight;
	protected int _currentIndexFloorLeft;
	
	// AutoScroll
	protected float _waitUntilAutoScroll = AUTO_SCROLL_WAIT_TIME;
	/// <summary>
	/// When false, ScrollTo leaves the grid's x unchanged, so dragging does not move the grid;
	/// spring centering from buttons and auto scroll still moves it.
	/// </summary>
	public bool scrollEnabled = false;

	// Actions
	protected bool _canAutoScroll = false;
	protected SpringPosition _spring;
	protected bool _pressing = false;
	protected bool _buttonsVisible;

	protected GameObject _detailButtonObj;

	// Momentum
	protected Vector2 _scrollMomentum = Vector2.zero;

	protected bool useDetailButton;

	protected bool isStepup = false;
	
	/*
	 * Methods
	 */
	protected override bool OnConstruct() 
	{
		this.useDetailButton = false;
		
		// Fixed child paths; the detail container starts hidden and is shown by
		// CreateButtonPosition only when SetDetailButton was called.
		_animator = transform.Find("Bottom").GetComponent<UIAnchorExAnimator>();
		_grid = transform.Find("Bottom/GridAdjust/Grid");
		_outline = transform.Find("Bottom/Outline").GetComponent<UIStretchEx>();

		this._detailButtonObj = this.transform.FindChild("DetailContainer").gameObject;
		this._detailButtonObj.SetActive(false);

		return true;
	}

	public void LoadBanners( List<IBannerInfo> banners )
	{
		// The order matters: the banner list must exist before textures are placed, and the cell
		// size must be known before UpdateVisibility divides by it.
		Construct();
		InitializeBanners( banners );
		InitializeList();
		AddTextures();
		InitializeActions();
    }
/**
 * Frame and Button Set version
 */
	public void LoadBanners( List<IBannerInfo> banners, List<IBannerButtonInfo> buttons, IBannerInfo frame=null )
	{
		Construct();
		// Stored before AddTextures, whose LoadFrameTexture reads it.
		_frame = frame;
		InitializeBanners( banners );
		InitializeButtons( buttons );
		InitializeList();
		AddTextures();
		InitializeActions();
	}
	public event OnDidPressTextureHandler OnDidPressTexture;
	public event OnDidPressTextureHandler OnDidPressDetail;

/**
 * Setting link button for action
 */
	public void SetDetailButton( OnDidPressTextureHandler handler )
	{
		this.OnDidPressDetail += handler;
		this.useDetailButton = true;
	}
	
	public void SetStepUpLabel()
	{
		this.isStepup = true;
	}

	public event OnWillDragHandler OnWillDrag;

	public delegate void OnDidPressTextureHandler( IBannerInfo banner );
	public delegate void OnWillDragHandler(  );
/**
 * Interfaces for each Parameters variables
 */
    public interface IBannerInfo
	{
		string TextureResourceId { get; }
	}

	public interface IBannerButtonInfo
	{
		string TextureResourceId { get; }
		Vector2 Offset { get; }
		string DefaultResousePath { get; }
		OnDidPressButtonHandler OnDidPressButton { get; }
		bool DefaultEnabled { get; }
	}

	public delegate void OnDidPressButtonHandler( IBannerButtonInfo buttonInfo, SimpleButton simpleButton );
/**
 * initializer
 */
	protected void InitializeBanners( List<IBannerInfo> banners )
	{
		// Worked traces: 2 banners become 4, 3 become 6, and 1 or 4+ stay unchanged; each pass
		// appends the caller's original list, and the appended entries are the same objects.
		_banners = new List<IBannerInfo>(banners);
		// fix for 2~3 banners with texture cache(3 holders) 
		// - to prevent 3 textures from requesting same resource and deleting Assertion error while unloading
		int count = _banners.Count;
		while( 1 < count )
		{
			if( count <= 3 )
			{
				// datacount==2 then [0,1] => [0,1,0,1]
				foreach(var item in banners)
				{
					_banners.Add(item);
				}
				count = _banners.Count;
			}
			else
			{
				break;	// loop exit
			}
		}
	}

	protected void InitializeButtons( List<IBannerButtonInfo> buttons )
	{
		// Always leaves a non-null, possibly empty list, so AddTextures can test only for
		// emptiness.
		_buttons = new List<IBannerButtonInfo>();

		if( buttons == null )
		{
			return;
		}
		
		int sz = _buttons.Count;
		foreach (var item in buttons) 
		{
			_buttons.Add( item );
		}
	}


	protected void InitializeList()
	{
		// get the outline size of cell
		_outline.ForceUpdate();
		// The stretch is applied once and then switched off, so the measured scale stays fixed;
		// e.g. outline scale x 600 with margin 20 gives a cell width of 620.
		_outline.enabled = false;
		Vector3 size = _outline.transform.localScale;
		_cellSize = new Vector2(size.x + cellSizeWidthMargin, size.y);
	}
	
	protected void AddTextures()
	{
		LoadFrameTexture();

		// Three slots cover exactly previous, current and next; every slot starts free.
		_usedTextures = new int[CREATE_TEXTURE_COUNT];
		_textures = new List<BannerTexture>(_usedTextures.Length);
		for( int i = 0; i < _usedTextures.Length; ++i )
		{
			_usedTextures[i] = -1;
			AddTexture();
		}

		if( _buttons != null )
		{
			var buttonCount = _buttons.Count;
			// _buttonTextures stays null when there are no buttons; CreateButtonPosition allows
			// for that.
			if( 0 < _buttons.Count )
			{
				_buttonTextures = new List<ButtonTexture>( buttonCount );
				// All buttons share this position; their final placement comes from their anchors
				// in CreateButtonPosition.
				var pos = new Vector3(0,0,-30);
				foreach(var item in _buttons)
				{
					AddButtonTexture( item, pos );
				}
			}
		}

		// Also makes the UpdateVisibility call just below skip both timer countdowns.
		_lastCenterCoord = float.NegativeInfinity;
		UpdateVisibility();
		_animator.Play(true);
	}

	bool completedFrameTexture = false;

	protected void LoadFrameTexture()
	{

		// Parented above the grid so it does not scroll, and created even when no frame was given.
		GameObject obj = NGUIUtils.Instantiate( texturePrefab, _grid.parent.parent, texturePrefab.transform );
		_frameTexture = obj.GetComponent<BannerTexture>();

		// Without a frame, completedFrameTexture stays false; AdjustFrameAndBanner checks _frame
		// first, so it never waits on it.
		if(_frame==null){return;}
		
		if( !HasBannerResource(_frame.TextureResourceId) )
		{
			Dbg.Error( "LoadFrameTexture HasBannerResource NotFound:"+_frame.TextureResourceId );
			return;
		}

		_frameTexture.Load( _frame.TextureResourceId, true, true,
		                   delegate(ResourceUITexture tex, bool success)
               {
           			if(success)
				   	{
						_frameTexture.transform.localPosition = new Vector3(0.0f, 0.0f, -2.0f);
						Debug.Log("LoadFrameTexture SUCCCESS:"+_frame.TextureResourceId);
					}
					else
					{
						Debug.Log("LoadFrameTexture ERROR:"+_frame.TextureResourceId);
					}

					// Set on success and failure alike so the waiting loop in AdjustFrameAndBanner
					// ends either way.
					completedFrameTexture = true;
				}
				);
	}
	
	protected void AddTexture()
	{
		GameObject obj = NGUIUtils.Instantiate( texturePrefab, _grid, texturePrefab.transform );

		BannerTexture texture = obj.GetComponent<BannerTexture>();

		_textures.Add(texture);
	}

	protected void AddButtonTexture( IBannerButtonInfo info, Vector3 pos )
    {
        // button type is on banner ui
        if (this.btnTexturePrefab == null)
        {
            return;
        }

        // Button objects sit above the grid and are placed later through their anchors.
        GameObject obj = NGUIUtils.Instantiate(btnTexturePrefab, _grid.parent.parent, texturePrefab.transform);

        var button = obj.GetComponent<ButtonTexture>();
        button.ButtonInfo = info;

		button.Button.enabled = info.DefaultEnabled;

		_buttonTextures.Add( button );

		if( !HasBannerResource(info.TextureResourceId) )
		{
			// Falls back to a local texture and places the button at once when the resource id is
			// invalid.
			button.SetLocalResourceTexture();
			button.Button.ForceUpdate();
			button.transform.localPosition = pos;
			Dbg.Error( "AddButtonTexture HasBannerResource NotFound:" + info.TextureResourceId );
			return;
		}

		button.Load( info.TextureResourceId, true, true, 
		            delegate(ResourceUITexture tex, bool success)
		            {
						if( success )
						{
							button.transform.localPosition = pos;
							Debug.Log("AddButtonTexture SUCCCESS:"+info.TextureResourceId);
		                }
						else
						{
							button.SetLocalResourceTexture();
							Debug.Log("AddButtonTexture ERROR:"+info.TextureResourceId);
		                }
                    
						button.Button.ForceUpdate();
					}
		            );
    }

	protected bool HasBannerResource(string resourceId)
	{
		return SG2Instance.ClientResource.IsValidResourceId(resourceId);
	}

	/// <summary>
	/// Momentum is dampened before visibility reads the grid position each frame.
	/// </summary>
	protected void LateUpdate()
	{
		UpdateMomentum();
		UpdateVisibility();
	}

    /// <summary>
    /// An empty path attaches to this object; a path that is not found returns null and
    /// instantiates nothing.
    /// </summary>
    public UnityEngine.GameObject InstancAndAttachObject(UnityEngine.GameObject prefab, string attach_path)
    {
        UnityEngine.Transform parent = null;
        if (string.IsNullOrEmpty(attach_path))
        {
            parent = this.transform;
        }
        else
        {
            parent = this.transform.FindChild(attach_path);
            if( parent == null )
            {
                return null;
            }
        }

        UnityEngine.GameObject inst = NGUIUtils.Instantiate(prefab, parent, null);
        return inst;
    }


/**
 * Visible banners with aligned
 */
	public void UpdateVisibility()
	{
		// Guards frames before LoadBanners and empty banner lists, which would divide by zero in
		// FixIndex.
		if( _textures == null || _banners.Count == 0 )
		{
			return;
		}

		_centerCoord = -_grid.localPosition.x;				// offset
		// E.g. grid x -1240 with cell width 620 gives _centerCoord 1240 and _center 2.0.
		_center = _centerCoord / _cellSize.x;				// offsetted center index

		// Both timers compare against the previous frame's coordinate, so this update must come
		// before _lastCenterCoord is overwritten.
		UpdateLazyLoadTexture();
		UpdateAutoScroll();

		_lastCenterCoord = _centerCoord;

		int curIndex = CurrentIndex;						// current index
		int nextIndex = curIndex + 1;						// next index
		int prevIndex = curIndex - 1;						// prev index
		
		// Positions stay virtual and unbounded: _center 2.3 gives current 2, previous 1 and next 3
		// at 1240, 620 and 1860, with prevDist 1.3 and nextDist 0.7.
		float curPos = curIndex * _cellSize.x;				// current position
		float prevPos = prevIndex * _cellSize.x;			// prev position
		float nextPos = nextIndex * _cellSize.x;			// next position
		
		float prevDist = Mathf.Abs(_center - prevIndex);	// offsetted distance from the prev index
		float nextDist = Mathf.Abs(_center - nextIndex);	// offsetted distance from the next index

		// E.g. with 4 banners, virtual 5 maps to 1 and virtual -1 maps to 3.
		curIndex = FixIndex(curIndex, _banners.Count);		// real index
		nextIndex = FixIndex(nextIndex, _banners.Count);	// real index
		prevIndex = FixIndex(prevIndex, _banners.Count);	// real index
		
		// Freeing comes first so slots left behind by a scroll are available to the loads below.
		FreeUnusedTextures( prevIndex, curIndex, nextIndex );
		
		// current texture
		LoadTexture( curIndex, curPos );

		// With a single banner only the current image is loaded, and the arrow fades and auto
		// scroll are skipped.
		if( !HasManyTextures )
		{
			return;
		}
		
		// next/prev texture
		LazyLoadTexture( prevIndex, prevDist, prevPos );
		LazyLoadTexture( nextIndex, nextDist, nextPos );
		
		// processing fully loaded
		// auto scroll
		if( IsTextureUsed( curIndex ) && IsTextureUsed( nextIndex ) && IsTextureUsed( prevIndex ) )
		{
			ResetLazyLoadTextureTimer();
			AutoScroll();
		}

		UpdateButtonVisibility( prevButton, _buttonsVisible );
		UpdateButtonVisibility( nextButton, _buttonsVisible );
	}
	
	protected void LoadTexture( int index, float position )
	{
		if(!IsTextureUsed( index ))
		{
			// The slot is claimed before the asynchronous load finishes, so later frames see the
			// banner as used and do not request it again; with no free slot nothing loads.
			int slotIdx = AllocTextureIndex(index);
			if( 0 <= slotIdx )
			{
				BannerTexture texture = GetTextureByIndex( slotIdx );
				if( texture != null )
				{
					ReloadTexture( index, texture, position );
				}
			}
		}
	}
	
	// Load the texture
	protected void ReloadTexture( int index, BannerTexture texture, float position )
	{
		// always center
		Vector3 pos = new Vector3( position, texture.transform.localPosition.y, texture.transform.localPosition.z );
		
		// Clears the holder's previous banner before reusing it at the new virtual position.
		texture.Unload();
		texture.transform.localPosition = pos;
		texture.Load( _banners[index].TextureResourceId, true, true,
		             delegate(ResourceUITexture tex, bool success)
                    {
						texture.transform.localPosition = pos;
		                // Each finished load restarts the lazy-load delay, so neighbours keep
		                // staggering behind one another.
		                ResetLazyLoadTextureTimer();
						if(success)
						{
							CreateButtonPosition(texture);
							// Only the first successful load resizes cells and aligns the frame.
							if( !isFrameAdjustCompleted )
							{
								StartCoroutine( AdjustFrameAndBanner(texture) );
							}
						}
						else
						{
							CreateButtonDummyPosition();
		                }
					}
		            );
	}
	
	bool isFrameAdjustCompleted = false;

	protected IEnumerator AdjustFrameAndBanner(BannerTexture texture)
	{
		// Set first so loads that finish later do not start a second adjustment.
		this.isFrameAdjustCompleted = true;

		// The cell width is recomputed from the real texture size, replacing the outline-based
		// value from InitializeList.
		_cellSize.x = texture.Texture.transform.localScale.x + cellSizeWidthMargin;

		
		var panel = _grid.parent.gameObject.GetComponent<UIPanel>();
		if( panel!=null )
		{
			panel.clipRange = new Vector4( 0,0, texture.Texture.transform.localScale.x + cellSizeWidthMargin, texture.Texture.transform.localScale.y );
		}

		// Without a frame the vertical alignment is skipped.
		if(this._frame==null)
		{
			this.isButtonPositionCompleted = true;
			yield break;
		}

		// Waits up to 10 seconds of frame time for the frame load; on timeout it ends without
		// shifting.
		float waitTime = 0;
		while( !completedFrameTexture )
		{
			waitTime += UnityEngine.Time.deltaTime;
			if( waitTime > 10 )
			{
				yield break;
			}
			yield return null;
		}

		if( this._frameTexture.Texture.mainTexture==null )
		{
			this.isButtonPositionCompleted = true;
			yield break;
		}

		// E.g. frame height 400 and banner height 300 give heightDiff 100, so the grid's parent
		// moves down by 50.
		float heightDiff = (this._frameTexture.Texture.transform.localScale.y - texture.Texture.transform.localScale.y);
		float shiftSize = heightDiff * 0.5f;
		UnityEngine.Debug.Log("shiftSize:"+shiftSize);
		UnityEngine.Vector3 lpos = _grid.parent.transform.localPosition;
		lpos.y-= shiftSize;
		_grid.parent.transform.localPosition = lpos;
	}

	bool isButtonPositionCompleted = false;
	/// <summary>
	/// Runs once: it creates an invisible UITexture the size of the first loaded banner and uses it
	/// as the anchor container for every button and the detail container.
	/// </summary>
	protected void CreateButtonPosition( BannerTexture texture )
	{
		if( this.isButtonPositionCompleted )
		{
			return;
		}

		if( ( this._buttonTextures == null || this._buttonTextures.Count <= 0 ) && !useDetailButton )
		{
			this.isButtonPositionCompleted = true;
			return;
		}

		var obj = new UnityEngine.GameObject("DummyAnchor");
		var anchor = obj.AddComponent<UITexture>();
        this._dummyAnchor = anchor;
		obj.transform.parent = _grid.parent.parent;
		obj.transform.localPosition = UnityEngine.Vector3.zero;
		obj.transform.localScale = new UnityEngine.Vector3(texture.Texture.transform.localScale.x, texture.Texture.transform.localScale.y,1);
 		
		UnityEngine.Debug.Log("tex size:"+texture.Texture.transform.localScale.x+","+texture.Texture.transform.localScale.y);

		// The empty fallback covers the case of a detail button with no button textures.
		foreach( var buttTex in _buttonTextures ?? new List<ButtonTexture>() )
		{
			buttTex.Anchor.pixelOffset = buttTex.ButtonInfo.Offset;
			buttTex.Anchor.widgetContainer = anchor;
			buttTex.gameObject.SetActive(true);
		}

		if( useDetailButton )
		{
			var detail_anchor = _detailButtonObj.GetComponent<UIAnchorEx>();
			detail_anchor.widgetContainer = anchor;
			_detailButtonObj.SetActive(true);
		}

        if (this.OnDidLoadedBannder != null)
        {
            OnDidLoadedBannder(this);
        }
		this.isButtonPositionCompleted = true;
	}

	protected void CreateButtonDummyPosition()
	{
	}

	/// <summary>
	/// Takes a slot index into _textures, not a banner index.
	/// </summary>
	protected void UnloadTexture( int index )
	{
		BannerTexture texture = GetTextureByIndex( index );
		if( texture != null )
		{
			texture.Unload();
		}
	}
	
	// Load after a delay
	protected void ResetLazyLoadTextureTimer()
	{
		// Recording the frame keeps UpdateLazyLoadTexture from counting down in the same frame as
		// the reset.
		_canLazyLoadTexture = false;
		_waitUntilLoadTexture = lazyLoadDelay;
		_lastWaitFrameCount = Time.frameCount;	// wait after drag release
	}

	protected void UpdateLazyLoadTexture()
	{
		// Counts down at most once per frame and only while the grid has not moved since the last
		// frame; movement pauses the countdown but does not restart it.
		if( _canLazyLoadTexture ||
			_lastWaitFrameCount == Time.frameCount ||
			_lastCenterCoord != _centerCoord )
		{
			return;
		}
		
		_lastWaitFrameCount = Time.frameCount;
		
		_waitUntilLoadTexture -= Time.deltaTime;

		// Any remaining time above the full delay is treated as already expired.
		if( lazyLoadDelay < _waitUntilLoadTexture )		// absolere bug fix
		{
			_waitUntilLoadTexture = -1f;
		}
		
		if( _waitUntilLoadTexture <= 0f )
		{
			_canLazyLoadTexture = true;
		}
	}

	protected void LazyLoadTexture( int index, float dist, float position )
	{
		// With _allowLazyLoad off, neighbours never load, even when they are within one cell.
		if( _allowLazyLoad && ( _canLazyLoadTexture || dist < 1f ) )
		{
			LoadTexture( index, position );
		}
	}

	// clamp banner index
	protected int FixIndex( int index, int count )
	{
		// count must be above zero. Worked example: index -5 with count 4 gives 5 % 4 = 1, then 4
		// - 1 = 3; index -4 gives 4 - 0 = 4, and the outer modulo turns that into 0.
		if( index < 0 )
		{
			// index for [0,1,2]
			// cursor: -2 to 0
			// fixed index: 1 0 (1 0) (1 0) 1 0
			return ( count - -index % count ) % count;
		}
		else
		{
			return index % count;
		}
	}

	/*
	 * Method for simple texture cache
	 */
	protected bool IsTextureUsed( int index )
	{
		for( int i = _usedTextures.Length - 1; 0 <= i; i-- )
		{
			if( _usedTextures[i] == index )
			{
				return true;
			}
		}

		return false;
	}

	protected int AllocTextureIndex( int index )
	{
		// Returns the first free slot after claiming it, or -1 when all three are taken.
		for( int i = 0; i < _usedTextures.Length; i ++ )
		{
			if( _usedTextures[i] < 0 )
			{
				_usedTextures[i] = index;
				return i;
			}
		}

		return -1;
	}

	protected void FreeUnusedTextures( int previous, int current, int next )
	{
		for( int i = 0; i < _usedTextures.Length; i ++ )
		{
			int index = _usedTextures[i];

			// Frees any slot whose banner is none of previous, current or next, and unloads its
			// holder.
			if( 0 <= index && index != previous && index != current && index != next )
			{
				UnloadTexture( i );
				_usedTextures[i] = -1;
			}
		}
	}

	protected BannerTexture GetTextureByIndex( int index )
	{
		if( !HasTextureIndex( index ) )
		{
			return null;
		}

		return _textures[index];
	}

	protected bool HasTextureIndex( int index )
	{
		return _textures != null && 0 <= index && index < _textures.Count;
	}

	protected bool HasBannerIndex( int index )
	{
		return _banners != null && 0 <= index && index < _banners.Count;
	}

	// Align to the index of the virtual grid
	protected void CenterOnTexture( int index )
	{
		// E.g. index 3 with cell width 620 targets position 1860, which CenterOnPosition negates
		// to grid x -1860.
		CenterOnPosition( _cellSize.x * index );
	}
	
	// Align to the nearest grid position from the position
	protected void CenterOnNearestTextureAtPosition( float position )
	{
		// position is a grid x, so it is negated: grid x -1500 with cell 620 gives 2.42, which
		// rounds to cell 2.
		int index = Mathf.RoundToInt( -position / _cellSize.x );
		
		CenterOnTexture( index );
	}
	
	// Processing aligning absolute position
	protected void	CenterOnPosition( float position )
	{
		// The target also sets the grid's y and z to zero.
		Vector3 loc = new Vector3( -position, 0f, 0f );
		
		// Any running spring is disabled before a new one starts.
		StopCentering();
		
		// use springPosition
		_spring = SpringPosition.Begin( _grid.gameObject, loc, 8f );
	}

	protected void StopCentering()
	{
		if( _spring != null )
		{
			_spring.enabled = false;
		}
	}
	
	// Pressing
	public void OnPress( bool pressed )
	{
		if( enabled )
		{
			// Down
			if( pressed )
			{
				// Pressing zeroes the momentum, starts fading the arrows out, restarts the
				// auto-scroll idle time and halts any spring.
				_pressing = true;
				_scrollMomentum = Vector2.zero;
				ButtonsVisible = false;

				ResetAutoScrollTimer();
				StopCentering();
			}
			else
			{
				_pressing = false;

				ResetAutoScrollTimer();
				
				// Adjust momentum
				float horizontal = _scrollMomentum.x * scrollMomentumAmount;
				
				// The throw is capped at scrollClamp cells: momentum x 10 times 35 gives 350,
				// which is clamped to 310 for a 620 cell width at the default 0.5.
				horizontal = Mathf.Clamp( horizontal, -scrollClamp * _cellSize.x, scrollClamp * _cellSize.x );
				
				// Align after the release
				CenterOnNearestTextureAtPosition( _grid.localPosition.x + horizontal );
			}
		}
	}
	
	// Drag Action
	public void OnDrag( Vector2 delta )
	{
		// Drags are ignored when there are fewer than three entries; listeners hear about the drag
		// before the grid moves.
		if( enabled && HasManyTextures )
		{
            if (OnWillDrag != null)
            {
                OnWillDrag();
            }

			UpdateMomentum( delta );
			
			ScrollBy( delta );
		}
	}
	
	// Update UI based on momentum values
	protected void UpdateMomentum( Vector2 delta )
	{
		// Lerping by 0.67 adds 0.67 × 0.01 × scrollMomentumAmount of the delta; at the default 35
		// that is 0.2345 × delta.
		_scrollMomentum = Vector2.Lerp( _scrollMomentum, _scrollMomentum + delta * ( 0.01f * scrollMomentumAmount ), 0.67f );
	}

	protected void UpdateMomentum()
	{
		if( _pressing )
		{
			// Decays only while held, so pausing before release leaves little throw.
			NGUIMath.SpringDampen( ref _scrollMomentum, 9f, RealTimeManager.realTimeDelta );
		}
	}
	
	// Scroll relative distance
	protected void ScrollBy( Vector2 delta )
	{
		Vector3 pos = _grid.localPosition;
		pos.x += delta.x;
		pos.y += delta.y;

		ScrollTo( pos );
	}
	
	// Scroll to a position
	protected void ScrollTo( Vector2 pos2 )
	{
		// Coordinates are rounded to whole units; only x is ever applied, and only when
		// scrollEnabled is set.
		pos2.x = Mathf.RoundToInt( pos2.x );
		pos2.y = Mathf.RoundToInt( pos2.y );

		Vector3 pos = _grid.localPosition;
		
		if( scrollEnabled )
		{
			pos.x = pos2.x;
		}

		// The transform is written only when the value actually changes.
		if( pos != _grid.localPosition )
		{
			_grid.localPosition = pos;
		}
	}
	
	// Autoscroll
	protected void AutoScroll()
	{
		if( _canAutoScroll )
		{
			ResetAutoScrollTimer();
			ButtonsVisible = true;
			// Auto scroll always advances one cell to the right and shows the arrows.
			CenterOnTexture( CurrentIndex + 1 );
		}
	}

	protected void ResetAutoScrollTimer()
	{
		_canAutoScroll = false;
		_waitUntilAutoScroll = AUTO_SCROLL_WAIT_TIME;
	}

	protected void UpdateAutoScroll()
	{
		// Counts down only while the grid is still and not pressed.
		if( _canAutoScroll ||
			_lastCenterCoord != _centerCoord ||
			_pressing )
		{
			return;
		}
		
		// Uses the remaining seconds after a reset; AUTO_SCROLL_WAIT_TIME is four.
		_waitUntilAutoScroll -= Time.deltaTime;
		
		if( AUTO_SCROLL_WAIT_TIME < _waitUntilAutoScroll )	// absolere bug fix
		{
			_waitUntilAutoScroll = -1f;
		}
		
		if( _waitUntilAutoScroll <= 0f )
		{
			_canAutoScroll = true;
		}
	}
	
	// Actions
	protected void InitializeActions()
	{
		// All four button references must be assigned before LoadBanners.
		prevButton.OnPressDelegate = OnPrevButtonPressed;
		nextButton.OnPressDelegate = OnNextButtonPressed;
		textureButton.OnPressDelegate = OnTextureButtonPressed;
		detailButton.OnPressDelegate = OnDetailButtonPressed;

		UpdateActions();

		// alpha to 0
		SetButtonVisibility( nextButton, false );
		SetButtonVisibility( prevButton, false );
	}

	protected void UpdateActions()
	{
		bool many = HasManyTextures;
		// Arrows are clickable only with at least three entries and while visible; their sprites
		// and tweens depend only on the entry count.
		bool visible = many && _buttonsVisible;

		prevButton.enabled = visible;		// collider
		prevButton.collider.enabled = visible;
		prevButton.Sprite.enabled = many;
		prevButtonTweenPos.enabled = many;

		nextButton.enabled = visible;		// collider
		nextButton.collider.enabled = visible;
		nextButton.Sprite.enabled = many;
		nextButtonTweenPos.enabled = many;
	}
	
	protected void SetButtonVisibility( SimpleButton button, bool isEnabled )
	{
		if( button != null && button.Sprite != null )
		{
			UISprite sprite = button.Sprite;
			float alpha = isEnabled ? 1f : 0f;
			
			if( sprite.alpha != alpha )
			{
				sprite.alpha = alpha;
			}
		}
	}

	protected void UpdateButtonVisibility( SimpleButton button, bool isEnabled )
	{
		if( button != null && button.Sprite != null )
		{
			UISprite sprite = button.Sprite;
			float alphaSpeed = RealTimeManager.realTimeDelta;
			float alpha = sprite.alpha;

			// Fades in at 6 alpha per second (about 1/6 s to full) and out at 3 per second (about
			// 1/3 s).
			alpha += isEnabled ? alphaSpeed * 6 : -alphaSpeed * 3;

			alpha = Mathf.Clamp01( alpha );

			if( sprite.alpha != alpha )
			{
				sprite.alpha = alpha;
			}
		}
	}

	// ButtonActions
	protected void OnNextButtonPressed( bool isDown, SimpleButton button )
	{
		UpdateActions();
		
		// Acts on release only; the enabled check sees the state UpdateActions just applied.
		if( enabled && nextButton.enabled && !isDown )
		{
			CenterOnTexture( CurrentIndex + 1 );
		}
	}
	
	protected void OnPrevButtonPressed( bool isDown, SimpleButton button )
	{
		UpdateActions();
		
		if( enabled && prevButton.enabled && !isDown )
		{
			CenterOnTexture( CurrentIndex - 1 );
		}
	}
	
	protected void OnTextureButtonPressed( bool isDown, SimpleButton button )
	{
		UpdateActions();
		
		if( enabled && textureButton.enabled && !isDown && 0 < _banners.Count )
		{
			int curIndex = CurrentIndex;
			// The list may hold repeats, but they are the same objects, so handlers receive the
			// caller's own banner instances.
			int realIndex = FixIndex( curIndex, _banners.Count );
		
			if( HasBannerIndex( realIndex ) )
			{
				if( OnDidPressTexture != null )
				{
					OnDidPressTexture( _banners[realIndex] );
				}
			}
		}
	}

	protected void OnDetailButtonPressed( bool isDown, SimpleButton button )
	{
		UpdateActions();
		
		// This checks the enabled state of the button that was pressed.
		if( enabled && button.enabled && !isDown )
		{
			int curIndex = CurrentIndex;
			int realIndex = FixIndex( curIndex, _banners.Count );
			
			if( OnDidPressDetail != null )
			{
				OnDidPressDetail( _banners[realIndex] );
			}
		}
	}
}
