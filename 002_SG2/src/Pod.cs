/*
 * Animates a pod sprite through its stages. Drop moves the object to a local destination with
 * iTween and then calls Shake by name. Shake plays a sound, raises OnShake and spawns either a
 * crash object with a loaded texture or a shadow, then shakes the pod. Bound plays a bounce that
 * chains into Rolling, an endlessly looping wobble. HideAndDestroy stops iTween, reparents the
 * object and flies the pod along a random Bezier curve while shrinking it and fading the shadow,
 * then restores the parent and raises OnDidEnd. _podMoveSeq holds the single active HOTween
 * sequence; it is killed before each replacement and on destroy.
 */
using UnityEngine;
using System;
using System.Collections;

public class Pod : MonoBehaviour
{
	public delegate void OnShakeHandler( Pod pod );
	public event OnShakeHandler OnShake;

	public delegate void OnDidEndHandler( Pod pod );
	public event OnDidEndHandler OnDidEnd;

	public GameObject crashPrefab;
	public GameObject shadowPrefab;
	public GameObject linePrefab;

	protected GameObject _pod;
	protected Transform _transformShadow;

	public float coinsDuration = 0.5f;

	/// <summary>
	/// Selects the sprite "pod" + level; setting RarityLevel also resets the pod's pose.
	/// </summary>
	protected uint _rarityLevel = 0;
	protected Transform _originalParent;
	protected Vector3 _originalPosPosition;
	/// <summary>
	/// The one HOTween sequence driving the pod; Bound, Rolling and HideAndDestroy each kill it
	/// before storing their own.
	/// </summary>
	protected Holoville.HOTween.Sequence _podMoveSeq = null;

	public bool EnableDepthUpdate {get; set;}
	
	public uint RarityLevel {
		get{ return _rarityLevel; }
		set{
			_rarityLevel = value;
			changeSprite();
		}
	}

	// 転がっていくまでの時間（秒指定）
	public float RollingPeriod {get; set;}

	void Awake()
	{
		EnableDepthUpdate = false;
		_rarityLevel = 0;
		_podMoveSeq = null;
		RollingPeriod = 8;
		// A child named "pod" is required. Its starting local position is saved so changeSprite
		// can restore it.
		this._pod = this.transform.Find("pod").gameObject;
		this._originalPosPosition = this._pod.transform.localPosition;
		// The shadow is found as a child named "Shadow"; changeSprite, HideAndDestroy and
		// LateUpdate all rely on it.
		this._transformShadow = this.transform.Find("Shadow");
	}

	void Start()
	{
		// In the scene named "Gacha", the twinkle child is destroyed at start.
		if( Application.loadedLevelName == "Gacha" )
		{
			GameObject shakin = transform.Find("GetTwinkle_UI_B_XX").gameObject;
			Destroy(shakin);
		}
	}

	protected void OnDestroy()
	{
		HOTweenUtils.Kill(ref _podMoveSeq);
	}
	
	private void changeSprite()
	{
		if (_pod == null) 
			return;
		
		UISprite sprite = _pod.GetComponent<UISprite>();
		if (sprite == null) 
			return;

		// The sprite name is built from the rarity level: level 3 gives "pod3". MakePixelPerfect
		// then resizes the sprite to match.
		sprite.spriteName = "pod" + _rarityLevel.ToString();
		sprite.MakePixelPerfect();
		// 初期ポジション、回転情報に変更
		_pod.transform.localPosition = _originalPosPosition;
		_pod.transform.localRotation = Quaternion.identity;
		sprite = this._transformShadow.GetComponent<UISprite>();
		if( sprite != null )
		{
			// Resets the shadow to full opacity, undoing the fade applied by HideAndDestroy.
			sprite.alpha = 1.0f;
		}
	}

	private class DropCompleteArgs
	{
		public string crashResourceId{get;set;}
	}

	public void Drop(Vector3 _destination,string crashResourceId)
	{
		DropCompleteArgs compArgs = new DropCompleteArgs();
		compArgs.crashResourceId = crashResourceId;

		// iTween calls Shake on this object by name when the move ends, passing compArgs; the
		// private method's name must keep matching the "onComplete" value. The move takes 0.3
		// seconds at linear speed.
		iTween.MoveTo(gameObject, new Hashtable() {
			{"islocal", true},
			{"x", _destination.x},
			{"y", _destination.y},
			{"z", _destination.z},
			{"onComplete", "Shake"},
			{"oncompleteparams", compArgs},
			{"onCompleteTarget", gameObject},
			{"easeType", "linear"},
			{"time", 0.3f}
		});
	}

	/// <summary>
	/// 下り終わり、揺れる。
	/// </summary>
	private void Shake(DropCompleteArgs compArgs)
	{
		if (SoundManager.Instance != null) 
			SoundManager.Instance.PlaySE("8", 0.8f, 1.0f, 0);

		if(OnShake != null)
		{
			OnShake(this);
		}

		// 割れる演出
		if( !System.String.IsNullOrEmpty(compArgs.crashResourceId) )
		{
			GameObject obj = Instantiate(this.crashPrefab) as GameObject;
			obj.transform.parent = transform.Find("Crash");
			obj.transform.localScale = new Vector3(0.7f,0.8f,1.0f);
			obj.transform.localPosition = new Vector3(0,10,0);

			// 割れた卵のテクスチャ変更
			Transform tfCrash = obj.transform.Find("Crash");
			if( tfCrash != null )
			{
				ResourceUITexture uiTex = tfCrash.GetComponent<ResourceUITexture>();
				if( uiTex != null )
				{
					// The old texture is unloaded and hidden before the new one loads, so the
					// previous image does not show in the meantime.
					uiTex.Unload();
					uiTex.Texture.enabled = false;
					uiTex.Load(compArgs.crashResourceId, true, true, null);
				}
			}

			// 割れた卵のアニメ
			iTween.ScaleTo(obj, new Hashtable() {
						   {"islocal", true},
						   {"x", 1},
						   {"y", 1},
						   {"easeType", "linear"},
						   {"time", 0.04f}
			});

		}
		else
		{
			GameObject shadow = Instantiate(this.shadowPrefab)as GameObject;
			shadow.transform.parent = this._transformShadow;
			shadow.transform.localScale = this.shadowPrefab.transform.localScale;
			shadow.transform.localPosition = this.shadowPrefab.transform.localPosition;
		}

		// ゆれるアニメ
		iTween.ShakePosition( this._pod, new Hashtable() { {"y", 0.01f}, {"time", 0.4f} } );
	}


	public void HideAndDestroy(Transform panelParent, Transform targetPosition, float duration)
	{
		// Halts any Drop move or shake still running on this object before the flight starts.
		iTween.Stop(gameObject);

		this.EnableDepthUpdate = false;
		// The current parent is saved here and restored in the completion callback.
		this._originalParent = this.transform.parent;
		this.transform.parent = panelParent;

		Vector3 pos = this.transform.localPosition;
		pos.z = 15.0f;
		this.transform.localPosition = pos;

		Vector3 targetPos = targetPosition.position;
		// The target is converted into this transform's local space, so it is comparable with the
		// pod child's localPosition.
		Vector2 p3 = (Vector2)this.transform.InverseTransformPoint( targetPos );
		Vector2 p0 = (Vector2)this._pod.transform.localPosition;

		Vector2 v03 = p3 - p0;
		// n is perpendicular to the line from p0 to p3 within the XY plane, found by crossing it
		// with +z.
		Vector2 n = (Vector2)Vector3.Cross(v03, new Vector3(0.0f, 0.0f, 1.0f)).normalized;

		// The control points bow the path to one side. With rnd of 100, p1 sits 30% along the line
		// pushed 120 units out, and p2 sits 70% along pushed 60 units out.
		float rnd = UnityEngine.Random.Range(80.0f, 150.0f);
		Vector2 p1 = Vector2.Lerp(p0, p3, 0.3f) + n * rnd * 1.2f;
		Vector2 p2 = Vector2.Lerp(p0, p3, 0.7f) + n * rnd * 0.6f;
		CubicBezierInterpolate2 interpolater = new CubicBezierInterpolate2(p0, p3, p1, p2);

		// Ten points are sampled from the curve and used as a curved HOTween path.
		Vector3[] posArray = new Vector3[10];
		interpolater.InterpolatePositions(ref posArray);

		Holoville.HOTween.Core.TweenDelegate.TweenCallback complete = () => {
			this.transform.parent = this._originalParent;
			if( OnDidEnd != null )
			{
				OnDidEnd(this);
			}
		};
		Holoville.HOTween.SequenceParms seqParm = new Holoville.HOTween.SequenceParms();
		seqParm.OnComplete(complete);
		Holoville.HOTween.Sequence seq = new Holoville.HOTween.Sequence(seqParm);

		Holoville.HOTween.TweenParms parm = new Holoville.HOTween.TweenParms();
		parm.Prop( "localPosition", new Holoville.HOTween.Plugins.PlugVector3Path(posArray, Holoville.HOTween.EaseType.EaseInOutQuad, false, Holoville.HOTween.PathType.Curved) );
		seq.Insert(0.0f, Holoville.HOTween.HOTween.To(this._pod.transform, duration, parm));

		Vector3 scl = this._pod.transform.localScale;
		parm = new Holoville.HOTween.TweenParms();
		// Shrinks x and y to 10% over 80% of the duration; z keeps its value.
		parm.Prop( "localScale", new Holoville.HOTween.Plugins.Core.PlugVector3(new Vector3(scl.x * 0.1f, scl.y * 0.1f, scl.z), Holoville.HOTween.EaseType.Linear, false) );
		seq.Insert(0.0f, Holoville.HOTween.HOTween.To(this._pod.transform, duration * 0.8f, parm));

		HOTweenUtils.Kill(ref _podMoveSeq);
		_podMoveSeq = seq;
		seq.Play();

		UISprite sprite = _transformShadow.GetComponent<UISprite>();
		parm = new Holoville.HOTween.TweenParms();
		parm.Prop( "color", new Holoville.HOTween.Plugins.Core.PlugColor(new Color(1.0f, 1.0f, 1.0f, 0.0f), Holoville.HOTween.EaseType.Linear) );
		// The shadow fades to alpha 0 over half the duration; this tween is not part of
		// _podMoveSeq.
		Holoville.HOTween.HOTween.To(sprite, duration * 0.5f, parm);
	}


	public void Bound()
	{
		Holoville.HOTween.SequenceParms seqParm = new Holoville.HOTween.SequenceParms();
		seqParm.OnComplete(Rolling);
		Holoville.HOTween.Sequence seq = new Holoville.HOTween.Sequence(seqParm);

		Holoville.HOTween.TweenParms parm = new Holoville.HOTween.TweenParms();
		// A relative From tween: the pod starts 50 units above its position and falls back with a
		// bounce over 0.7 seconds.
		parm.Prop( "localPosition", new Holoville.HOTween.Plugins.PlugVector3Y(50.0f, Holoville.HOTween.EaseType.EaseOutBounce, true) );
		seq.Insert(0.0f, Holoville.HOTween.HOTween.From(this._pod.transform, 0.7f, parm));

		HOTweenUtils.Kill(ref _podMoveSeq);
		_podMoveSeq = seq;
		seq.Play();
	}


	private void Rolling()
	{
		Holoville.HOTween.SequenceParms seqParm = new Holoville.HOTween.SequenceParms();
		// A loop count of -1 repeats the sequence without end.
		seqParm.Loops(-1, Holoville.HOTween.LoopType.Restart);
		Holoville.HOTween.Sequence seq = new Holoville.HOTween.Sequence(seqParm);

		Holoville.HOTween.TweenParms parm;
		// Each loop waits 3 seconds, then rocks the pod to +10 degrees, -10 and back to 0, and
		// repeats that rocking 1 second later, finishing at 4.8 seconds.
		float rollStartTime = 3.0f;
		parm = new Holoville.HOTween.TweenParms();
		parm.Prop( "localRotation", new Holoville.HOTween.Plugins.PlugQuaternion(new Vector3(0.0f, 0.0f, 10.0f), Holoville.HOTween.EaseType.EaseInOutSine, false) );
		seq.Insert(rollStartTime+0.0f, Holoville.HOTween.HOTween.To(this._pod.transform, 0.2f, parm));

		parm = new Holoville.HOTween.TweenParms();
		parm.Prop( "localRotation", new Holoville.HOTween.Plugins.PlugQuaternion(new Vector3(0.0f, 0.0f, -10.0f), Holoville.HOTween.EaseType.EaseInOutSine, false) );
		seq.Insert(rollStartTime+0.2f, Holoville.HOTween.HOTween.To(this._pod.transform, 0.4f, parm));

		parm = new Holoville.HOTween.TweenParms();
		parm.Prop( "localRotation", new Holoville.HOTween.Plugins.PlugQuaternion(new Vector3(0.0f, 0.0f, 0.0f), Holoville.HOTween.EaseType.EaseInOutSine, false) );
		seq.Insert(rollStartTime+0.6f, Holoville.HOTween.HOTween.To(this._pod.transform, 0.2f, parm));

		parm = new Holoville.HOTween.TweenParms();
		parm.Prop( "localRotation", new Holoville.HOTween.Plugins.PlugQuaternion(new Vector3(0.0f, 0.0f, 10.0f), Holoville.HOTween.EaseType.EaseInOutSine, false) );
		seq.Insert(rollStartTime+1.0f, Holoville.HOTween.HOTween.To(this._pod.transform, 0.2f, parm));

		parm = new Holoville.HOTween.TweenParms();
		parm.Prop( "localRotation", new Holoville.HOTween.Plugins.PlugQuaternion(new Vector3(0.0f, 0.0f, -10.0f), Holoville.HOTween.EaseType.EaseInOutSine, false) );
		seq.Insert(rollStartTime+1.2f, Holoville.HOTween.HOTween.To(this._pod.transform, 0.4f, parm));

		parm = new Holoville.HOTween.TweenParms();
		parm.Prop( "localRotation", new Holoville.HOTween.Plugins.PlugQuaternion(new Vector3(0.0f, 0.0f, 0.0f), Holoville.HOTween.EaseType.EaseInOutSine, false) );
		seq.Insert(rollStartTime+1.6f, Holoville.HOTween.HOTween.To(this._pod.transform, 0.2f, parm));

		parm = new Holoville.HOTween.TweenParms();
		// A relative Z tween of 0 moves nothing; it stretches the sequence to RollingPeriod
		// seconds so each loop lasts that long (8 by default).
		parm.Prop( "localPosition", new Holoville.HOTween.Plugins.PlugVector3Z(0, Holoville.HOTween.EaseType.Linear, true) );
		seq.Insert(0.0f, Holoville.HOTween.HOTween.To(this._pod.transform, this.RollingPeriod, parm));

		HOTweenUtils.Kill(ref _podMoveSeq);
		_podMoveSeq = seq;
		seq.Play();
	}

	protected void LateUpdate()
	{
		if( this.EnableDepthUpdate )
		{
			Vector3 pos = this.transform.localPosition;
			// Depth follows screen height: with y at 200 and the shadow at -50, z becomes -10 +
			// 150/100 = -8.5. The position is written only when z changes.
			float z = -10.0f + (pos.y + this._transformShadow.localPosition.y)/100.0f;
			if( pos.z != z )
			{
				pos.z = z;
				this.transform.localPosition = pos;
			}
		}
	}
}
