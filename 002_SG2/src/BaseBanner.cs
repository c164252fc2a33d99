/*
 * Abstract base for banner screens: Start calls Appear, destruction raises OnWillDestroy, and
 * helpers spawn auto-killing particle effects into an effect container, fade an alpha property
 * with HOTween and destroy the object after a delay. The container is found or created on first
 * use.
 */
using UnityEngine;
using System.Collections;


public abstract class BaseBanner : MonoConstructable {
	
	protected Transform _effectContainer;
	protected Transform EffectContainer
	{
		// Reuses a cached or existing child before creating one; the inverse UI scale is reapplied
		// on every access.
		get
		{
			if ( _effectContainer != null )
			{
				return _effectContainer;
			}
			
			_effectContainer = _transform.Find("EffectContainer");
			
			if ( _effectContainer == null )
			{
				GameObject obj = new GameObject("EffectContainer");
				obj.layer = this.gameObject.layer;
				_effectContainer = obj.transform;
				_effectContainer.parent = _transform;
				_effectContainer.localPosition = _defaultEffectContainerPos;
				
				_effectContainer.rotation = Quaternion.identity;
			}
			
			_effectContainer.localScale = UIRootHelper.Instance.InverseLocal2DScale;
			
			return _effectContainer;
		}
	}

	protected Vector3 _defaultEffectContainerPos = new Vector3(0,0,-3);

	
	public delegate void OnWillDestroyHandler( BaseBanner screen );

	public event OnWillDestroyHandler OnWillDestroy;
	
	public abstract void Appear();
	protected abstract void Disappear();
	
	// Use this for initialization
	protected void Start () {
		Appear();
	}

	protected virtual void OnDestroy()
	{
		if( OnWillDestroy != null )
		{
			OnWillDestroy( this );
		}
	}
	
	protected ParticleController InstantiateParticle( GameObject prefab, Transform container=null )
	{
		if ( container == null )
		{
			container = EffectContainer;
		}
		
		// The hierarchy stays inactive while layer, position and autoKill are set, then is
		// activated.
		GameObject obj = NGUIUtils.Instantiate( prefab, container, null );
		
		NGUIUtils.SetActiveDownwards( obj, false );
		
		obj.layer = container.gameObject.layer;
		obj.transform.localPosition = Vector3.zero;
		
		ParticleController particle = obj.GetComponent<ParticleController>();
		
		particle.autoKill = true;
		
		NGUIUtils.SetActiveDownwards( obj, true );
		
		return particle;
	}
	
	/// <summary>
	/// Tweens the member named "alpha" on m linearly to the target, with an optional completion
	/// callback.
	/// </summary>
	protected Holoville.HOTween.Tweener Fade( MonoBehaviour m, float to, float duration, Holoville.HOTween.Core.TweenDelegate.TweenCallback onComplete = null )
	{
		Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms();
		parms.Prop("alpha", to);
		parms.Ease(Holoville.HOTween.EaseType.Linear);
		
		if( onComplete != null )
		{
			parms.OnComplete( onComplete );
		}
		
		return Holoville.HOTween.HOTween.To( m, duration, parms );
	}
	
	protected void SelfDestructCountDown(float time)
	{
		StartCoroutine( _SelfDestructCountDown( time ) );
	}
	
	protected IEnumerator _SelfDestructCountDown(float time)
	{
		// WaitForSeconds follows scaled time, so the countdown stretches with Time.timeScale.
		yield return new WaitForSeconds(time);
		
		Destroy( gameObject );
	}
}
