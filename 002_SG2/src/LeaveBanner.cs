/*
 * Shows a one-line banner about a player that springs open vertically, holds for a second, then
 * collapses while its text slides left, after which it runs the caller's callback and destroys its
 * own game object. The two public methods differ only in the message text; both feed _play, and
 * the stages are chained by tween finish messages.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LeaveBanner : MonoBehaviour 
{
    public UISysFontLabel lblText;
    public GameObject txtRoot;
    public TweenPosition textTween;
    private TweenScale tweenScale;
    public delegate void LeaveBannerCompleteHandler();
    private LeaveBannerCompleteHandler onCompleteHandler;

    public void PlayLeaveMessage(string playerName, LeaveBannerCompleteHandler completeCallBack){
        string text = string.Format("{0}が離脱したぞ", playerName);
        onCompleteHandler = completeCallBack;

        _play(text);
    }

    public void PlaySkipMessage(string playerName, LeaveBannerCompleteHandler completeCallBack){
        string text = string.Format("{0}のターンをスキップしたぞ", playerName);
        onCompleteHandler = completeCallBack;

        _play(text);
    }

    private void _play(string text){
        lblText.Text = text;
        lblText.enabled = true;

        // A fresh TweenScale is added on each play and kept for the closing stage; y scale goes
        // from 0 to 1 in 0.25 seconds.
        tweenScale = base.gameObject.AddComponent<TweenScale>();
        tweenScale.Reset();
        tweenScale.from = new Vector3(1f, 0f, 1f);
        tweenScale.to = new Vector3(1f, 1f, 1f);
        tweenScale.duration = 0.25f;
        tweenScale.style = UITweener.Style.Once;
        tweenScale.method = UITweener.Method.BounceIn;
        tweenScale.delay = 0f;
        tweenScale.eventReceiver = base.gameObject;
        // NGUI delivers this finish callback by method name to eventReceiver, so renaming
        // FirstScaleFinished or LastScaleFinished breaks the chain.
        tweenScale.callWhenFinished = "FirstScaleFinished";
        tweenScale.Play(true);

        SoundManager.Instance.PlaySE("2b", 1f, 1f, 0);
    }

    private void FirstScaleFinished(){
        StartCoroutine (_FirstScaleFinished ());
    }

    private IEnumerator _FirstScaleFinished (){
        // Timeline: 0.25 s opening, 1 s hold, then a 0.25 s collapse while the text moves from x=0
        // to x=-500.
        yield return new WaitForSeconds (1f);

        tweenScale.Reset();
        base.transform.localScale = new Vector3(1f, 1f, 1f);
        tweenScale.from = new Vector3(1f, 1f, 1f);
        tweenScale.to = new Vector3(1f, 0f, 1f);
        tweenScale.duration = 0.25f;
        tweenScale.style = UITweener.Style.Once;
        tweenScale.method = UITweener.Method.Linear;
        tweenScale.delay = 0f;
        tweenScale.eventReceiver = base.gameObject;
        tweenScale.callWhenFinished = "LastScaleFinished";
        tweenScale.Play(true);

        textTween.Reset();
        lblText.transform.localPosition = new Vector3(0, 0, 0);
        textTween.from = lblText.transform.localPosition;
        textTween.to = new Vector3(-500, 0, 0);
        textTween.duration = 0.25f;
        textTween.Play(true);
    }

    private void LastScaleFinished(){
        if (onCompleteHandler!=null)
        {
            onCompleteHandler();
        }

        // The callback runs first and the banner then removes itself, so each banner plays only
        // once.
        Destroy (base.gameObject);
    }
}
