/*
 * Every frame, including in the editor because of ExecuteInEditMode, sets the UILabel's lineWidth
 * to a share of the screen width given in UIRoot units plus a pixel offset. The camera and UIRoot
 * are looked up lazily when they are missing, and no change is made until the camera, root and
 * label are all present.
 */
using UnityEngine;

/**
 * UILabelの横幅を変更する
 * ウィンドウサイズを変更した場合にも対応
 * @see		HSysFontLabelShortener
 */
[ExecuteInEditMode]
public class HLabelMaxWidthAdjuster : MonoBehaviourBase
{
	/** 画面の横幅に対する比率 */
	public float	relativeScreenWidth	= 0.9f;
	/** 長さのピクセル補正値 */
	public float	pixelOffsetX		= 0;
	/** そのオブジェクトのカメラ */
	public Camera		uiCamera		= null;
	/** そのオブジェクトのUIRoot */
	protected UIRoot	mRoot			= null;
	/** Label用 */
	protected UILabel	_label;
	
	/**
	 * 初期化
	 */
	protected override void Awake()
	{
		base.Awake();
		_label 	= GetComponent<UILabel>();
		// Runs before OnEnable has found mRoot, which is why ForceUpdate looks the root up itself.
		Update();
	}
	
	/**
	 * 初期化２
	 */
	protected void Start()
	{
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
		ForceUpdate();
	}
	
	/**
	 * 更新
	 */
	public override void ForceUpdate()
	{
		if ( uiCamera == null)
		{
			uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		}
		if ( mRoot == null)
		{
			mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
		}
		if ( uiCamera != null && mRoot != null && _label != null)
		{
			UpdateMaxWidth();
		}
	}
	
	/**
	 * その時点の画面情報を使ってUILabelの横幅を更新する
	 */
	protected void UpdateMaxWidth()
	{
		Rect rect = uiCamera.pixelRect;
		float pixelSizeAdjustment = mRoot.pixelSizeAdjustment;
		float adjustWidth = rect.width;
		float adjustHeight= rect.height;
		// Converts screen pixels to UIRoot units when the root scales; for example, a 1280x720
		// camera with activeHeight 360 gives a factor of 0.5 and a width of 640, and 640 × 0.9 + 0
		// sets lineWidth to 576.
		if (pixelSizeAdjustment != 1f && adjustHeight > 1f)
		{
			float factor = (float)mRoot.activeHeight/adjustHeight;
			adjustWidth *= factor;
		}
		
		float maxLabelWidth = adjustWidth * relativeScreenWidth + pixelOffsetX;
		_label.lineWidth	= Mathf.CeilToInt(maxLabelWidth);
	}
}
