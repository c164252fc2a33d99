using UnityEngine;
using System.Collections;
using Holoville.HOTween.Core;

/// <summary>
/// 出撃獣: the mount under a rider's body. It plays its own sprite animations, is hidden when the
/// rider gets off and comes back before the rider boards again.
/// </summary>
public class VehicleController : MonoBehaviour
{
	// Extra time the rider's ride_out takes after its move ends.
	public float rideOutAddTime = 0.5f;
	// Time the vehicle takes to come back before the rider boards.
	public float admissionTime = 0.3f;

	protected UISpriteAnimator _animator;
	protected UISprite _sprite;

	protected void Awake()
	{
		_animator = GetComponent<UISpriteAnimator>();
		_sprite = GetComponent<UISprite>();
	}

	public void PlayAnimation(string animationName, bool loop)
	{
		SetVisible(true);
		if(_animator != null) {
			_animator.Play(animationName, loop);
		}
	}

	public void RestartMoveAnimation()
	{
		PlayAnimation("move", true);
	}

	public float GetRideOutAddTime()
	{
		return rideOutAddTime;
	}

	public void Exit()
	{
		StopAllCoroutines();
		if(_animator != null) {
			_animator.Stop();
		}
		SetVisible(false);
	}

	/// <summary>
	/// Shows the vehicle running in; complete is called once it has arrived.
	/// </summary>
	public void Admission(TweenDelegate.TweenCallback complete)
	{
		StopAllCoroutines();
		PlayAnimation("move", true);
		StartCoroutine(_admission(complete));
	}

	protected IEnumerator _admission(TweenDelegate.TweenCallback complete)
	{
		yield return new WaitForSeconds(admissionTime);
		if(complete != null) {
			complete();
		}
	}

	protected void SetVisible(bool visible)
	{
		if(_sprite != null) {
			_sprite.enabled = visible;
		}
	}
}
