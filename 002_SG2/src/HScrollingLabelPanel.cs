/*
 * Clips a child label to a panel whose width is a share of the screen width, and scrolls the label
 * left when it is wider than that clip. Each frame UpdatePanel resizes the clip rectangle, then
 * ScrollLabel either resets the label to its start or, once resetAfter seconds have passed, moves
 * it left by scrollSpeed units per second. A change of text, a hidden label or a label that fits
 * sends it back to its start with the timer cleared.
 */
using UnityEngine;

/**
 * UIPanel下にあるUILabelに対して流れるようにスクロールさせる
 * 
 * Hierarchyは以下のような感じ
 * ScrollingLabelPanel[HScrollingLabelPanel] - Panel
 *           └ Label[UILabel] - 左下を原点とする
 * ウィンドウサイズを変更した場合にも対応
 * ただしunityエディタ上でのソースコード更新は再生すると消える
 * @see		HSysFontLabelShortener
 */
[ExecuteInEditMode]
public class HScrollingLabelPanel : MonoBehaviourBase
{
	/** スクロールのスピード */
	public float	scrollSpeed			= 0.0f;
	/** 拡張ピクセル幅 */
	public float	pixelOffsetX		= 0;
	/** スクロールが終わってからリセットまでの時間 */
	public float	resetAfter			= 2.5f;
	/** 画面の横幅に対する比率 */
	public float	relativeScreenWidth	= 0.9f;
	/** 経過時間 */
	protected float	_timeSinceReset		= 0f;
	/** _panelキャッシュ用 */
	protected UIPanel	_panel;
	/** _labelキャッシュ用 */
	protected UILabel	_label;
	/** _labelの場所やサイズ等 */
	protected Bounds	_labelSize;
	/** _labelのテキストキャッシュ用 */
	protected string	_labelText;
	/** _panelのクリッピング情報 */
	protected Vector4	_panelClipRange;
	/** そのオブジェクトのカメラ */
	public Camera		uiCamera	= null;
	/** そのオブジェクトのUIRoot */
	protected UIRoot	mRoot		= null;

	/**
	 * 初期化
	 */
	protected override void Awake()
	{
		base.Awake();
		_panel = GetComponent<UIPanel>();
		// Needs a direct child named "Label"; without it, Find returns null and the GetComponent
		// call throws.
		_label	= _transform.Find("Label").GetComponent<UILabel>();
		ResetLabelPosition();
		Update();
	}
	
	/**
	 * 初期化２
	 */
	protected void Start()
	{
		ResetLabelPosition();
		Update();
	}
	
	/**
	 * UIRootだけ見つけておく
	 */
	protected void OnEnable()
	{
		mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
	}
	
	/**
	 * 毎フレーム処理
	 */
	protected void Update()
	{
		if ( uiCamera == null)
		{
			uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		}
		if ( mRoot == null)
		{
			mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
		}
		if ( uiCamera != null && mRoot != null && _panel != null && _label != null)
		{
			UpdatePanel();
			ScrollLabel();
		}
	}
	
	/**
	 * その時点の画面情報を使ってUIPanelの場所やサイズを更新する
	 */
	protected void UpdatePanel()
	{
		Vector3 pos	= _transform.localPosition;
		_panelClipRange = _panel.clipRange;
		Rect rect	= uiCamera.pixelRect;
		float width	= rect.width;
		float height= rect.height;
		// With a manual UIRoot the screen size is converted to root units; for example, a
		// 2560x1440 camera with manualHeight 720 gives a factor of 0.5 and a width of 1280.
		if (!mRoot.automatic && height > 1f)
		{
			float factor	= (float)mRoot.manualHeight/height;
			width	*= factor;
			height	*= factor;
		}

		// z is the clip width and x its centre: for width 1280, ratio 0.9, offset 0 and a panel x
		// of 52, z = 1152 - 52 = 1100, and x = 550 plus the clip softness.
		_panelClipRange.z	= width * relativeScreenWidth + pixelOffsetX - pos.x;
		_panelClipRange.x	= _panelClipRange.z / 2f + _panel.clipSoftness.x;
		_panel.clipRange	= _panelClipRange;
	}

	/**
	 * UILabelを横に流す
	 */
	protected void ScrollLabel()
	{
		float labelWidth = _label.relativeSize.x * _label.cachedTransform.localScale.x;
		// A label narrower than the visible clip width is held at its start and never scrolls.
		if(labelWidth < _panelClipRange.z - _panel.clipSoftness.x)
		{
			ResetLabelPosition();
			return;
		}
		
		if(_labelText == _label.text && _label.isVisible)
		{
			float delta = Time.deltaTime;
			// resetAfter is the delay before movement starts; once moving, the label keeps moving
			// left for as long as its text stays the same and it stays visible.
			if ( _timeSinceReset > resetAfter)
			{
				Vector3 newLabelPosition		= _label.cachedTransform.localPosition;
				newLabelPosition.x				-= delta * scrollSpeed;
				_label.cachedTransform.localPosition	= newLabelPosition;
			}
			else
			{
				_timeSinceReset	+= delta;
			}
		}
		else
		{
			ResetLabelPosition();
		}
	}
	
	/**
	 * 横スクロールする文章を初期化する
	 */
	protected void ResetLabelPosition()
	{
		Vector3 newLabelPosition		= _label.cachedTransform.localPosition;
		// The start position is twice the horizontal clip softness from the panel origin.
		newLabelPosition.x				= _panel.clipSoftness.x*2;
		// Caching the text here is what ScrollLabel compares against to detect a change.
		_labelText						= _label.text;
		if ( _label.cachedTransform.localPosition != newLabelPosition)
			_label.cachedTransform.localPosition = newLabelPosition;
		_timeSinceReset					= 0f;
	}
}
