/*
 * Game-over banner that plays an appear motion and, on request, a disappear motion, raising
 * OnDidAppear or OnDidDisappear when each one completes. After the disappear motion it destroys
 * its own game object. Show and Hide are the public entry points to the overridden Appear and
 * Disappear.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class QuestGameOverBanner : BaseBanner
{
	public HOTMotionSeq _gameOverAppearMotion;
	public HOTMotionSeq _gameOverDisappearMotion;
	public float delayBeforeEnd = 4.2f;
	
	public delegate void OnDidAppearHandler(QuestGameOverBanner banner);
	public event OnDidAppearHandler OnDidAppear;
	
	public delegate void OnDidDisappearHandler(QuestGameOverBanner banner);
	public event OnDidDisappearHandler OnDidDisappear;
	
	public void Show ()
	{
		Appear ();
	}
	
	public void Hide ()
	{
		Disappear ();
	}
	
	protected override bool OnConstruct ()
	{
		return true;
	}
	
	public override void Appear ()
	{
		Construct ();
		
        // The handler is declared as null first so the delegate can refer to itself. It
        // unsubscribes on its first run, so later plays of the shared motion won't raise the event
        // again.
        HOTMotionSeq.OnEventHandler onComplete = null;
        onComplete = delegate(string parameter) {
			_gameOverAppearMotion.OnDidComplete -= onComplete;
			onComplete = null;
			if (OnDidAppear != null) {
				OnDidAppear(this);
			}
        };
        _gameOverAppearMotion.OnDidComplete += onComplete;
		_gameOverAppearMotion.Play(delayBeforeEnd);
	}
	
	protected override void Disappear ()
	{
        HOTMotionSeq.OnEventHandler onComplete = null;
        onComplete = delegate(string parameter) {
			_gameOverDisappearMotion.OnDidComplete -= onComplete;
			onComplete = null;
			if (OnDidDisappear != null) {
				OnDidDisappear(this);
			}
            // The banner destroys itself only after listeners have been told it is gone.
            GameObject.Destroy(gameObject);
        };
        _gameOverDisappearMotion.OnDidComplete += onComplete;
        _gameOverDisappearMotion.Play(0);
	}
}
