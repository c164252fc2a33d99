/*
 * Popup screen that animates in and out by scale and alpha. Instantiate finds the panel alpha and
 * hides it. Show sets the background block collider, then either appears at once or starts at
 * initialScale and tweens to scale 1 and alpha 1, calling OnShown when done. Close tweens to scale
 * 0.8 and alpha 0, then calls OnClosed and destroys the popup object. Only one animation sequence
 * is kept, in _seq.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class SimplePopup : SimpleScreen 
{
	protected Sequence _seq;
	protected UIPanelAlphaEx _panelAlpha;

	public virtual bool IsFullScreen { get { return false; } }

	public bool showBackground;
	public float initialScale = 1.1f;
	public float fadeInTime = 0.25f;
	public float fadeOutTime = 0.1f;
	public EaseType scaleEaseType = EaseType.EaseOutExpo;
	public EaseType alphaEaseType = EaseType.EaseOutExpo;

	protected bool _enableCollider = true;

	/// <summary>
	/// Does not call base.Instantiate, and expects a UIPanelAlphaEx somewhere in the children.
	/// </summary>
	public override void Instantiate()
	{
		_panelAlpha = _transform.GetComponentInChildren<UIPanelAlphaEx>();
		_panelAlpha.alpha = 0;
	}
	
	public override void Show()
	{
		var screenController = ScreenController.Instance;
		if( screenController != null )
		{
            screenController.EnableBlockCollider(showBackground, _enableCollider);
		}

		base.Show();

		// A time of 0.001 or less counts as instant, so zero or near-zero fade times skip the
		// tween.
		if( fadeInTime <= 0.001f )
		{
			_panelAlpha.alpha = 1f;
			OnPanelDidScaleUp();
		}
		else
		{
			Vector3 tmpScale = _transform.localScale;
			tmpScale.x = tmpScale.y = initialScale;
			_transform.localScale = tmpScale;
			_panelAlpha.alpha = 0;
			ScalePanel( 1f, 1f, fadeInTime, OnPanelDidScaleUp );
		}
	}
	
	public override void Close()
	{
		base.Close();
		CloseAnimation();
	}

	protected virtual void CloseAnimation()
	{
		if( fadeOutTime <= 0.001f )
		{
			OnPanelDidScaleDown();
		}
		else
		{
			ScalePanel( 0.8f, 0f, fadeOutTime, OnPanelDidScaleDown );
		}
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		HOTweenUtils.Kill( ref _seq );
	}

	/// <summary>
	/// Both tweens are inserted at time 0 so they run together. Only x and y scale change, and z is
	/// kept. The previous sequence is killed before the new one starts, so only one runs at a time.
	/// </summary>
	protected void ScalePanel( float finalScale, float finalAlpha, float time, TweenDelegate.TweenCallback callback )
	{
		SequenceParms seqParm = new SequenceParms();
		seqParm.UpdateType( UpdateType.TimeScaleIndependentUpdate );
		seqParm.OnComplete( callback );

		Sequence seq = new Sequence( seqParm );

		TweenParms parms;
		Vector3 tmpScale = _transform.localScale;
		tmpScale.x = tmpScale.y = finalScale;
		
		parms = new TweenParms()
			.Prop( "localScale", tmpScale )
				.Ease( scaleEaseType )
				.UpdateType( UpdateType.TimeScaleIndependentUpdate );
		seq.Insert( 0f, HOTween.To( _transform, time, parms ) );

		parms = new TweenParms()
			.Prop( "alpha", finalAlpha )
				.Ease( alphaEaseType )
				.UpdateType( UpdateType.TimeScaleIndependentUpdate );
		seq.Insert( 0f, HOTween.To( _panelAlpha, time, parms ) );

		HOTweenUtils.Kill( ref _seq );
		_seq = seq;
		_seq.Play();
	}

	protected void OnPanelDidScaleUp()
	{
		OnShown();
	}
	
	/// <summary>
	/// Destroys the whole popup object right after OnClosed.
	/// </summary>
	protected void OnPanelDidScaleDown()
	{
		OnClosed();
		Destroy( gameObject );
	}

	/// <summary>
	/// Reapplies the background and block-collider settings, for example after showBackground
	/// changes.
	/// </summary>
	public void SetBackground()
	{
        ScreenController.Instance.EnableBlockCollider(showBackground, _enableCollider);
	}
}
