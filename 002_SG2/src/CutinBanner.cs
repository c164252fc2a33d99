/*
 * Shows a skill cut-in banner whose panel clip height opens, holds and closes by tween, then
 * destroys itself. Create sets the text and instantiates a character prefab whose
 * AllyCutinController can override the skill motions and the background. Play picks each motion
 * from those overrides or from the banner's own patterns. It then tweens ClipRegionH up, waits,
 * tweens it back down, and calls Unload and the caller's callback. Create must run before Play for
 * the overrides to apply.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class CutinBanner : BaseBanner
{
	//defined exclusive prefabs
	public bool isSlashCutin = false;
	public float bannerDuration = 1.0f;

	public float bannerOpenDuration = 0.4f;
	public float bannerCloseDuration = 0.4f;
	public float clipHeight = 150f;

	public string bannerOpenMotionName;
	public string bannerCloseMotionName;

	//コモンの方ね
	public string skillNameMotionName;
	public string skillOpenMotionName;
	public string skillCloseMotionName;
	public HOTMotionSeqPattern[] motionPatterns;

	protected string _exclusiveName = null;
	protected AllyCutinController	_exclusiveParts = null;
	
	public UIPanel bannerPanel;
	
	protected GameObject			_loadedResoruce = null;
	protected Transform				_bg;
	protected GameObject			_instantiateRoot = null;

	public float ClipRegionW
	{
		get { return bannerPanel.clipRange.z;}
		set
		{
			var v = bannerPanel.clipRange;
			v.z = value;
			bannerPanel.clipRange = v;
		}
	}
	/// <summary>
	/// Clip height setter; for a slash cut-in it also moves the clip center to half the height, so
	/// a height of 150 puts y at 75.
	/// </summary>
	public float ClipRegionH
	{
		get { return bannerPanel.clipRange.w; }
		set
		{
			var v = bannerPanel.clipRange;
			if(isSlashCutin)
			{
				v.y = value / 2f;
			}
			v.w = value;
			bannerPanel.clipRange = v;
		}
	}
	
	protected override bool OnConstruct()
	{
		_exclusiveName = null;
		_exclusiveParts = null;
		// Starts almost fully clipped so the banner stays hidden until Play opens it.
		ClipRegionH = 0.01f;
		
		_bg = transform.Find("bg");

		return true;
	}
	
	public override void Appear()
	{
		Disappear();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	protected override void Disappear()
	{
	}

	private void test()
	{
		var desc = I18nInstance.Translate("popup.detail.quest_characterskill_confirmation", null);
		Create(transform.parent.gameObject, "5", (uint)UnityEngine.Random.Range(1, 3), desc, 
		       () =>
		       {
			       Play(null);
		       }
			   );
	}

	public GameObject InstantiateExclusiveCutin(GameObject prefab, string goName, Transform parent)
	{
		GameObject insObj = NGUIUtils.Instantiate(prefab, parent, null);
		insObj.name = goName;

		return insObj;
	}
	
	public void Create(GameObject instantiateRoot, string characterId, uint cutinIndex, string text, TweenDelegate.TweenCallback loadComplete)
	{
		_instantiateRoot = instantiateRoot;

		Transform tf = transform.Find("text");
		UILabel lbl = tf.GetComponent<UILabel>();
		lbl.text = text;
		LoadCutin(characterId, cutinIndex, loadComplete);
	}

	/// <summary>
	/// Loads characters/&lt;id&gt;/cutin/cutin from Resources, instantiates it under this banner
	/// and keeps its AllyCutinController, which the prefab must carry. The callback runs right
	/// away, before Play.
	/// </summary>
	protected void LoadCutin(string characterId, uint cutinIndex, TweenDelegate.TweenCallback done)
	{
		string resPath = string.Format("characters/{0}/cutin/cutin", characterId);

		GameObject prefab = Resources.Load(resPath, typeof(GameObject)) as GameObject;
		GameObject insObj = InstantiateExclusiveCutin(prefab, "cutin", transform);
		_loadedResoruce = prefab;
		
		_exclusiveParts = insObj.GetComponent<AllyCutinController>();

		_exclusiveParts.Initialize( this, cutinIndex, null);

		if(done != null)
			done();

	}

	/// <summary>
	/// Removes the controller component at once, then destroys the root given to Create, or this
	/// banner's own object when no root was given.
	/// </summary>
	protected void Unload()
	{
		if(_exclusiveParts != null)
		{
			GameObject.DestroyImmediate(_exclusiveParts);
			_exclusiveParts = null;
		}

		if(_instantiateRoot != null){
			GameObject.Destroy(_instantiateRoot);
			_instantiateRoot = null;
		}
		else
		{
			GameObject.Destroy(this.gameObject);
		}

		if(_loadedResoruce != null){

			_loadedResoruce = null;
		}
	}

	public void Play(TweenDelegate.TweenCallback complete)
	{
		//Defined motions can not play according by motion pattern collation

		//Banner
		HOTMotionSeq BannerOpenMotion = NameToMotionData(bannerOpenMotionName, motionPatterns);

		//------
		//unique prefab motions [ SkillSlash / SkillName motions]


		HOTMotionSeq SkillNameMotion;
		// Each skill motion uses the exclusive prefab's name and patterns when the prefab names
		// one, otherwise the banner's own; an empty name or an unmatched id yields null and that
		// motion is skipped.
		if(_exclusiveParts == null || string.IsNullOrEmpty(_exclusiveParts.skillNameMotionName)){
			SkillNameMotion = NameToMotionData(skillNameMotionName, motionPatterns);
		}
		else
		{
			SkillNameMotion = NameToMotionData(_exclusiveParts.skillNameMotionName,_exclusiveParts.motionPatterns);
		}

		HOTMotionSeq SkillOpenMotion;
		if(_exclusiveParts == null || string.IsNullOrEmpty(_exclusiveParts.skillOpenMotionName)){
			SkillOpenMotion = NameToMotionData(skillOpenMotionName, motionPatterns);
		}
		else
		{
			SkillOpenMotion = NameToMotionData(_exclusiveParts.skillOpenMotionName, _exclusiveParts.motionPatterns);
		}

		HOTMotionSeq SkillCloseMotion;
		if(_exclusiveParts == null || string.IsNullOrEmpty(_exclusiveParts.skillCloseMotionName)){
			SkillCloseMotion = NameToMotionData(skillCloseMotionName, motionPatterns);
		}
		else
		{
			SkillCloseMotion = NameToMotionData(_exclusiveParts.skillCloseMotionName, _exclusiveParts.motionPatterns);
		}

		// The background sprite is swapped only when a bg child exists and the prefab names a
		// sprite.
		if(_bg != null && _exclusiveParts != null && !string.IsNullOrEmpty(_exclusiveParts.backgroundSpriteName))
		{
			UISprite bgsp = _bg.GetComponent<UISprite>();
			bgsp.spriteName = _exclusiveParts.backgroundSpriteName;
		}
		//------

		TweenDelegate.TweenCallback endPlay = null;

		// Close phase: after holding for bannerDuration it tweens ClipRegionH back to 0.01, starts
		// the close motion as that tween begins, and unloads before calling complete.
		endPlay = () =>
		{

			TweenParms param2 = new TweenParms();
			param2.Ease(EaseType.EaseInOutQuad);
			param2.Delay(bannerDuration);
			param2.Prop("ClipRegionH", 0.01f);
			param2.OnStart(() => {
				if(SkillCloseMotion != null) SkillCloseMotion.Play();
			});
			param2.OnComplete(() =>
			{
				Unload();

				if(complete != null)
					complete();
			});
			HOTween.To(this, bannerCloseDuration, param2);
		};

		// With the defaults the banner opens over 0.4 s, holds 1.0 s and closes over 0.4 s, about
		// 1.8 s in all; HOTween drives ClipRegionH by its property name.
		ClipRegionH = 0.01f;
		TweenParms param = new TweenParms();
		param.Ease(EaseType.EaseInOutQuad);
		param.Prop("ClipRegionH", clipHeight);
		param.OnComplete(endPlay);
		HOTween.To(this, bannerOpenDuration, param);

		// The banner open motion is played without a null check, so bannerOpenMotionName must
		// match an id in motionPatterns.
		BannerOpenMotion.Play();

		if(SkillNameMotion != null)	SkillNameMotion.Play();
		if(SkillOpenMotion != null) SkillOpenMotion.Play();
	}

	/// <summary>
	/// Returns a new motion bound to this transform for the first pattern whose id equals name.
	/// </summary>
	protected HOTMotionSeq NameToMotionData(string name, HOTMotionSeqPattern[] common)
	{
		if(string.IsNullOrEmpty(name)) return null;

		for(int i=0;i<common.Length;++i){
			if(common[i].id == name){
				return new HOTMotionSeq(common[i].motion, transform);
			}
		}
		
		return null;
	}
}
