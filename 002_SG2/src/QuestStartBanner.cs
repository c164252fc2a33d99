/*
 * Quest-start banner with decorative lines and a background. Appear starts two coroutines at once.
 * One instantiates the quest progress banner after 1.2 s and fills in its current and total from
 * the battle controller. The other, after delayBeforeEnd, slides the progress banner out, plays
 * the line animators backward with staggered delays, and 0.5 s later destroys both banners. The
 * finish step needs progressAnimator, which is set only by the first coroutine, so delayBeforeEnd
 * must be longer than 1.2 s.
 */
using System.Collections;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class QuestStartBanner : BaseBanner
{
	public float delayBeforeEnd = 4.2f;
	
	protected GameObject _bg;
	protected GameObject _upline;
	protected UIAnchorExAnimator _uplineAnim;
	protected GameObject _downline;
	protected UIAnchorExAnimator _downlineAnim;
	protected GameObject _line1;
	protected UIAnchorExAnimator _line1Anim;
	protected GameObject _line2;
	protected UIAnchorExAnimator _line2Anim;
	
	protected GameObject questProgressBannerPrefab = null;
	protected GameObject questProgressBannerGameObject = null;
	protected UIAnchorExAnimator progressAnimator;

	protected override bool OnConstruct ()
	{
		_bg = _transform.Find ("bg").gameObject;
		
		_upline = _transform.Find ("upline").gameObject;
		_uplineAnim = _upline.GetComponent<UIAnchorExAnimator>();
		
		_downline = _transform.Find ("downline").gameObject;
		_downlineAnim = _downline.GetComponent<UIAnchorExAnimator>();
		
		_line1 = _transform.Find("line1").gameObject;
		_line1Anim = _line1.GetComponent<UIAnchorExAnimator>();
		
		_line2 = _transform.Find ("line2").gameObject;
		_line2Anim = _line2.GetComponent<UIAnchorExAnimator>();
		
		return true;
	}
	
	public override void Appear ()
	{
		Construct();
		
        StartCoroutine(WaitAndShowQuestProgress());
		
		// The finish timer starts together with the progress timer, so both count from the moment
		// Appear is called.
		Disappear ();
	}
	
	protected IEnumerator WaitAndShowQuestProgress()
	{
		yield return new WaitForSeconds(1.2f);
		
		ShowQuestProgress ();
	}
	
	protected override void OnDestroy ()
	{
		base.OnDestroy();	
	}
	
	protected override void Disappear ()
	{
		StartCoroutine (WaitAndFinishBanner ());
	}
	
	protected virtual IEnumerator WaitAndFinishBanner ()
	{
		yield return new WaitForSeconds (delayBeforeEnd);
		
		// A relative offset of (1, 0) retargets the progress banner by one full width in x before
		// playing it forward.
		progressAnimator.relativeOffset = new Vector2(1, 0);
		progressAnimator.SetTargets();
		progressAnimator.Play(true);
        // The upper line and line1 start immediately, while line2 and the lower line follow 0.1 s
        // later, all over 0.15 s.
        _uplineAnim.delay = -1;
        _uplineAnim.duration = 0.15f;
        _line1Anim.delay = -1;
        _line1Anim.duration = 0.15f;
        _line2Anim.delay = 0.1f;
        _line2Anim.duration = 0.15f;
        _downlineAnim.delay = 0.1f;
        _downlineAnim.duration = 0.15f;
		
        _uplineAnim.Play(false);
        _line1Anim.Play(false);
        _line2Anim.Play(false);
        _downlineAnim.Play(false);
		
		// The 0.5 s wait covers the longest line animation (0.1 + 0.15 s) before anything is
		// destroyed.
		yield return new WaitForSeconds(0.5f);
		
		GameObject.Destroy (questProgressBannerGameObject);
		GameObject.Destroy (gameObject);
	}
		
	protected void ShowQuestProgress()
	{
		questProgressBannerGameObject = NGUIUtils.Instantiate(QuestController.Instance.questProgressBannerPrefab, QuestController.Instance.progressAnchor);
		QuestProgressBanner _questProgressBanner = questProgressBannerGameObject.GetComponent<QuestProgressBanner>();
		this.progressAnimator = questProgressBannerGameObject.GetComponent<UIAnchorExAnimator>();
		
		BattleController battle = QuestController.Instance.battle;
		// Battle.Count is converted to a zero-based index; QuestProgressBanner clamps it to the
		// range of battles.
		_questProgressBanner.current = battle.Count - 1;
		_questProgressBanner.total = battle.TotalCount;
		
		progressAnimator.Play(true);
	}
}
