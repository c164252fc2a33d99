/*
 * Animates quest progress: it lays out one icon per battle along the bar, with a boss icon at the
 * far end, and moves a human marker and the bar fill one step forward. The step runs from current
 * to current + 1. Once the marker arrives, HideAndDestroy plays the anchor animator backward and
 * destroys the banner. current and total are set by whoever instantiates it, before Start runs.
 */
using System.Collections;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class QuestProgressBanner : MonoConstructable
{
	public int current = 0;
	public int total = 3;
	public float progressDuration = 1.5f;
	public float delayBeforeDestroy = 0.5f;
	
	// Local and Cache Variables
	protected UIStretchEx _bg;
	protected UISprite _human;
	protected UIFilledSprite _fg;
	protected I18n.LocalizableBase _text;
	
	protected override bool OnConstruct ()
	{
		_bg = _transform.Find ("bg").GetComponent<UIStretchEx>();
		_fg = _transform.Find ("fg").GetComponent<UIFilledSprite>();
		_human = _transform.Find ("human").GetComponent<UISprite>();
		_text = _transform.Find ("text").GetComponent<I18n.LocalizableBase>();
		return true;
	}
	
	protected void Start ()
	{
		// The stretch components are forced to update first so that fg's x scale gives the real
		// bar width used below.
		_bg.ForceUpdate ();
		_fg.GetComponent<UIStretchEx>().ForceUpdate ();
		
		float bw = _fg.transform.localScale.x;
		float bw2 = bw / 2;
		GameObject prefab;
		Transform its;
		Vector2 its_scale = Vector2.one;
		Transform boss_icon_transform = null;
		// current must be a valid battle index; with total 3 it is held to 0..2.
		current = Mathf.Clamp(current, 0, total - 1);
		
		_text.I18nParameters = new string[] { (current + 1).ToString(), total.ToString() };
		_text.UpdateTranslation();
		
		for (int i = 1; i <= total; ++i) {
			prefab = new GameObject("battle" + i);
			prefab.layer = gameObject.layer;
			its = prefab.transform;
			its.parent = _transform;
			// Icons run from the bar's right edge toward the left. With bw = 300 and total = 3,
			// icons sit at x = 50, -50 and -150, and the last one is the boss.
			its.localPosition = new Vector3(bw2 - bw * i / total, 0, 0);
			
			UISprite sprite = prefab.AddComponent<UISprite>();
			sprite.atlas = _human.atlas;
			sprite.depth = i;
			
			if (i < total) {
				sprite.spriteName = "battle_icon";
				if (i > 1) {
					its.localScale = its_scale;
				} else {
					// Only the first battle icon is sized from the atlas. Later battle icons copy
					// its scale.
					sprite.MakePixelPerfect();
					its_scale = its.localScale;
				}
			} else {
				boss_icon_transform = its;
				sprite.spriteName = "boss_icon";
				sprite.MakePixelPerfect();
			}
		}
		
		// The marker moves one slot. For current 0, bw 300 and total 3, it goes from x 150 to 50,
		// while the fill goes from 0 to 1/3.
		Vector3 human_from = new Vector3(bw2 - bw * ((float)current / total), 0, 0);
		Vector3 human_to = new Vector3(bw2 - bw * ((float)(current + 1) / total), 0, 0);
		MoveHuman(human_from, human_to);
		
        float fb_to = (float)(current + 1) / total;
        MoveBar(current / (float)total, fb_to);
		
		BeatIcon(boss_icon_transform);
	}
	
	protected void MoveHuman(Vector3 from, Vector3 to)
	{
		_human.transform.localPosition = from;
		
        TweenParms parms = new TweenParms().
            Prop("localPosition", to).
            Delay(0.5f).
            Ease(EaseType.EaseInOutSine).
			OnComplete(new TweenDelegate.TweenCallback(OnHumanMoved));
		
        HOTween.To(_human.transform, progressDuration, parms);
	}
	
	protected void MoveBar(float from, float to)
	{
		_fg.fillAmount = from;
		
        TweenParms parms = new TweenParms().
            Prop("fillAmount", to).
            Delay(0.5f).
            Ease(EaseType.EaseInOutSine);
		
        HOTween.To(_fg, progressDuration, parms);
	}
	
	protected void BeatIcon(Transform t)
	{
		// The boss icon pulses to 1.5 times its size and back, looping without end.
		Vector3 scale = t.localScale;
		scale.x *= 1.5f;
		scale.y *= 1.5f;
		
        TweenParms parms = new TweenParms().
            Prop("localScale", scale).
            Loops(-1, LoopType.Yoyo).
            Ease(EaseType.Linear);
		
		HOTween.To(t, 0.2f, parms);
	}
	
	protected void OnHumanMoved()
	{
		StartCoroutine(HideAndDestroy());
	}
	
	protected IEnumerator HideAndDestroy()
	{
		yield return new WaitForSeconds(delayBeforeDestroy);
		
        UIAnchorExAnimator panelAnim = GetComponent<UIAnchorExAnimator>();
        // The animator is played backward to take the panel off screen, and the wait is 1.5 times
        // its duration so the motion can finish before the object is destroyed.
        panelAnim.Play(false);
        panelAnim.delay = -1;
		
        yield return new WaitForSeconds(panelAnim.duration * 1.5f);
		
		GameObject.Destroy(gameObject);
	}
}
