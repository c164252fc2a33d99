/*
 * Plays the fortify or evolution animation for a base character consuming material characters,
 * then hands over to a character detail screen. LoadCharacters is the entry point: it downloads
 * the needed resources and builds the base and target textures and one flying material object per
 * material character. _Show runs only after both textures report loaded, and it starts the base
 * spin, which in turn launches the materials. The last material's callback runs the consume stage,
 * and FadeToCharacterDetail ends the animation at most once. _baseCharacterSeq and _intervalSeq
 * hold the running sequences and are killed before being replaced or when the children are
 * destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using SG2;

public class PartyFortifyAnimationScreen : SimpleScreen {
	#region Serialized variables
	public GameObject infoPrefab;
	public GameObject characterSDPrefab;
	public Transform baseCharacterContainer;
	public GameObject thumbPrefab;
	public Transform materialsContainer, materialsInstantiation;
	public GameObject animatedMaterialPrefab;
	public float thumbSeparation = 120f;
	public Transform lightEffectContainer;
	public GameObject lightEffectPrefab, lightEffectPrefabC, lightEffectPrefabD;
	public SimpleButton skipButton;
	public Vector2[] animatedMaterialPathMidPoints;
	public float animatedMaterialInitialDelay = 0.1f;
	public float animatedMaterialNextDelay = 0.2f;
	#endregion
	protected GameObject _parentPrefab;
	/// <summary>
	/// _targetCharacter is a fresh proxy built from the base character's userCharacterId.
	/// </summary>
	protected UserCharacterProxy _baseCharacter, _targetCharacter;
	protected CharacterSDTexture _baseCharacterSD, _targetCharacterSD;
	protected Sequence _baseCharacterSeq, _intervalSeq;
	protected Transform _thumbTrans;
	protected List<UserCharacterProxy> _materialCharacters;
	protected Vector3[] _animatedMaterialPathMidPoints;
	protected List<PartyFortifyAnimationMaterialCharacter> _animatedMaterials;
	/// <summary>
	/// _canSkip becomes true when the animation starts; the first FadeToCharacterDetail clears it,
	/// so the transition cannot run twice.
	/// </summary>
	protected bool _canSkip, _isEvolution;
	protected FortifySuccessType _successType;
	
	#region Properties
	public FortifySuccessType SuccessType {
		get { return _successType; }
		set { _successType = value; }
	}
	#endregion
	
	#region Base
	protected override void OnDestroy() {
		HOTweenUtils.Kill(ref _baseCharacterSeq);
		base.OnDestroy();
	}
	
	/// <summary>
	/// Left empty so that nothing appears before loading; the screen is shown through _Show.
	/// </summary>
	public override void Show () {
	}
	
	/// <summary>
	/// The target texture is hidden before Play so that only the base character is visible until
	/// ChangeTargetCharacter.
	/// </summary>
	protected void _Show() {
		base.Show ();
		SetUpTargetCharacter();
		Play();
		OnShown();
	}

	public override void PopContext()
	{
		base.PopContext();
		if(_parentPrefab != null)
		{
			// The callback casts to PartyBaseScreen, so the parent prefab must produce one; only
			// an exact PartyFortifyScreen type, not a subclass, is also given the base character
			// id.
			ScreenController.Instance.PushAndReplaceScreen(_parentPrefab, delegate(SimpleScreen screen) { 
				PartyBaseScreen partyScreen = (PartyBaseScreen)screen;
				partyScreen.AdjustScrollPosition();
				if(screen.GetType() == typeof(PartyFortifyScreen)) {
					PartyFortifyScreen fortifyScreen = (PartyFortifyScreen)screen;
					fortifyScreen.SetBaseCharactorForOutOfScreen(_baseCharacter.userCharacterId);
				}
			});
		}
	}
	
	public void LoadCharacters(UserCharacterProxy baseCharacter, List<UserCharacterProxy> materialCharacters, GameObject parentPrefab, bool isEvolution) {
		this._parentPrefab = parentPrefab;
		this._isEvolution = isEvolution;
		_baseCharacter = baseCharacter;
		_targetCharacter = new UserCharacterProxy(_baseCharacter.userCharacterId);
		_materialCharacters = materialCharacters;
		
		// Skip stays disabled until LoadAll wires the button. On download failure, the animation
		// is skipped and the detail screen is shown directly.
		DisableSkip();
		GetResourcesAndInitialize(delegate() {
			DestroyChildren();
			ShowFortifiedCharacterDetail(null);
		});
	}
	
	protected void GetResourcesAndInitialize(System.Action failed) {
		// One entry each for the base SD texture and the target thumb, SD and detail textures,
		// plus one thumb per material; 16 is only the initial capacity.
		List<string> resources = new List<string>(16);
		resources.Add(CharacterSDTexture.GetResourceId(_baseCharacter.characterId));
		resources.Add(CharacterThumb.GetResourceId(_targetCharacter.characterId));
		resources.Add(CharacterSDTexture.GetResourceId(_targetCharacter.characterId));
		resources.Add(CharacterDetailTexture.GetResourceId(_targetCharacter.characterId));
		foreach(UserCharacterProxy proxy in _materialCharacters) {
			resources.Add(CharacterThumb.GetResourceId(proxy.characterId));
		}		
	
		ScreenController.Instance.DownloadResourcesWithPopup(resources, true, true, delegate(ClientResourceError resourceError, ScreenController.ResourceMapDownloadState downloadStates, DownloadPopup popup) {
			if(popup != null) {
				popup.Close();
			}		
			// Without a failed callback, an error still falls through to LoadAll.
			if(resourceError != null && failed != null) {
				failed();
				return;
			}
			LoadAll();
		});		
	}
	
	protected void LoadAll() {
		// The count 3 matches the two texture load handlers plus the direct call at the end of
		// this method.
		TweenDelegate.TweenCallback worker = CallbackUtils.CompleteCountDelegate(_Show, 3);
		
		// The success flag is ignored, so a failed texture load still counts toward _Show.
		ResourceUITexture.OnDidLoadHandler complete = delegate (ResourceUITexture tex, bool success) {
			worker();
		};
		
		// Order matters: layout is refreshed before materialsInstantiation is read, and
		// _animatedMaterials must be filled before InitializeMaterialCharacters indexes it.
		InitializeDimensions();
		InstantiateBaseCharacter(complete);
		InstantiateTargetCharacter(complete);
		InstantiateMaterialCharacters();
		InitializeMaterialCharacterPaths();
		InitializeMaterialCharacters();
		InitializeSkip();
		
		// The third count comes last, so _Show cannot run before the setup above finishes, even if
		// both loads complete at once.
		worker();
	}
	
	protected void InitializeDimensions() {
		// Anchors and stretch components are updated immediately, before the material layout reads
		// materialsInstantiation's position and scale.
		UIAnchorEx[] anchors = _transform.GetComponentsInChildren<UIAnchorEx>();
		for(int i = 0; i < anchors.Length; ++i) {
			anchors[i].ForceUpdate();
		}

		UIStretchEx[] stretches = _transform.GetComponentsInChildren<UIStretchEx>();
		for(int i = 0; i < stretches.Length; ++i) {
			stretches[i].ForceUpdate();
		}

		lightEffectContainer.localScale = UIRootHelper.Instance.InverseLocalScale;
		lightEffectContainer.localPosition = new Vector3(0f, 0f, lightEffectContainer.localPosition.z);
	}
	
	protected void InstantiateBaseCharacter(ResourceUITexture.OnDidLoadHandler complete) {
		GameObject charSDObj = NGUIUtils.Instantiate(characterSDPrefab, baseCharacterContainer, characterSDPrefab.transform);
		_baseCharacterSD = charSDObj.GetComponent<CharacterSDTexture>();
		_baseCharacterSD.Load(_baseCharacter, true, true, complete);	
	}
	
	protected void InstantiateTargetCharacter(ResourceUITexture.OnDidLoadHandler complete) {
		// Both SD textures share baseCharacterContainer, so every container tween later applies to
		// whichever texture is active.
		GameObject charSDObj = NGUIUtils.Instantiate(characterSDPrefab, baseCharacterContainer, characterSDPrefab.transform);
		_targetCharacterSD = charSDObj.GetComponent<CharacterSDTexture>();
		_targetCharacterSD.Load(_targetCharacter, true, true, complete);
	}
	
	protected void InstantiateMaterialCharacters() {
		Transform matTrans = animatedMaterialPrefab.transform;

		int count = _materialCharacters.Count;
		_animatedMaterials = new List<PartyFortifyAnimationMaterialCharacter>(count);
		for(int i = 0; i < count; ++i) {			
			GameObject matObj = NGUIUtils.Instantiate(animatedMaterialPrefab, materialsContainer, matTrans);
			matObj.name = "Material" + i;
			
			PartyFortifyAnimationMaterialCharacter matCh = matObj.GetComponent<PartyFortifyAnimationMaterialCharacter>();
			_animatedMaterials.Add(matCh);
			
			InstantiateThumb(matCh.thumbContainer);
		}
	}
	
	protected CharacterThumb InstantiateThumb(Transform parent) {
		// The prefab transform is cached on the first call and reused for every thumb.
		if(_thumbTrans == null) {
			_thumbTrans = thumbPrefab.transform;
		}
		GameObject thumbObj = NGUIUtils.Instantiate(thumbPrefab, parent, _thumbTrans);
		CharacterThumb ch = thumbObj.GetComponent<CharacterThumb>();
		ch.gameObject.name = "Character";
		return ch;
	}
	
	protected void InitializeMaterialCharacterPaths() {
		int length = animatedMaterialPathMidPoints.Length;
		Vector3[] positions = new Vector3[length];
		// Each midpoint is scaled per axis with z set to 0; for example, (100, 50) with scale
		// (0.5, 0.5) becomes (50, 25, 0).
		Vector3 scale = materialsInstantiation.localScale;
		for(int i = 0; i < length; ++i) {
			Vector2 point = animatedMaterialPathMidPoints[i];
			positions[i] = new Vector3(scale.x * point.x, scale.y * point.y, 0f);
		}
		_animatedMaterialPathMidPoints = positions;
	}
	
	protected void InitializeMaterialCharacters() {
		Vector3 position = materialsInstantiation.localPosition;
		
		int count = _materialCharacters.Count;
		// The row is centred on x = 0: with 3 materials 120 apart, acum is 360, the first x is
		// (−360 + 120) / 2 = −120, giving −120, 0 and 120, while y and z come from
		// materialsInstantiation.
		float acum = thumbSeparation * count;
		for(int i = 0; i < count; ++i) {
			PartyFortifyAnimationMaterialCharacter mater = _animatedMaterials[i];
			CharacterThumb thumb = mater.Thumb;
			Vector3 pos = position;
			pos.x = (-acum + thumbSeparation) / 2f + (i * thumbSeparation);
			
			mater.transform.localPosition = pos;
			thumb.LoadCharacter(_materialCharacters[i], null);
			
			mater.transform.localPosition = pos;
		}
	}
	#endregion
	#region Skip
	protected void DisableSkip() {
		// Both the button component and its collider are switched off so that presses are ignored.
		skipButton.enabled = skipButton.collider.enabled = false;
	}
	
	protected void InitializeSkip() {
		skipButton.OnPressDelegate = OnSkipPressed;
		skipButton.enabled = skipButton.collider.enabled = true;
	}
	
	protected void OnSkipPressed(bool isDown, SimpleButton button) {
		// Acts only on release and only while the animation is skippable.
		if(_canSkip == true && isDown == false) {
			FadeToCharacterDetail();
		}		
	}
	#endregion
	#region Animation
	protected void SetUpTargetCharacter() {
		_targetCharacterSD.gameObject.SetActive(false);
	}
	
	protected void Play() {
		_canSkip = true;

		SpinBaseCharacter();
	}
	
	protected void SpinBaseCharacter() {
		baseCharacterContainer.localPosition = new Vector3(0f, 0f, 0f);
		// The full scale is captured before it is halved, so the tween grows the container back to
		// its original size.
		Vector3 scale = baseCharacterContainer.localScale;
		
		var seqParams = new SequenceParms();
		var seq = new Sequence(seqParams);
		
		seq.InsertCallback(0f, delegate() {
			SoundManager.Instance.PlaySE("15a");
		});

		baseCharacterContainer.localScale *= 0.5f;
		TweenParms parms = new TweenParms();
		parms.Prop("localScale", scale);
		parms.Ease(EaseType.EaseOutBack);
		seq.Insert(0f, HOTween.To(baseCharacterContainer, 0.5f, parms));
		
		baseCharacterContainer.localEulerAngles = new Vector3(0f, 0f, 0f);
		parms = new TweenParms();
		// The container rotates from 0 to 720 degrees around Y, which is two full turns in 0.4
		// seconds.
		parms.Prop("localEulerAngles", new PlugVector3Y(720));
		parms.Ease (EaseType.EaseOutSine);
		seq.Insert(0f, HOTween.To(baseCharacterContainer, 0.4f, parms));
		
		// Materials are launched one second after the spin begins, after both the scale and the
		// rotation tweens have ended.
		seq.InsertCallback(1f, delegate() {
			AnimateMaterials();
		});

		// Any earlier sequence on the container is killed first so that two sequences never tween
		// it at once.
		HOTweenUtils.Kill (ref _baseCharacterSeq);
		_baseCharacterSeq = seq;
		_baseCharacterSeq.Play();	
	}
	
	protected void SpinBaseCharacterEvolutionPlaySE() {
		SoundManager.Instance.PlaySE ("15a");
	}
	
	protected void AnimateMaterials() {
		int count = _animatedMaterials.Count;
		SoundManager.Instance.PlaySE("15");
		
		for(int i = 0; i < count; ++i) {
			// With the defaults, the materials start at 0.1, 0.3, 0.5 and so on seconds.
			float delay = animatedMaterialInitialDelay + animatedMaterialNextDelay * i;
		
			// Midpoints are reused in turn, so with two midpoints, materials 0, 2 and 4 share the
			// first one; at least one midpoint is required for the modulo.
			int mid = i % _animatedMaterialPathMidPoints.Length;
			Vector3 midP = _animatedMaterialPathMidPoints[mid];
			Vector3[] path = new Vector3[] { 
				midP,
				new Vector3(0f, -30f, 0f)
			};
			
			TweenDelegate.TweenCallback callback;
			// Only the last material carries the consume callback. Every material comes from the
			// same prefab, so with a non-negative animatedMaterialNextDelay its scale-down ends
			// last.
			if(i + 1 == count) {
				if(_isEvolution == true) {
					callback = Evolution_ConsumeMaterials;
				} else {
					callback = ConsumeMaterials;
				}
			} else {
				callback = null;
			}
			
			_animatedMaterials[i].Play(delay, path, callback);
		}
	}
	
	protected void ConsumeMaterials() {
		var seqParams = new SequenceParms();
		var seq = new Sequence(seqParams);

		// The container shakes for one second, while a separate 0.5-second interval sequence
		// starts the fade halfway through the shake.
		Vector3 shakeVector = new Vector3(15f, 25f, 0f);
		PlugVector3Shake plugShake = new PlugVector3Shake(shakeVector, EaseType.Linear, true);
		TweenParms parms = new TweenParms();
		parms.Prop("localPosition", plugShake);
		seq.Insert(0f, HOTween.To(baseCharacterContainer, 1f, parms));
		
		HOTweenUtils.Kill (ref _baseCharacterSeq);
		_baseCharacterSeq = seq;
		_baseCharacterSeq.Play();

		seqParams = new SequenceParms()
			.OnComplete(delegate(TweenEvent evt) {
			FadeToCharacterDetail();
		});
		
		seq = new Sequence(seqParams);
		seq.AppendInterval(.5f); 

		// The interval is kept in its own field so that DestroyChildren can kill it alongside the
		// shake.
		HOTweenUtils.Kill (ref _intervalSeq);
		_intervalSeq = seq;
		_intervalSeq.Play();
	}
	
	protected void FadeToCharacterDetail() {
		// Skip presses and the consume stages all come through here, and only the first call
		// proceeds.
		if(_canSkip == false) {return;}
		_canSkip = false;

		SoundManager.Instance.PlaySE("212");

		GameObject go = NGUIUtils.Instantiate(lightEffectPrefab, lightEffectContainer, null);
		NGUIUtils.SetActiveDownwards(go, false);
		go.layer = lightEffectContainer.gameObject.layer;
		go.transform.localPosition = new Vector3(0f, 0f, -1f);
		
		ParticleController particle = go.GetComponent<ParticleController>();
		particle.autoKill = true;
		
		NGUIUtils.SetActiveDownwards(go, true);
		
		ScaleFade scaleFade = ScreenController.Instance.CreateScaleFade();
		// After the fade-out, the animation objects are removed and the detail screen is pushed;
		// the fade-in waits until that screen reports its character loaded.
		scaleFade.FadeOut(delegate() {
			DestroyChildren();
			ShowFortifiedCharacterDetail(delegate() {
				scaleFade.FadeIn(null);	
			});			
		});
	}
	#region Evolution
	protected void Evolution_ConsumeMaterials() {
		var seqParams = new SequenceParms();
		var seq = new Sequence(seqParams);
		
		TweenParms parms;
		// The container shrinks almost to zero over 1.8 seconds while shaking for 2 seconds, and
		// the explosion follows an interval of 2.2 seconds.
		Vector3 scale = new Vector3(0.0001f, 0.0001f, 1f);
		parms = new TweenParms();
		parms.Prop("localScale", scale);
		parms.Ease(EaseType.EaseInCirc);
		seq.Insert(0f, HOTween.To(baseCharacterContainer, 1.8f, parms));
		
		Vector3 shakeVector = new Vector3(8f, 8f, 0f);
		PlugVector3Shake plugShake = new PlugVector3Shake(shakeVector, EaseType.EaseInQuint, true);
		parms = new TweenParms();
		parms.Prop("localPosition", plugShake);
		seq.Insert(0f, HOTween.To(baseCharacterContainer, 2f, parms));

		HOTweenUtils.Kill (ref _baseCharacterSeq);
		_baseCharacterSeq = seq;
		_baseCharacterSeq.Play();

		SoundManager.Instance.PlaySE ("543");
		GameObject go = NGUIUtils.Instantiate(lightEffectPrefabC, lightEffectContainer, null);
		NGUIUtils.SetActiveDownwards(go, false);
		go.layer = lightEffectContainer.gameObject.layer;
		go.transform.localPosition = new Vector3(0f, 0f, -1f);
		
		ParticleController particle = go.GetComponent<ParticleController>();
		particle.autoKill = true;
		
		NGUIUtils.SetActiveDownwards(go, true);

		seqParams = new SequenceParms()
			.OnComplete(delegate(TweenEvent evt) {
			// Unity's null check skips the move if the flash object was already destroyed;
			// otherwise it is shifted 10000 units along x rather than destroyed.
			if(go != null) {
				go.transform.localPosition = new Vector3(10000f, 0f, -1f);
			}
			
			Evolution_PlayExplosion();
		});
		
		seq = new Sequence(seqParams);
		seq.AppendInterval(2.2f);

		HOTweenUtils.Kill (ref _intervalSeq);
		_intervalSeq = seq;
		_intervalSeq.Play();
	}
	
	protected void ChangeTargetCharacter() {
		// The target texture replaces the base texture inside the same container, so the growth
		// tweens below now show the evolved character.
		_targetCharacterSD.gameObject.SetActive(true);
		_baseCharacterSD.gameObject.SetActive(false);
	}
	
	protected void Evolution_PlayExplosion() {
		ChangeTargetCharacter();
		
		SoundManager.Instance.PlaySE ("212");
		
		var seqParams = new SequenceParms();
		var seq = new Sequence(seqParams);
		
		TweenParms parms = new TweenParms();
		// The container starts from near-zero scale; from 0.3 to 0.5 seconds it grows to 1.1.
		baseCharacterContainer.localScale = new Vector3(0.0001f, 0.0001f, 1);
		parms.Prop("localScale", new Vector3(1.1f, 1.1f, 1f));
		parms.Ease(EaseType.Linear);
		seq.Insert(0.3f, HOTween.To(baseCharacterContainer, 0.2f, parms));
		
		parms.Prop("localScale", new Vector3(1.2f, 1.2f, 1f));
		parms.Ease(EaseType.EaseOutCubic);
		seq.Insert(0.5f, HOTween.To(baseCharacterContainer, 2f, parms));
		
		_baseCharacterSeq = seq;
		_baseCharacterSeq.Play();
		
		GameObject go = NGUIUtils.Instantiate(lightEffectPrefabD, lightEffectContainer, null);
		NGUIUtils.SetActiveDownwards(go, false);
		go.layer = lightEffectContainer.gameObject.layer;
		go.transform.localPosition = new Vector3(0f, 0f, -1);
		
		ParticleController particle = go.GetComponent<ParticleController>();
		particle.autoKill = true;
		
		NGUIUtils.SetActiveDownwards(go, true);
		
		seqParams = new SequenceParms()
			.OnComplete(delegate(TweenEvent evt) {
			FadeToCharacterDetail();
		});

		seq = new Sequence(seqParams);
		// The fade to the detail screen starts 1.5 seconds into the explosion, while the 2-second
		// growth is still running.
		seq.AppendInterval(1.5f); 

		HOTweenUtils.Kill (ref _intervalSeq);
		_intervalSeq = seq;
		_intervalSeq.Play();
	}
	#endregion
	#endregion

	protected void DestroyChildren() {
		// Both sequences tween child transforms, so they are killed before those children are
		// destroyed.
		HOTweenUtils.Kill(ref _baseCharacterSeq);
		HOTweenUtils.Kill(ref _intervalSeq);
		
		foreach(Transform child in transform) {
			// Unity defers Destroy to the end of the frame, so removing children while iterating
			// the transform is allowed here.
			Destroy(child.gameObject);
		}
	}
	
	protected void ShowFortifiedCharacterDetail(TweenDelegate.TweenCallback callback) {
		ScreenController.Instance.PushScreen(infoPrefab, delegate(SimpleScreen screen) {
			CharacterDetailSliderScreen detailScreen = (CharacterDetailSliderScreen)screen;
			CharacterDetailSliderScreen.OnDidLoadCharacterHandler del = null;
			// The handler removes itself and clears del, so back navigation is re-enabled and the
			// callback runs only on the first load report.
			del = delegate(UserCharacterProxy proxy, bool success) {
				if(del != null) {
					detailScreen.AllowBack = true;
					detailScreen.OnDidLoadCharacter -= del;
					del = null;
		
					if(callback != null) {
						callback();
					}
				}
			};
			
			detailScreen.AllowBack = false;			
			detailScreen.OnDidLoadCharacter += del;
			if(this._isEvolution){
				detailScreen.LoadCharacterWithEvolutionAction(_baseCharacter, _targetCharacter);
			}
			else{
				// successType is passed only on the fortify branch; the evolution action receives
				// just the two characters.
				detailScreen.successType = this._successType;
				detailScreen.LoadCharacterWithFortifyAction(_baseCharacter, _targetCharacter);
			}
		});
	}
}
