/*
 * A character card in a box grid. The front holds a character thumbnail and the back holds a
 * sprite picked by rarity. Flip tweens the card's Y rotation, and Update enables front or back
 * panels each frame according to the current angle. Fade tweens the alpha of every front and back
 * panel and runs its callback through a wrapper built from the panel count. EnableUserIndex can
 * add a player index badge, which fades along with the card but does not count toward completion.
 */
using SG2;
using UnityEngine;

public class GrantCharacterBoxCell : BoxCharacterThumbContainer
{
	public GameObject thumbPrefab;

	public Transform frontBackContainer;

	public Transform frontContainer;

	protected GameObject _goFrontContainer;

	public Transform backContainer;

	protected GameObject _goBackContainer;

	protected bool _enableUpdateVisibility;

	protected UIPanel userIndexContainer;

	protected UIPanel[] _frontPanels;

	protected UIPanel[] _backPanels;

	protected Holoville.HOTween.Tweener _tween;

	public float flipDuration = 0.3f;

	public UserCharacterProxy Proxy
	{
		get
		{
			return this._thumb.Proxy;
		}
	}

	/// <summary>
	/// The panel lists are cached on first use, so panels added afterwards are not included in
	/// fades or visibility changes.
	/// </summary>
	protected UIPanel[] FrontPanels
	{
		get
		{
			if (this._frontPanels == null)
			{
				this._frontPanels = this.frontContainer.GetComponentsInChildren<UIPanel>();
			}
			return this._frontPanels;
		}
	}

	protected UIPanel[] BackPanels
	{
		get
		{
			if (this._backPanels == null)
			{
				this._backPanels = this.backContainer.GetComponentsInChildren<UIPanel>();
			}
			return this._backPanels;
		}
	}

	protected override bool OnConstruct()
	{
		base.OnConstruct();
		this._goFrontContainer = this.frontContainer.gameObject;
		this._goBackContainer = this.backContainer.gameObject;
		this._enableUpdateVisibility = true;
		this.userIndexContainer = null;
		return true;
	}

	/// <summary>
	/// Stops the visibility updates and kills any running flip tween when the cell is destroyed.
	/// </summary>
	protected void OnDestroy()
	{
		this._enableUpdateVisibility = false;
		HOTweenUtils.Kill(ref this._tween);
	}

	public void Load(UserCharacterProxy proxy)
	{
		base.Construct();
		GameObject gameObject = NGUIUtils.Instantiate(this.thumbPrefab, this.frontContainer, null);
		CharacterThumb component = gameObject.GetComponent<CharacterThumb>();
		component.gameObject.name = "Character";
		component.LoadCharacter(proxy, null, true, CharacterThumb.ParameterType.Level, false);
	}

	public override void Setup(UIWidget container, float leftMargin, float rightMargin)
	{
		base.Setup(container, leftMargin, rightMargin);
		UISprite componentInChildren = this.backContainer.GetComponentInChildren<UISprite>();
		// For example, rarityLevel 4 selects the sprite "rarity4". The visibility update runs
		// right away so the correct side shows before the first Update.
		componentInChildren.spriteName = "rarity" + this._thumb.Proxy.rarityLevel;
		this.UpdateVisibility();
	}

	/// <summary>
	/// The rotation is tweened linearly toward 360° on Y over flipDuration. As the angle passes
	/// through 90–270°, Update switches to the back panels and then returns to the front.
	/// </summary>
	public void Flip(Holoville.HOTween.Core.TweenDelegate.TweenCallback complete)
	{
		Holoville.HOTween.TweenParms tweenParms = new Holoville.HOTween.TweenParms();
		tweenParms.Prop("localEulerAngles", new Holoville.HOTween.Plugins.PlugVector3Y(360f), false);
		tweenParms.Ease(Holoville.HOTween.EaseType.Linear);
		tweenParms.OnComplete(delegate()
		{
			complete();
		});
		// Any earlier flip tween is killed first, so two tweens never drive the same rotation.
		HOTweenUtils.Kill(ref this._tween);
		this._tween = Holoville.HOTween.HOTween.To(this.frontBackContainer, this.flipDuration, tweenParms);
	}

	public void Fade(float alpha, float duration, Holoville.HOTween.Core.TweenDelegate.TweenCallback complete)
	{
		UIPanel[] frontPanels = this.FrontPanels;
		UIPanel[] backPanels = this.BackPanels;
		// With no panels, the callback runs at once, since no tween would ever call it.
		int num = frontPanels.Length + backPanels.Length;
		if (num <= 0)
		{
			complete();
			return;
		}
		// complete is wrapped by CallbackUtils.CompleteCountDelegate with the panel count. The
		// shared onFinished calls the wrapper once per panel tween.
		complete = CallbackUtils.CompleteCountDelegate(complete, num);
		// onFinished clears itself on the tweener before reporting. A tweener that finishes again,
		// or is forced by FinishAlphaTweener, therefore reports only once.
		UITweener.OnFinished onFinished = delegate(UITweener tweener)
		{
			if (tweener != null && tweener.onFinished != null)
			{
				tweener.onFinished = null;
				complete();
			}
		};
		foreach (UIPanel uIPanel in frontPanels)
		{
			GameObject gameObject = uIPanel.gameObject;
			// Any earlier alpha tween is finished first, so its pending callback still fires
			// before the new tween replaces it.
			this.FinishAlphaTweener(gameObject);
			TweenAlpha tweenAlpha = TweenAlpha.Begin(gameObject, duration, alpha);
			tweenAlpha.onFinished = onFinished;
		}
		foreach (UIPanel uIPanel2 in backPanels)
		{
			GameObject gameObject2 = uIPanel2.gameObject;
			this.FinishAlphaTweener(gameObject2);
			TweenAlpha tweenAlpha2 = TweenAlpha.Begin(gameObject2, duration, alpha);
			tweenAlpha2.onFinished = onFinished;
		}
		// The user index badge fades with the card but gets no onFinished, so it is not part of
		// the completion count.
		if (this.userIndexContainer != null)
		{
			GameObject gameObject3 = this.userIndexContainer.gameObject;
			this.FinishAlphaTweener(gameObject3);
			TweenAlpha.Begin(gameObject3, duration, alpha);
		}
	}

	/// <summary>
	/// Invokes a still-pending onFinished by hand before disabling the tween, so callers waiting on
	/// an interrupted fade are still notified.
	/// </summary>
	protected void FinishAlphaTweener(GameObject go)
	{
		TweenAlpha component = go.GetComponent<TweenAlpha>();
		if (component != null)
		{
			if (component.onFinished != null)
			{
				component.onFinished(component);
			}
			component.enabled = false;
		}
	}

	protected void UpdateVisibility()
	{
		float y = this.frontBackContainer.localEulerAngles.y;
		// The front faces the camera when Y is below 90° or above 270°. For example, 45° shows the
		// front and 180° shows the back. The back panels always take the opposite state.
		bool flag = y < 90f || y > 270f;
		UIPanel[] frontPanels = this.FrontPanels;
		for (int i = 0; i < frontPanels.Length; i++)
		{
			UIPanel uIPanel = frontPanels[i];
			if (uIPanel != null && uIPanel.enabled != flag)
			{
				uIPanel.enabled = flag;
			}
		}
		UIPanel[] backPanels = this.BackPanels;
		for (int j = 0; j < backPanels.Length; j++)
		{
			UIPanel uIPanel2 = backPanels[j];
			if (uIPanel2 != null && uIPanel2.enabled == flag)
			{
				uIPanel2.enabled = !flag;
			}
		}
	}

	/// <summary>
	/// Runs every frame until OnDestroy turns _enableUpdateVisibility off.
	/// </summary>
	public void Update()
	{
		if (this._enableUpdateVisibility)
		{
			this.UpdateVisibility();
		}
	}

	public void EnableUserIndex(string userIndex)
	{
		Transform transform = base.gameObject.transform.Find("UserIndexContainer");
		Transform transform2 = base.gameObject.transform.Find("UserIndexContainer/UserIndex");
		if (transform != null)
		{
			this.userIndexContainer = transform.GetComponent<UIPanel>();
		}
		if (transform2 != null)
		{
			transform2.gameObject.SetActive(true);
			UISprite component = transform2.GetComponent<UISprite>();
			if (component != null)
			{
				// The badge sprite name comes from MatchingManager for the given index. The
				// container panel is stored so Fade includes it.
				component.spriteName = string.Format(MatchingManager.GetPlayerIndexSmallSpriteName(userIndex), new object[0]);
			}
			else
			{
				Dbg.Error("[GrantCharacterBoxCell] EnableUserIndex : UISprite(GrantCharacterBoxCell/Container/CharacterIndex) is null", null);
			}
		}
		else
		{
			Dbg.Error("[GrantCharacterBoxCell] EnableUserIndex : Transform(GrantCharacterBoxCell/Container/CharacterIndex) is null", null);
		}
	}
}
