/// <summary>
/// Banner for a level up or limit break. SetLevelUpBanner or SetLimitBreakBanner chooses the text
/// key and whether the particle loops. Appear stretches the background vertically, fades the text
/// in and restarts the particle. EnphasizeAppear plays a burst in which emphasis copies of the
/// background and text blow up while fading out. When the particle controller reports its death,
/// the whole panel fades out and Disappear destroys the game object. Each tween field is killed
/// before it is replaced and again on destroy.
/// </summary>
public class CharacterLevelUpBanner : BaseBanner
{
	public UnityEngine.GameObject effectPrefab;
	protected ParticleController _particle;
	public UISprite _bg;
	protected Holoville.HOTween.Tweener _bgTween;
	public UISprite _enphasizeBg;
	protected Holoville.HOTween.Sequence _enphasizeBgSeq;
	public LocalizedUILabelHelper _text;
	protected Holoville.HOTween.Tweener _textTween;
	public LocalizedUILabelHelper _enphasizeText;
	protected Holoville.HOTween.Sequence _enphasizeTextSeq;
	/// <summary>
	/// Kept in a field so a value set before construction is still applied to the particle in
	/// OnConstruct.
	/// </summary>
	public bool _isPertycleloop;  

    /// <summary>
    /// Write-only; it passes the value straight to the particle once that exists.
    /// </summary>
    public bool IsPartycleLoop {
		set {
			_isPertycleloop = value;
			if (_particle != null) {
				_particle.IsLoop = _isPertycleloop;
			}
		}
	}

	protected override bool OnConstruct()
	{
		_bg = _transform.Find("bg").GetComponent<UISprite>();
		_enphasizeBg = _transform.Find("enphasizeBg").GetComponent<UISprite>();
		// Created once per construction; its death event drives the banner's removal.
		_particle = InstantiateParticle(effectPrefab, null);
		_particle.IsLoop = _isPertycleloop;
		_particle.OnDidDie += OnEffectDidDie;
		return true;
	}
	
	public void SetLevelUpBanner()
	{
		Construct();
		_enphasizeText.I18nKey = _text.I18nKey = "menu.character_info.levelup";
		// A level up loops the particle; a limit break plays it without looping.
		IsPartycleLoop = true;
	}
	
	public void SetLimitBreakBanner()
	{
		Construct();
		_enphasizeText.I18nKey = _text.I18nKey = "menu.character_info.limitbreak";
		IsPartycleLoop = false;
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		HOTweenUtils.Kill(ref _bgTween);
		HOTweenUtils.Kill(ref _textTween);
		HOTweenUtils.Kill(ref _enphasizeTextSeq);
		HOTweenUtils.Kill(ref _enphasizeBgSeq);
	}

	public void EnphasizeAppear()
	{
		Construct();
		SoundManager.Instance.PlaySE("603");
		HOTweenUtils.Kill(ref _enphasizeBgSeq);
		_enphasizeBgSeq = new Holoville.HOTween.Sequence(new Holoville.HOTween.SequenceParms());
		_enphasizeBg.alpha = 1.0f;
		// The emphasis copy starts at the main background's size, so the burst grows from there.
		_enphasizeBg.transform.localScale = _bg.transform.localScale;

		Holoville.HOTween.Tweener tween;
		
		Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms();
		// Only the Y of localScale is tweened, to 300 over 0.7 s with ease-out, while the alpha
		// falls to 0 over the same time.
		Holoville.HOTween.Plugins.PlugVector3Y vec = new Holoville.HOTween.Plugins.PlugVector3Y(300f);
		parms.Prop("localScale", vec);
		parms.Ease(Holoville.HOTween.EaseType.EaseOutExpo);
		tween = Holoville.HOTween.HOTween.To(_enphasizeBg.transform, 0.7f, parms);
		_enphasizeBgSeq.Insert(0f, tween);

		tween = Fade(_enphasizeBg, 0f, 0.7f);
		tween.easeType = Holoville.HOTween.EaseType.EaseOutExpo;
		_enphasizeBgSeq.Insert(0f, tween);
		_enphasizeBgSeq.Play();

		HOTweenUtils.Kill(ref _enphasizeTextSeq);
		_enphasizeTextSeq = new Holoville.HOTween.Sequence(new Holoville.HOTween.SequenceParms());
		_enphasizeText.Label.alpha = 1.0f;
		_enphasizeText.transform.localScale = _text.transform.localScale;
		
		parms = new Holoville.HOTween.TweenParms();
		// The text copy grows in both X and Y to 300, with Z set to 0.
		Holoville.HOTween.Plugins.Core.PlugVector3 vec2 = new Holoville.HOTween.Plugins.Core.PlugVector3(new UnityEngine.Vector3(300f, 300f, 0.0f));
		parms.Prop("localScale", vec2);
		parms.Ease(Holoville.HOTween.EaseType.EaseOutExpo);
		tween = Holoville.HOTween.HOTween.To(_enphasizeText.transform, 0.7f, parms);
		_enphasizeTextSeq.Insert(0f, tween);
		
		tween = Fade(_enphasizeText.Label, 0f, 0.7f);
		tween.easeType = Holoville.HOTween.EaseType.EaseOutExpo;
		_enphasizeTextSeq.Insert(0f, tween);
		_enphasizeTextSeq.Play();
		// Each call spawns one more particle instance from the same prefab.
		InstantiateParticle(effectPrefab, null);
	}

	public override void Appear()
	{
		Construct();
		SoundManager.Instance.PlaySE("603");
		Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms();
		// The same parameters drive both backgrounds, so both expand to a Y scale of 200 over 1 s
		// together.
		Holoville.HOTween.Plugins.PlugVector3Y vec = new Holoville.HOTween.Plugins.PlugVector3Y(200f, Holoville.HOTween.EaseType.EaseOutExpo, false);
		parms.Prop("localScale", vec);

		HOTweenUtils.Kill(ref _bgTween);
		HOTweenUtils.Kill(ref _enphasizeBgSeq);
		_bgTween = Holoville.HOTween.HOTween.To(_bg.transform, 1f, parms);
		_enphasizeBgSeq = new Holoville.HOTween.Sequence(new Holoville.HOTween.SequenceParms());
		_enphasizeBgSeq.Append(Holoville.HOTween.HOTween.To(_enphasizeBg.transform, 1f, parms));
		_enphasizeBgSeq.Play();

		HOTweenUtils.Kill(ref _textTween);
		_textTween = Fade(_text.Label, 1f, 1f);
		
		HOTweenUtils.Kill(ref _enphasizeTextSeq);
		_enphasizeTextSeq = new Holoville.HOTween.Sequence(new Holoville.HOTween.SequenceParms());
		_enphasizeTextSeq.Append(Fade(_enphasizeText.Label, 1f, 1f));
		_enphasizeTextSeq.Play();

		// Replays the particle; its later death triggers OnEffectDidDie.
		_particle.ForceRestart();
	}

	protected void OnEffectDidDie(ParticleController particle)
	{
		// Fades the whole panel to 0 over 1 s and then calls Disappear; the fade is stored in
		// _bgTween so OnDestroy still kills it.
		UIPanel p = GetComponent<UIPanel>();
		HOTweenUtils.Kill(ref _bgTween);
		HOTweenUtils.Kill(ref _enphasizeTextSeq);
		HOTweenUtils.Kill(ref _enphasizeBgSeq);
		_bgTween = Fade(p, 0f, 1.0f, Disappear);
	}

	/// <summary>
	/// Destroying the game object triggers OnDestroy, which kills every stored tween.
	/// </summary>
	protected override void Disappear()
	{
		UnityEngine.Object.Destroy(gameObject);
	}
}
