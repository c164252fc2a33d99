/*
 * Shows a quest-clear banner that spawns a particle effect as soon as it appears and then closes
 * itself on a timer. After delayBeforeEnd it plays the four line animators in two staggered pairs,
 * then destroys the whole object.
 */
using UnityEngine;
using System.Collections;

public class QuestClearBanner : QuestStartBanner
{
	public GameObject effectPrefab;

	/// <summary>
	/// Caches the background and the four line children with their animators; it assumes every
	/// named child exists.
	/// </summary>
	protected override bool OnConstruct()
	{
		_bg       = _transform.Find("bg"      ).gameObject;
		_upline   = _transform.Find("upline"  ).gameObject;
		_uplineAnim   = _upline.GetComponent<UIAnchorExAnimator>();
		_downline = _transform.Find("downline").gameObject;
		_downlineAnim   = _downline.GetComponent<UIAnchorExAnimator>();
		_line1    = _transform.Find("line1"   ).gameObject;
		_line1Anim   = _line1.GetComponent<UIAnchorExAnimator>();
		_line2    = _transform.Find("line2"   ).gameObject;
		_line2Anim   = _line2.GetComponent<UIAnchorExAnimator>();
		
		return true;
	}

	public override void Appear()
	{
		Construct();
		
		ParticleController particle = InstantiateParticle(effectPrefab);
		particle.OnDidDie += OnEffectDidDie;

		// Closing begins right after the effect spawns, so the banner stays up only for
		// delayBeforeEnd plus the closing animation.
		Disappear();
	}
	
	protected override void Disappear()
	{
		StartCoroutine(WaitAndFinishBanner());
	}

	protected override IEnumerator WaitAndFinishBanner()
	{
		yield return new WaitForSeconds(delayBeforeEnd);
		_uplineAnim.delay   = -1f;
		_uplineAnim.duration = 0.15f;
		_line1Anim.delay   = -1f;
		_line1Anim.duration = 0.15f;
		
		// line2 and downline start 0.1 s after the upline/line1 pair; the last pair ends about
		// 0.25 s in.
		_line2Anim.delay   = 0.1f;
		_line2Anim.duration = 0.15f;
		_downlineAnim.delay   = 0.1f;
		_downlineAnim.duration = 0.15f;

		_uplineAnim.Play(false);
		_line1Anim.Play(false);
		_line2Anim.Play(false);
		_downlineAnim.Play(false);
		
		// The 0.5 s wait is longer than the 0.25 s staggered animation, so the lines finish before
		// the object is destroyed.
		yield return new WaitForSeconds(0.5f);
		Destroy(gameObject);
	}
	
	protected void OnEffectDidDie(ParticleController particle)
	{
	}
}
