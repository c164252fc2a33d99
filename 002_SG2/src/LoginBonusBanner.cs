/*
 * Drives a login bonus banner's entrance. Show resets the titles, plays the flash particles and
 * hands off to LoginBonusBannerDirector. StartAnimation slides the title in from the right and
 * raises the ribbon behind it. Tweens live in fixed publicSeq slots; each is killed before reuse,
 * and OnDestroy kills them all and stops the glitter.
 */
using UnityEngine;
using Holoville.HOTween;

public class LoginBonusBanner : MonoConstructable 
{
	public UISprite _spriteTitle;
	public UISprite _enphasizeSpriteTitle;
	public UISprite _spriteRibbon;
	public ParticleSystem particleGlitter;
	public ParticleSystem particleFlash;
	/// <summary>
	/// Four slots; StartAnimation uses slots 0 and 3.
	/// </summary>
	public Sequence[] publicSeq = new Sequence[4];
	private LoginBonusBannerDirector _bannerDirector;

	protected void OnDestroy()
	{
		if(this.particleGlitter != null) {
			this.particleGlitter.Stop();
		}

		for(int i = 0;i<this.publicSeq.Length;i++){
			HOTweenUtils.Kill (ref this.publicSeq[i]);
		}

	}

	protected override bool OnConstruct ()
	{
		_bannerDirector	= gameObject.GetComponent<LoginBonusBannerDirector>();
		return true;
	}

	public void Show()
	{
		this.particleFlash.Play();
		this.transform.localScale = Vector3.one;
		this._spriteTitle.transform.localPosition =new Vector3(0f, 0f, 0);
		this._enphasizeSpriteTitle.transform.localPosition = this._spriteTitle.transform.localPosition;

		this._bannerDirector.Appear();

		SoundManager.Instance.PlaySE ("5", 1f, 1f, 0);
	}

	protected void StartAnimation()
	{
		this.particleGlitter.Play();
		this.transform.localScale = Vector3.one;

		float ratio	= UIRootHelper.Instance.GetPixelSizeAdjustmentScale(Screen.height);
		// The start x puts the title past the right edge: half the screen width (integer division)
		// plus half the title's scale, times the pixel adjustment ratio. Example: width 640,
		// scale.x 400 and ratio 1.5 give (320 + 200) * 1.5 = 780.
		float width				= (Screen.width / 2 + this._spriteTitle.transform.localScale.x / 2f) * ratio;
		Vector3 titleNextPos	= _spriteTitle.transform.localPosition;
		this._spriteTitle.transform.localPosition = new Vector3(width, titleNextPos.y,  0);

		// 後ろ帯
		this._spriteRibbon.alpha        = 0;
		Vector3 nextPos = _spriteRibbon.transform.localPosition;
		// The ribbon starts invisible and 60 units below its resting position, which nextPos keeps
		// as the tween target.
		_spriteRibbon.transform.localPosition = new Vector3(nextPos.x, nextPos.y-60, nextPos.z);

		HOTweenUtils.Kill (ref this.publicSeq[0]);
		this.publicSeq[0]  = new Sequence(new SequenceParms().OnComplete(delegate() {
			SoundManager.Instance.PlaySE ("5", 1f, 1f, 0);
		} ));
		this.publicSeq[0].Append(
			HOTween.To (
				this._spriteTitle.transform,
				0.3f,
				new TweenParms()
					.Ease (EaseType.EaseInExpo)
					.NewProp ( "localPosition", titleNextPos )
			)
		);
		this.publicSeq[0].Play();

		HOTweenUtils.Kill (ref this.publicSeq[3]);
		this.publicSeq[3]  = new Sequence();
		// Waits the same 0.3 seconds as the title slide, then shows the ribbon at once and lifts
		// it back over 0.3 seconds.
		this.publicSeq[3].AppendInterval( 0.3f );
		this.publicSeq[3].Append(
			HOTween.To (
				this._spriteRibbon,
				0f,
				new TweenParms()
					.Ease (EaseType.Linear)
					.NewProp ( "alpha", 1 )
			)
		);
		this.publicSeq[3].Append(
			HOTween.To (
				this._spriteRibbon.transform,
				0.3f,
				new TweenParms()
					.Ease (EaseType.EaseOutBack)
					.NewProp ( "localPosition", nextPos )
			)
		);
		this.publicSeq[3].Play();
	}
	
	private void OnEffectFinish(UITweener tweener)
	{
		TweenAlpha alpha = tweener as TweenAlpha;
		if (alpha == null) {
			return;
		}
		
		// Replays a TweenAlpha backwards with no delay; other tweener types are ignored.
		alpha.delay = 0f;
		alpha.Play (false);
	}
}
