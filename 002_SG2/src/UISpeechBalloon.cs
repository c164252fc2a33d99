/*
 * Shows localized text in one of four balloon layouts: one or two lines, pointing normally or
 * downward. Setup must supply the screen-space rect that every bounds check uses. Show starts a
 * coroutine that sets the text, waits a frame, picks a layout with MakeSpeechBalloon, fades it in,
 * and then holds it for the display time. It repositions the balloon every frame to keep it inside
 * the rect, then hides it and calls onComplete. The hold uses _intervalSeq as a shared marker:
 * when a later Show replaces that sequence, the earlier coroutine stops waiting and skips Hide, so
 * it does not hide the newer balloon.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class UISpeechBalloon : MonoBehaviourBase
{
	public LocalizedUISysFontLabelHelper label;

	public GameObject oneLine;									///< 1行
	public GameObject oneLineBottom;							///< 1行下向き（吹き出し下向き）
	public GameObject twoLine;									///< 2行
	public GameObject twoLineBottom;							///< 2行下向き（吹き出し下向き）

	public float fadeInOutDuration = 0.3f;						///< フェードイン・アウト時間

	public float xoffset;
	public float yOffset;
	
	protected Sequence 	_intervalSeq;

	protected Rect		_screenRect;


	/// <summary>
	/// Init settings
	/// </summary>
	public void Setup(Rect screenRect)
	{
		// The rect is compared against Camera.main.WorldToScreenPoint results, so it is in screen
		// pixels.
		_screenRect = screenRect;
	}

	/// <summary>
	/// Show speech balloon.
	/// </summary>
	public void Show(string text, float dispDuration, System.Action onComplete)
	{
		// Each call runs its own coroutine, and all of them share the single label and balloon
		// objects.
		StartCoroutine(StartShow(text, dispDuration, onComplete));
	}

	/// <summary>
	/// Hide speech balloon
	/// </summary>
	public void Hide()
	{
		HOTweenUtils.Kill( ref _intervalSeq );

		// MakeSpeechBalloon parents the label under a balloon's LabelOffset. Moving it back here
		// keeps it from being deactivated along with the balloons below.
		label.transform.parent = this.transform;
		NGUIUtils.SetActiveSelf(label.gameObject,false);
		NGUIUtils.SetActiveDownwards(oneLine, false);			
		NGUIUtils.SetActiveDownwards(oneLineBottom, false);		
		NGUIUtils.SetActiveDownwards(twoLine, false);			
		NGUIUtils.SetActiveDownwards(twoLineBottom, false);		
	}

	/// <summary>
	/// Show speech balloon
	/// </summary>
	protected IEnumerator StartShow(string text, float dispDuration, System.Action onComplete)
	{
		NGUITools.SetActiveSelf( label.gameObject, true );
		label.SetTranslated(text);

		// Waiting one frame gives the label time to update after SetTranslated before
		// MakeSpeechBalloon measures its height.
		yield return null;

		//////////////////////////////
		// Construct balloon display 
		//////////////////////////////

		Transform spballoon = MakeSpeechBalloon();
		UpdateSpeechBalloonPosition(spballoon);

		bool isShow = false;
		// The callback sets isShow, and the loop keeps the balloon positioned during the fade. If
		// FadeInOut exits early, it calls the callback at once, so the loop is skipped.
		FadeIn(spballoon, fadeInOutDuration, () => isShow = true);
		while (!isShow)
		{
			UpdateSpeechBalloonPosition(spballoon);
			yield return null;
		}

		// Set display time
		if (dispDuration == 0.0f)
		{
			// Zero means the 1.5-second default; every other value is used unchanged.
			dispDuration = 1.5f;
		}

		bool interval = true;
		HOTweenUtils.Kill( ref _intervalSeq );
		_intervalSeq = new Sequence( new SequenceParms().OnComplete( delegate(){
			interval = false;
		}));
		_intervalSeq.AppendInterval( dispDuration );
		_intervalSeq.Play();
		// seq records which sequence belongs to this call. If _intervalSeq later points elsewhere,
		// another call has taken over.
		Sequence seq = _intervalSeq;

		while (interval && _intervalSeq == seq)
		{
			UpdateSpeechBalloonPosition(spballoon);
			yield return null;
		}

		// 吹き出し隠す
		if (_intervalSeq == seq)
		{
			// The balloon is hidden only if this call still owns the sequence. onComplete below
			// runs in either case.
			Hide();
		}

		// 表示後処理
		if (onComplete != null)
		{
			onComplete();
		}
	}

	/// <summary>
	/// Make the speech balloon
	/// </summary>
	protected Transform MakeSpeechBalloon()
	{
		// Picks the one- or two-line layout, activates it, and moves the label under its
		// LabelOffset at z -1. It points UIStretchEx at the label so the balloon stretches to fit
		// the text. If the resulting bounds reach the top of the rect, it repeats the same steps
		// with the downward layout. It returns the root of the layout that stays active.
		Transform parent = null;

		// 行数判断
		bool isMultiLine = IsMultiLineType( label.Label );
		if (isMultiLine)
		{
			parent = twoLine.transform;
		}
		else
		{
			parent = oneLine.transform;
		}
		NGUIUtils.SetActiveDownwards(parent, true);
		
		// 位置補正
		Transform offset = parent.Find("Balloon/LabelOffset");
		label.transform.parent = offset;
		label.transform.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
		UIStretchEx stretch = parent.GetComponentInChildren<UIStretchEx>();
		stretch.widget = label.Label;
		stretch.ForceUpdate();
		
		// 下吹き出し判断
		Bounds wholeBounds = NGUIMath.CalculateAbsoluteWidgetBounds(parent);
		if (IsBottomType(wholeBounds))
		{
			label.transform.parent = this.transform;
			NGUIUtils.SetActiveDownwards( parent, false );

			if (isMultiLine)
			{
				parent = twoLineBottom.transform;
			}
			else
			{
				parent = oneLineBottom.transform;
			}
			NGUIUtils.SetActiveDownwards(parent, true);
			
			// 位置補正
			offset = parent.Find("Balloon/LabelOffset");
			label.transform.parent = offset;
			label.transform.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
			stretch = parent.GetComponentInChildren<UIStretchEx>();
			stretch.widget = label.Label;
			stretch.ForceUpdate();
		}

		return parent;
	}

	/// <summary>
	/// 複数行かどうかを調べる
	/// </summary>
	// 行数判断
	protected bool IsMultiLineType(UISysFontLabel label)
	{
		// The cut-off is a text height of 67 pixels: 68 picks the two-line layout, while 67 stays
		// on one line.
		return (label.TextHeightPixels > 67);
	}

	/// <summary>
	/// Determines whether the speech balloon should be displayed reversed or not
	/// </summary>
	// スクリーン外に収まっているかの判定
	protected bool IsBottomType(Bounds bounds)
	{
		// This is true when the top edge of the bounds, in screen pixels, is at or above the top
		// of the rect.
		return(Camera.main.camera.WorldToScreenPoint(bounds.max).y >= _screenRect.yMax);
	}

	/// <summary>
	/// Fade in.
	/// </summary>
	protected void FadeIn(Transform target, float duration, System.Action onComplete)
	{
		FadeInOut(target, duration, true, onComplete);
	}

	/// <summary>
	/// Fade out.
	/// </summary>
	protected void FadeOut(Transform target, float duration, System.Action onComplete)
	{
		FadeInOut(target, duration, false, onComplete);
	}

	/// <summary>
	/// Fade in out, with callback on complete
	/// </summary>
	protected void FadeInOut(Transform target, float duration, bool fadeIn, System.Action onComplete)
	{
		if (transform == null)
		{
			if (onComplete != null)
			{
				onComplete();
			}

			return;
		}

		// When the target has no widgets, onComplete runs immediately and synchronously.
		UIWidget[] widgets = target.GetComponentsInChildren<UIWidget>();
		if (widgets == null || widgets.Length == 0)
		{
			if (onComplete != null)
			{
				onComplete();
			}

			return;
		}

		float startAlpha;
		float endAlpha;
		if (fadeIn)
		{
			startAlpha = 0.0f;
			endAlpha = 1.0f;
		}
		else
		{
			startAlpha = 1.0f;
			endAlpha = 0.0f;
		}

		// Every widget is set to the start alpha first, so all of them fade from the same value.
		foreach (var widget in widgets)
		{
			widget.alpha = startAlpha;
		}

		TweenAlpha fade = null;
		foreach (var widget in widgets)
		{
			// All tweens share one duration, and only the last one created gets the onFinished
			// hook. As a result, onComplete fires once, when that tween finishes.
			fade = TweenAlpha.Begin(widget.gameObject, duration, endAlpha);
		}

		if (fade != null)
		{
			fade.onFinished = (val) =>
			{
				if (onComplete != null)
				{
					onComplete();
				}
			};
		}
	}

	protected void UpdateSpeechBalloonPosition(Transform spballoon)
	{
		// 再算出する場合は毎回行う
		Vector3 pos = Camera.main.camera.WorldToScreenPoint(spballoon.transform.parent.position);
		Vector3 localpos = Vector3.zero;
		if(pos.x > _screenRect.xMax)
		{
			localpos.x = -(Mathf.Abs(pos.x - _screenRect.xMax)+20);
		}
		else if(pos.x < _screenRect.xMin)
		{
			localpos.x = Mathf.Abs(pos.x - _screenRect.xMin)+20;
		}

		spballoon.transform.localPosition = localpos;
		
		// バルーンがスクリーンに収まる位置を算出
		Transform balloon = spballoon.Find("Balloon");
		Transform background = spballoon.Find("Balloon/Background");
		// The first guess is x = -(background width)/2 + xoffset. The balloon is placed there and
		// measured, and the guess is then shifted by however far the bounds overflow either side
		// of the rect.
		float x = -background.localScale.x / 2;
		float y = yOffset;
		x += this.xoffset;
		
		// 一回移動させておいてから判定する
		balloon.localPosition = new Vector3(x, y, 0.0f);

		Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds(spballoon);
		
		// スクリーン座標
		Vector3 ballonMax = Camera.main.camera.WorldToScreenPoint(bounds.max);
		Vector3 balloonMin = Camera.main.camera.WorldToScreenPoint(bounds.min);
		
		if (ballonMax.x > _screenRect.xMax)
		{
			x -= ballonMax.x - _screenRect.xMax;
		}
		
		if (balloonMin.x < _screenRect.xMin)
		{
			x += _screenRect.xMin - balloonMin.x;
		}
		
		// 補正
		if (x > -10.0f)
		{
			x = -10.0f;
		}
		else if (x < -(background.localScale.x - 10.0f))
		{
			x = -(background.localScale.x - 10.0f);
		}

		balloon.localPosition = new Vector3(x, y, 0);
	}

	void OnDestroy()
	{
		// The interval sequence is killed together with this object, so it does not outlive the
		// balloon.
		HOTweenUtils.Kill( ref _intervalSeq );
	}

}
