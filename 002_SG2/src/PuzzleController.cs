/*
 * Runs a match puzzle board on a Unity UI. It builds a Grid of Cell objects through a CellProducer
 * and mirrors each Cell with a pooled UIPuzzleCell view, then turns finger down, move and up
 * gestures into a Chain that is completed on release. Grid events for produce, consume and shift
 * keep two lookup dictionaries in step with the grid, one keyed by Cell and one by view
 * GameObject. Chain events are passed outward through the controller's own events. Initialize must
 * run first, because most other members assume that _grid, the dictionaries and _defaultSets
 * exist. In multiplayer, chains built here are sent through the room manager, and remote chains
 * are replayed by the RecvData methods.
 */
#undef USE_PROFILER
#define SYSLOG_ERROR

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using Puzzle;
using SG2;

/// <summary>
/// Gesture input comes from FingerDownDetector, FingerMotionDetector and FingerUpDetector
/// components on the same GameObject. If one of them is missing, that gesture is simply never
/// handled.
/// </summary>
public class PuzzleController : MonoBehaviourBase {
	// 기본 발판 (배경) 최대 개수.
	public int rows = 6, columns = 6;
	// 단일 셀 발판 그룹핑 기준수 min 1
	public int goodGroupCount = 8;
	// 단일 셀 그룹핑 정확도. 크면 clear 안될 수 있음 min 접근
	public int goodGroupCountFactor = 1;
	// 두개 연속 그룹핑 기준수 min 1
	public int goodTwoCount = 8;
	// 두개 연속 그룹핑 정확도. 수치가 크면 clear 가 안될 수 있음.최소값 접근
	public int goodTwoCountFactor = 2;
	// 3개 연속 그룹핑 기준수 min 1. hard 값과 비례
	public int goodThreeCount = 3;
	// 3개 연속 그룹핑 정확도. 너무크면 clear 가 안될 수 있음.최소값 접근
	public int goodThreeCountFactor = 2;
	// 그룹핑 검증 로직 사용시, 자동 생성 실패 후 무작위 생성시키는 반복횟수 의 배수.
	public int goodRandomFactor = 1;

	// 등장 확률 3
	public float defaultProbabilitySword = 1f;
	// 등장 확률 2
	public float defaultProbabilityBit = 1f;
	// 등장 확률 1
	public float defaultProbabilityGun = 1f;
	// 등장 확률 4
	public float defaultProbabilityShield = 1f;
	// 등장 확률 5
	public float defaultProbabilityHeal = 1f;
	// 등장 확률 6
	public float defaultProbabilityRainbow = 1f;
	// 전멸 조건 (턴수)
	public int rainbowRequireTurn = 10;
	// 전멸 조건 (출현수)
	public int rainbowProduceMax = 1;


	/// <summary>
	/// Parent for cell instances, the chain counter and effect particles. CoverActive also searches
	/// this object's parent for the frame sprite.
	/// </summary>
	public Transform gridContainer = null;
	// 발판 창의 UIEdge.
	public GameObject puzzleUIEdge = null;
	// 차단 영역 UIEdge
	public GameObject disabledCover = null;
	/// <summary>
	/// Pooled prefab. OnInstantiateCell ignores its prefab argument and always clones this one.
	/// </summary>
	public GameObject cellPrefab = null;
	/// <summary>
	/// Spacing between cell centers in gridContainer's local units. It drives both positions and
	/// _cellsRect.
	/// </summary>
	public Vector2 cellSize = Vector2.one;

	// 콤보 카운트 프리팹.
	public GameObject chainCountPrefab = null;
	/// <summary>
	/// The levelEffectPrefab of each entry is registered in the object pool once, however many
	/// entries share it.
	/// </summary>
	public UIPuzzleCellOverlayLOD[] cellOverlayLOD;

	// 발판 콤보 카운팅 UI.
	protected UIPuzzleChainCount _chainCount = null;
	// 발판 영역.
	protected Grid _grid = null;
	// 발판 영역의 좌하단 위치.
	protected Vector2 _cellBottomLeft;
	// 발판 영역 발판 출현 사각 영역.
	protected Rect _cellsRect;
	/// <summary>
	/// True only while Initialize produces the first board. It is passed to every view's
	/// OnDidProduce, so first-fill cells can be told apart from later refills.
	/// </summary>
	protected bool _isStart = false;
	/// <summary>
	/// Maps a hit collider's GameObject back to its view. Picking depends on this map.
	/// </summary>
	protected Dictionary<GameObject, UIPuzzleCell> _goCellObjects;
	/// <summary>
	/// Keyed by the logical Cell. OnDidShiftCell re-keys it, so a key is always the cell the view
	/// currently shows.
	/// </summary>
	protected Dictionary<Cell, UIPuzzleCell> _uiCellObjects;
	protected UICamera _uiCam = null;
	protected Camera _cam = null;
	/// <summary>
	/// Only layers that are both rendered by the camera and accepted by the UI camera's event mask
	/// can be picked.
	/// </summary>
	protected int _pickMask = 0;
	/// <summary>
	/// Selects one of the colour translation tables applied to the map producer in
	/// ChangeProducerType.
	/// </summary>
	protected uint _baseWeaponType = 1;
	/// <summary>
	/// Reusable buffer returned by PickUICells. It is cleared on the next pick, so callers must not
	/// keep it.
	/// </summary>
	protected List<UIPuzzleCell> _pickedCells;
	/// <summary>
	/// The chain being drawn right now, or null between gestures. DestroyChain detaches its
	/// handlers before dropping it.
	/// </summary>
	protected Chain _chain = null;
	protected FingerDownDetector _fingerDownDetector = null;
	protected FingerMotionDetector _fingerMotionDetector = null;
	protected FingerUpDetector _fingerUpDetector = null;
	protected bool _fingerGesturesEnabled = false;

	public BattleController battle;
	/// <summary>
	/// The handler's return value goes back to the chain. When nobody subscribes,
	/// OnDidActiveGimmickCell returns true.
	/// </summary>
	public delegate bool OnDidActiveGimmickHandler(SG2.WeaponType gimmick_type, Puzzle.CellList cells);
	public event OnDidActiveGimmickHandler OnDidActiveGimmick;
	public delegate void OnDidConnectCellHandler(Chain chain, Cell cell);
	public delegate void OnDidDisConnectCellHandler(Chain chain, Cell cell);
	public delegate void OnWillStartChainHandler(Chain chain);
	public delegate void OnWillSucceedChainHandler(Chain chain);
	public delegate void OnDidSucceedChainHandler();
	public delegate void OnWillFailChainHandler(Chain chain);
	public event OnWillStartChainHandler OnWillStartChain;
	public event OnWillSucceedChainHandler OnWillSucceedChain;
	public event OnDidSucceedChainHandler OnDidSucceedChain;
	public event OnWillFailChainHandler OnWillFailChain;
	public event OnDidConnectCellHandler OnDidConnect;
	public event OnDidDisConnectCellHandler OnDidDisConnect;
	public PuzzleController() {
	}

	/// <summary>
	/// When true, a successful chain shows the combo count (the number of success chains) above the
	/// chain. When false, it shows the chain length at the last cell. Initialize resets it to
	/// false.
	/// </summary>
	public bool EnableChainCounterView
	{
		get;
		set;
	}

	public bool IsMapEnabled
	{
		get
		{
			return _isMapEnabled;
		}
		set
		{
			_isMapEnabled = value;
		}
	}

	/// <summary>
	/// Set by ShowDangerZones or PutDanagerZonesWithNeighbours when at least one neighbour is
	/// marked. ResetDangerZones clears it, and that also ends the blink coroutine.
	/// </summary>
	public bool IsDanagerZone
	{
		get
		{
			return _isDanagerZone;
		}
	}

	/// <summary>
	/// Returns a new array in the dictionary's enumeration order. Later grid changes do not alter
	/// an array already returned.
	/// </summary>
	public UIPuzzleCell[] PuzzleCells
	{
		get
		{
			UIPuzzleCell[] result = new UIPuzzleCell[_uiCellObjects.Count];
			int idx = 0;
			foreach( var item in _uiCellObjects.Values ) {
				result[idx] = item;
				idx++;
			}
			return result;
		}
	}

	/// <summary>
	/// Returns null when the grid has no cell at that spot. If a cell exists but has no view, the
	/// dictionary indexer throws KeyNotFoundException.
	/// </summary>
	public UIPuzzleCell GetPuzzleCellAt( int row, int col )
	{
		Cell curr = _grid.GetCellAt( row, col );
		if( curr == null ) return null;
		return GetUIPuzzleCellFromPuzzleCell( curr ); ;
	}

	/// <summary>
	/// Null slots in the grid are skipped. The result is an empty array when nothing matches.
	/// </summary>
	public Cell[] FindCells( int find_value )
	{
		return Array.FindAll<Cell>( _grid.Cells, (Cell c) =>
		{
			return c != null && c.Value == find_value;
		} );
	}

	/// <summary>
	/// Holds a copy of each chain that succeeded during the current combo. ClearSuccessChains or a
	/// zero chain empties it.
	/// </summary>
	protected List<Chain> _successChains = null;
	public List<Chain> SuccessChains
	{
		get {
			return _successChains;
		}
	}
	public bool IsInitialized
	{
		get { return _isInitialized; }
	}

	protected bool _isInitialized = false;

	/// <summary>
	/// Weight table handed to both producers. ChangeProbability and the ResetProbability overloads
	/// update its entries in place and then renormalise.
	/// </summary>
	protected CellProducer.CellPop[] _defaultSets = null;
	protected CellProducer _producerCurrent = null;
	protected CellProducer _producerNormal = null;
	protected MapCellProducer _producerCellmap = null;

	/// <summary>
	/// One int array per data line of the enable map file. Each array is a flat list of column,row
	/// pairs, with rows counted from the top.
	/// </summary>
	protected List<int[]> _enableMap;
	/// <summary>
	/// Current step in _enableMap. An index past the end means the map shows nothing and the
	/// required count is 0.
	/// </summary>
	protected int _enableMapIndex = 0;
	/// <summary>
	/// Selects the tutorial data folder. A negative value skips loading the map producer's file.
	/// </summary>
	protected int _dataFileIndex = 0;
	protected bool _isMapEnabled = false;
	protected bool _isDanagerZone = false;

	/// <summary>
	/// Runs only once; later calls return immediately. The object pool is registered before any
	/// cell exists, and _isStart stays true only around the first ProduceCells. The saved-state
	/// handler is subscribed before OnDidProduceCell, and multicast delegates run in subscription
	/// order. Restored Value and GimmickValue are therefore already set when the view is created.
	/// Saved arrays are row-major: with 6 columns, row 2 column 3 reads index 3 + 2*6 = 15.
	/// </summary>
	public void Initialize( ProducerType initProducerType = ProducerType.Normal, int dataFileIndex = -1, uint baseWeaponType = 1, SG2.UserCurrentQuestBattleStateData battleStateData = null )
	{
		if( _isInitialized == true ) {
			return;
		}

		_baseWeaponType = baseWeaponType;
		_enableMapIndex = 0;
		_isMapEnabled = false;
		_dataFileIndex = dataFileIndex;
		dangerZoneAnimateCalculatior = new DangerZoneAnimateCalculatior();
		
		_fingerDownDetector = this.GetComponent<FingerDownDetector>();
		_fingerMotionDetector = this.GetComponent<FingerMotionDetector>();
		_fingerUpDetector = this.GetComponent<FingerUpDetector>();
		InitializeObjectPool();

		_isStart = true;

		// Centres the board on the origin. For 6 columns of width 100, x starts at -250, so even
		// rows span -250 to 250.
		_cellBottomLeft = new Vector2( -cellSize.x * ( columns - 1 ) * 0.5f, -cellSize.y * ( rows - 1 ) * 0.5f );
		// 중간, 중간 , mid_mid ( 홀수 )
		// 짝수  경우  중간 다음 이어짐/	
		Vector3 bottomLeft = GetPositionForCell( 0, 0 );
		// The top-right corner uses the last row, which is odd when rows is even. With 6 rows its
		// x is shifted half a cell, to 300 in the example above.
		Vector3 topRight = GetPositionForCell( rows - 1, columns - 1 );
		_cellsRect = Rect.MinMaxRect( bottomLeft.x, bottomLeft.y, topRight.x, topRight.y );

		_goCellObjects = new Dictionary<GameObject, UIPuzzleCell>();
		_uiCellObjects = new Dictionary<Cell, UIPuzzleCell>();
		_successChains = new List<Chain>();
		_pickedCells = new List<UIPuzzleCell>( 16 );

		// The order of entries does not matter to the probability methods, which match entries by
		// cellValue.
		_defaultSets = new CellProducer.CellPop[]{
            new CellProducer.CellPop { cellValue = (int)SG2.WeaponType.Gun, probability = defaultProbabilityGun },
			new CellProducer.CellPop { cellValue = (int)SG2.WeaponType.Bit, probability = defaultProbabilityBit },
			new CellProducer.CellPop { cellValue = (int)SG2.WeaponType.Sword, probability = defaultProbabilitySword },
			new CellProducer.CellPop { cellValue = (int)SG2.WeaponType.Shield, probability = defaultProbabilityShield },
			new CellProducer.CellPop { cellValue = (int)SG2.WeaponType.Heal, probability = defaultProbabilityHeal },
			new CellProducer.CellPop { cellValue = (int)SG2.WeaponType.Rainbow, probability = defaultProbabilityRainbow },
        };

		NormalizeProbability();

		CellProducer cellp = new CellProducer( _defaultSets, this );
		cellp.goodGroupCount = this.goodGroupCount;
		cellp.goodGroupCountFactor = this.goodGroupCountFactor;
		cellp.goodTwoCount = this.goodTwoCount;
		cellp.goodTwoCountFactor = this.goodTwoCountFactor;
		cellp.goodThreeCount = this.goodThreeCount;
		cellp.goodThreeCountFactor = this.goodThreeCountFactor;
		cellp.goodRandomFactor = this.goodRandomFactor;

		_producerCurrent = cellp;
		_producerNormal = cellp;
		_producerCellmap = null;
		// _grid is still null here, so this only picks _producerCurrent. The Grid constructor
		// below receives that producer directly.
		ChangeProducerType( initProducerType );
		// Loading the saved produce map after ChangeProducerType lets the saved state replace what
		// the data file loaded.
		if( initProducerType == ProducerType.Cellmap && battleStateData != null && battleStateData.puzzleData.produceMap != null ){
			_producerCellmap.Load( battleStateData.puzzleData.produceMap );
		}
		_grid = new Grid( this.rows, this.columns, _producerCurrent );
		Grid.OnDidProduceCellHandler onDidProduceCellHandler = null;

		// When saved values exist, every produced cell is overwritten from them, index by index.
		if( battleStateData != null && battleStateData.puzzleData.gridCellValue != null )
		{
			onDidProduceCellHandler = (Cell cell, int rightColumn ) => {
				int index = cell.Column + cell.Row * _grid.Columns;
				cell.Value = battleStateData.puzzleData.gridCellValue[index];
				cell.GimmickValue = battleStateData.puzzleData.gridCellGimmickValue[index];
			};
			_grid.OnDidProduceCell += onDidProduceCellHandler;
		}

        _grid.OnDidProduceCell += OnDidProduceCell;

        _grid.OnDidConsumeCell += OnDidConsumeCell;
		_grid.OnDidShiftCell += OnDidShiftCell;

		// In multiplayer, only the master fills the board locally. Other clients receive cells
		// through ProduceRecvDataCells.
		QuestController qc = QuestController.Instance;
		if (qc.IsMultiplayer)
        {
            if (qc.gameRoomManager.IsMaster)
            {
				_grid.ProduceCells();
			}
        }
        else
        {
			_grid.ProduceCells();
		}

        _isStart = false;

    	// Removing the restore handler makes later refills take the producer's values again.
    	if( onDidProduceCellHandler != null ) {
    		_grid.OnDidProduceCell -= onDidProduceCellHandler;
    	}
		_uiCam = UICamera.FindCameraForLayer( this.gameObject.layer );
		_cam = _uiCam.cachedCamera;
		_pickMask = _cam.cullingMask & (int)_uiCam.eventReceiverMask;

		EnableChainCounterView = false;

		_isInitialized = true;
	}

	/// <summary>
	/// Coroutine that yields once per frame until every present cell has a non-zero value.
	/// </summary>
	public IEnumerator WaitPuzzleValid()
	{
		float time = 0;
		while( IsPuzzleValid() == false )
		{
			time += UnityEngine.Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Returns false before initialisation, or while any present cell still has Value 0. Empty grid
	/// slots are ignored.
	/// </summary>
	private bool IsPuzzleValid()
	{
		if( _isInitialized == false )
		{
			return false;
		}

		for( int currRow = 0; currRow < rows; currRow++ )
		{
			for( int currCol = 0; currCol < columns; currCol++ )
			{
				Cell curr = _grid.GetCellAt( currRow, currCol );
				if( curr == null )
				{
					continue;
				}

				if( curr.Value == 0 )
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Each cell goes through Grid.ConsumeCell, so OnDidConsumeCell fires for it and drops its view
	/// from both maps.
	/// </summary>
	public void ClearAllPuzzleCells()
	{
		for( int currRow = 0; currRow < rows; currRow++ )
		{
			for( int currCol = 0; currCol < columns; currCol++ )
			{
				Cell curr = _grid.GetCellAt( currRow, currCol );
				if( curr == null )
				{
					continue;
				}

				_grid.ConsumeCell( curr );
			}
		}
	}

	public void ReproduceCells(){
		_grid.ReProduceCellsForMulti ();
	}

	/// <summary>
	/// Registers the cell prefab with callbacks that build and reset instances under gridContainer.
	/// IsRegistered stops an effect prefab shared by several LOD entries from being registered
	/// twice.
	/// </summary>
	protected void InitializeObjectPool()
	{
		ObjectPool op = ObjectPool.Instance;
		int maxFieldCount = Mathf.CeilToInt( ( rows * 2 ) );
		op.Register( cellPrefab, 0, maxFieldCount, OnInstantiateCell, OnRecycleCell );
		
		ObjectPool.InstantiateHandler onInstantiateHandler = null;
		ObjectPool.RecycleHandler onRecycleHandler = null;
		onInstantiateHandler = BattleUIController.CreateParticleInstantiator( gridContainer, false );
		onRecycleHandler = BattleUIController.CreateParticleRecycler();

		for( int i = 0; i < cellOverlayLOD.Length; ++i ){
			if( cellOverlayLOD[i].levelEffectPrefab != null && !op.IsRegistered(cellOverlayLOD[i].levelEffectPrefab) ) {
				op.Register( cellOverlayLOD[i].levelEffectPrefab, 
				            0, 
				            33,// Cell Effect 는 Count 에 비례하지 않는다. 
				            onInstantiateHandler, onRecycleHandler );
			}
		}

	}

	/// <summary>
	/// EnableGestures adds handlers on every call. The matching removal in OnDisable keeps each
	/// handler subscribed at most once across enable cycles.
	/// </summary>
	protected void OnEnable()
	{
		EnableGestures();
		CoverActive( false );
	}

	protected void OnDisable()
	{
		CoverActive( true );
		DisableGestures();
	}

	protected bool _coverInitialized = false;
	protected bool _isCover = false;
	protected UISprite _puzzleBackgroundUISprite;
	protected UISprite _puzzleFrameUISprite;

	/// <summary>
	/// On the first call it hides disabledCover and looks up the frame sprite and background sprite
	/// once. After that, every call tints the background, the frame and all current cells. With the
	/// default brightness, covered means (0.2, 0.2, 0.2, 1) and uncovered means white. Cells
	/// created later always use 0.2 in InstantiateCell, not a custom brightness.
	/// </summary>
	public void CoverActive( bool isCover, float brightness = 0.2f )
	{
		if( _coverInitialized == false ) {
			_coverInitialized = true;

			if( disabledCover != null ) {
				disabledCover.SetActiveSelf( false );
			}

			// The first child of gridContainer's parent that has a UISprite is taken as the frame.
			if( gridContainer.parent != null ) {
				// WindowBattle - Resources - Puzzle - PuzzleFrameSprite
				// 이 콤포넌트를 갖는 애는 항상 gridContainer 의 부모 레벨에 존재하므로 여기서 찾음.
				foreach( Transform child in gridContainer.parent ) {
					_puzzleFrameUISprite = child.gameObject.GetComponent<UISprite>();
					if( _puzzleFrameUISprite != null ) {
						break;
					}
				}
			}

			if( puzzleUIEdge != null ) {
				_puzzleBackgroundUISprite = puzzleUIEdge.GetComponent<UISprite>();
			}
		}

		_isCover = isCover;

		Color color = ( isCover ? new Color( brightness, brightness, brightness, 1.0f ) : Color.white );

		if( _puzzleBackgroundUISprite != null ) {
			_puzzleBackgroundUISprite.color = color;
		}

		if( _puzzleFrameUISprite != null ) {
			_puzzleFrameUISprite.color = color;
		}

		if( _goCellObjects != null ) {
			foreach( var pair in _goCellObjects ) {
				if( pair.Value != null ) {
					pair.Value.SpriteOverrayColor = color;
				}
			}
		}
	}

	public void ClearSuccessChains()
	{
		if( _successChains != null ) {
			_successChains.Clear();
		}
	}


	/// <summary>
	/// Runs the fail handling and drops the chain without calling Chain.Complete, so no success
	/// event can follow.
	/// </summary>
	public void FailCurrentChain()
	{
		if( _chain != null ) {
			OnWillFailCompleteChain();
			DestroyChain();
		}
	}


	/// <summary>
	/// With cellSize.x 100 and 6 columns, row 0 column 0 sits at x -250 and row 1 column 0 at x
	/// -200.
	/// </summary>
	public Vector3 GetPositionForCell( int row, int column )
	{
		if( row % 2 == 0 ) {
			// 짝수 행은 train 이 시작되는 벌판. 
			return new Vector3( _cellBottomLeft.x + cellSize.x * column, _cellBottomLeft.y + row * cellSize.y, 0 );
		}
		else {
			// 홀수 행은 train 이 이어지는 홀수행.
			return new Vector3( _cellBottomLeft.x + cellSize.x * ( column + 0.5f ), _cellBottomLeft.y + row * cellSize.y, 0 );
		}
	}

	protected GameObject OnInstantiateCell( GameObject prefab, Vector3 position, Quaternion rotation )
	{
		return NGUIUtils.Instantiate( cellPrefab, gridContainer, null );
	}

	protected void OnRecycleCell( GameObject go, GameObject prefab, Vector3 position, Quaternion rotation )
	{
		NGUIUtils.InitInstance( go, gridContainer, cellPrefab.transform );
	}

	/// <summary>
	/// A view taken from the pool is registered in both maps before it is returned. It also gets
	/// the current cover tint, so it matches the dimmed board.
	/// </summary>
	protected UIPuzzleCell InstantiateCell( Cell cell )
	{
		GameObject go = ObjectPool.Instance.Instantiate( cellPrefab, true );
		UIPuzzleCell uiCell = go.GetComponent<UIPuzzleCell>();
		uiCell.Initialize( this );
		uiCell.SpriteOverrayColor = ( _isCover ? new Color( 0.2f, 0.2f, 0.2f, 1.0f ) : Color.white );
		_goCellObjects[go] = uiCell;
		_uiCellObjects[cell] = uiCell;
		return uiCell;
	}

	/// <summary>
	/// Removes the view from the lookup maps only. It does not return the view to the pool.
	/// </summary>
	protected void CellRemove( UIPuzzleCell uiCell )
	{
		_uiCellObjects.Remove( uiCell.Cell );
		_goCellObjects.Remove( uiCell.gameObject );
	}

	protected void CellClear()
	{
		_uiCellObjects.Clear();
		_goCellObjects.Clear();
	}

	/// <summary>
	/// The counter object is created on first use. When processing is false, x is the average of
	/// the chained views' x and y is their highest y. For example, cells at (0,50), (100,150) and
	/// (200,50) give (100,150). When processing is true, the counter sits on the last cell. Both
	/// cases expect at least one chained cell with a view.
	/// </summary>
	protected void ShowChainCounter( int count, Chain chain, bool processing = false )
	{
		if( _chainCount == null ) {
			GameObject go = NGUIUtils.Instantiate( chainCountPrefab, gridContainer, null );
			_chainCount = go.GetComponent<UIPuzzleChainCount>();
		}

		Vector2 targetPositionVec2 = Vector2.zero;

		if( processing == false ) {
			targetPositionVec2 = Vector2.zero;
			Vector3 targetPosition;
			int cellCount = 0;
			for( int i = 0; i < chain.CellList.Count; i++ ) {
				targetPosition = ( _uiCellObjects[chain.CellList[i]] ).TargetPosition;
				targetPositionVec2.x += targetPosition.x;
				if( cellCount ==  0 ) {
					targetPositionVec2.y = targetPosition.y;
				}
				else {
					targetPositionVec2.y = Mathf.Max( targetPositionVec2.y, targetPosition.y );
				}
				cellCount++;
			}
			targetPositionVec2.x /= cellCount;
		}
		else {
			targetPositionVec2 = ( _uiCellObjects[chain.CellList[chain.CellList.Count - 1]] ).TargetPosition;
		}
		_chainCount.Show( count, chain.CellValue, targetPositionVec2, _cellsRect, processing );
	}

	protected void OnDidProduceCell( Cell cell, int rightColumn )
	{
		UIPuzzleCell uiCell = InstantiateCell( cell );
		uiCell.OnDidProduce( cell, rightColumn, _isStart );
	}

	/// <summary>
	/// The start event fires when the chain length is 1 after connecting, which means the first
	/// cell of a drag.
	/// </summary>
	protected void OnDidConnectCell( Cell cell )
	{
		if( _chain.Length == 1 && OnWillStartChain != null ) {
			OnWillStartChain( _chain );
		}
		_uiCellObjects[cell].OnDidConnect( _chain );

		if( OnDidConnect != null ) {
			OnDidConnect( _chain, cell );
		}
	}

	protected void OnDidDisconnectCell( Cell cell )
	{
		_uiCellObjects[cell].OnDidDisconnect( _chain );

		if( OnDidDisConnect != null ) {
			OnDidDisConnect( _chain, cell );
		}
	}

	protected bool OnDidActiveGimmickCell( WeaponType gimmick_type, CellList cells ) {
		bool ret = true;
		if( OnDidActiveGimmick != null ) {
			ret = OnDidActiveGimmick( gimmick_type, cells );
		}
		return ret;
	}

	/// <summary>
	/// The view is taken out of both maps before OnDidConsume, so no lookup finds a consumed cell
	/// during its own animation.
	/// </summary>
	protected void OnDidConsumeCell( Cell cell )
	{
		UIPuzzleCell uiCell = _uiCellObjects[cell];
		CellRemove( uiCell );
		uiCell.OnDidConsume();
	}

	/// <summary>
	/// Chain success callback. It clears danger marks, stores a copy of the chain in the combo list
	/// and shows the counter. Subscribers receive the copy, not the live chain.
	/// </summary>
	public void OnWillSucceedCompleteChain()
	{
		ResetDangerZones();
		Chain comboChain = new Chain( _chain );

		_successChains.Add( comboChain );

		if( EnableChainCounterView ) {
			ShowChainCounter( _successChains.Count, _chain , false );
		}
		else {
			ShowChainCounter( _chain.Length, _chain, true );
		}

		if( OnWillSucceedChain != null ) {
			OnWillSucceedChain( comboChain );
		}
	}

	/// <summary>
	/// Replaces _chain with a fresh empty chain and ends the combo. Subscribers are notified with
	/// an empty copy.
	/// </summary>
	public void OnWillSucceedCompleteZeroChain()
	{
		CreateNewChain();
		ResetDangerZones();
		Chain comboChain = new Chain( _chain );

		ClearSuccessChains();

		if( OnWillSucceedChain != null ) {
			OnWillSucceedChain( comboChain );
		}
	}

	// Warning: 여러마리의 danger zone 이 있은 경우. _isDangerZone 에 대한 정보는 한곳에 모이게되어서,, 외부에서 하는 것이 베스트
	public void ResetDangerZones()
	{
		Cell[] dangerCells = Array.FindAll<Cell>( _grid.Cells,
			( Cell t ) => {
				return t != null && t.GimmickEffectState == Cell.GimmickEffectStatus.DANGER_ZONE;
			} );

		foreach( var danger_cell in dangerCells ) {
			UIPuzzleCell cell = GetPuzzleCellAt( danger_cell.Row, danger_cell.Column );
			if( cell == null ) continue;
			cell.ChangeCellEffectState( Cell.GimmickEffectStatus.NONE ); 
		}

		_isDanagerZone = false;
	}

	/// <summary>
	/// Marks each neighbour of a Mine cell. Only the change from no zone to some zone starts the
	/// blink coroutine, so a single loop runs at a time.
	/// </summary>
	public void ShowDangerZones()
	{
		var pastIsDangerZone = _isDanagerZone;

		Cell[] dangerCells = Array.FindAll<Cell>( _grid.Cells,
			( Cell t ) => {
				return t != null && t.Value == (int)SG2.WeaponType.Mine;
			} );

		foreach( var danger_cell in dangerCells ) {
			foreach( var neighbour_cell in danger_cell.Neighbours ) {
				// Only neighbours whose value is below Mine get marked, so danger cells never
				// mark each other.
				if( neighbour_cell.Value < (int)SG2.WeaponType.Mine ) {
					UIPuzzleCell cell = GetPuzzleCellAt( neighbour_cell.Row, neighbour_cell.Column );
					if( cell == null ) continue;
					cell.ChangeCellEffectState( Cell.GimmickEffectStatus.DANGER_ZONE );
					_isDanagerZone = true;
				}
			}
		}

		if( _isDanagerZone && !pastIsDangerZone) {
			StartCoroutine( _animateDangerZone() );
		}
	}

	/// <summary>
	/// Clears the mark on danger_cell itself, then marks its neighbours whose Value is below Mine.
	/// </summary>
	public void PutDanagerZonesWithNeighbours( Cell danger_cell ) {
		var pastIsDangerZone = _isDanagerZone;
		if( danger_cell.GimmickEffectState == Cell.GimmickEffectStatus.DANGER_ZONE ) {
			var tmp = GetPuzzleCellAt( danger_cell.Row, danger_cell.Column);
			if( tmp != null) {
				GetPuzzleCellAt( danger_cell.Row, danger_cell.Column ).ChangeCellEffectState( Cell.GimmickEffectStatus.NONE );
			}
		}
		foreach( var neighbour_cell in danger_cell.Neighbours ) {
			if( neighbour_cell.Value < (int)SG2.WeaponType.Mine ) {
				var tmp = GetPuzzleCellAt( danger_cell.Row, danger_cell.Column );
				if( tmp != null ) {
					GetPuzzleCellAt( neighbour_cell.Row, neighbour_cell.Column ).ChangeCellEffectState( Cell.GimmickEffectStatus.DANGER_ZONE );
				}
				_isDanagerZone = true;
			}
		}

		if( _isDanagerZone && !pastIsDangerZone ) {
			StartCoroutine( _animateDangerZone() ); // STEP 1.200a .  퍼즐 (UIPuzzleCell) UI 가 Alpha 연출이초(Calculate 로직) 와 동기화 되지 않음
		}
	}

	public float DanagerZoneAnimateBlinkAlpha
	{
		get { 
			return dangerZoneAnimateCalculatior.blinkAlpha; }
	}

	/// <summary>
	/// Each Calc call, once per frame from the coroutine, advances one degree and wraps past 360.
	/// Alpha is 0.2 + |0.5·sin| · timeScale. At timeScale 1 it peaks at 0.7 (90°) and falls to 0.2
	/// (180°), so one pulse lasts 180 frames. At timeScale 0 it stays at 0.2.
	/// </summary>
	private class DangerZoneAnimateCalculatior
	{
		public float blinkAlpha = 0f;
		private float blinkDeg = 0f;

		public void Reset()
		{
			this.blinkAlpha = 0f;
			this.blinkDeg = 0f;
		}

		public void Calc()
		{
			this.blinkDeg++;
			if( this.blinkDeg > 360f ) {
				this.blinkDeg -= 360f;
			}
			this.blinkAlpha = 0.2f + System.Math.Abs( 0.5f * Mathf.Sin( Mathf.Deg2Rad * this.blinkDeg ) ) * UnityEngine.Time.timeScale;
		}
	}

	private DangerZoneAnimateCalculatior dangerZoneAnimateCalculatior;

	/// <summary>
	/// The phase resets on each start, and the loop exits on the first frame after _isDanagerZone
	/// becomes false.
	/// </summary>
	private System.Collections.IEnumerator _animateDangerZone()
	{
		dangerZoneAnimateCalculatior.Reset();
		while( _isDanagerZone ) {
			dangerZoneAnimateCalculatior.Calc();
			yield return null;
		}
	}

	protected void OnDidSucceedCompleteChain()
	{
		if( OnDidSucceedChain != null ) {
			OnDidSucceedChain();
		}
	}

	/// <summary>
	/// Every chained view is disconnected before listeners hear of the failure.
	/// </summary>
	protected void OnWillFailCompleteChain()
	{
		foreach( var cell in _chain.CellList ) {
			UIPuzzleCell uiCell = _uiCellObjects[cell];
			uiCell.OnDidDisconnect( _chain );
		}
		if( OnWillFailChain != null ) {
			OnWillFailChain( _chain );
		}
	}

	/// <summary>
	/// Moves the view from the old Cell key to the new one, so later lookups by the shifted Cell
	/// find it.
	/// </summary>
	protected void OnDidShiftCell( Cell from, Cell to )
	{
		UIPuzzleCell uiCell = _uiCellObjects[from];
		_uiCellObjects.Remove( from );
		_uiCellObjects[to] = uiCell;
		uiCell.OnDidShift( to );
	}

	public void EnableGestures()
	{
		_fingerGesturesEnabled = true;
		if( _fingerDownDetector != null ) {
			_fingerDownDetector.enabled = true;
			_fingerDownDetector.OnFingerDown += OnFingerDown;
		}

		if( _fingerMotionDetector != null ) {
			_fingerMotionDetector.enabled = true;
			_fingerMotionDetector.OnFingerMove += OnFingerMove;
		}

		if( _fingerUpDetector != null ) {
			_fingerUpDetector.enabled = true;
			_fingerUpDetector.OnFingerUp += OnFingerUp;
		}
	}

	public void DisableGestures()
	{
		_fingerGesturesEnabled = false;
		if( _fingerDownDetector != null ) {
			_fingerDownDetector.enabled = false;
			_fingerDownDetector.OnFingerDown -= OnFingerDown;
		}

		if( _fingerMotionDetector != null ) {
			_fingerMotionDetector.enabled = false;
			_fingerMotionDetector.OnFingerMove -= OnFingerMove;
		}

		if( _fingerUpDetector != null ) {
			_fingerUpDetector.enabled = false;
			_fingerUpDetector.OnFingerUp -= OnFingerUp;
		}
	}

	private static int CompareHitByDistance( RaycastHit hit1, RaycastHit hit2 )
	{
		Vector3 center1 = hit1.transform.position;
		float x1 = center1.x - hit1.point.x;
		float y1 = center1.y - hit1.point.y;

		Vector3 center2 = hit2.transform.position;
		float x2 = center2.x - hit1.point.x;
		float y2 = center2.y - hit1.point.y;

		float squareDis1 = x1 * x1 + y1 * y1;
		float squareDis2 = x2 * x2 + y2 * y2;
		return squareDis1.CompareTo( squareDis2 );
	}

	/// <summary>
	/// Returns null rather than an empty array when nothing is hit. Otherwise the hits are sorted
	/// with CompareHitByDistance.
	/// </summary>
	protected RaycastHit[] RaycastAll( Vector2 screenPos )
	{
		Vector3 touchPosInCamera = new Vector3( screenPos.x, screenPos.y, 0f );
		Ray ray = _cam.ScreenPointToRay( touchPosInCamera );
		RaycastHit[] hits = Physics.RaycastAll( ray, Mathf.Infinity, _pickMask );

		if( hits == null || hits.Length == 0 ) {
			return null;
		}

		//가까운 곳 부터 hit 된 object 들이 정렬됨.
		Array.Sort<RaycastHit>( hits, CompareHitByDistance );

		return hits;
	}

	/// <summary>
	/// Goes through the sorted hits. Reaching a collider on the UITop layer discards everything and
	/// returns null, which blocks touches under overlays. When no cell is hit, the result is null.
	/// Otherwise it is the shared _pickedCells buffer.
	/// </summary>
	protected List<UIPuzzleCell> PickUICells( Vector2 screenPos )
	{
		RaycastHit[] hits = RaycastAll( screenPos );
		if( hits == null ) {
			return null;
		}

		List<UIPuzzleCell> cells = null;
		int uiTopLayer = LayerMask.NameToLayer("UITop");
		foreach( RaycastHit hit in hits ) {
			GameObject go = hit.collider.gameObject;
			if (go.layer == uiTopLayer) {
				//uiTop 레이어에 있는것은 배열에서 다 제거한다.
				cells = null;
				break;
			} else if( _goCellObjects.ContainsKey( go ) ) {
				if( cells == null ) {
					_pickedCells.Clear();
					cells = _pickedCells;
				}
				cells.Add( _goCellObjects[go] );
			}
		}
		return cells;
	}

	/// <summary>
	/// Creates the chain on demand. If ConnectCell refuses an empty chain, the chain is destroyed
	/// and the result is false. If it refuses a non-empty chain, the result is true only when the
	/// cell is already the last link, i.e. the finger is still on it. On success it shows the
	/// counter. In multiplayer on our own turn, outside super chain mode, it also sends the whole
	/// cell list.
	/// </summary>
	protected bool ConnectToChain( UIPuzzleCell uiCell )
	{
		if( _chain == null ) {
			CreateNewChain();
		}
		if( _chain.ConnectCell( uiCell.Cell ) == false ) {
			if( _chain.Length == 0 ) {
				DestroyChain();
				return false;
			}
			else {
				return ( _chain.CellList.Last == uiCell.Cell );
			}
		}

		ShowChainCounter( _chain.Length, _chain , true );
		QuestController qc = QuestController.Instance;
        if (!qc.IsSuperChainMode && qc.IsMultiplayer && qc.gameRoomManager.IsMyTurn) {
			qc.gameRoomManager.SendConnectCell(_chain.CellList);
		}
		return true;
	}
	/// <summary>
	/// Replays a remote move. It assumes _chain already exists, and it never sends, so received
	/// moves are not echoed back.
	/// </summary>
	protected bool ConnectToChainForMultiplay( UIPuzzleCell uiCell )
	{
		if( _chain.ConnectCell( uiCell.Cell ) == false ) {
			if( _chain.Length == 0 ) {
				DestroyChain();
				return false;
			}
			else {
				return ( _chain.CellList.Last == uiCell.Cell );
			}
		}
		ShowChainCounter( _chain.Length, _chain, true );

		return true;
	}

	/// <summary>
	/// Detaches all six handlers, so a dropped chain can no longer call back into this controller.
	/// </summary>
	protected void DestroyChain()
	{
		if( _chain != null ) {
			_chain.OnDidConnectCell -= this.OnDidConnectCell;
			_chain.OnDidDisconnectCell -= this.OnDidDisconnectCell;
			_chain.OnWillSucceedComplete -= this.OnWillSucceedCompleteChain;
			_chain.OnDidSucceedComplete -= this.OnDidSucceedCompleteChain;
			_chain.OnWillFailComplete -= this.OnWillFailCompleteChain;
			_chain.OnDidActiveGimmickCell -= this.OnDidActiveGimmickCell;
			_chain = null;
		}
	}

	/// <summary>
	/// Picked cells are tried in order, and the first one the chain accepts triggers the allies'
	/// attack pose for its value.
	/// </summary>
	protected void ConnectCells( Vector2 screenPos )
	{
		var cells = PickUICells( screenPos );
		if( cells == null ) {
			return;
		}

		foreach( var uiCell in cells ) {
			if( ConnectToChain( uiCell ) ) {
				battle.Allies.AttackPose( uiCell.Cell.Value );
				break;
			}
		}
	}
	
	/// <summary>
	/// Only finger index 0 counts. In multiplayer outside super chain mode, a finger down stops the
	/// control countdown and the matching finger up restarts it.
	/// </summary>
	protected void OnFingerDown( FingerDownEvent e )
	{
		QuestController qc = QuestController.Instance;
		if (qc.IsMultiplayer)
		{
            if( !qc.IsSuperChainMode )
            {
                // In multiplayer outside super chain mode, touches are ignored when it is not our
                // turn. The emote window also blocks input unless it is closed.
                if ( !qc.gameRoomManager.IsMyTurn ) return;
				qc.menuBar.MultiplayIconManager.StopContollCountDown();
			}

            if (qc.emoWindow.CurrentWindowState != global::EmoWindow.WindowState.CLOSE) return;
		}

		if( !_fingerGesturesEnabled || e.Finger.Index != 0 ) {
			return;
		}
		ConnectCells( e.Position );
	}

	private void OnFingerMove( FingerMotionEvent e )
	{
		QuestController qc = QuestController.Instance;
		if (qc.IsMultiplayer)
        {
            if (!qc.IsSuperChainMode)
            {
                if (!qc.gameRoomManager.IsMyTurn) return;
			}

            if (qc.emoWindow.CurrentWindowState != global::EmoWindow.WindowState.CLOSE) return;
		}

		if( !_fingerGesturesEnabled || e.Finger.Index != 0 ) {
			return;
		}
		ConnectCells( e.Position );
	}

	/// <summary>
	/// Complete raises the success or fail callbacks while _chain is still set. The chain is
	/// destroyed only afterwards.
	/// </summary>
	protected void OnFingerUp( FingerUpEvent e )
	{
		QuestController qc = QuestController.Instance;
		if (qc.IsMultiplayer)
        {
            if (!qc.IsSuperChainMode)
            {
                if ( !qc.gameRoomManager.IsMyTurn ) return;
                qc.menuBar.MultiplayIconManager.StartContollCountDown();
            }
            if (qc.emoWindow.CurrentWindowState != global::EmoWindow.WindowState.CLOSE) return;
		}

		if( !_fingerGesturesEnabled || e.Finger.Index != 0 || _chain == null ) {
			return;
		}

        _chain.Complete();

		DestroyChain();
	}

	//////////////////
	public void CreateNewChain(){
		_chain = new Chain( _grid );
		_chain.OnDidConnectCell += this.OnDidConnectCell;
		_chain.OnDidDisconnectCell += this.OnDidDisconnectCell;
		_chain.OnWillSucceedComplete += this.OnWillSucceedCompleteChain;
		_chain.OnDidSucceedComplete += this.OnDidSucceedCompleteChain;
		_chain.OnWillFailComplete += this.OnWillFailCompleteChain;
		_chain.OnDidActiveGimmickCell += this.OnDidActiveGimmickCell;
		if (_isMapEnabled) {
			_chain.RequireChainCount = CurrentCellEnableMapCount;
		}
	}

	//////////////////
	public void ConnectRecvDataCells( SocketConnectPuzzleData recvData ){
		// STEP 1.20a
		if( recvData == null || recvData.connectPuzzle == null ){
			return;
		}
		if( _chain == null ){
			CreateNewChain();
		}
		if( recvData.puzzleCount >= _chain.CellList.Count ){
			for( int i = 0; i < recvData.connectPuzzle.Length; ++i ){
				if( _chain == null ){
					break;
				}
				SocketPuzzlePosData connectData = recvData.connectPuzzle[ i ];
				Cell after = GetRecvCellAt( connectData );
				if( after == null ){
					continue;
				}
				if( i >= _chain.CellList.Count ){
					UIPuzzleCell connectCell = GetPuzzleCellAt( connectData.row, connectData.column );
					if( connectCell == null ){
						continue;
					}
					if( ConnectToChainForMultiplay( connectCell ) ) {
						battle.Allies.AttackPose( connectCell.Cell.Value );
					}
				}else{
					Cell before = _chain.CellList[ i ];
					if( before.Column == connectData.column && before.Row == connectData.row ){
						continue;
					}else{
						ReplaceConnectCell( before,after );
						_chain.CellList[ i ] = after;
					}
				}
			}
		}else{
			int recvCount = Math.Min( recvData.connectPuzzle.Length, _chain.CellList.Count );
			for( int i = 0; i < recvCount; ++i ){
				SocketPuzzlePosData connectData = recvData.connectPuzzle[ i ];
				Cell before = _chain.CellList[ i ];
				if( before.Column == connectData.column && before.Row == connectData.row ){
					continue;
				}else{
					Cell after = GetRecvCellAt( connectData );
					if( after == null ){
						continue;
					}
					ReplaceConnectCell( before,after );
					_chain.CellList[ i ] = after;
				}
			}
			int subCount = _chain.CellList.Count - recvData.connectPuzzle.Length;
			for( int i = 0; i < subCount; ++i ){
				Cell last = _chain.CellList.Last;
				_chain.CellList.RemoveAt( _chain.CellList.Count - 1 );
				if( _chain != null ){
					OnDidDisconnectCell( last );
				}
			}
			if( _chain.CellList.Count > 0 ){
				ShowChainCounter( _chain.Length, _chain , true );
			}
		}
	}

	/// <summary>
	/// Returns null for a missing position or one outside the grid, so bad remote data is skipped.
	/// </summary>
	private Cell GetRecvCellAt( SocketPuzzlePosData pos ){
		if( object.ReferenceEquals( pos, null ) || pos.row < 0 || pos.row >= _grid.Rows || pos.column < 0 || pos.column >= _grid.Columns ){
			return null;
		}
		return _grid.GetCellAt( pos.row, pos.column );
	}
	/// <summary>
	/// Only fires the disconnect and connect hooks. The caller writes the new cell into the chain
	/// list itself.
	/// </summary>
	private void ReplaceConnectCell( Cell oldCell ,Cell newCell ){
		if( _chain != null ){
			OnDidDisconnectCell( oldCell );
			OnDidConnectCell( newCell);
		}
	}

	/// <summary>
	/// The list is cleared before DestroyChain, so a cancelled remote chain leaves no cells behind.
	/// </summary>
	public void ConnectCancelRecvData( SocketConnectCancelData recvData ){
		if( _chain != null ){
			OnWillFailCompleteChain();
			_chain.CellList.Clear();
			DestroyChain();
		}
	}

	/// <summary>
	/// Overwrites the chain's cells with the received positions without firing connect hooks. It
	/// then completes the chain through the multiplayer path and drops it.
	/// </summary>
	public void ConsumeRecvDataCells( SocketConsumePuzzleData recvData ){
		// STEP 1.20a
		if( recvData == null || recvData.consumePuzzle == null ){
			return;
		}
		if( _chain == null ){
			CreateNewChain();
		}
		for( int i = 0; i < recvData.consumePuzzle.Length; ++i ){
			SocketPuzzlePosData consumeData = recvData.consumePuzzle[ i ];
			Cell after = GetRecvCellAt( consumeData );
			if( after == null ){
				continue;
			}
			if( i >= _chain.CellList.Count ){
				_chain.CellList.Add( after );
			}else{
				Cell before = _chain.CellList[ i ];
				if( before.Column == consumeData.column && before.Row == consumeData.row ){
					continue;
				}else{
					_chain.CellList[ i ] = after;
				}
			}
		}
		_chain.CompleteForMultiplayerRecvData();
		DestroyChain();
	}
	
	/// <summary>
	/// Adds scale times the current weight. A weight of 1 with scale 0.5 becomes 1.5, and scale -1
	/// makes it 0. All normalised values are then recomputed.
	/// </summary>
	public void ChangeProbability( WeaponType weaponType, float probabilityScale )
	{
		for( int idx = 0; idx < _defaultSets.Length; idx++ ) {
			if( _defaultSets[idx].cellValue == (int)weaponType ) {
				_defaultSets[idx].probability += _defaultSets[idx].probability * probabilityScale;
			}
		}
		NormalizeProbability();
	}

	/// <summary>
	/// Sets raw weights by matching cellValue, so entry order in _defaultSets is irrelevant.
	/// </summary>
	public void ResetProbability( float probSword, float probBit, float probGun, float probShield, float probHeal, float probRainbow )
	{
		for( int idx = 0; idx < _defaultSets.Length; idx++ ) {
			if( _defaultSets[idx].cellValue == (int)SG2.WeaponType.Sword ) {
				_defaultSets[idx].probability = probSword;
			}
			else if( _defaultSets[idx].cellValue == (int)SG2.WeaponType.Gun ) {
				_defaultSets[idx].probability = probGun;
			}
			else if( _defaultSets[idx].cellValue == (int)SG2.WeaponType.Bit ) {
				_defaultSets[idx].probability = probBit;
			}
			else if( _defaultSets[idx].cellValue == (int)SG2.WeaponType.Shield ) {
				_defaultSets[idx].probability = probShield;
			}
			else if( _defaultSets[idx].cellValue == (int)SG2.WeaponType.Heal ) {
				_defaultSets[idx].probability = probHeal;
			}
			else if( _defaultSets[idx].cellValue == (int)SG2.WeaponType.Rainbow ) {
				_defaultSets[idx].probability = probRainbow;
			}
		}
		NormalizeProbability();
	}

	public void ResetProbability()
	{
		for( int idx = 0; idx < _defaultSets.Length; idx++ ) {
			if( _defaultSets[idx].cellValue == (int)WeaponType.Sword ) {
				_defaultSets[idx].probability = defaultProbabilitySword;
			}
			else if( _defaultSets[idx].cellValue == (int)WeaponType.Gun ) {
				_defaultSets[idx].probability = defaultProbabilityGun;
			}
			else if( _defaultSets[idx].cellValue == (int)WeaponType.Bit ) {
				_defaultSets[idx].probability = defaultProbabilityBit;
			}
			else if( _defaultSets[idx].cellValue == (int)WeaponType.Shield ) {
				_defaultSets[idx].probability = defaultProbabilityShield;
			}
			else if( _defaultSets[idx].cellValue == (int)WeaponType.Heal ) {
				_defaultSets[idx].probability = defaultProbabilityHeal;
			}
			else if( _defaultSets[idx].cellValue == (int)WeaponType.Rainbow ) {
				_defaultSets[idx].probability = defaultProbabilityRainbow;
			}
		}
		NormalizeProbability();
	}

	/// <summary>
	/// Stores each weight divided by the total in probabilityNormal. Weights 1, 1 and 2 give 0.25,
	/// 0.25 and 0.5. A total of zero or less sets every normalised value to 0.
	/// </summary>
	private void NormalizeProbability(){
		float total = 0.0f;
		for( int idx = 0; idx < _defaultSets.Length; idx++ ) {
			total += _defaultSets[idx].probability;
		}
		if( total <= 0.0f ) {
			total = 0.0f;
		}
		else {
			total = 1.0f / total;
		}
		for( int idx = 0; idx < _defaultSets.Length; idx++ ) {
			_defaultSets[idx].probabilityNormal = total * ( _defaultSets[idx].probability );
		}
	}

	/// <summary>
	/// Reads "tutorial/{index}/enablemap" from Resources. Blank lines and lines starting with '#'
	/// are skipped, and a line with fewer than two fields is logged and skipped. Convert.ToInt32
	/// throws on a non-numeric field. The text asset is unloaded after parsing.
	/// </summary>
	private bool LoadEnableMap()
	{
		string fileName = string.Format( "tutorial/{0}/enablemap", _dataFileIndex );
		TextAsset textMap = ( TextAsset )Resources.Load( fileName, typeof( TextAsset ) );
		if( textMap == null ) {
			Dbg.Error( "load failed:" + fileName, null );
			return false;
		}
		_enableMap = new List<int[]>( 10 );

		string line;
		char[] delimiter     = new char[] { ',' };
		string[] splitArray;
		int[] arrayInt;
		int count = 1;
		StringReader sr      = new StringReader( textMap.text );
		using( sr ) {
			while( ( line = sr.ReadLine() ) != null ) {
				if( line.Length <= 0 ) {
					continue;
				}

				if( line[0] == '#' ) {
					continue;
				}
				splitArray = line.Split( delimiter );
				if( splitArray.Length <= 1 ) { // 1,1,1
					Dbg.Error( "Resources/tutorial/enablemap.txt data invalid , line:" + count, null );
					continue;
				}

				arrayInt = new int[splitArray.Length];
				for( int i = 0; i < splitArray.Length; ++i ) {
					arrayInt[i] = Convert.ToInt32( splitArray[i] );
				}

				_enableMap.Add( arrayInt );
				count++;
			}
		}

		Resources.UnloadAsset( textMap );

		return true;
	}

	/// <summary>
	/// For Cellmap, it creates the map producer once, loads its file when the index is non-negative
	/// and applies the colour table for _baseWeaponType. It loads the enable map once. If that load
	/// fails, it returns before _grid.Producer is reassigned, although _producerCurrent already
	/// points at the map producer.
	/// </summary>
	public void ChangeProducerType( ProducerType type ) {
		if( type == ProducerType.Normal ){
			_producerCurrent = _producerNormal;
		}else if( type == ProducerType.Cellmap ) {

			InitializeCellMapProducer();
			if( _dataFileIndex >= 0 ){
				_producerCellmap.Load( _dataFileIndex );
			}

			if( _baseWeaponType == 1 ) {
				_producerCellmap.SetTranslateColor( 1 , 1 );
				_producerCellmap.SetTranslateColor( 2 , 2 );
				_producerCellmap.SetTranslateColor( 3 , 3 );
				_producerCellmap.SetTranslateColor( 4 , 3 );
			}
			else if( _baseWeaponType == 2 ) {
				_producerCellmap.SetTranslateColor( 1 , 2 );
				_producerCellmap.SetTranslateColor( 2 , 3 );
				_producerCellmap.SetTranslateColor( 3 , 1 );
				_producerCellmap.SetTranslateColor( 4 , 1 );
			}
			else if( _baseWeaponType == 3 ) {
				_producerCellmap.SetTranslateColor( 1 , 3 );
				_producerCellmap.SetTranslateColor( 2 , 2 );
				_producerCellmap.SetTranslateColor( 3 , 1 );
				_producerCellmap.SetTranslateColor( 4 , 1 );
			}
			else if( _baseWeaponType == 4 ) {
				_producerCellmap.SetTranslateColor( 1 , 4 );
				_producerCellmap.SetTranslateColor( 2 , 1 );
				_producerCellmap.SetTranslateColor( 3 , 2 );
				_producerCellmap.SetTranslateColor( 4 , 3 );
			}

			_producerCurrent = _producerCellmap;
			if( _enableMap == null ) {
				if( LoadEnableMap() == false ){
					return ;
				}
			}
		}

		if( _grid != null ){
			_grid.Producer = _producerCurrent;
		}
	}


	/// <summary>
	/// Created once; later calls keep the first instance and its tuning values.
	/// </summary>
	protected void InitializeCellMapProducer(){
		if( _producerCellmap == null ) {
			_producerCellmap = new MapCellProducer( _defaultSets, this );
			_producerCellmap.goodGroupCount = goodGroupCount;
			_producerCellmap.goodGroupCountFactor = goodGroupCountFactor;
			_producerCellmap.goodTwoCount = goodTwoCount;
			_producerCellmap.goodTwoCountFactor = goodTwoCountFactor;
			_producerCellmap.goodThreeCount = goodThreeCount;
			_producerCellmap.goodThreeCountFactor = goodThreeCountFactor;
			_producerCellmap.goodRandomFactor = goodRandomFactor; 
		}
	}

    /// <summary>
    /// Darkens every view and disables its collider, then restores the cells listed in the current
    /// step. File rows count from the top: with 6 rows, file row 0 is grid row 5. Past the last
    /// step, all cells are restored and the map is switched off.
    /// </summary>
    public void ShowCellEnableMap( bool enable ) {
		if( _producerCellmap == null ) return;

		if( _enableMapIndex >= _enableMap.Count ){
			enable = false;
		}

		if( enable == false ){
			foreach( var cell in _uiCellObjects.Values ) {
				cell.SpriteTintColor = Color.white;
				cell.collider.enabled = true;
			}
			_isMapEnabled = false;
			return ;
		}

		int[] data = _enableMap[_enableMapIndex];
		Color _blackOpacity = new Color( 0.4f, 0.4f, 0.4f, 1f ); 
		int index;
		int rows = _grid.Rows;
		foreach( var cell in _uiCellObjects.Values ) {
			int row = rows - cell.Cell.Row - 1;
			int column = cell.Cell.Column;
			cell.SpriteTintColor = _blackOpacity; 
			cell.collider.enabled = false;
			for( index = data.Length-1; index >= 0; index -= 2 ){
				if( row == data[index] && column == data[index - 1] ) {
					cell.SpriteTintColor = Color.white;
					cell.collider.enabled = true;
				}
			}
		}

		_isMapEnabled = true;
	}

	/// <summary>
	/// Only advances the step. ShowCellEnableMap must be called to apply it.
	/// </summary>
	public void NextCellEnableMap(){
		if( _producerCellmap == null ) return;

		_enableMapIndex += 1;
	}

	/// <summary>
	/// Number of pairs in the step, so a line of six numbers requires 3 cells.
	/// </summary>
	public int CurrentCellEnableMapCount {
		get {
			if( _enableMapIndex >= _enableMap.Count ){
				return 0;
			} 

			return _enableMap[_enableMapIndex].Length / 2;
		}
	}

	/// <summary>
	/// Encloses the world positions of the listed cells. It returns zero-size bounds at the origin
	/// when the map is off or the step is past the end.
	/// </summary>
	public Bounds CalculateCellEnableMapBounds(){
		Bounds result = new Bounds( Vector3.zero, Vector3.zero );

		bool isFirst = true;
		if( _producerCellmap == null || _isMapEnabled == false ){
			return result;
		}

		if( _enableMapIndex >= _enableMap.Count ){
			return result;
		} 

		int[] data = _enableMap[_enableMapIndex];

		int index;
		int rows = _grid.Rows;
		foreach( var cell in _uiCellObjects.Values ) {
			int row = rows - cell.Cell.Row - 1;
			int column = cell.Cell.Column;
			for( index = data.Length-1; index >= 0; index -= 2 ){
				if( row == data[index] && column == data[index - 1] ) {
					if( isFirst ){
						isFirst = false;
						result = new Bounds( cell.transform.position, Vector3.zero );
					}else{
						result.Encapsulate( cell.transform.position );
					}
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Writes each cell into the saved arrays in row-major order and reallocates them when the
	/// board size changed. Saved probabilities are raw weights in fixed slots: Sword, Gun, Bit,
	/// Shield, Heal, Rainbow.
	/// </summary>
	public void UpdateUserCurrentBattleQuestData( SG2.UserCurrentQuestBattleStateData battleStateData ) {
		Cell[] cells = _grid != null ? _grid.Cells : null;
		if( _grid == null || cells == null ){
			return;
		}

		int cellCount = _grid.Columns * _grid.Rows;
		var puzzle = battleStateData.puzzleData;
		if( puzzle.gridCellValue == null || ( puzzle.gridCellValue.Length != cellCount ) ){
			puzzle.gridCellValue = new int[cellCount];
			puzzle.gridCellGimmickValue = new int[cellCount];
		}

		int index;
		int[] arrayValue = puzzle.gridCellValue;
		int[] arrayGimmickValue = puzzle.gridCellGimmickValue;
		for( int i = cells.Length -1; i >= 0; --i ){
			if( cells[i] == null ) continue;

			index = cells[i].Row * _grid.Columns + cells[i].Column;
			arrayValue[index] = cells[i].Value;
			arrayGimmickValue[index] = cells[i].GimmickValue;
		}

		if( _producerCellmap != null ){
			puzzle.produceMap = _producerCellmap.ProduceMap;
		}

		if( battleStateData.puzzleData.cellProbability == null ||
		    battleStateData.puzzleData.cellProbability.Length != _defaultSets.Length ) {
			battleStateData.puzzleData.cellProbability = new float[_defaultSets.Length];
		}
		for( int i = 0; i < _defaultSets.Length; ++i ) {
			if( _defaultSets[i].cellValue == (int)WeaponType.Sword ) {
				battleStateData.puzzleData.cellProbability[0] = _defaultSets[i].probability;
			}
			else if( _defaultSets[i].cellValue == (int)WeaponType.Gun ) {
				battleStateData.puzzleData.cellProbability[1] = _defaultSets[i].probability;
			}
			else if( _defaultSets[i].cellValue == (int)WeaponType.Bit ) {
				battleStateData.puzzleData.cellProbability[2] = _defaultSets[i].probability;
			}
			else if( _defaultSets[i].cellValue == (int)WeaponType.Shield ) {
				battleStateData.puzzleData.cellProbability[3] = _defaultSets[i].probability;
			}
			else if( _defaultSets[i].cellValue == (int)WeaponType.Heal ) {
				battleStateData.puzzleData.cellProbability[4] = _defaultSets[i].probability;
			}
			else if( _defaultSets[i].cellValue == (int)WeaponType.Rainbow ) {
				battleStateData.puzzleData.cellProbability[5] = _defaultSets[i].probability;
			}
		}
	}

	/// <summary>
	/// Breaks every view and forgets all mappings. The Grid's cells are not consumed.
	/// </summary>
	public void GameOverPuzzle(){
		foreach( var uiCell in _uiCellObjects.Values ) {
			uiCell.Break();
		}
		CellClear();
		CoverActive( false );
	}

	/// <summary>
	/// Views are recycled and the maps cleared before the grid reproduces. The new cells then raise
	/// OnDidProduceCell and get fresh views.
	/// </summary>
	public void ContinuePuzzle(){
		foreach( var uiCell in _uiCellObjects.Values ) {
			uiCell.DestroyOrRecycle();
		}
		CellClear();
		_grid.ReproduceCells();
	}

	/// <summary>
	/// Throws KeyNotFoundException when the cell has no view.
	/// </summary>
	public UIPuzzleCell GetUIPuzzleCellFromPuzzleCell( Cell cell )
	{
		return _uiCellObjects[cell];
	}

	public UIPuzzleCell GetPuzzleCellFromGameObject( GameObject go ){
		return _goCellObjects[ go ];
	}

	/// <summary>
	/// Falls back to 3 when no chain is active.
	/// </summary>
	public int GetRequireChainCount() {
		int reqCount = 3;

		if( _chain != null ) {
			reqCount = _chain.RequireChainCount;
		}

		return reqCount;
	}

	///////////////////////////////////////////////
	public void ProduceRecvDataCells( SocketProducePuzzleData recvData ){
		// STEP 1.20a
		_grid.ProduceRecvDataCells( recvData );
	}
}
