/*
 * Animates a panel's scale to zoom it in or out, with sizes measured in screen pixels relative to
 * a sprite. Awake hides the panel; FadeIn, FadeOut and FadeMask all go through Fade, which shows
 * the panel again, can snap it to a starting scale, and tweens its localScale. CutOut jumps
 * straight to the fade-out scale and fires its callback through the frame counter that Update
 * advances.
 */
using System;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;

public class ScaleFade : MonoBehaviourBase
{
	//======================================================
	
	[Serializable]
	public class Parameters
	{
		public EaseType					ease;
		public float					initialScale = 1.0f;
		public float					duration = 1.2f;
		public float					scale = 2.0f;
	}
	
	//======================================================
	
	public UIPanel			panel;
	/// <summary>
	/// Set in Awake; every fade and CutOut scales this transform.
	/// </summary>
	protected Transform		_panelTrans;		// Cache.
	public UISprite			sprite;
	public Parameters		fadeIn;
	public Parameters		fadeOut;
	
	// runtime
	protected Tweener		_tween;
	
	// flame count
	protected bool _isFlameCount;
	protected int _flameCount;
	protected int _flameCountMax;
	protected TweenDelegate.TweenCallback _callBackFlameCount;
	
	protected override void Awake()
	{
		base.Awake();
		_panelTrans = panel.transform;
		NGUIUtils.SetActiveDownwards(_panelTrans, false);
	}
	
	protected void OnDestroy()
	{
		HOTweenUtils.Kill( ref _tween );
	}
	
	/// <summary>
	/// 指定した深さにパネルを移動させる.
	/// </summary>
	/// <param name="posZ"> パネルの深さ .</param>
	public void SetPanelPosZ(float posZ)
	{
		Vector3 pos = panel.transform.localPosition;
		panel.transform.localPosition = new Vector3(pos.x, pos.y, posZ);
	}
	
	/// <summary>
	/// FadeInアニメを行なう
	/// </summary>
	public void FadeIn(TweenDelegate.TweenCallback callback = null, bool autoDestroy = false, float delay = -1.0f, bool forceInitial = true)
	{
		Fade(fadeIn, callback, autoDestroy, delay, forceInitial);
	}
	
	/// <summary>
	/// FadeOutアニメを行なう
	/// </summary>
	public void FadeOut(TweenDelegate.TweenCallback callback = null, bool autoDestroy = false, float delay = -1.0f, bool forceInitial = true)
	{
		Fade(fadeOut, callback, autoDestroy, delay, forceInitial);
	}
	
	/// <summary>
	/// スパッと切れる版FadeOut
	/// NOTE : 1flame分かならず待つので注意.
	/// </summary>
	public void CutOut(TweenDelegate.TweenCallback callback = null)
	{
		if (!_panelTrans.gameObject.activeSelf)
			NGUIUtils.SetActiveDownwards(_panelTrans, true);
		
		float scaleRatio = GetScaleRatio();
		// Applies the final fade-out scale immediately, with no tween.
		float targetScale = Mathf.Max(0.001f, fadeOut.scale) * scaleRatio;
		_panelTrans.localScale = new Vector3(targetScale, targetScale, 1.0f);
		
		StartFlameCount(1, callback);
	}
	
	/// <summary>
	/// With count 1, as CutOut passes, Update sees 0 and then 1, so the callback runs on the second
	/// Update after arming.
	/// </summary>
	protected void StartFlameCount(int count, TweenDelegate.TweenCallback callBack)
	{
		_flameCount = 0;
		_flameCountMax = count;
		_callBackFlameCount = callBack;
		_isFlameCount = true;
	}
	
	protected void EndFlameCount()
	{
		if(_callBackFlameCount != null)
		{
			_callBackFlameCount();
			_callBackFlameCount = null;
		}
		_flameCount = 0;
		_flameCountMax = 0;
		_isFlameCount = false;
	}
	
	protected void Update()
	{
		if(!_isFlameCount) return;
		
		// The check comes before the increment, so a count of 0 would fire on the first Update.
		if(_flameCount == _flameCountMax)
		{
			EndFlameCount();
		}
		_flameCount++;
	}
	
	public void FadeMask()
	{
		Parameters p = new Parameters();
		p.initialScale = fadeOut.initialScale;
		p.scale = fadeOut.scale;
		// Zero duration makes the tween jump from fadeOut.initialScale to fadeOut.scale, using the
		// default ease and no callback.
		p.duration = 0.0f;
		Fade(p);
	}
	
	public void Fade(Parameters p, TweenDelegate.TweenCallback callback = null, bool autoDestroy = false, float delay = -1.0f, bool forceInitial = true)
	{
		float scaleRatio = GetScaleRatio();
		if (!_panelTrans.gameObject.activeSelf)
			NGUIUtils.SetActiveDownwards(_panelTrans, true);
		
		float v;
		Vector3 value;
		
		// Set inital values.
		if (forceInitial)
		{
			value = _panelTrans.localScale;
			// Only x and y are overwritten and z keeps its value; the 0.001 floor keeps the scale
			// above zero.
			v = Mathf.Max( 0.001f, p.initialScale ) * scaleRatio;
			value.y = value.x = v;
			_panelTrans.localScale = value;
		}		

		// Example: a 1136x640 screen with sprite localScale 64x64 gives a ratio of 1136/64 =
		// 17.75, so a p.scale of 2.0 gives a target of 35.5.
		v = Mathf.Max( 0.001f, p.scale ) * scaleRatio;
		value = new Vector3( v, v, 1.0f );
		
		TweenParms parms = new TweenParms();
		parms.Prop( "localScale", value );
		parms.Ease( p.ease );				
		// The default delay of -1, like 0, sets no delay.
		if ( delay > 0.0f )
		{
			parms.Delay( delay );
		}
		if ( autoDestroy )
		{
			// Wraps the caller's callback so that it runs before the GameObject is destroyed.
			TweenDelegate.TweenCallback	originalCallback = callback;
			callback = delegate{
				if ( originalCallback != null )
				{
					originalCallback();
				}
				GameObject.Destroy(this.gameObject);
			};
		}
		if ( callback != null )
		{
			parms.OnComplete( callback );
		}

		// Kill.
		HOTweenUtils.Kill( ref _tween );

		// Begin tweener.
		_tween = HOTween.To( _panelTrans, p.duration, parms );
	}
	
	/// <summary>
	/// 拡大させるサイズを画面サイズから割り出す
	/// </summary>
	/// <returns>自動でかけられているスケーリングを加味した場合の拡大率</returns>
	protected float GetScaleRatio()
	{
		// 本来の拡大サイズはコンポーネントにアタッチされてるスケールに多少依存するためピクセルをベースに決める
		float screenMaxSize = Mathf.Max(Screen.width, Screen.height);
		Transform spriteTrans	= sprite.cachedTransform;
		// The smaller sprite scale is the divisor, so the ratio turns a pixel-based size into the
		// panel's local scale.
		float appliedScale =Mathf.Min(spriteTrans.localScale.x, spriteTrans.localScale.y);
		return screenMaxSize / appliedScale;
	}
}
