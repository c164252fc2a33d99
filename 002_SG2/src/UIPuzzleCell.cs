/*
 * Drives the on-screen view of one puzzle cell. PuzzleController calls Initialize, and then
 * OnDidProduce or OnDidShift binds a Puzzle.Cell and slides the sprite to that cell's grid
 * position with a speed-based tween that ends in a shake. OnDidConnect and OnDidDisconnect scale
 * the cell, play pitched sounds and manage pooled hover and line overlays; the hover overlay of
 * the chain's head cell is the source the other overlays follow through UIPuzzleCellSync.
 * OnDidConsume or Break plays the clear effect or a physics fall, and DestroyOrRecycle then
 * returns the object to ObjectPool while a controller is set, or destroys it otherwise.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;

public class UIPuzzleCell : MonoBehaviourBase
{
	// public constants
	public const float SHIFT_SPEED = 2f; // unit / sec
	/// <summary>
	/// The speed constants are multiplied by the grid width (cellSize.x times columns), so they
	/// mean grid widths per second.
	/// </summary>
	public const float START_SHIFT_SPEED = 4f; // unit / sec
	public const float SUPER_CHAIN_SHIFT_SPEED = 5f; // unit / sec
	public const float SHIFT_DELAY = 0.7f; // sec

	public GameObject lineOverlayPrefab;
	public GameObject hoverOverlayPrefab;
	public GameObject effectOverlayPrefab;
	public GameObject[] clearEffectPrefabs;

	// protected properties
	protected Puzzle.Cell _cell = null;
	protected Vector3 _targetPosition;
	protected PuzzleController _controller;
	protected UISprite _sprite;
	protected Vector3 _defaultScale;
	protected Transform _gridContainer;
	protected Color _spriteTintColor = Color.white;
	protected Color _spriteOverrayColor = Color.white;
	protected GameObject _lineOverlay;
	protected GameObject _hoverOverlay;
	protected GameObject _effectOverlay;
	/// <summary>
	/// Holds only one move tween (shift or shake) at a time; each new one kills the previous
	/// through HOTweenUtils.Kill.
	/// </summary>
	protected Tweener _moveTween;
	protected Sequence _curlSeq;

	public SimpleSE puzzleSE;
	protected AudioSound _puzzleSound = null;

	public SimpleSE disconnectSE;
	protected AudioSound _disconnectSound = null;

	// properties
	public Puzzle.Cell Cell
	{
		get {
			return _cell;
		}
		// Runs only when the cell actually changes: it captures the current scale that Curl
		// restores to, the target position of the new cell, and renames the object "column_row",
		// e.g. "3_5".
		protected set {
			if (_cell != value) {
				_cell = value;
				_defaultScale = _transform.localScale;
				_targetPosition = GetShiftedCellPosition(0, 0);
				gameObject.name = _cell.Column + "_" + _cell.Row;
			}
		}
	}

	protected float StartShiftSpeed {
		get {
			// Example: cellSize.x 80 and 6 columns give 80 * 6 * 4 = 1920 units/sec, so the
			// 480-unit grid width takes 0.25 s.
			return _controller.cellSize.x * _controller.columns * START_SHIFT_SPEED;
		}
	}

	protected float BaseShiftSpeed {
		get {
			// Super chain mode raises the factor from 2 to 5 grid widths per second.
			if (QuestController.Instance != null && QuestController.Instance.IsSuperChainMode) {
				return _controller.cellSize.x * _controller.columns * SUPER_CHAIN_SHIFT_SPEED;
			} else {
				return _controller.cellSize.x * _controller.columns * SHIFT_SPEED;
			}
		}
	}

	public Vector3 TargetPosition {
		get {
			return _targetPosition;
		}
	}

	public Color SpriteTintColor {
		get {
			return _spriteTintColor;
		}
		set {
			_spriteTintColor = value;
			// The sprite shows the component-wise product of tint and overlay, e.g. tint
			// (1,0.5,0.5,1) times overlay (0.5,1,1,1) gives (0.5,0.5,0.5,1).
			_sprite.color = _spriteTintColor * _spriteOverrayColor;
		}
	}

	public Color SpriteOverrayColor {
		get {
			return _spriteOverrayColor;
		}
		set {
			_spriteOverrayColor = value;
			_sprite.color = _spriteTintColor * _spriteOverrayColor;
		}
	}

	public GameObject HoverOverlaySprite {
		get {
			return _hoverOverlay;
		}
	}

	/// <summary>
	/// -1 means no hover overlay level has been applied yet, so any level passed to
	/// HoverOverlaySetup counts as a change.
	/// </summary>
	public int HoverOverlayLevel { get; set; }



	// callbacks
	protected void OnDestroy()
	{
		// The controller is cleared before Recycle so that overlays are destroyed rather than
		// returned to the pool.
		_controller = null;
		HoverOverlayLevel = -1;
		Recycle();
	}



	// public methods
	public void Initialize(PuzzleController controller)
	{
		if (_sprite == null) {
			_sprite = GetComponent<UISprite>();
		}
		_sprite.depth = 1;

		_controller = controller;
		// Clearing _cell makes the next Cell assignment always run the setter, even when a pooled
		// object gets the same cell again.
		_cell = null;
		_gridContainer = _transform.parent;
		HoverOverlayLevel = -1;

		ObjectPool poolManager = ObjectPool.Instance;
		if (!poolManager.IsRegistered(lineOverlayPrefab)) {
			poolManager.Register(lineOverlayPrefab, 0, 10, null, null);
		}
		ObjectPool.InstantiateHandler instantiator = null;
		ObjectPool.RecycleHandler recycler = null;
		instantiator = BattleUIController.CreateSpriteAnimatorInstantiator(_gridContainer);
		recycler = BattleUIController.CreateSpriteAnimatorRecycler();
		// Clear effects are pooled up to 33 each, with instantiators that parent them under the
		// grid container.
		foreach (GameObject ef in clearEffectPrefabs) {
			if (!poolManager.IsRegistered(ef)) {
				poolManager.Register(ef, 0, 33, instantiator, recycler);
			}
		}
	}



	// protected methods
	protected void Recycle()
	{
		// Resets the object for pool reuse by dropping overlays, tweens and any Rigidbody added by
		// Break.
		RecycleLineOverlay();
		RecycleTweens();
		RecycleRigidBody();
		_controller = null;
		_cell = null;
		HoverOverlayLevel = -1;
	}

	protected void RecycleTweens()
	{
		HOTweenUtils.Kill(ref _moveTween);
		HOTweenUtils.Kill(ref _curlSeq);
	}

	protected void RecycleRigidBody()
	{
		Rigidbody rb = gameObject.GetComponent<Rigidbody>();
		if (rb != null) {
			Destroy(rb);
		}
	}

	protected void UpdateSprite()
	{
		// Value 0 hides the sprite; any other value selects the sprite named by its digits, e.g. 3
		// -> "3".
		if (_cell.Value == 0) {
			_sprite.enabled = false;
		} else {
			_sprite.enabled = true;
			_sprite.spriteName = _cell.Value.ToString();
		}
	}

	/// <summary>
	/// Offsets are relative to the bound cell, so (0, 0) is the cell's own grid position.
	/// </summary>
	protected Vector3 GetShiftedCellPosition(int row, int column)
	{
		row = _cell.Row + row;
		column = _cell.Column + column;
		return _controller.GetPositionForCell(row, column);
	}

	public void OnDidProduce(Puzzle.Cell cell, int rightColumn, bool isStart)
	{
		Cell = cell;
		UpdateSprite();
		// Starts rightColumn + 2 columns left of the target and slides right; e.g. column 3 with
		// rightColumn 1 starts at column 0.
		_transform.localPosition = GetShiftedCellPosition(0, -rightColumn - 2);
		Shift(isStart);
	}

	public void OnDidConnect(Puzzle.Chain chain)
	{
		// Later cells in a chain get higher depth, so they draw over the cells connected before
		// them.
		_sprite.depth = chain.Length + 1;
		ScaleUp();

		// Pitch rises by 0.05 per extra cell, e.g. a 5-cell chain gives 1.2. The sound is played
		// once and cached; later calls retune and rewind the cached sound.
		float pitch = 1.0f + Mathf.Max((chain.Length - 1) * 0.05f, 0.0f);
		if (_puzzleSound == null) {
			puzzleSE.pitch = pitch;
			_puzzleSound = SimpleSE.Play(puzzleSE);
		}
		if (_puzzleSound != null) {
			_puzzleSound.Pitch = pitch;
			_puzzleSound.Rewind();
		}

		// oldlv keeps the head's level from before this update; OnDidCellLevelChange compares it
		// with the new level to detect a level-up.
		int lv = CalculateChainLODLevel(chain);
		int oldlv = lv;
		GameObject syncSrc = null;
		if (chain.Length > 1) {
			// The head cell's hover overlay is the sync source that the rest of the chain follows.
			UIPuzzleCell head = _controller.GetUIPuzzleCellFromPuzzleCell(chain.CellList[0]);
			syncSrc = head.HoverOverlaySprite;
			oldlv = head.HoverOverlayLevel;
			if (oldlv != lv) {
				HoverOverlaySetup(head, chain.Length, syncSrc, lv, null);
			}
			// Every chain cell records the new level while the head's overlay object is
			// reconfigured with no sync source, so it animates on its own.
			for (int i = 0; i < chain.Length; i++) {
				UIPuzzleCell c = _controller.GetUIPuzzleCellFromPuzzleCell(chain.CellList[i]);
				if (c != null) {
					HoverOverlaySetup(c, chain.Length, syncSrc, lv, null);
				}
			}
		}
		// With a single cell, syncSrc is null and this cell's overlay animates itself; otherwise
		// it mirrors the head.
		InitiateHoverOverlay(chain, lv, syncSrc);
		OnDidCellLevelChange(chain, oldlv, lv);
		if (chain.Length > 1) {
			InitiateLineOverlay(chain);
		}
	}

	protected void OnDidCellLevelChange(Puzzle.Chain chain, int oldlevel, int newlevel)
	{
		// perform effect on level up
		if (oldlevel < newlevel && chain.Length > 1) {
			UIPuzzleCellOverlayLOD lodCfg = _controller.cellOverlayLOD[newlevel];
			if (lodCfg.levelEffectPrefab != null) {
				for (int i = 0; i < chain.Length; i++) {
					Puzzle.Cell c = chain.CellList[i];
					Vector3 cpos = _controller.GetPositionForCell(c.Row, c.Column);

					GameObject prefab = lodCfg.levelEffectPrefab;
					ParticleController ctrl = BattleUIController.InstantiateParticle(prefab.name, prefab, false, null);
					Transform tr = ctrl.transform;
					tr.localPosition = new Vector3(cpos.x, cpos.y, -10);
					tr.localScale = UIRootHelper.Instance.InverseLocal2DScale;
					ctrl.gameObject.SetActiveDownwards(true);
				}
			}
			SimpleSE.Play(lodCfg.levelEffectSE);
		}
	}

	/// <summary>
	/// Returns the last index from 1 up whose overlayMinChainCount the chain reaches, or 0. With
	/// thresholds 3 and 6 at indexes 1 and 2, length 4 gives 1 and length 7 gives 2.
	/// </summary>
	private int CalculateChainLODLevel(Puzzle.Chain chain)
	{
		int n = 0;
		UIPuzzleCellOverlayLOD[] cfgs = _controller.cellOverlayLOD;
		for (int i = 1; i < cfgs.Length; ++i) {
			if (chain.Length >= cfgs[i].overlayMinChainCount) {
				n = i;
			}
		}
		return n;
	}

	private void InitiateHoverOverlay(Puzzle.Chain chain, int level, GameObject syncSrc)
	{
		// The overlay is created once, at the last chain cell's position, and is reused until
		// RecycleLineOverlay returns it.
		if (_hoverOverlay == null) {
			Puzzle.Cell c = chain.CellList[chain.Length - 1];
			Vector3 cellpos = _controller.GetPositionForCell(c.Row, c.Column);
			_hoverOverlay = ObjectPool.Instance.Instantiate(hoverOverlayPrefab, true);
			Transform tr = _hoverOverlay.transform;
			tr.parent = _gridContainer;
			tr.localPosition = new Vector3(cellpos.x, cellpos.y, -3f);
			tr.localRotation = Quaternion.identity;
		}
		HoverOverlaySetup(this, chain.Length, _hoverOverlay, level, syncSrc);
	}

	private void HoverOverlaySetup(UIPuzzleCell cell, int len, GameObject hover, int level, GameObject syncSrc)
	{
		UISprite sp = hover.GetComponent<UISprite>();
		UIPuzzleCellOverlayLOD hoverCfg = _controller.cellOverlayLOD[level];
		TweenAlpha ta = hover.GetComponent<TweenAlpha>();
		// Sprite settings and fade duration change only when the level differs. Level 0 hides the
		// overlay, 1 shows "hover2", and 2 only enables the sprite.
		if (cell.HoverOverlayLevel != level) {
			if (level == 0) {
				sp.enabled = false;
			} else if (level == 1) {
				sp.enabled = true;
				sp.spriteName = "hover2";
				sp.MakePixelPerfect();
			} else if (level == 2) {
				sp.enabled = true;
			}

			if (level > 0) {
				// Longer chains fade faster: length 3 or less gives 1.0 s, 4 gives 0.8 s, and 5
				// gives 0.6 s.
				ta.duration = 1.0f - Mathf.Max((len - 3) * 0.2f, 0.0f);
			}
			cell.HoverOverlayLevel = level;
		}

		UIPuzzleCellSync s = hover.GetComponent<UIPuzzleCellSync>();
		UISpriteAnimator sa = hover.GetComponent<UISpriteAnimator>();
		// Only an overlay with no sync source runs its own animation and alpha tween; a synced one
		// stays white and copies its source through UIPuzzleCellSync.
		if (syncSrc == null && !string.IsNullOrEmpty(hoverCfg.animationName)) {
			sa.Play(hoverCfg.animationName, true);
		} else {
			sa.Stop();
		}

		TweenAlpha tween = hover.GetComponent<TweenAlpha>();
		if (syncSrc == null && hoverCfg.alphaAnimation) {
			tween.enabled = true;
			tween.Reset();
		} else {
			tween.enabled = false;
			sp.color = Color.white; //初期カラー
		}

		s.SourceCell = syncSrc;
	}

	/// <summary>
	/// Draws the link from the previous chain cell to this one, with the line placed on the
	/// previous cell.
	/// </summary>
	private void InitiateLineOverlay(Puzzle.Chain chain)
	{
		Puzzle.Cell c = chain.CellList[chain.Length - 2];
		Vector3 cellpos = _controller.GetPositionForCell(c.Row, c.Column);

		// The angle comes from this cell's position relative to the previous one, e.g. same row
		// and to the right gives -90, right and higher gives -30.
		int angle = 0;
		if (_targetPosition.x > cellpos.x) {
			if (_targetPosition.y == cellpos.y) {
				angle = -90;
			} else if (_targetPosition.y > cellpos.y) {
				angle = -30;
			} else { // _targetPosition.y < cellpos.y
				angle = -150;
			}
		} else {
			if (_targetPosition.y == cellpos.y) {
				angle = 90;
			} else if (_targetPosition.y > cellpos.y) {
				angle = 30;
			} else { // _targetPosition.y < cellpos.y
				angle = 150;
			}
		}

		_lineOverlay = ObjectPool.Instance.Instantiate(lineOverlayPrefab, true);
		Transform tr = _lineOverlay.transform;
		tr.parent = _gridContainer;
		tr.localPosition = new Vector3(cellpos.x, cellpos.y, -5);
		tr.localScale = new Vector3(1, 1, 1);
		tr.eulerAngles = new Vector3(0, 0, angle);
	}

	public void OnDidDisconnect(Puzzle.Chain chain)
	{
		// Reverses OnDidConnect: depth back to 1, scale back to default, and removal of the line
		// and hover overlays.
		_sprite.depth = 1;
		ScaleDown();

		float pitch = 1.0f + Mathf.Max((chain.Length - 1) * 0.05f, 0.0f);
		if (_disconnectSound == null) {
			disconnectSE.pitch = pitch;
			_disconnectSound = SimpleSE.Play(disconnectSE);
		}
		if (_disconnectSound != null) {
			_disconnectSound.Pitch = pitch;
			_disconnectSound.Rewind();
		}

		RecycleLineOverlay();
	}

	public void OnDidConsume()
	{
		// Value 7 emits the gimmick MINE_BOMB particle instead of a clear effect, and it keeps its
		// overlays.
		if (_cell.Value == 7) {
			// 地雷爆発
			Vector3 mineEffectPoint = transform.position;
			mineEffectPoint.z = -2f;
			(QuestController.Instance as QuestController).gimmick.EmitParticle(GimmickEffectData.KIND.MINE_BOMB, mineEffectPoint);
			
		} else {
			// 通常のエフェクト
			RecycleLineOverlay();
			
			
			// Clear effects are indexed by value minus one, so value 1 uses clearEffectPrefabs[0].
			GameObject prefab = clearEffectPrefabs[_cell.Value - 1];
			UISpriteAnimator sa = BattleUIController.InstantiateSpriteAnimator(prefab.name, prefab, prefab.transform.localPosition, prefab.transform.localRotation, false);
			GameObject g = sa.gameObject;
			Transform tr = g.transform;
			tr.localPosition = new Vector3(_targetPosition.x, _targetPosition.y, -10);
		
			g.SetActiveDownwards(true);
		
			sa.UsePixelScale = true;
			sa.PixelScale = new Vector2(2, 2);
			sa.Play(prefab.name, true);
		
		}
		SequenceParms seqParams = new SequenceParms();
		seqParams.OnComplete(this.OnDidConsumeComplete);
		// Both paths spin the cell and shrink it to zero scale over 0.15 s, then recycle it in
		// OnDidConsumeComplete.
		Curl(EaseType.EaseOutBack, 0.1f, EaseType.Linear, 0.15f, 0f, 0f, seqParams);
	}

	public void DestroyOrRecycle()
	{
		// An inactive object counts as already handled, so nothing is recycled or destroyed twice.
		if (gameObject != null && gameObject.activeSelf == false) {
			return;
		}
		// With a controller the object goes back to ObjectPool; without one it is destroyed.
		if (_controller != null) {
			Recycle();
			ObjectPool.SafeRecycle(gameObject);
		} else {
			Destroy(gameObject);
		}
	}

	protected void OnDidConsumeComplete()
	{
		DestroyOrRecycle();
		RecycleEffectOverlay();
	}

	public void OnDidShift(Puzzle.Cell cell)
	{
		// Assigning Cell updates the target position, so the shift tween moves to the new grid
		// slot.
		Cell = cell;
		Shift(false);
	}

	/// <summary>
	/// Also releases the hover overlay and clears its sync source, then resets the level to -1 so
	/// the next connect reapplies its settings.
	/// </summary>
	protected void RecycleLineOverlay()
	{
		if (_lineOverlay != null) {
			if (_controller != null) {
				ObjectPool.SafeRecycle(_lineOverlay);
			} else {
				Destroy(_lineOverlay);
			}
			_lineOverlay = null;
		}
		if (_hoverOverlay != null) {
			if (_controller != null) {
				ObjectPool.SafeRecycle(_hoverOverlay);
			} else {
				Destroy(_hoverOverlay);
			}
			UIPuzzleCellSync s = _hoverOverlay.GetComponent<UIPuzzleCellSync>();
			s.SourceCell = null;
			_hoverOverlay = null;
		}
		HoverOverlayLevel = -1;
	}

	protected void RecycleEffectOverlay()
	{
		if (_effectOverlay != null) {
			if (_controller != null) {
				ObjectPool.SafeRecycle(_effectOverlay);
			} else {
				Destroy(_effectOverlay);
			}
			_effectOverlay = null;
		}
	}

	protected void Shift(bool isStart)
	{
		TweenParms parms = new TweenParms();
		parms.Prop("localPosition", _targetPosition);
		// Speed-based, so the duration grows with distance, and a shake follows when the cell
		// arrives.
		parms.SpeedBased().Ease(EaseType.Linear).OnComplete(Shake);
		// While the controller's disabled cover is showing, shifts wait SHIFT_DELAY (0.7 s) before
		// starting.
		if(_controller.disabledCover.activeSelf) {
			Debug.Log("#################### Shift Delay:" + SHIFT_DELAY);
			parms.Delay(SHIFT_DELAY);
		}
		HOTweenUtils.Kill(ref _moveTween);
		if (isStart) {
			_moveTween = HOTween.To(_transform, StartShiftSpeed, parms);
		} else {
			_moveTween = HOTween.To(_transform, BaseShiftSpeed, parms);
		}
	}

	public void Break()
	{
		if (_moveTween != null) {
			// Completing first snaps the cell to its target before physics takes over.
			_moveTween.Complete();
			HOTweenUtils.Kill(ref _moveTween);
		}

		// A random upward push and spin make the cell tumble off screen.
		Rigidbody rb = gameObject.AddComponent<Rigidbody>();
		rb.AddForce(
			Random.Range(-50f, 50f),
			Random.Range(150f, 350f),
			0f
		);
		rb.AddTorque(
			Random.Range(-100f, 100f),
			Random.Range(-180f, 180f),
			Random.Range(-100f, 100f)
		);

		// After 2 s it runs the same cleanup as consumption; Recycle also removes this Rigidbody.
		StartCoroutine(WaitAndDestroy(2f));
	}

	protected IEnumerator WaitAndDestroy(float wait)
	{
		yield return new WaitForSeconds(wait);
		OnDidConsumeComplete();
	}

	protected void Shake()
	{
		// Assegurar que no esta encuadrado a la izda o arriba
		_transform.localPosition = _targetPosition;

		// Shakes 3 units along x for 0.5 s, after snapping to the target so the shake stays
		// centred on the grid slot.
		Vector3 to = new Vector3(3, 0, 0);
		TweenParms parms = new TweenParms();
		PlugVector3Shake shakePlug = new PlugVector3Shake(to, EaseType.Linear, true);
		parms.NewProp("localPosition", shakePlug);
		HOTweenUtils.Kill(ref _moveTween);
		_moveTween = HOTween.To(_transform, 0.5f, parms);
	}

	/// <summary>
	/// Runs a 360 degree Z spin and a scale to _defaultScale times (x, y) in parallel from time 0.
	/// Only one curl sequence lives at a time.
	/// </summary>
	protected void Curl(EaseType rotEase, float rotTime, EaseType scaleEase, float scaleTime, 
		float x, float y, SequenceParms seqParams = null)
	{
		if (seqParams == null) {
			seqParams = new SequenceParms();
		}
		Sequence seq = new Sequence(seqParams);
		TweenParms rp = new TweenParms();
		rp.NewProp("localEulerAngles", new PlugVector3Z(360));
		rp.Ease(rotEase);
		seq.Insert(0, HOTween.To(_transform, rotTime, rp));

		Vector3 scale = _defaultScale;
		scale.x *= x;
		scale.y *= y;
		TweenParms sp = new TweenParms();
		sp.NewProp("localScale", scale);
		sp.Ease(scaleEase);
		seq.Insert(0, HOTween.To(_transform, scaleTime, sp));

		HOTweenUtils.Kill(ref _curlSeq);
		_curlSeq = seq;
		_curlSeq.Play();
	}

	protected void ScaleUp()
	{
		// 縦長もあり
		Curl(EaseType.Linear, 0.2f, EaseType.EaseOutBack, 0.1f, 1.2f, 1.2f);
	}

	protected void ScaleDown()
	{
		Curl(EaseType.Linear, 0.2f, EaseType.EaseOutBack, 0.1f, 1f, 1f);
	}
	
	/// <summary>
	/// Changes the bound cell's value in place, refreshes the sprite and shakes the cell to show
	/// the change.
	/// </summary>
	public void CellTypeChange(int newval)
	{
		_cell.Value = newval;
		UpdateSprite();
		Shake();
	}
	
	public void CellTypeChangeForGimmick(int newval,int gimmickValue)
	{
		_cell.Value = newval;
		_cell.GimmickValue = gimmickValue;
		UpdateSprite();
		Shake();
	}
	
	public void ChangeCellEffectState(Puzzle.Cell.GimmickEffectStatus effectState)
	{
		_cell.GimmickEffectState = effectState;

		// NONE removes the overlay; any other state creates it once and makes it follow this cell
		// through UIPuzzleCellEffect.Setup.
		if (_cell.GimmickEffectState == Puzzle.Cell.GimmickEffectStatus.NONE) {
			RecycleEffectOverlay();
		}
		else{
			if (_effectOverlay == null) {
				Vector3 cellpos = _controller.GetPositionForCell(_cell.Row, _cell.Column);
				_effectOverlay = ObjectPool.Instance.Instantiate(effectOverlayPrefab, true);
				Transform tr = _effectOverlay.transform;
				tr.parent = _gridContainer;
				tr.localPosition = new Vector3(cellpos.x, cellpos.y, -3f);
				tr.localRotation = Quaternion.identity;
			}
			UIPuzzleCellEffect effect = _effectOverlay.GetComponent<UIPuzzleCellEffect>();
			effect.Setup(this);
			UISprite sp = _effectOverlay.GetComponent<UISprite>();
			sp.MakePixelPerfect();
		}
	}
}
