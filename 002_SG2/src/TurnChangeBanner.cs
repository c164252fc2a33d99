/*
 * Plays a turn-change banner: it scales open vertically with a bounce, shows the thumbnail, holds
 * for 1.5 seconds and collapses again. It then runs the completion callback and destroys itself.
 * The steps chain through TweenScale finish messages, so FirstScaleFinished and LastScaleFinished
 * must match the callWhenFinished strings.
 */
using UnityEngine;
using System.Collections;

public class TurnChangeBanner : MonoBehaviour
{
	public UISprite spriteMainTitle;
	public UISprite spriteNumTurn;
	public GameObject txtRoot;
	public GameObject thumbRoot;
	public UITexture texture;
	public GameObject subTextObj;
	
	private TweenScale tweenScale;
	private TurnChangeBannerCompleteHandler onCompleteHandler;
	
	public void Play(bool isMyTurn, int restTurn, string playerName, UITexture charaTex, TurnChangeBannerCompleteHandler completeCallBack)
	{
		if (charaTex != null) {
			texture.material = charaTex.material;
			texture.mainTexture = charaTex.mainTexture;
			texture.uvRect = charaTex.uvRect;
		}
		
		TweenPosition tween = spriteMainTitle.GetComponent<TweenPosition>();
		// The title is snapped to its tween's start x before the tween is re-enabled below, so it
		// slides in from the same place each time.
		spriteMainTitle.transform.localPosition = new Vector3(tween.from.x, spriteMainTitle.transform.localPosition.y, spriteMainTitle.transform.localPosition.z);
		
		if (isMyTurn) {
			subTextObj.SetActive(false);
			tween.from = new Vector3(tween.from.x, 0f, tween.from.z);
			tween.to = new Vector3(tween.to.x, 0f, tween.to.z);
			spriteMainTitle.spriteName = "myturn";
			UISprite sprite = transform.FindChild("back").gameObject.GetComponent<UISprite>();
			sprite.spriteName = "myturnbg";
			SoundManager.Instance.PlaySE("416", 1, 1.5f, 0);
		} else {
			// Remaining turns are clamped to 1..4 to pick a sprite: 0 gives "turn1" and 7 gives
			// "turn4".
			if (restTurn <= 0) {
				restTurn = 1;
			} else if (restTurn >= 4) {
				restTurn = 4;
			}
			spriteNumTurn.spriteName = "turn" + restTurn;
			TweenPosition subTween = subTextObj.GetComponent<TweenPosition>();
			subTween.enabled = true;
			subTextObj.SetActive(true);
			subTextObj.transform.localPosition = subTween.from;
			SoundManager.Instance.PlaySE("416", 1, 1.5f, 0);
		}
		spriteMainTitle.MakePixelPerfect();
		// Each Play adds a new TweenScale to this object; the field keeps it so the coroutine can
		// reuse it for the closing scale.
		tweenScale = gameObject.AddComponent<TweenScale>();
		tweenScale.Reset();
		tweenScale.from = new Vector3(1f, 0f, 1f);
		tweenScale.to = new Vector3(1f, 1f, 1f);
		tweenScale.duration = 0.25f;
		tweenScale.style = UITweener.Style.Once;
		tweenScale.method = UITweener.Method.BounceIn;
		tweenScale.delay = 0f;
		tweenScale.eventReceiver = gameObject;
		tweenScale.callWhenFinished = "FirstScaleFinished";
		tweenScale.Play(true);
		onCompleteHandler = completeCallBack;
		spriteMainTitle.GetComponent<TweenPosition>().enabled = true;
		// The thumbnail stays hidden and still until the opening scale finishes.
		thumbRoot.GetComponent<TweenScale>().enabled = false;
		thumbRoot.SetActive(false);
	}
	
	private void FirstScaleFinished() {
		
		thumbRoot.SetActive(true);
		thumbRoot.GetComponent<TweenScale>().enabled = true;
		
		StartCoroutine(_FirstScaleFinished());
	}
	
	private IEnumerator _FirstScaleFinished() {
		yield return new WaitForSeconds(1.5f);
		
		// Scale is forced to 1 so the close always starts fully open, then y goes to 0 linearly
		// over 0.25 seconds.
		tweenScale.Reset();
		transform.localScale = new Vector3(1f, 1f, 1f);
		tweenScale.from = transform.localScale;
		tweenScale.to = new Vector3(1f, 0f, 1f);
		tweenScale.duration = 0.25f;
		tweenScale.style = UITweener.Style.Once;
		tweenScale.method = UITweener.Method.Linear;
		tweenScale.delay = 0f;
		tweenScale.eventReceiver = gameObject;
		tweenScale.callWhenFinished = "LastScaleFinished";
		tweenScale.Play(true);
	}
	
	private void LastScaleFinished() {
		// The handler runs before Destroy is called, so it still runs while this banner exists.
		if (onCompleteHandler != null) {
			onCompleteHandler();
		}
		
		Destroy(gameObject);
	}
	
	public delegate void TurnChangeBannerCompleteHandler();
}
