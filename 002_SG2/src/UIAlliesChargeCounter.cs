/*
 * Displays a chain count using a Counter label and a Chain label under _parent, inside a panel
 * whose alpha this component fades. Show sets the number, pops the counter up to upScale and back,
 * and eases the parent a tenth of the way back toward its starting height. It then fades the panel
 * out starting 0.5 s after the motion ends. A count of 1 first moves the parent to a height
 * computed from the screen size. Any sequence still running is killed before the new one plays.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using Holoville.HOTween.Core;
using TweenDelegate = Holoville.HOTween.Core.TweenDelegate;

public class UIAlliesChargeCounter : MonoConstructable
{
	public GameObject _parent;
	protected UILabel	_counter;
	protected Transform _counterTrans;
	protected Vector3	_defaultScale;
	protected Vector3	_defaultPosition;
	protected LocalizedUILabelHelper _chain;
	protected UIPanelAlphaEx _panelAlpha;
	
	public float		upScale = 1.2f;
	protected Sequence _seq;
	
	protected override bool OnConstruct()
	{
		Transform trans = _parent.transform.Find("Counter");
		
		_counter = trans.GetComponent<UILabel>();
		_counterTrans = _counter.transform;
		// Scale and position are captured once, so every Show starts from, and eases back toward,
		// these values.
		_defaultScale = _counterTrans.localScale;
		_defaultPosition = _parent.transform.localPosition;

		trans = _parent.transform.Find("Chain");
		_chain = trans.GetComponent<LocalizedUILabelHelper>();
		
		trans = this.transform;
		_panelAlpha = trans.GetComponent<UIPanelAlphaEx>();
		
		// Labels and panel stay hidden until the first Show.
		SetEnabled(false);
		_panelAlpha.enabled = false;
		
		return true;
	}
	
	protected void OnDestroy()
	{
		HOTweenUtils.Kill(ref _seq);
	}

	protected void SetEnabled(bool e)
	{
		NGUIUtils.SetActiveSelf(_counter, e);
		NGUIUtils.SetActiveSelf(_chain, e);
		
		_counter.enabled = e;
		_chain.enabled = e;
		_chain.Label.enabled = e;
	}
	
	public void Show(int count, float duration, TweenDelegate.TweenCallback complete)
	{
		_counter.text = count.ToString();
		_chain.UpdateTranslation();
		
		var scale = _defaultScale;
		_counterTrans.localScale = scale;

		// BNE-3150用 : チェイン数に合わせて表示位置をリサイズする
		if(count == 1)
		{
			float localPixelSizeAdjustment = UIRootHelper.Instance.GetPixelSizeAdjustmentScale(Screen.height); // 1280*720以下だったら0.666だったりする
			float battleZoneHeight = Screen.height - 610; // 下部メニューの上辺から上の描画可能領域
			float offset = Screen.height/2 - transform.localPosition.y; // 画面センターから表示する高度までの距離
			float heightDiff = battleZoneHeight - offset; // 上部メニュー上辺から上の描画可能領域から表示する高度までの距離

			if(heightDiff < 0) heightDiff = 0; // 画面上から表示されているとフラグが立たなくなるので
			
			Vector3 v = _parent.transform.localPosition;
			// For example, at height 720 with a local y of 300: 110 - 60 = 50, so with an
			// adjustment of 1 the parent sits at y -50.
			v.y = -(heightDiff * localPixelSizeAdjustment);	// 表示高度*自分のローカルサイズを戻すスケール = 実際にオフセットしなければならない値
			_parent.transform.localPosition = v;
		}
		
		SequenceParms seqParms = new SequenceParms();
		Sequence seq = new Sequence(seqParms);
		
		TweenParms parms = new TweenParms();
		
		scale = _defaultScale;
		scale.x *= upScale;
		scale.y *= upScale;
		parms.NewProp("localScale", scale);
		parms.Ease(EaseType.Linear);
		// The counter grows to upScale over the first half of duration and returns to its default
		// scale over the second half.
		seq.Insert(0, HOTween.To(_counterTrans, duration*0.5f, parms));
		
		scale = _defaultScale;
		parms.NewProp("localScale", scale);
		parms.Ease(EaseType.Linear);
		seq.Insert(duration*0.5f, HOTween.To(_counterTrans, duration*0.5f, parms));
		
		var defTargetY = _parent.transform.localPosition.y;
		// Moves a tenth of the way from the current height toward the default: current -50 and
		// default 0 give -45, eased with EaseOutBack.
		var targetY = defTargetY + (_defaultPosition.y - defTargetY) / 10f; // MEMO : +位置を下方向に持ってくる
		ABSTweenPlugin plugin = new PlugVector3Y(targetY, EaseType.EaseOutBack, false);
		
		parms.NewProp("localPosition", plugin);
		if(complete != null)
			parms.OnComplete(complete);
		seq.Insert(0, HOTween.To(_parent.transform, duration, parms));
		
		parms.NewProp("alpha", 0f);
		parms.Ease(EaseType.Linear);
		// The fade starts 0.5 s after duration and lasts 0.5 s, so a duration of 1 leaves the
		// panel fully faded at 2 s.
		seq.Insert(duration + 0.5f, HOTween.To(_panelAlpha, 0.5f, parms));
		
		// Visibility and alpha are reset because an earlier Show may have faded the panel to 0.
		SetEnabled(true);
		_panelAlpha.alpha = 1.0f;
		_panelAlpha.enabled = true;
		
		// A Show during a running one replaces it.
		HOTweenUtils.Kill(ref _seq);
		
		_seq = seq;
		_seq.Play();
	}
}
