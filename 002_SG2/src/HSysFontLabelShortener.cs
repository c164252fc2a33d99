/*
 * Fits a UISysFontLabel to a width by setting its MaxWidthPixels, either to the fixed
 * maxLabelWidth or, when that is zero or less, to a share of the screen width in UIRoot units.
 * When modifyFontSize is on, a change of text also recomputes FontSize so that the character count
 * times the size fits that width. The size never goes above the first positive font size the label
 * had or below 1.
 */
using UnityEngine;

/**
 * System.Fontを使うUILabelの文字サイズを自動短縮する
 * ウィンドウサイズを変更した場合にも対応
 * フォントサイズを自動的に小さくするかをInspectorのメニューから選択できるようになった。
 * @see		HLabelShortener
 */
[ExecuteInEditMode]
public class HSysFontLabelShortener : MonoBehaviourBase
{
	/** 長さの最大値 */
	public int		maxLabelWidth		= 300;
	/** 画面の横幅に対する比率 */
	public float	relativeScreenWidth	= 0.9f;
	/** 比率をキープして表示する */
	public bool		keepRatio			= false;
	/** 長さのピクセル補正値 */
	public float	pixelOffsetX		= 0;
	/** そのオブジェクトのカメラ */
	public Camera	uiCamera			= null;
	/** そのオブジェクトのUIRoot */
	protected	UIRoot	mRoot			= null;
	/** 文字サイズを短くするか */
	public bool		modifyFontSize		= false;
	/** 退避領域 */
	protected	string	_lastText		= null;
	/** System.FontのUIUILabel用 */
	protected	UISysFontLabel	_label;

	/** 退避領域 */
	protected	int	_lastMaxWidthPixels		= -1;
	/** フォントサイズの最大値 */
	protected	int _initialFontSize		= -1;

	/**
	 * 初期化
	 */
	protected override void Awake()
	{
		base.Awake();
		_label 				= GetComponent<UISysFontLabel>();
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
	 * 毎フレーム処理
	 */
	protected void Update()
	{
		if (_label != null)
		{
			UpdateMaxWidth();
		}
	}

	/**
	 * その時点の文字列及び現在のフォントサイズ等を参照して最適なサイズを導出してスケールに設定する
	 */
	public	void		UpdateMaxWidth()
	{
		if ( _label.MaxWidthPixels != _lastMaxWidthPixels)
		{
			// 長さの最大値
			int maxWidth = maxLabelWidth;
			// Zero or less means the width is derived from the screen; if the camera or root
			// cannot be found, the non-positive value is written as it is.
			if ( maxWidth <= 0)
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
					maxWidth	= CalculateMaxWidth() ;
				}
			}
			_label.MaxWidthPixels	= maxWidth;
		}

		if (modifyFontSize && _label.Text != _lastText)
		{
			_lastText	= _label.Text;
			// The first positive size seen becomes the ceiling, so later shrinking never lowers
			// the reference size.
			if (_initialFontSize <= 0 && _label.FontSize > 0)
			{
				_initialFontSize = _label.FontSize;
			}
			
			// JP:サイズ。 
			if (_initialFontSize > 0)
			{
				int labelLength;
				if(string.IsNullOrEmpty(_lastText))
				{
					labelLength		= 0;
				}
				else
				{
					labelLength		= _lastText.Length;
				}
				
				// Assumes each character is as wide as the font size. Example: size 32 and 12
				// characters give 384; with a limit of 300, the new size is 300 / 12 = 25. Five
				// characters give 60, which is clamped to 32. Empty text keeps the initial size.
				int lengthOneFontGlyph	= _initialFontSize*labelLength;
				int newFontSize;
				if (labelLength <= 0)
				{
					newFontSize		= _initialFontSize;
				}
				else if (lengthOneFontGlyph > _label.MaxWidthPixels)
				{
					// Integer division floors the result, and the clamp keeps the size between 1
					// and the initial size.
					newFontSize		= Mathf.Clamp(_label.MaxWidthPixels/labelLength, 1, _initialFontSize);
				}
				else
				{
					newFontSize		= Mathf.Clamp(_label.MaxWidthPixels/labelLength, 1, _initialFontSize);
				}
				if ( _label.FontSize != newFontSize)
				{
					_label.FontSize = newFontSize;
				}
			}

		}
	}

	/**
	 * 最大長を求める
	 */
	protected int CalculateMaxWidth()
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
