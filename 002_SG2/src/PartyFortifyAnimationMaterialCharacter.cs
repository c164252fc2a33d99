/*
 * Animates one material character flying into the base character. A tween sequence moves the
 * object along a curved path, spawns a random line effect when the move starts and removes the
 * thumbnail when the path ends. The same sequence scales the thumb container up and then down.
 * While a sequence exists, Update pushes the object back in z in proportion to that container's
 * current scale. An optional callback fires when the scale-down ends, and the object destroys
 * itself after a further interval.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;

public class PartyFortifyAnimationMaterialCharacter : MonoBehaviourBase {
	#region Serialized variables
	public float pathDuration = 0.5f;
	public float scaleUpDuration = 0.2f;
	public float scaleUpScaleBase = 2.2f;
	public int scaleUpScaleRandomSteps = 10;
	public float scaleUpScaleRandomStep = 0.1f;
	public float scaleUpDelay = 0f;
	
	public float scaleDownDelay = 5f;
	public float scaleDownDuration = 0.3f;
	public float scaleDownScale = 0.5f;
	
	public float depthScale = 20f;
	public float destroyDelay = 0.5f;
	public Transform thumbContainer;
	public Transform lineEffectContainer;
	public GameObject[] lineEffectPrefabs;
	#endregion
	/// <summary>
	/// Filled lazily by Thumb; a destroyed Unity object compares equal to null, so the property
	/// searches again after OnPathComplete removes the thumb.
	/// </summary>
	protected CharacterThumb _thumb;
	protected Sequence _seq;
	protected float _initialDepth;
	protected float _maxDepth;
	
	#region Properties
	public CharacterThumb Thumb {
		get {
			if(_thumb == null) {
				_thumb = thumbContainer.GetComponentInChildren<CharacterThumb>();
			}
			return _thumb;
		}
	}
	#endregion
	
	#region Play
	protected void OnDestroy() {
		HOTweenUtils.Kill(ref _seq);
	}
	
	protected void InstantiateLineEffect() {
		lineEffectContainer.localPosition = new Vector3(0f, 0f, 1f);
		lineEffectContainer.localScale = UIRootHelper.Instance.InverseLocal2DScale;
		
		// Integer Random.Range excludes the upper bound, so every prefab index can be chosen; the
		// array needs at least one entry.
		int index = UnityEngine.Random.Range(0, lineEffectPrefabs.Length);
		GameObject lineEffectPrefab = lineEffectPrefabs[index];
		
		GameObject go = NGUIUtils.Instantiate(lineEffectPrefab, lineEffectContainer, null);
		// The effect stays inactive while its layer, position and autoKill are set, and is
		// activated only afterwards.
		NGUIUtils.SetActiveDownwards(go, false);
		go.layer = lineEffectContainer.gameObject.layer;
		go.transform.localPosition = Vector3.zero;
		
		ParticleController particle = go.GetComponent<ParticleController>();
		particle.autoKill = true;
		
		NGUIUtils.SetActiveDownwards(go, true);
	}
	
	public void Play(float delay, Vector3[] path, TweenDelegate.TweenCallback callback) {
		this._initialDepth = _transform.localPosition.z;
		// Upper bound for the depth interpolation in Update; with the defaults 2.2 + 11 × 0.1 =
		// 3.3, above the largest scale Play can pick (3.1).
		this._maxDepth = scaleUpScaleBase + (1 + scaleUpScaleRandomSteps) * scaleUpScaleRandomStep;
		
		var seqParams = new SequenceParms();
		seqParams.OnComplete(OnDidPlay);
		
		var seq = new Sequence(seqParams);
		
		var plugPath = new PlugVector3Path(path, EaseType.EaseInSine, false, PathType.Curved);
		// Z is locked so the path moves only x and y; depth is written by Update instead.
		plugPath.LockPosition(Axis.Z);
		
		TweenParms parms = new TweenParms();
		parms.Prop("localPosition", plugPath);
		parms.Ease(EaseType.Linear);
		parms.OnStart(delegate(){
			InstantiateLineEffect();
		});
		parms.OnComplete(delegate() {
			OnPathComplete();
		});
		seq.Insert(delay, HOTween.To(_transform, pathDuration, parms));
		
		Vector3 localScale = Vector3.one;
		// The integer maximum is exclusive, so the count runs from 1 to steps − 1; with the
		// defaults that is 1..9, giving scales 2.3 to 3.1.
		int scaleUpRandomStepCount = Random.Range(1, scaleUpScaleRandomSteps);
		localScale.x = localScale.y = scaleUpScaleBase + (scaleUpRandomStepCount * scaleUpScaleRandomStep);
		parms = new TweenParms();
		parms.Prop("localScale", localScale);
		parms.Ease(EaseType.Linear);
		// Start times accumulate: the scale-up starts at delay + scaleUpDelay, and the scale-down
		// starts scaleUpDuration + scaleDownDelay after that; the callback is placed where the
		// scale-down ends.
		delay += scaleUpDelay;
		seq.Insert(delay, HOTween.To(thumbContainer, scaleUpDuration, parms));
		
		delay += scaleUpDuration;
		
		localScale.x = localScale.y = scaleDownScale;
		parms = new TweenParms();
		parms.Prop("localScale", localScale);
		parms.Ease(EaseType.Linear);
		delay += scaleDownDelay;
		seq.Insert(delay, HOTween.To(thumbContainer, scaleDownDuration, parms));
		
		delay += scaleDownDuration;
		if(callback != null) {
			seq.InsertCallback(delay, callback);
		}

		// Appended after every inserted tween, so OnDidPlay destroys the object destroyDelay
		// seconds after the last one ends.
		seq.AppendInterval(destroyDelay);

		HOTweenUtils.Kill(ref _seq);
		_seq = seq;
		_seq.Play();
	}
	
	protected void Update() {
		if(_seq == null) {
			return;
		}
		
		float scale = thumbContainer.localScale.x;
		Vector3 position = _transform.localPosition;
		// Mathf.Lerp clamps its fraction to 0..1; for example, a scale of 1.65 with _maxDepth 3.3
		// gives 0.5, putting z 10 units below _initialDepth when depthScale is 20.
		position.z = _initialDepth -  Mathf.Lerp(0f, depthScale, scale / _maxDepth);
		_transform.localPosition = position;
	}
	
	protected void OnPathComplete() {
		// Only the thumb is destroyed here; the scale tweens target thumbContainer and keep
		// running.
		CharacterThumb thumb = Thumb;
		if(thumb) {
			Destroy(thumb.gameObject);
		}
	}
	
	protected void OnDidPlay() {
		Destroy(gameObject);
	}
	#endregion
}
