/// <summary>
/// Shows a fortify success banner. SetFortifySuccessType picks the wording prefix and label font
/// from the success type and writes the bonus rate into the label. Open fades the info panel in
/// while an emphasis sprite scales and fades out, and a slower scale tween on the main sprite
/// closes the banner when it ends. Close hides the emphasis, fades the panel out over 0.66 s, then
/// calls Disappear. Each sequence is killed before it is rebuilt and on destroy, so old tweens stop
/// driving the same objects.
/// </summary>
public class CharacterFortifyBonusBanner : CharacterDetailBanner
{
	protected UISprite _sprite;
	protected UISprite _enphasizeSprite;
	protected SG2.FortifySuccessType _successType;
	protected float _bonusRate = 1.0f;
	protected Holoville.HOTween.Sequence _alphaSeq;
	protected Holoville.HOTween.Sequence _scaleSeq;
	protected LocalizedUILabelHelper _rateLabel;
	public UIFont silverFont;
	public UIFont goldFont;

	protected override bool OnConstruct()
	{
		_sprite = _transform.Find("Sprite").GetComponent<UISprite>();
		_enphasizeSprite = _transform.Find("enphasizeSprite").GetComponent<UISprite>();
		_rateLabel = _transform.Find("Rate").GetComponent<LocalizedUILabelHelper>();
		return true;
	}

	public void SetFortifySuccessType(SG2.FortifySuccessType successType)
	{
		Construct();
		_successType = successType;
		// Amplification is a percentage: 150 gives 1.5, shown in the label as "1.5".
		_bonusRate = (float)_successType.amplification / 100.0f;
		LocalizedStateUISpriteHelper localized1 = _sprite.transform.GetComponent<LocalizedStateUISpriteHelper>();
		LocalizedStateUISpriteHelper localized2 = _enphasizeSprite.transform.GetComponent<LocalizedStateUISpriteHelper>();
		// Types other than 2 and 3 leave the prefix and font as they were.
		switch (_successType.type) {
		case 2:
			localized2.prefix = localized1.prefix = "word_Great";
			_rateLabel.Label.font = silverFont;
			break;
		case 3:
			localized2.prefix = localized1.prefix = "word_Triumph";
			_rateLabel.Label.font = goldFont;
			break;
		}
		// The parameter array is created once and reused on later calls.
		if (_rateLabel.I18nParameters == null) {
			_rateLabel.I18nParameters = new string[1];
		}
		_rateLabel.I18nParameters[0] = _bonusRate.ToString();
		_rateLabel.UpdateTranslation();
		localized1.UpdateSpriteName();
		localized2.UpdateSpriteName();
	}

	protected override bool Open()
	{
		if (!base.Open()) {
			return false;
		}
		Construct();
		
		HOTweenUtils.Kill(ref _alphaSeq);
		_alphaSeq = new Holoville.HOTween.Sequence(new Holoville.HOTween.SequenceParms());
		// Timeline: the panel fades in from 0 to 0.34 s, and then the emphasis sprite fades out
		// from 0.34 to 0.68 s.
		_alphaSeq.Insert(0f, Fade(InfoPanel, 1f, 0.34f));
		_alphaSeq.Insert(0.34f, Fade(_enphasizeSprite, 0f, 0.34f));

		HOTweenUtils.Kill(ref _scaleSeq);
		// This sequence runs as long as its longest tween, the 2.5 s sprite scale from SetAnim,
		// and then closes the banner.
		_scaleSeq = new Holoville.HOTween.Sequence(new Holoville.HOTween.SequenceParms()
		                                           .OnComplete(() => {
			Close();
		}));

		SetEnphasizeAnim(_scaleSeq);
		SetAnim(_scaleSeq);
		// Alpha is zeroed before playing so the fade-in starts from invisible.
		InfoPanel.alpha = 0.0f;
		_alphaSeq.Play();
		_scaleSeq.Play();
		return true;
	}
	
	public override bool Close()
	{
		if (!base.Close()) {
			return false;
		}
		HOTweenUtils.Kill(ref _alphaSeq);
		// The emphasis sprite is hidden at once, and the old alpha sequence is killed first so its
		// fade cannot overlap the fade-out.
		_enphasizeSprite.alpha = 0.0f;
		_alphaSeq = new Holoville.HOTween.Sequence(new Holoville.HOTween.SequenceParms()
		                                           .OnComplete(() => {
			Disappear();
		}));
		_alphaSeq.Insert(0f, Fade(InfoPanel, 0f, 0.66f));
		_alphaSeq.Play();
		return true;
	}
	
	protected void SetAnim(Holoville.HOTween.Sequence seq)
	{
		_sprite.MakePixelPerfect();
		_rateLabel.Label.MakePixelPerfect();
		UnityEngine.Vector3 orgScale = _sprite.transform.localScale;
		Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms();
		// Grows the sprite by 10% of its pixel-perfect size over 2.5 s.
		parms.Prop("localScale", orgScale * 1.1f);
		seq.Insert(0f, Holoville.HOTween.HOTween.To(_sprite.transform, 2.5f, parms));
	}
	
	protected void SetEnphasizeAnim(Holoville.HOTween.Sequence seq)
	{
		_enphasizeSprite.MakePixelPerfect();
		UnityEngine.Vector3 orgScale = _enphasizeSprite.transform.localScale;
		Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms();
		
		// Step one targets 1.1 times the pixel-perfect scale within 0.34 s; step two targets 4
		// times that scale in the next 0.34 s.
		parms.Prop("localScale", orgScale * 1.1f);
		Holoville.HOTween.Tweener tween = Holoville.HOTween.HOTween.To(_enphasizeSprite.transform, 0.34f, parms);
		seq.Insert(0f, tween);
		
		parms = new Holoville.HOTween.TweenParms();
		parms.Prop("localScale", orgScale * 4.0f);
		tween = Holoville.HOTween.HOTween.To(_enphasizeSprite.transform, 0.34f, parms);
		seq.Insert(0.34f, tween);
		// The sprite is set to 4x after both tweens are built, so their targets still come from
		// orgScale.
		_enphasizeSprite.transform.localScale = orgScale * 4.0f;
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		HOTweenUtils.Kill(ref _alphaSeq);
		HOTweenUtils.Kill(ref _scaleSeq);
	}
}
