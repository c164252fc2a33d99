/*
 * Shrinks a UILabel by writing its transform scale, which stands for the font pixel size, so that
 * relativeSize.x times that scale fits a maximum width. Work is done only when the label's text
 * changes. The limit is maxLabelWidth, or, when that is zero or less, a share of the screen width
 * in UIRoot units computed as in CalculateMaxWidth.
 */
using UnityEngine;

/**
 * UILabelの文字サイズを自動短縮する
 * ウィンドウサイズを変更した場合にも対応
 * font sizeがマイナスになるのをなくす
 * @see		HSysFontLabelShortener
 */
[ExecuteInEditMode]
public class HLabelShortener : MonoBehaviourBase
{
	/** 長さの最大値 */
	public float	maxLabelWidth		= 300;
	/** 画面の横幅に対する比率 */
	public float	relativeScreenWidth	= 0.9f;
	/** 縦横比が維持 */
	public bool		keepRatio			= true;
	/** 長さのピクセル補正値 */
	public float	pixelOffsetX		= 0;
	/** そのオブジェクトのカメラ */
	public Camera	uiCamera			= null;
	/** そのオブジェクトのUIRoot */
	protected	UIRoot	mRoot			= null;
	/** 退避領域 */
	protected	string	_lastText		= null;
	/** Label用 */
	protected	UILabel	_label;
	
	/**
	 * 初期化
	 */
	protected override void Awake()
	{
		base.Awake();
		_label 				= GetComponent<UILabel>();
		Update();
		// Cleared after the first Update so that the Update called from Start computes the scale
		// once more.
		_lastText = null;
	}
	
	/**
	 * 初期化２
	 */
	protected void Start()
	{
		Update();
	}
	
	/**
	 * 毎フレーム処理
	 */
	protected void Update()
	{
		if ( _label != null && _label.text != _lastText)
		{
			// A zero relative width is skipped without storing the text, so the label is retried
			// next frame and UpdateWidth never divides by zero.
			if (_label.relativeSize.x > 0f)
			{
				_lastText	= _label.text;
				UpdateWidth();
			}
		}
	}

	/**
	 * その時点の文字列及び現在のフォントサイズ等を参照して最適なサイズを導出してスケールに設定する
	 */
	public void UpdateWidth()
	{
		int	initialFontSize				= _label.font.size;
		float originalWidth				= _label.relativeSize.x * initialFontSize;
		Vector3 newLabelScale			= _label.cachedTransform.localScale;
		
		float maxWidth = maxLabelWidth;
		if (maxWidth <= 0)
		{
			if (uiCamera == null)
			{
				uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
			}
			if (mRoot == null)
			{
				mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
			}
			if (uiCamera != null && mRoot != null && _label != null)
			{
				maxWidth = CalculateMaxWidth();
			}
		}
		
		// Example: font size 24, relativeSize.x 20, so the full width is 480; with a limit of 300
		// the scale becomes floor(300 / 20) = 15, while text that fits gets the font size 24 back
		// as its scale.
		if (originalWidth > maxWidth)
		{
			newLabelScale.x				= Mathf.Floor(maxWidth/_label.relativeSize.x);
		}
		else
		{
			newLabelScale.x				= initialFontSize;
		}
		
		// With keepRatio the y scale follows x; otherwise only the width changes.
		if (keepRatio)
		{
			newLabelScale.y				= newLabelScale.x;
		}
		
		// Written only on change, so an unchanged label is left alone.
		if ( _label.cachedTransform.localScale != newLabelScale)
			_label.cachedTransform.localScale = newLabelScale;
	}
	
	/**
	 * 最大長を求める
	 */
	protected float CalculateMaxWidth()
	{
		Rect rect = uiCamera.pixelRect;
		float pixelSizeAdjustment = mRoot.pixelSizeAdjustment;
		float adjustWidth = rect.width;
		float adjustHeight= rect.height;
		if (pixelSizeAdjustment != 1f && adjustHeight > 1f)
		{
			float factor = (float)mRoot.activeHeight/adjustHeight;
			adjustWidth *= factor;
		}
		
		float maxLabelWidth = adjustWidth * relativeScreenWidth + pixelOffsetX;
		return Mathf.CeilToInt(maxLabelWidth);
	}
}
