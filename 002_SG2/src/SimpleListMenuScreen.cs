/*
 * Base for list screens whose rows come from a subclass's BuildCells. Instantiate creates the list
 * prefab as "Contents", wires the back button, lets the subclass fill the header, forces the
 * outline stretch and then builds the grid. Rows are added either all at once or, when
 * _delayBuildEnabled is set, lazily as the list scrolls; then OnListScroll builds more rows when
 * needed and deactivates rows outside the visible window. Rows fade in with staggered delays.
 * PushContext and PopContext animate the screen out and in through coroutines, and a back press
 * pops the screen unless OnWillReturnBack refuses.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Holoville.HOTween;

public abstract class SimpleListMenuScreen : SimpleScreen
{
    public delegate void OnPressHandler( SimpleButton sender );
    public delegate bool OnWillReturnBackHandler();

    public GameObject listPrefab;
    public bool hasBackButton;
    public bool forceHeaderOnTop;

    protected GameObject _contentsGo;
    protected UISimpleGrid _grid;
    protected UIPanelAlphaEx _panelAlpha;
    protected SimpleButton _backButton;

    /// <summary>
    /// All these paths start at the "Contents" object, which Instantiate creates from listPrefab or
    /// which must already exist under the screen.
    /// </summary>
    protected static readonly string _headerPanelPath = "Contents/TopPanel";
    protected static readonly string _headerPath = "Contents/TopPanel/Bar/Caption/Label";
    protected static readonly string _backButtonPath = "Contents/TopPanel/Bar/BackButton";
    protected static readonly string _gridPath = "Contents/MiddlePanel/List/Container/Grid";
    protected static readonly string _outlinePath = "Contents/MiddlePanel/List/Outline";
    protected static readonly string _scrollBarPath = "Contents/MiddlePanel/List/DynamicPanel/Scroll Bar";
    /// <summary>
    /// Caps the row stagger: row k gets delay min(0.05k, 0.30) and duration max(0.05, 0.35 -
    /// 0.05k). Row 0 gets 0/0.35, row 3 gets 0.15/0.20, and from about row 6 on every row gets
    /// 0.30/0.05, so each fade ends near 0.35 seconds.
    /// </summary>
    protected static readonly float _maxRowDelay = 0.35f;

    /// <summary>
    /// Z depth of the contents, which GetCorrectCellDepth hands to each row.
    /// </summary>
    protected float _menuDepth;

    // Delay Build Cell
    protected bool _delayBuildEnabled;
    /// <summary>
    /// Kept across calls so each DelayBuildCell resumes the same BuildCells sequence where the last
    /// call stopped.
    /// </summary>
    protected IEnumerator<UISimpleGridCell> _delayBuildEnumrator;
    protected uint _delayBuildCount;
    /// <summary>
    /// Sum of the heights of rows built so far; each row adds size.y plus its stretch's y scale.
    /// </summary>
    protected float _delayBuildTotalHeight;
    protected bool _delayBuildFinished;

    protected Tweener _fadeTween;

    /// <summary>
    /// Set only at the end of Instantiate, so ClearCells does nothing during the first
    /// InitializeGrid and destroys existing rows on later calls.
    /// </summary>
    protected bool isClearCellsOnInit;

    // Delegates
    public OnWillReturnBackHandler OnWillReturnBack;

    public override void Instantiate()
    {
        base.Instantiate();

        // Instantiate Prefab
        if( listPrefab != null )
        {
            var go = NGUIUtils.Instantiate( listPrefab, _transform, null );
            go.name = "Contents";
            _contentsGo = go;
        }

        InitializeActions();

        // Build Header
        Transform tmpTransform;
        // Zeroes the header anchor's vertical relative offset, leaving its horizontal offset
        // unchanged.
        if( forceHeaderOnTop )
        {
            tmpTransform = _transform.Find( _headerPanelPath );
            var relativeOffset = tmpTransform.GetComponent<UIAnchorEx>();
            Vector2 relativeOffsetVector = relativeOffset.relativeOffset;
            relativeOffsetVector.y = 0;
            relativeOffset.relativeOffset = relativeOffsetVector;
        }
        tmpTransform = _transform.Find( _headerPath );
        var localizedHeader = tmpTransform.GetComponent<I18n.LocalizableBase>();
        BuildLocalizedHeader( localizedHeader );

        tmpTransform = _transform.Find( _gridPath );
        _grid = tmpTransform.GetComponent<UISimpleGrid>();

        // check stretch before run initialize grid
        tmpTransform = _transform.Find( _outlinePath );
        UpdateStretch( tmpTransform );

        InitializeGrid();

        tmpTransform = _transform.Find( _scrollBarPath + "/Background" );
        UpdateStretch( tmpTransform );

        isClearCellsOnInit = true;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        HOTweenUtils.Kill( ref _fadeTween );
    }
    
    public override void Show()
    {
        base.Show();
        OnShown();
    }

    /// <summary>
    /// The first Close adds a panel alpha and fades it to zero; later calls find _panelAlpha set
    /// and skip the fade. Scroll bars then only show while dragging.
    /// </summary>
    public override void Close()
    {
        base.Close();
        if( _grid != null )
        {
            if( _panelAlpha == null )
            {
                _panelAlpha = gameObject.AddComponent<UIPanelAlphaEx>();
                FadeOut();
            }
            _grid.showScrollBars = UISimpleGrid.ShowCondition.WhenDragging;
        }

        AnimateClose( true, 0.2f );
    }

    /// <summary>
    /// Disabling at once makes OnBackPressed and UpdateAction handlers ignore presses during the
    /// out-animation; the hierarchy is hidden before base.PushContext runs.
    /// </summary>
    public override void PushContext()
    {
        enabled = false;
        StartCoroutine( AnimateOut() );
    }

    protected IEnumerator AnimateOut()
    {
        yield return StartCoroutine( AnimateInOut( false, 0.2f ) );
        NGUIUtils.SetActiveDownwards( gameObject, false );
        base.PushContext();
    }

    /// <summary>
    /// Row fade values are set before the objects are reactivated, and AnimateIn waits a frame
    /// before animating in, re-enabling input and calling base.PopContext.
    /// </summary>
    public override void PopContext()
    {
        SetListAnimation();
        NGUIUtils.SetActiveDownwards( gameObject, true );
        StartCoroutine( AnimateIn() );
    }

    protected IEnumerator AnimateIn()
    {
        AnimationReset( false );
        yield return new WaitForEndOfFrame();
        yield return StartCoroutine( AnimateInOut( true, 0.2f ) );
        enabled = true;
        base.PopContext();
    }

    /// <summary>
    /// A missing back-button path returns silently. With hasBackButton the button gets
    /// OnBackPressed and is shown; otherwise its delegate is cleared and both it and its sprite are
    /// disabled.
    /// </summary>
    protected virtual void InitializeActions()
    {
        var backButtonGo = _transform.FindChild( _backButtonPath );

        if( backButtonGo == null )
        {
            return;
        }

        _backButton = backButtonGo.GetComponentInChildren<SimpleButton>();
        if( hasBackButton )
        {
			_backButton.OnPressDelegate = this.OnBackPressed;
            _backButton.GetComponent<UISprite>().enabled = true;
            _backButton.enabled = true;
        }
        else if( backButtonGo != null )
        {
            _backButton.OnPressDelegate = null;
            _backButton.enabled = false;
            _backButton.GetComponent<UISprite>().enabled = false;
        }
    }

    /// <summary>
    /// Any running fade is killed before a new 0.5-second fade to zero starts, and it updates
    /// independently of time scale.
    /// </summary>
    protected void FadeOut()
    {
        TweenParms parms = new TweenParms()
            .Prop( "alpha", 0f )
            .Ease( EaseType.EaseOutExpo )
            .UpdateType( UpdateType.TimeScaleIndependentUpdate );
        HOTweenUtils.Kill( ref _fadeTween );
        _fadeTween = HOTween.To( _panelAlpha, 0.5f, parms );
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so childCount stays fixed while this loop
    /// walks the children by index.
    /// </summary>
    protected void ClearCells()
    {
        if( isClearCellsOnInit )
        {
            for( int i = 0; i < _grid.transform.childCount; ++i )
            {
                Transform t = _grid.transform.GetChild( i );
                Destroy( t.gameObject );
            }
        }
    }
    
    /// <summary>
    /// The contents depth comes from the prefab's own z when one is set, otherwise from the
    /// existing "Contents" child.
    /// </summary>
    protected virtual void InitializeGrid()
    {
        _grid.Initialize();

        if( listPrefab != null )
        {
            _menuDepth = listPrefab.transform.localPosition.z;
        }
        else
        {
            _menuDepth = _transform.Find( "Contents" ).localPosition.z;
        }

        if( !_delayBuildEnabled )
        {
            ClearCells();

            // Build Rows
            uint i = 1;
            float delay = 0f;
            // Names are zero-padded to ten digits, so the first row is "Row0000000001" and names
            // sort in build order.
            foreach( var cellData in BuildCells( _grid.transform ) )
            {
                var cellGo = cellData.gameObject;
                cellGo.name = string.Format( "Row{0:0000000000}", i++ );
                
                _grid.AddCell( cellData, true );
            }

            // Every cell in the grid gets the staggered fade and the contents depth, then its fade
            // is played.
            if( _grid.Cells != null )
            {
                foreach( var cell in _grid.Cells )
                {
                    var cellT = cell.Transform;
                    var alphaAnimator = cellT.GetComponent<UIAnchorExAnimator>();
                    alphaAnimator.duration = Mathf.Max( 0.05f, _maxRowDelay - delay );
                    alphaAnimator.delay = Mathf.Min( delay, _maxRowDelay - 0.05f );
                    delay += 0.05f;

                    var tmpPos = cellT.localPosition;
                    tmpPos.z = GetCorrectCellDepth();
                    cellT.localPosition = tmpPos;
                    alphaAnimator.Play( true );
                }
            }
        }
        else
        {

				// Lazy path: the subclass may adjust scrolling first, the counters start fresh,
				// and the first batch is built with fades until the visible height is filled;
				// later batches are built from scroll events.
				CalculateScroll ();
				// Delay Build Rows
				_delayBuildEnumrator =  BuildCells ( _grid.transform ).GetEnumerator ();
				_delayBuildCount = 0;
				_delayBuildTotalHeight = 0;
				_delayBuildFinished = false;

				DelayBuildCell ( _grid, true );

				_grid.OnListScroll += OnListScroll;
			}

    }

    /// <summary>
    /// Hook called before lazy building starts; it does nothing by default.
    /// </summary>
    protected virtual void CalculateScroll(){}

	/// <summary>
	/// Builds more rows only while the source is not exhausted, then refreshes which rows are
	/// active.
	/// </summary>
	protected void OnListScroll( UISimpleGrid grid )
	{
		if( _delayBuildFinished == false && NeedsDelayBuildCell( grid ) )
		{
			DelayBuildCell( grid );
		}
		RefreshListActive( grid );
	}

    /// <summary>
    /// True while built height is below the grid's y plus half its area height. For example, with
    /// area height 800 and grid y 0 rows are built up to 400; after scrolling to y 600 the target
    /// becomes 1000.
    /// </summary>
    protected bool NeedsDelayBuildCell( UISimpleGrid grid )
    {
        return _delayBuildTotalHeight < ( grid.transform.localPosition.y + ( grid.Area.y / 2 ) );
    }

    /// <summary>
    /// Pulls rows until the built height reaches the target or the source ends. _delayBuildFinished
    /// is set only when a call gets no row at all, so the call that takes the last row leaves it
    /// false and a later scroll sets it. Rows built without animation get zero-length fades reset
    /// to their end state so they appear at once.
    /// </summary>
    protected void DelayBuildCell( UISimpleGrid grid , bool needsAnimation = false)
    {
        bool finished = true;
        float tmpDelay = 0f;
        while (_delayBuildEnumrator.MoveNext())
        {
            finished = false;

            var cellData = _delayBuildEnumrator.Current;
            var cellGo = cellData.gameObject;
            // Pre-increment makes the first lazily built row "Row0000000001", matching the eager
            // path.
            cellGo.name = string.Format("Row{0:0000000000}", ++_delayBuildCount);

            if( needsAnimation )
            {
                var alphaAnimator = cellGo.GetComponent<UIAnchorExAnimator>();
                alphaAnimator.duration = Mathf.Max(0.05f, _maxRowDelay - tmpDelay);
                alphaAnimator.delay = Mathf.Min(tmpDelay, _maxRowDelay - 0.05f);
                alphaAnimator.Play(true);
                tmpDelay += 0.05f;
            }
            else
            {
                var animator = cellGo.GetComponent<UIAnchorExAnimator>();
                animator.duration = 0f;
                animator.delay = 0f;
                animator.Reset( true );
            }
            _grid.AddCell(cellData, true);

            _delayBuildTotalHeight += cellData.size.y;
            if (cellData.stretch != null)
            {
                _delayBuildTotalHeight += cellData.stretch.transform.localScale.y;
            }

            if (NeedsDelayBuildCell(grid) == false)
            {
                break;
            }
        }
        
        if (finished == true)
        {
            _delayBuildFinished = true;
        }
    }

	/// <summary>
	/// Walks the rows stacking their heights from 0 and keeps a row active when its span overlaps
	/// the window grid y ± half the area height. With area 800 and grid y 600 the window is
	/// 200–1000, so a row spanning 150–250 stays active and one spanning 1010–1110 is deactivated.
	/// </summary>
	protected void RefreshListActive( UISimpleGrid grid )
	{
		float cellStartHeight = 0;
		Vector4 checkPos = Vector4.zero;
		checkPos.y = grid.transform.localPosition.y - ( grid.Area.y / 2 );
		checkPos.w = grid.transform.localPosition.y + ( grid.Area.y / 2 );

		float tmpCellHStart = 0;
		float tmpCellHEnd = 0;

		foreach( var cell in _grid.Cells )
		{
			// active row
			GameObject go = cell.gameObject;
			
			float cellHeight = cell.size.y;
			if( cell.stretch != null )
			{
				cellHeight += cell.stretch.transform.localScale.y;
			}

			tmpCellHStart = cellStartHeight;
			tmpCellHEnd = cellStartHeight + cellHeight;

			if( ( tmpCellHEnd >= checkPos.y ) && ( tmpCellHStart <= checkPos.w ) )
			{
				go.SetActive( true );
			}
			else
			{
				go.SetActive( false );
			}

			cellStartHeight += cellHeight;
		}
	}

    /// <summary>
    /// Uses the same window test as RefreshListActive. Rows inside it get staggered fade values
    /// without playing them, and rows outside get zero-length fades reset to their end state.
    /// </summary>
    protected void SetListAnimation()
    {
        float cellStartHeight = 0;
        Vector4 checkPos = Vector4.zero;
        checkPos.y = _grid.transform.localPosition.y - (_grid.Area.y / 2);
        checkPos.w = _grid.transform.localPosition.y + (_grid.Area.y / 2);

        float tmpCellHStart = 0;
        float tmpCellHEnd = 0;

        float tmpDelay = 0f;

        foreach (var cell in _grid.Cells)
        {
            // active row
            GameObject go = cell.gameObject;
            
            float cellHeight = cell.size.y;
            if (cell.stretch != null)
            {
                cellHeight += cell.stretch.transform.localScale.y;
            }

            tmpCellHStart = cellStartHeight;
            tmpCellHEnd = cellStartHeight + cellHeight;

            if ((tmpCellHEnd >= checkPos.y) && (tmpCellHStart <= checkPos.w))
            {
                var alphaAnimator = go.GetComponent<UIAnchorExAnimator>();
                alphaAnimator.duration = Mathf.Max(0.05f, _maxRowDelay - tmpDelay);
                alphaAnimator.delay = Mathf.Min(tmpDelay, _maxRowDelay - 0.05f);
                tmpDelay += 0.05f;
            }
            else
            {
                var alphaAnimator = go.GetComponent<UIAnchorExAnimator>();
                alphaAnimator.duration = 0f;
                alphaAnimator.delay = 0f;
                alphaAnimator.Reset( true );
            }

            cellStartHeight += cellHeight;
        }
    }

    protected abstract void BuildLocalizedHeader( I18n.LocalizableBase localizedHeader );
    protected abstract IEnumerable<UISimpleGridCell> BuildCells( Transform t );

    /// <summary>
    /// Overridable; by default every row gets the contents depth.
    /// </summary>
    protected virtual float GetCorrectCellDepth()
    {
        return _menuDepth;
    }

    protected void UpdateStretch( Transform t )
    {
        if( t != null )
        {
            UIStretchEx stretch = t.GetComponent<UIStretchEx>();
            if( stretch != null )
            {
                stretch.ForceUpdate();
            }
        }
    }

    /// <summary>
    /// Replaces the button's press delegate with one that calls onPressHandler only on release and
    /// only while this screen is enabled.
    /// </summary>
    protected virtual void UpdateAction( SimpleButton button, OnPressHandler onPressHandler )
    {
		button.OnPressDelegate = delegate(bool isDown, SimpleButton btn) 
		{
			if( enabled && isDown == false && onPressHandler != null )
			{
				onPressHandler( btn );
			}
		};
    }

    protected virtual void UpdateBallon( BalloonManager.BalloonRowData rowBalloonData )
    {

    }

    protected virtual void OnBackPressed( bool isDown, SimpleButton button )
    {
        if( enabled && isDown == false )
        {
            ReturnBack();
        }
    }

    /// <summary>
    /// OnWillReturnBack returning false cancels the pop; with no handler the screen is always
    /// popped.
    /// </summary>
    protected virtual void ReturnBack()
    {
        if( OnWillReturnBack != null )
        {
            if( OnWillReturnBack() == false )
            {
                return;
            }
        }

        ScreenController.Instance.PopScreen( null );
    }
}
