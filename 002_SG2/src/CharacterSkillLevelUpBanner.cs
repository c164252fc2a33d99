/// <summary>
/// Skill level-up banner. Open fades the info panel in while the emphasis sprite, set to 4x its
/// pixel-perfect scale, is tweened toward that scale and faded out. After a 0.66 s hold, the alpha
/// sequence calls Close. EnphasizeAppear replays the emphasis with the panel already fully visible.
/// Close hides the emphasis, fades the panel out over 0.66 s and then calls Disappear. Sequences
/// are killed before they are rebuilt and on destroy.
/// </summary>
public class CharacterSkillLevelUpBanner : CharacterDetailBanner
{
	protected UISprite _sprite;
	protected UISprite _enphasizeSprite;
	protected Holoville.HOTween.Sequence _alphaSeq;
	protected Holoville.HOTween.Sequence _scaleSeq;
	
	protected override bool OnConstruct()
	{
		_sprite = _transform.Find("Sprite").GetComponent<UISprite>();
		_enphasizeSprite = _transform.Find("enphasizeSprite").GetComponent<UISprite>();
		return true;
	}

	public void EnphasizeAppear()
	{
		// The sequences Open builds are killed and rebuilt below; here the panel is shown at full
		// alpha instead of fading in.
		Open();
		isClosing = false;
		InfoPanel.alpha = 1.0f;
		_enphasizeSprite.alpha = 1.0f;

		HOTweenUtils.Kill(ref _alphaSeq);
		_alphaSeq = new Holoville.HOTween.Sequence(new Holoville.HOTween.SequenceParms()
		                                           .OnComplete(() => {
			Close();
		}));
		_alphaSeq.Insert(0f, Fade(_enphasizeSprite, 0f, 0.34f));
		// Fade from 0 to 0.34 s plus a 0.66 s hold, so Close runs at about 1.0 s.
		_alphaSeq.AppendInterval(0.66f);
		HOTweenUtils.Kill(ref _scaleSeq);
		_scaleSeq = new Holoville.HOTween.Sequence();
		SetEnphasizeAnim(_scaleSeq);
		_alphaSeq.Play();
		_scaleSeq.Play();
	}
	
	protected override bool Open()
	{
		if (!base.Open()) {
			return false;
		}
		Construct();
		
		HOTweenUtils.Kill(ref _alphaSeq);
		_alphaSeq = new Holoville.HOTween.Sequence(new Holoville.HOTween.SequenceParms()
		                                           .OnComplete(() => {
			Close();
		}));
		_alphaSeq.Insert(0f, Fade(InfoPanel, 1f, 0.34f));
		_alphaSeq.Insert(0.34f, Fade(_enphasizeSprite, 0f, 0.34f));
		// The interval follows the 0.68 s fade-out, so Close runs at about 1.34 s.
		_alphaSeq.AppendInterval(0.66f);

		HOTweenUtils.Kill(ref _scaleSeq);
		// This sequence has no completion callback; closing is driven only by the alpha sequence.
		_scaleSeq = new Holoville.HOTween.Sequence();
		SetEnphasizeAnim(_scaleSeq);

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
		UnityEngine.Vector3 orgScale = _sprite.transform.localScale;
		Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms();
		parms.Prop("localScale", orgScale);
		seq.Insert(0f, Holoville.HOTween.HOTween.To(_sprite.transform, 2.5f, parms));
	}
	
	protected void SetEnphasizeAnim(Holoville.HOTween.Sequence seq)
	{
		_enphasizeSprite.MakePixelPerfect();
		UnityEngine.Vector3 orgScale = _enphasizeSprite.transform.localScale;
		Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms();
		
		// The target is the pixel-perfect scale, captured before the line below enlarges the
		// sprite fourfold.
		parms.Prop("localScale", orgScale);
		Holoville.HOTween.Tweener tween = Holoville.HOTween.HOTween.To(_enphasizeSprite.transform, 0.34f, parms);
		seq.Insert(0f, tween);
		_enphasizeSprite.transform.localScale = orgScale * 4.0f;
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		HOTweenUtils.Kill(ref _alphaSeq);
		HOTweenUtils.Kill(ref _scaleSeq);
	}
}
