/*
 * Plays a one-shot stamp animation as soon as the component wakes. The main sprite starts
 * invisible at seven times its target scale, fades in while shrinking to a slight overshoot, and
 * then eases down to its final scale. At the same moment an optional back sprite appears, grows to
 * three times and fades out, and an optional particle effect starts. Every tween lives in one
 * HOTween sequence, which is killed on destroy together with the effect.
 */
using UnityEngine;

public class MissionClearGetAnimater : MonoBehaviour
{
	protected Holoville.HOTween.Sequence _seq;
	
	//スプライトを縮小して表示し、ドスンと表示する。

	public float intervalSec = 0.1f;
	public float targetScale = 1.0f;
	public UISprite  spriteMain;
	public UISprite  spriteBack;
	public ParticleSystem boostEffect;//強化用エフェクト

	protected Vector3 _scaleSprite;
	
	protected void OnDestroy()
	{
		if(boostEffect != null)
		{
			boostEffect.Stop();
		}
		HOTweenUtils.Kill(ref _seq);
	}
    
	
	private void Awake()
	{
		ResetSprite();
		
		//表示比率
		_scaleSprite = targetScale * spriteMain.transform.localScale;
		
		StartAnimation();
	}
	
	protected void ResetSprite()
	{
		spriteMain.MakePixelPerfect();
		spriteMain.alpha = 0;
		if(spriteBack != null)
		{
			spriteBack.MakePixelPerfect();
			spriteBack.alpha = 0;
		}
	}

	protected void StartAnimation()
	{
		// With the default intervalSec of 0.1: the fade-in runs 0.1–0.175, the shrink to 1.35x
		// ends at 0.25, and a 10-second ease to the final size follows. The back sprite and the
		// effect start at 0.25, and the back sprite fades over 0.5 seconds.
		float changeSec = 0.15f;
		float tweenTime = 10f;
		float fadeSec = 0.5f;
		
		float mainStartScale = targetScale * 7.0f;
		float mainBounceScale = targetScale * 1.35f;
		float mainStopScale = targetScale;
		float backStopScale = targetScale * 3.0f;
		
		//メイン
		spriteMain.enabled = true;
		spriteMain.transform.localScale = _scaleSprite * mainStartScale;
		spriteMain.alpha = 0;
		//サブ
		if(spriteBack != null)
		{
			// The back sprite waits disabled at full alpha until the callback enables it at the
			// overshoot moment, so it pops in fully opaque and then fades.
			spriteBack.enabled = false;
			spriteBack.transform.localScale = _scaleSprite * mainBounceScale;
			spriteBack.alpha = 1;
		}
		
		//連続トゥイーン
		Holoville.HOTween.Sequence hoSeq = new Holoville.HOTween.Sequence();
		
		//エフェクト遅延再生
		hoSeq.InsertCallback(intervalSec + changeSec,()=>{
			if(boostEffect != null)
			{
				boostEffect.Play();
			}
		});
		
		//バウンド
		Holoville.HOTween.TweenParms hoParams = new Holoville.HOTween.TweenParms();
		hoParams.Prop("localScale",_scaleSprite*mainBounceScale);
		hoParams.Ease(Holoville.HOTween.EaseType.Linear);
		hoSeq.Insert(intervalSec,Holoville.HOTween.HOTween.To(spriteMain.transform,changeSec,hoParams));
		
		//縮小
		hoParams = new Holoville.HOTween.TweenParms();
		hoParams.Prop("localScale",_scaleSprite*mainStopScale);
		hoParams.Ease(Holoville.HOTween.EaseType.EaseOutCubic);
		hoSeq.Insert(intervalSec+changeSec,Holoville.HOTween.HOTween.To(spriteMain.transform,tweenTime,hoParams));
		
		//フェードイン
		hoParams = new Holoville.HOTween.TweenParms();
		hoParams.Ease(Holoville.HOTween.EaseType.EaseInCubic);
		hoParams.Prop("alpha",1);
		hoSeq.Insert(intervalSec,Holoville.HOTween.HOTween.To(spriteMain,changeSec/2.0f,hoParams));
		
		//サブアニメ
		if(spriteBack != null)
		{
			//拡大
			hoParams = new Holoville.HOTween.TweenParms();
			hoParams.Prop("localScale",_scaleSprite*backStopScale);
			hoParams.Ease(Holoville.HOTween.EaseType.EaseOutCubic);
			hoSeq.Insert(intervalSec+changeSec,Holoville.HOTween.HOTween.To(spriteBack.transform,fadeSec,hoParams));
			
			//表示開始
			hoSeq.InsertCallback(intervalSec+changeSec,()=>{
				spriteBack.enabled = true;
			});
			//フェードアウト
			hoParams = new Holoville.HOTween.TweenParms();
			hoParams.Ease(Holoville.HOTween.EaseType.EaseOutCubic);
			hoParams.Prop("alpha",0);
			hoSeq.Insert(intervalSec+changeSec,Holoville.HOTween.HOTween.To(spriteBack,fadeSec,hoParams));
		}
		
		HOTweenUtils.Kill(ref _seq);
		_seq = hoSeq;
		_seq.Play();
	}
}
