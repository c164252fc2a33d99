/*
 * Runs the banner's emphasis animation when it opens and tears it down when it closes. Open builds
 * two sequences: one fades InfoPanel and the emphasis sprite, and the other scales both title
 * sprites. The scale sequence calls Close on completion, 2.5 seconds in. Close and OnDestroy kill
 * the sequences so none keep tweening after the banner closes.
 */
using UnityEngine;
using Holoville.HOTween;

public class LoginBonusBannerDirector : CharacterDetailBanner
{
	protected UISprite		_sprite;
	protected UISprite		_enphasizeSprite;
	protected SG2.FortifySuccessType	_successType;
	protected Sequence		_alphaSeq;
	protected Sequence		_scaleSeq;

	protected override bool OnConstruct ()
	{
		_sprite	= _transform.Find("SpriteTitle").GetComponent<UISprite>();
		_enphasizeSprite	= _transform.Find("EnphasizeSpriteTitle").GetComponent<UISprite>();
		return true;
	}
	
	protected override bool Open()
	{
		// Returns false and builds nothing when base.Open refuses.
		if(base.Open() == false) {
			return false;
		}
		
		Construct();

		HOTweenUtils.Kill (ref _alphaSeq);
		this._alphaSeq	= new Sequence(new SequenceParms());
		this._alphaSeq.Insert(0, Fade(InfoPanel, 1.00f, 0.34f, null));
		this._alphaSeq.Insert(0.34f, Fade(this._enphasizeSprite, 0, 1.5f, null));

		HOTweenUtils.Kill (ref _scaleSeq);
		this._scaleSeq	= new Sequence(new SequenceParms().OnComplete(delegate() {
			this.Close();
		} ));
		SetEnphasizeAnim(this._scaleSeq);
		SetAnim(this._scaleSeq);

		// InfoPanel starts transparent before either sequence plays.
		InfoPanel.alpha	= 0;

		this._alphaSeq.Play();
		this._scaleSeq.Play();

		return true;
	}

	public override bool Close()
	{
		if(base.Close() == false) {
			return false;
		}

		HOTweenUtils.Kill (ref this._alphaSeq);
		// Hides the emphasis sprite, then runs OnDestroy, which also kills _scaleSeq.
		this._enphasizeSprite.alpha = 0;
		
		this.OnDestroy();
		return true;
	}

	protected void SetAnim( Sequence seq )
	{
		// ピクセルパーフェクト調整
		this._sprite.MakePixelPerfect();
		Vector3 scaleN = this._sprite.transform.localScale;
		seq.Insert( 0, HOTween.To(
			this._sprite.transform,
			2.5f,
			new TweenParms()
			.Prop( "localScale", scaleN * 1.1f )
			));
	}
	
	protected void SetEnphasizeAnim( Sequence seq )
	{
		// ピクセルパーフェクト調整
		this._enphasizeSprite.MakePixelPerfect();
		// The emphasis sprite grows to 1.1x over 0.8 seconds, then to 4x over the next 1.5
		// seconds. Its localScale is set to the 4x value right after both tweens are added.
		Vector3 scaleN = this._enphasizeSprite.transform.localScale;
		Tweener tweener	= HOTween.To(
			this._enphasizeSprite.transform,
			0.8f,
			new TweenParms()
			.Prop( "localScale", scaleN * 1.1f )
			);
		seq.Insert( 0, tweener);
		tweener	= HOTween.To(
			this._enphasizeSprite.transform,
			1.5f,
			new TweenParms()
			.Prop( "localScale", scaleN * 4 )
			);
		seq.Insert(0.8f, tweener);
		this._enphasizeSprite.transform.localScale	= scaleN * 4;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		HOTweenUtils.Kill (ref this._alphaSeq);
		HOTweenUtils.Kill (ref this._scaleSeq);
	}
}
