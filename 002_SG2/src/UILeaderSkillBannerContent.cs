/*
 * Plays a timed banner for a character's skill: it tints the description label by weapon type,
 * builds a cut-in from a prefab and, once the cut-in reports it is ready, sets the texts and runs
 * one tween sequence that slides the cut-in in from the right and both labels in from the left,
 * then back out. When that sequence ends the cut-in is unloaded, the banner hidden and, after a
 * short pause, the completion callback stored by ShowUI is called. Only one sequence is kept in
 * _seq; starting another kills the one before.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using SG2;

/// <summary>
/// 從右邊飛入，到正中間，停留一段時間後，從左邊飛出
/// </summary>
public class UILeaderSkillBannerContent : MonoBehaviour
{
	#region Fields
	
	// controlled object
	public GameObject cutinCharacterSkillBannerPrefab;
	public LocalizedUISysFontLabelHelper labelTitle;
	public LocalizedUISysFontLabelHelper labelDesc;
	
	// data
	protected Sequence _seq;
	protected TweenDelegate.TweenCallback _complete;
	protected CutinCharacterSkillBanner _cutin;

	#endregion
	
	#region MonoBehavior
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		// 全白是單位1
		float s = UIRootHelper.Instance.GetPixelSizeAdjustmentScale(Screen.height);
		var spriteBg = transform.Find("SpriteBg");
		var scale = spriteBg.localScale;
		// The background's x scale becomes the screen width in UI units; a 1280-pixel screen with
		// an adjustment scale of 0.5 gives 640.
		scale.x = Screen.width * s;
		spriteBg.localScale = scale;
	}
	
	/// <summary>
	/// On destroy.
	/// </summary>
	protected void OnDestroy()
	{
		HOTweenUtils.Kill( ref _seq );
	}
	
	#endregion
	
	#region Public Method
	
	/// <summary>
	/// Leader skill show UI
	/// </summary>
	/// <param name="character"></param>
	/// <param name="skillName"></param>
	/// <param name="description"></param>
	/// <param name="complete"></param>
	public void ShowUI(UserCharacterProxy character, string skillName, string description, TweenDelegate.TweenCallback complete)
	{
		_complete = complete;
		// Weapon types 1 to 4 each pick a colour; any other value leaves the description label
		// with whatever colour it already had.
		if (character.weaponType == 1u)
		{
			SetLabelColor(255f, 118f, 10f);
		}
		else if (character.weaponType == 2u)
		{
			SetLabelColor(168f, 26f, 255f);
		}
		else if (character.weaponType == 3u)
		{
			SetLabelColor(47f, 179f, 255f);
		}
		else if (character.weaponType == 4u)
		{
			SetLabelColor(0f, 163f, 6f);
		}
		
		var go = NGUIUtils.Instantiate(cutinCharacterSkillBannerPrefab, gameObject.transform);
		_cutin = go.GetComponent<CutinCharacterSkillBanner>();
		// Sounds, texts, cut-in layout and animation all wait until Create invokes this delegate.
		_cutin.Create(gameObject, character, delegate {
			SoundManager.Instance.PlaySE("554", 1, 1, 0);
			SoundManager.Instance.PlaySE("571", 1, 1, 0);
			
			labelTitle.SetTranslated(skillName);
			labelDesc.SetTranslated(description);
			var goCutin = SetupCutin(go);
			PlayAnimation(goCutin);
		});
	}
	
	#endregion
	
	#region Privage
	
	/// <summary>
	/// PIC-7640 字的顏色不同
	/// </summary>
	/// <param name="r"></param>
	/// <param name="g"></param>
	/// <param name="b"></param>
	protected void SetLabelColor(float r, float g, float b)
	{
		// Channels arrive as 0 to 255 and Color expects 0 to 1, so 255, 118, 10 becomes about 1,
		// 0.463, 0.039.
		r /= 255f;
		g /= 255f;
		b /= 255f;
		labelDesc.Label.color = new Color(r, g, b);
	}
	
	/// <summary>
	/// Setups the cutin.
	/// </summary>
	/// <returns>The cutin.</returns>
	/// <param name="go">The go.</param>
	protected GameObject SetupCutin(GameObject go)
	{
		var pos = Vector3.zero;
		pos.z = -1;
		_cutin.transform.localPosition = pos;
		
		var ribbon = go.transform.Find("base/ribbon");
		// The ribbon subtree is switched off and the anchor on base disabled before base is scaled
		// to 65 percent and returned as the object PlayAnimation moves.
		NGUIUtils.SetActiveDownwards(ribbon.gameObject, false);
		var container = go.transform.Find("base");
		var anchor = container.GetComponent<UIAnchorEx>();
		anchor.enabled = false;
		container.localScale *= 0.65f;
		return container.gameObject;
	}
	
	/// <summary>
	/// Plaies the animation.
	/// </summary>
	protected void PlayAnimation(GameObject goCutin)
	{
		var scale = UIRootHelper.Instance.GetPixelSizeAdjustmentScale(Screen.height);
		var goIn = 0.12f;
		var stayTime = 0.1f;
		var easeInType = EaseType.EaseOutCubic;
		var easeOutType = EaseType.EaseInCubic;
		var inTotalTime = 1.0f;
		
		// With a 1280-pixel width and scale 1 the cut-in starts at x=940, overshoots to 655 by
		// 0.12 s, settles at 640 by 1.0 s and leaves to 940 by 1.1 s; the labels go 70, 365, 370
		// and back to 70 on the same times.
		var inPos = Screen.width / 2f * scale;
		var outPos = inPos + 300f;
	
		goCutin.transform.localPosition = new Vector3(outPos, -60, goCutin.transform.localPosition.z);

		var charInPos = (Screen.width / 2f - 270f) * scale;
		var charOutPos = charInPos - 300f;
		labelTitle.Label.transform.localPosition = new Vector3(charOutPos, labelTitle.Label.transform.localPosition.y, labelTitle.Label.transform.localPosition.z);
		labelDesc.Label.transform.localPosition = new Vector3(charOutPos, labelDesc.Label.transform.localPosition.y, labelDesc.Label.transform.localPosition.z);

		NGUIUtils.SetActiveDownwards(gameObject, true);
		
		Sequence s = new Sequence (
			new SequenceParms().OnComplete(delegate(TweenEvent evt) {
				EndUI();
			})
		);
		
		TweenParms p = new TweenParms(); // cutin
		p = new TweenParms();
		p.Ease(easeInType);
		// PlugVector3X tweens only the x of localPosition, so the y and z set above stay fixed.
		p.Prop("localPosition", new Holoville.HOTween.Plugins.PlugVector3X(inPos + 15f));

		s.Insert(0f, Holoville.HOTween.HOTween.To(goCutin.transform, goIn, p));
		p = new TweenParms();
		p.Ease(EaseType.Linear);
		p.Prop("localPosition", new Holoville.HOTween.Plugins.PlugVector3X(inPos));

		s.Insert(goIn, Holoville.HOTween.HOTween.To(goCutin.transform, inTotalTime - goIn, p));
		p = new TweenParms();
		p.Ease(easeOutType);
		p.Prop("localPosition", new Holoville.HOTween.Plugins.PlugVector3X(outPos));

		s.Insert(inTotalTime, Holoville.HOTween.HOTween.To(goCutin.transform, stayTime, p));
		p = new TweenParms();
		p.Ease(easeInType);
		p.Prop("localPosition", new Holoville.HOTween.Plugins.PlugVector3X(charInPos - 5));
		// Both labels share one parameter set, so they move in step.
		s.Insert(0f, Holoville.HOTween.HOTween.To(labelTitle.Label.transform, goIn, p));
		s.Insert(0f, Holoville.HOTween.HOTween.To(labelDesc.Label.transform, goIn, p));

		p = new TweenParms();
		p.Ease(EaseType.Linear);
		p.Prop("localPosition", new Holoville.HOTween.Plugins.PlugVector3X(charInPos));
		s.Insert(goIn, Holoville.HOTween.HOTween.To(labelTitle.Label.transform, inTotalTime - goIn, p));
		s.Insert(goIn, Holoville.HOTween.HOTween.To(labelDesc.Label.transform, inTotalTime - goIn, p));

		p = new TweenParms();
		p.Ease(easeOutType);
		p.Prop("localPosition", new Holoville.HOTween.Plugins.PlugVector3X(charOutPos));
		s.Insert(inTotalTime, Holoville.HOTween.HOTween.To(labelTitle.Label.transform, stayTime, p));
		s.Insert(inTotalTime, Holoville.HOTween.HOTween.To(labelDesc.Label.transform, stayTime, p));
		
		HOTweenUtils.Kill(ref _seq);
		_seq = s;
		_seq.Play();
	}
	
	/// <summary>
	/// End UI
	/// </summary>
	protected void EndUI()
	{
		_cutin.Unload();
		NGUIUtils.SetActiveDownwards(gameObject, false);
		
		Sequence s = new Sequence (
			new SequenceParms().OnComplete(delegate(TweenEvent evt) {
				// UILeaderSkillBanner passes its EndUI here, which clears its busy flag and starts
				// the next queued banner.
				_complete();
			})
		);
		s.AppendInterval(0.08f);
		HOTweenUtils.Kill(ref _seq);
		_seq = s;
		_seq.Play();
	}
	
	#endregion
}
