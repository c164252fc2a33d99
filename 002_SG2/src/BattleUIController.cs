/*
 * Manages the battle scene's UI layers and the effects shown on them. Construct finds the stage
 * layers under "BottomRight/Stage", and Initialize then registers each effect prefab with the
 * shared ObjectPool. Each registration gets an instantiator bound to one layer and, for particles,
 * a recycler that restarts them. The Show and Instantiate methods take instances from the pool,
 * position them and start their animation. Completion callbacks or delayed coroutines hand them
 * back to the pool. A scenario backdrop, loaded through a lazily created resource queue, is kept
 * in _scenario for fades, colours and shakes until UnloadAll cancels pending loads and releases
 * it.
 */
using Holoville.HOTween.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SG2;
using Puzzle;

/// <summary>
/// バトルシーンのUILayerに関する管理
/// </summary>
public class BattleUIController : MonoConstructable
{
	/// <summary>
	/// Atlas for the shadow sprites built in CreateUnitShadow.
	/// </summary>
	public UIAtlas atlas;

	#region エフェクト管理パラメータ

	/// <summary>
	/// Each pooled instance must carry AnimatedHitPointsLabel, because InstantiateHitPoints reads
	/// that component without a null check.
	/// </summary>
	public GameObject hitPointsStringPrefab;	// ダメージ文字列
    /// <summary>
    /// Instances must carry AnimatedHuntPointsLabel, which ShowHuntPoints animates and recycles.
    /// </summary>
    public GameObject huntPointsStringPrefab;   // 討伐ポイント文字列　
    /// <summary>
    /// Instances must carry HuntPointsEffect; ShowHuntPoints spawns between 2 and 15 of them per
    /// call.
    /// </summary>
    public GameObject huntPointsEffectPrefab;   // 討伐ポイントエフェクト
    /// <summary>
    /// Shown by ShowChargeCounter, always with chargeCountDuration as its duration.
    /// </summary>
    public UIAlliesChargeCounter chargeCounter; // アビリティチャージカウンターUI
	/// <summary>
	/// Pooled on the middle layer with autoKill off and a recycler that restarts the particle on
	/// reuse.
	/// </summary>
	public GameObject coinsGrantPrefab;
	public GameObject characterGrantPrefab;
	public GameObject allySkillUIPrefab;
	/// <summary>
	/// Instances must carry a Pod component; InstantiatePod sets its rarity.
	/// </summary>
	public GameObject podPrefab;	//ポッド
    /// <summary>
    /// Indexed by LOD level: entry 0 is the fallback, and higher entries are chosen by minCellCount
    /// in CalculateBallEffectLODLevel. Initialize registers every entry's prefab with the pool.
    /// </summary>
    public CellBallEffectLOD[] cellBallEffectPrefab;
	
	/// <summary>
	/// Assigned in OnConstruct; parent of the scenario backdrop and of unit shadows.
	/// </summary>
	protected Transform _bottomLayer;		// 最下層
    public float hitPointsAffinityDelay;
    /// <summary>
    /// Indexed by cellValue to colour particle-type cell ball effects; a value at or beyond the
    /// length keeps the prefab's own start colour.
    /// </summary>
    public Color[] cellBallEffectColors;

	#endregion

	#region スーパーチェイン用パラメータ

	/// <summary>
	/// The screen positions of topRight and bottomLeft define the rectangle handed to each speech
	/// balloon's Setup.
	/// </summary>
	public UIAnchorEx topRight;
	public UIAnchorEx bottomLeft;

	public GameObject speechBalloonAllyPrefab;
    public GameObject speechBalloonEnemyPrefab;
    public UISuperChainTotalLabel superChainTotalLabel;
    public UISuperChainGrade superChainGrade;
    public SuperChainLeaderSkillController superChainLeaderSkillBanner;
    public UILeaderSkillBanner leaderSkillBanner;
    public UIEnemySkillName enemySkillName; // 書道UI.敵のスキルの名前

    /// <summary>
    /// Each balloon is created on its first ShowSpeechBalloon call for that actor type and reused
    /// afterwards.
    /// </summary>
    protected UISpeechBalloon _speechBalloonAlly;
	protected UISpeechBalloon _speechBalloonEnemy;

    #endregion


    /// <summary>
    /// Parent of units, coin and character particles, and pods.
    /// </summary>
    protected Transform _middleLayer;		// フィールド、見方、敵
	/// <summary>
	/// Parent of status objects and speech balloons.
	/// </summary>
	protected Transform _topLayer;			// フィールド付加情報
	/// <summary>
	/// Parent of hit point, weak/reduce and hunt point labels and of cell ball effects.
	/// </summary>
	protected Transform _uiLayer;			// パネルやハイライト
	protected Transform _screenLeft;

	/// <summary>
	/// Set only by the CreateScenario callback and cleared by UnloadAll; the scenario colour and
	/// shake methods do nothing while it is null.
	/// </summary>
	protected ScenarioController _scenario;

	/// <summary>
	/// Created on first access through ResourceLoadOps, so UnloadAll only cancels loads when it
	/// exists.
	/// </summary>
	protected ResourceLoadQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperationList _resourceLoadOps;

	public Transform BottomLayer { get { return _bottomLayer; } }
	public Transform MiddleLayer { get { return _middleLayer; } }
	public Transform TopLayer { get { return _topLayer; } }
	public Transform UILayer { get { return _uiLayer; } }
	/// <summary>
	/// Valid only after Construct has run; the position is local to the stage transform.
	/// </summary>
	public Vector3 ScreenLeftPosition { get { return _screenLeft.localPosition; } }

    // シナリオのアトラス
    protected UIAtlas scenarioAtlas;

	// mutable
	protected int _screenWidth;
	public int screenWidth { get { return _screenWidth; } }
	protected int _screenHeight;
	public int screenHeight { get { return _screenHeight; } }

	/// <summary>
	/// Creates the queue on first use with the argument 2 and returns the same instance afterwards.
	/// </summary>
	protected ResourceLoadQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperationList ResourceLoadOps {
		get {
			if(_resourceLoadOps == null) {
				_resourceLoadOps = new ResourceLoadQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperationList(2);
			}
			return _resourceLoadOps;
		}
	}

	/// <summary>
	/// Resolves the stage and its five child transforms by name relative to this object and returns
	/// true unconditionally. The layer fields stay null until this runs.
	/// </summary>
	protected override bool OnConstruct()
	{
		Transform stage = _transform.Find("BottomRight/Stage");

		_bottomLayer = stage.Find("BottomLayer");
		_middleLayer = stage.Find("MiddleLayer");
		_topLayer = stage.Find("TopLayer");
		_uiLayer = stage.Find("UILayer");
		_screenLeft = stage.Find("ScreenLeft");

		return true;
	}

	/// <summary>
	/// Cancels pending loads before unloading the scenario, so no load is left queued for a
	/// released controller. The destroy flag is passed to the scenario's Unload, and only when it
	/// is true is this GameObject also destroyed.
	/// </summary>
	public void UnloadAll(bool destroy)
	{
		if(_resourceLoadOps != null) {
			_resourceLoadOps.CancelPendingLoads();
		}

		if(_scenario != null) {
			_scenario.Unload(destroy);
			_scenario = null;
		}

		if(destroy) {
			UnityEngine.Object.Destroy(gameObject);
		}
	}

	/// <summary>
	/// Passes false because the object is already being destroyed; only the loads and the scenario
	/// need releasing.
	/// </summary>
	protected void OnDestroy()
	{
		UnloadAll(false);
	}

	/// <summary>
	/// Must run before any method that takes pooled prefabs. The IsRegistered checks make repeated
	/// calls, or prefabs shared with other registrations, register only once.
	/// </summary>
	public void Initialize()
	{
		// Construct must come first, because each instantiator below captures a layer transform
		// that OnConstruct assigns.
		Construct();

		#region エフェクト管理パラメータ登録

		var pool = ObjectPool.Instance;

		// HP数値
		if(!pool.IsRegistered(hitPointsStringPrefab)) {
			var effectHandler = CreateEffectInstantiator(_uiLayer);
			pool.Register(hitPointsStringPrefab, 0, 10, effectHandler, null);
		}

        // 弱点・軽減表示
        if(weakAndReducePrefab != null && !pool.IsRegistered(weakAndReducePrefab)) {
            var effectHandler = CreateEffectInstantiator(_uiLayer);
            pool.Register(weakAndReducePrefab, 0, 10, effectHandler, null);
        }

        // 討伐ポイント文字列
        if(!pool.IsRegistered(huntPointsStringPrefab)) {
			var effectHandler = CreateEffectInstantiator(_uiLayer);
			pool.Register(huntPointsStringPrefab, 0, 30, effectHandler, null);
		}

        // 討伐ポイントエフェクト
		if(!pool.IsRegistered(huntPointsEffectPrefab)) {
			var effectHandler = CreateEffectInstantiator(_uiLayer);
			pool.Register(huntPointsEffectPrefab, 2, 6, effectHandler, null);
		}

		// コインエフェクト
		if(!pool.IsRegistered(coinsGrantPrefab)) {
			// autoKill is off so pooled particles are not destroyed, and the recycler replays the
			// particle when the pool hands it out again.
			var instantiator = CreateParticleInstantiator(_middleLayer, false);
			var recycler = CreateParticleRecycler();
			pool.Register(coinsGrantPrefab, 1, 3, instantiator, recycler);
		}

		// キャラ加入エフェクト
		if(!pool.IsRegistered(characterGrantPrefab)) {
			var instantiator = CreateParticleInstantiator(_middleLayer, false);
			var recycler = CreateParticleRecycler();
			pool.Register(characterGrantPrefab, 0, 2, instantiator, recycler);
		}

		// ポッドエフェクト
        if(!pool.IsRegistered(podPrefab)) {
            var effectHandler = CreateEffectInstantiator(_middleLayer);
            pool.Register(podPrefab, 2, 6, effectHandler, null);
        }

        // 光玉エフェクト
        foreach(CellBallEffectLOD effect in cellBallEffectPrefab) {
            if(!pool.IsRegistered(effect.prefab.gameObject)) {
                if(effect.prefab.effectType == CellBallEffectLOD.EffectMaterialType.UISprite) {
                    var effectHandler = CreateEffectInstantiator(_uiLayer);
                    pool.Register(effect.prefab.gameObject, 4, 40, effectHandler, null);
                }
                else if(effect.prefab.effectType == CellBallEffectLOD.EffectMaterialType.ParticleSystem) {
                    var effectHandler = CreateParticleInstantiator(_uiLayer, false);
                    pool.Register(effect.prefab.gameObject, 4, 40, effectHandler, null);
                }
            }
        }
        
        #endregion
    }

    #region 生成ユーティリティ

    /// <summary>
    /// エフェクト用の生成用メソッド
    /// エフェクトのTransformは0で初期化する。
    /// </summary>
    /// <param name="parent"></param>
    /// <returns></returns>
    public static ObjectPool.InstantiateHandler CreateEffectInstantiator(Transform parent)
	{
        // The requested position and rotation are ignored. The instance is parented to the
        // captured layer and takes its layer without a follow target, and its local position is
        // zeroed, so callers must set the real position afterwards.
        var ret = new ObjectPool.InstantiateHandler(delegate (GameObject prefab, Vector3 position, Quaternion rotation)
        {
            GameObject inst = NGUIUtils.Instantiate(prefab, parent);
            ConvertToUI(inst, parent, null);
            inst.transform.localPosition = new Vector3();
            return inst;
        });
        return ret;
    }

	/// <summary>
	/// パーティクル用の生成用メソッド
	/// </summary>
	/// <param name="parent">The parent.</param>
	public static ObjectPool.InstantiateHandler CreateParticleInstantiator(Transform parent, bool autoKill)
	{
        // Zeroes the local position and sets the scale to UIRootHelper's InverseLocal2DScale. It
        // then makes sure a ParticleController exists, adding one if missing, and applies
        // autoKill. Unlike CreateEffectInstantiator it does not copy the layer's GameObject layer.
        var ret = new ObjectPool.InstantiateHandler(delegate (GameObject prefab, Vector3 position, Quaternion rotation)
        {
            GameObject inst = NGUIUtils.Instantiate(prefab, parent);
            inst.transform.localPosition = new Vector3();
            inst.transform.localScale = UIRootHelper.Instance.InverseLocal2DScale;
            var particle = inst.GetComponent<ParticleController>();
            if(particle == null) {
                particle = inst.AddComponent<ParticleController>();
            }
            particle.autoKill = autoKill;
            return inst;
        });
        return ret;
    }

	public static ObjectPool.RecycleHandler CreateParticleRecycler()
	{
		// Assumes a ParticleController is present, which CreateParticleInstantiator guarantees.
		var ret = new ObjectPool.RecycleHandler(delegate(GameObject go, GameObject prefab, Vector3 position, Quaternion rotation)
		{
			var particle = go.GetComponent<ParticleController>();
			particle.Restart();
		});
		return ret;
	}

	#endregion

	#region インスタンス生成メソッド

	/// <summary>
	/// Takes an instance from the pool, names it, and subscribes a one-shot OnDidDie handler. The
	/// prefab must carry ParticleController.
	/// </summary>
	public static ParticleController InstantiateParticle( string name, GameObject prefab, Vector3 position, Quaternion rotation, bool activate, TweenDelegate.TweenCallback complete = null )
	{
		// 生成処理
		var go = ObjectPool.Instance.Instantiate(prefab, position, rotation, activate);
		go.name = name;
		var particle = go.GetComponent<ParticleController>();

		// 終了時の処理
		ParticleController.OnDidDieHandler onDidDie = null;
		// The handler refers to itself so it can unsubscribe. Nulling the variable makes a
		// repeated event do nothing, so the object is recycled and complete is invoked at most
		// once.
		onDidDie = delegate(ParticleController pc)
		{
			if(onDidDie != null) {
				pc.OnDidDie -= onDidDie;
				onDidDie = null;
				ObjectPool.SafeRecycle(go);
				if(complete != null) {
					complete();
				}
			}
		};
		particle.OnDidDie += onDidDie;

		return particle;
	}

	/// <summary>
	/// Uses the prefab's own transform position and rotation as the spawn pose.
	/// </summary>
	public static ParticleController InstantiateParticle(string name, GameObject prefab, bool activate = true, TweenDelegate.TweenCallback complete = null)
	{
		return InstantiateParticle(name, prefab, prefab.transform.position, prefab.transform.rotation, activate, complete);
	}

    /// <summary>
    /// Returns null when the container is missing or has no effect for kind; otherwise the instance
    /// is named after kind.
    /// </summary>
    public static ParticleController InstantiateGimmickParticle( GimmickAssetContainer gimmick_assets, GimmickEffectData.KIND kind, bool activate, TweenDelegate.TweenCallback complete = null)
    {
        if (gimmick_assets == null)
        {
            return null;
        }

        var prefab = gimmick_assets.GetEffectObject(kind);
        if (prefab == null)
        {
            return null;
        }

        return InstantiateParticle(kind.ToString(), prefab, true, null);
    }

	#endregion

	#region スプライトアニメーションの生成

	public static ObjectPool.InstantiateHandler CreateSpriteAnimatorInstantiator(Transform parent)
	{
		// Same placement as CreateParticleInstantiator but without adding a ParticleController.
		var ret = new ObjectPool.InstantiateHandler(delegate(GameObject prefab, Vector3 position, Quaternion rotation)
		{
			GameObject go = NGUIUtils.Instantiate(prefab, parent);
            go.transform.localPosition = new Vector3();
            go.transform.localScale = UIRootHelper.Instance.InverseLocal2DScale;
            return go;
		});
		return ret;
	}
	public static ObjectPool.RecycleHandler CreateSpriteAnimatorRecycler()
	{
		// Pooled sprite animators need no reset when reused.
		var ret = new ObjectPool.RecycleHandler(delegate(GameObject go, GameObject prefab, Vector3 position, Quaternion rotation)
		{
		});
		return ret;
	}

	/// <summary>
	/// Same one-shot pattern as InstantiateParticle, with OnDidPlay ending the animation. The
	/// prefab must carry UISpriteAnimator.
	/// </summary>
	public static UISpriteAnimator InstantiateSpriteAnimator(string name, GameObject prefab, Vector3 position, Quaternion rotation, bool activate, TweenDelegate.TweenCallback complete = null)
	{
		var go = ObjectPool.Instance.Instantiate(prefab, position, rotation, activate);
        go.name = name;
		var anim = go.GetComponent<UISpriteAnimator>();
		UISpriteAnimator.OnDidPlayHandler onDidPlay = null;
		onDidPlay = delegate(UISpriteAnimator pc)
		{
			if(onDidPlay != null) {
				pc.OnDidPlay -= onDidPlay;
				onDidPlay = null;
				ObjectPool.SafeRecycle(go);
				if(complete != null) {
					complete();
				}
			}
		};
		anim.OnDidPlay += onDidPlay;

		return anim;
	}

	#endregion

	/// <summary>
	/// CreateUIの開始地点でもある。
	/// </summary>
	/// <param name="name"></param>
	/// <param name="layer"></param>
	/// <param name="target"></param>
	/// <returns></returns>
	protected static GameObject CreateUI(string name, Transform layer, Transform target)
	{
		// Creates an empty GameObject parented to layer, optionally following target, with an
		// identity local transform.
		GameObject res = new GameObject(name);

		ConvertToUI(res, layer, target);

		// Make sure the object has the proper transform (needs to be done after ConvertToUI)
		Transform xf = res.transform;
		// Assigning Transform.parent keeps the world pose, so the local values must be reset after
		// reparenting.
		xf.localScale = Vector3.one;
		xf.localPosition = Vector3.zero;
		xf.rotation = Quaternion.identity;

		return res;
	}

	/// <summary>
	/// Copies the layer's GameObject layer so the object is drawn by the same cameras as its new
	/// parent. Setting parent keeps the world pose, so callers fix local values afterwards.
	/// </summary>
	protected static void ConvertToUI(GameObject go, Transform layer, Transform target)
	{
		go.layer = layer.gameObject.layer;

		Transform t = go.transform;
		t.parent = layer;

		// 追従先が指定されている場合はスクリーン座標追従コンポーネントを追加。
		if(target != null) {
			// An existing follower is reused, so pooled objects passing through here again do not
			// gather duplicate components.
			var follower = go.GetComponent<BattlePositionFollower>();
			if(follower == null) {
				follower = go.AddComponent<BattlePositionFollower>();
			}
			follower.Setup(target, true, true);
		}
	}

	/// <summary>
	/// Loads the scenario asynchronously onto the bottom layer at z 5 through the shared queue. On
	/// failure errCallback runs; on success the controller is stored and the atlas is read from the
	/// first child's ScenarioLayer before okCallback runs.
	/// </summary>
	public void CreateScenario(uint scenarioId, int minWidth, TweenDelegate.TweenCallback okCallback, TweenDelegate.TweenCallback errCallback)
	{
		Vector3 pos = new Vector3(0, 0, 5);

		ScenarioController.Create(scenarioId, false, false, ResourceLoadOps, _bottomLayer, minWidth, pos, delegate(ScenarioController scenario) {
			if(scenario == null) {
				errCallback();
				return;
			}
			_scenario = scenario;
            ScenarioLayer sl = new ScenarioLayer();
            foreach (Transform child in _scenario.gameObject.transform)
            {
                sl = child.gameObject.GetComponent<ScenarioLayer>();
                break;
            }
            scenarioAtlas = sl.atlas.GetComponent<UIAtlas>(); 
            okCallback();
		});
	}

	/// <summary>
	/// Not pooled; ConvertToUI runs after instantiation only to apply the middle layer's GameObject
	/// layer and parent.
	/// </summary>
	public GameObject InstantiateUnit(GameObject prefab, string goName)
	{
		GameObject go = NGUIUtils.Instantiate(prefab, _middleLayer);
		go.name = goName;
		ConvertToUI(go, _middleLayer, null);
		return go;
	}

	/// <summary>
	/// Registers the prefab with the pool on first use and then takes an instance. It reparents the
	/// instance to the top layer following target, then copies the prefab's local scale, position
	/// and rotation, because reparenting keeps world values.
	/// </summary>
	public GameObject InstantiateStatus(GameObject prefab, string goName, Transform target)
	{
        var pool = ObjectPool.Instance;
        if (!pool.IsRegistered(prefab))
        {
            pool.Register(prefab, 0, 6, null, null);
        }
        GameObject go = pool.Instantiate(prefab, true);
        ConvertToUI(go, _topLayer, target);

        var instTransform = go.transform;
        var prefTransform = prefab.transform;
        instTransform.localScale = prefTransform.localScale;
        instTransform.localPosition = prefTransform.localPosition;
        instTransform.rotation = prefTransform.rotation;
        go.name = goName;

		return go;
	}

	/// <summary>
	/// Builds a bottom-layer container that follows target, holding a child sprite at depth 0 from
	/// atlas. MakePixelPerfect sizes the sprite to its pixel size.
	/// </summary>
	public GameObject CreateUnitShadow(string goName, string spriteName, Transform target)
	{
		GameObject go = CreateUI(goName, _bottomLayer, target);

		GameObject shadowGo = new GameObject("Sprite");
		shadowGo.layer = go.layer;

		Transform shadowGoT = shadowGo.transform;
		shadowGoT.parent = go.transform;
		shadowGoT.localPosition = Vector3.zero;

		UISprite shadowSpriteS = shadowGo.AddComponent<UISprite>();
		shadowSpriteS.atlas = this.atlas;
		shadowSpriteS.depth = 0;
		shadowSpriteS.spriteName = spriteName;
		shadowSpriteS.MakePixelPerfect();

		return go;
	}

	#region ダメージ描画用

	/// <summary>
	/// pos is in UI layer local coordinates, and z is fixed at 0.
	/// </summary>
	public AnimatedHitPointsLabel InstantiateHitPoints(Vector2 pos)
	{
		var po = ObjectPool.Instance;
		GameObject pointStringGameObject = po.Instantiate(hitPointsStringPrefab, true);
		AnimatedHitPointsLabel hitPointsLabel = pointStringGameObject.GetComponent<AnimatedHitPointsLabel>();
		hitPointsLabel.transform.localPosition = new Vector3(pos.x, pos.y, 0);
		return hitPointsLabel;
	}

    /// <summary>
    /// When the label's animation completes, it is returned to the pool after the standard delay.
    /// </summary>
    public void ShowHitPoints(uint hitPoints, Vector2 pos, Color color, UIWidget.Pivot pivot, float showScale)
    {
        AnimatedHitPointsLabel lbl = InstantiateHitPoints(pos);
        lbl.Animate(hitPoints, color, pivot, showScale, delegate ()
        {
            RecycleHitPoints( lbl );
        });
    }

    /// <summary>
    /// The wait is hitPointsStringDestroyDelay plus extraDelay; for example 1.5 + 0.2 gives 1.7
    /// seconds before recycling.
    /// </summary>
    public void RecycleHitPoints( AnimatedHitPointsLabel lbl, float extraDelay = 0f ) 
	{
        StartCoroutine(RecycleHitPointsDelayed(lbl, hitPointsStringDestroyDelay + extraDelay));
	}

    protected IEnumerator RecycleHitPointsDelayed(AnimatedHitPointsLabel lbl, float delay)
    {
        yield return new WaitForSeconds(delay);
        // The label may have been destroyed during the wait, in which case nothing is recycled.
        if (lbl != null)
        {
            ObjectPool.SafeRecycle(lbl.gameObject);
        }
    }

	#endregion

    #region WeakAndReduce

    /// <summary>
    /// Optional prefab whose instances must carry WeakAndReduce; Initialize registers it only when
    /// assigned.
    /// </summary>
    public GameObject weakAndReducePrefab;
    /// <summary>
    /// Seconds to wait after a hit point label finishes before recycling it.
    /// </summary>
    public float hitPointsStringDestroyDelay = 1.5f;
    public float hitPointsStringDestroyDelayAffinity = 0.2f;

    public WeakAndReduce InstantiateWeakAndReduce(Vector2 pos)
    {
        var po = ObjectPool.Instance;
        GameObject wr_go = po.Instantiate(weakAndReducePrefab, true);
        WeakAndReduce wr_script = wr_go.GetComponent<WeakAndReduce>();
        wr_script.transform.localPosition = new Vector3(pos.x, pos.y, 0);
        return wr_script;
    }

    // 本OB書道用。書道を播放する
    public void ShowWeakAndReduce(WeakAndReduce.ANIMATION_TYPE anim_type,Vector2 pos)
    {
        WeakAndReduce wr = InstantiateWeakAndReduce(pos);
        // FinishWeakAndReduce returns the instance to the pool when playback finishes.
        wr.Play(anim_type, FinishWeakAndReduce);
    }

    // 書道書き終わった後、クリアする。
    private void FinishWeakAndReduce(WeakAndReduce wr)
    {
        if (wr != null)
        {
            ObjectPool.SafeRecycle(wr.gameObject);
        }
    }
   
    #endregion

    #region 討伐ポイント描画用

    // 討伐ポイント描画する。
    public void ShowHuntPoints(uint huntPoints, Vector2 pos, Vector2 targetPos, TweenDelegate.TweenCallback callBack)
    {
        // The label and the effects are independent: the label recycles itself when its animation
        // ends, while callBack is handed to every effect spawned below.
        var po = ObjectPool.Instance;
        GameObject pointStringGameObject = po.Instantiate(huntPointsStringPrefab, true);
        AnimatedHuntPointsLabel lbl = pointStringGameObject.GetComponent<AnimatedHuntPointsLabel>();
        lbl.Animate(pos, huntPoints, delegate ()
        {
            if (lbl != null)
            {
                ObjectPool.SafeRecycle(lbl.gameObject);
            }
        });

        // エフェクト数値を計算
        int effectNum = 2;
        // Tiers: up to 99 gives 2 effects, 100 to 249 gives 5, 250 to 499 gives 9, 500 to 699
        // gives 12, and 700 or more gives 15. For example, 300 points spawns 9 effects.
        if (huntPoints <= 99) { effectNum = 2; }
        else if (huntPoints <= 249) { effectNum = 5; }
        else if (huntPoints <= 499) { effectNum = 9; }
        else if (huntPoints <= 699) { effectNum = 12; }
        else { effectNum = 15; }

        // エフェクトポイント分だし打って、描画する。
        for (int i = 0; i < effectNum; i++)
        {
            // callBack goes to every effect, so it can fire once per effect rather than once per
            // call.
            ShowHuntPointsEffect(i, pos, targetPos, callBack);
        }
    }

    protected void ShowHuntPointsEffect(int number,Vector2 pos, Vector2 targetPos, TweenDelegate.TweenCallback callBack)
    {
        var po = ObjectPool.Instance;
        GameObject p = po.Instantiate(huntPointsEffectPrefab, true);
        HuntPointsEffect huntEffect = p.GetComponent<HuntPointsEffect>();

        // number is each effect's index within the burst; every effect returns to the pool when
        // its animation ends.
        huntEffect.Animate(number, pos, targetPos, callBack, delegate()
        {
            if (huntEffect != null)
            {
                ObjectPool.SafeRecycle(huntEffect.gameObject);
            }
        });
    }

    #endregion

    public void InstantiateCoinsGrant(Vector3 pos)
	{
        // Spawned inactive so the position is set before SetActiveDownwards activates the
        // hierarchy; the particle is recycled when it dies.
        var particle = InstantiateParticle("coins" + coinsGrantPrefab.name, coinsGrantPrefab, false);
		GameObject go = particle.gameObject;
		go.transform.localPosition = pos;
		NGUIUtils.SetActiveDownwards(go, true);
	}

	// 空のポッド
	public Pod InstantiatePod( Vector3 pos, uint rarity )
	{
		// Not recycled here; the caller owns the returned pod. Scale is reset to 1 because pooled
		// instances may have been rescaled.
		GameObject go = ObjectPool.Instance.Instantiate(podPrefab, true);
		go.transform.localPosition = pos;
        go.transform.localScale = new Vector3(1,1,1);
        Pod pod = go.GetComponent<Pod>();
		NGUIUtils.SetActiveDownwards(go, true);
        pod.RarityLevel = rarity;
        pod.EnableDepthUpdate = true;
        return pod;
	}

	public void InstantiateCharacterGrant( Vector3 pos )
	{
        // Same inactive-spawn, position, then activate sequence as InstantiateCoinsGrant.
        var particle = InstantiateParticle("characterGrant" + characterGrantPrefab.name, characterGrantPrefab, false);
		GameObject go = particle.gameObject;
		go.transform.localPosition = pos;
		NGUIUtils.SetActiveDownwards(go, true);
	}

    public void ShowChargeCounter( int count, TweenDelegate.TweenCallback complete )
	{
		
        chargeCounter.Show(count, chargeCountDuration, complete);
	}

	public GameObject InstantiateAllySkill(Transform parent)
	{
		// Not pooled; only the root object takes the parent's GameObject layer.
		GameObject inst = Instantiate(allySkillUIPrefab) as GameObject;
		inst.transform.parent = parent;
		inst.transform.localPosition = Vector3.zero;
		inst.transform.localScale = Vector3.one;
		inst.layer = parent.gameObject.layer;
		return inst;
	}

	public float chargeCountDuration = .15f;

	#region 光玉エフェクト

    public CellBallEffect InstantiateCellBallsEffect(Vector3 localStartPosition, int level, int cellCount, int cellValue)
    {
        // level indexes the LOD array directly, normally using the value from
        // CalculateBallEffectLODLevel.
        CellBallEffect cellBallEffectPrefab = this.cellBallEffectPrefab[level].prefab;
        CellBallEffect effect = null;
        if(cellBallEffectPrefab.effectType == CellBallEffectLOD.EffectMaterialType.UISprite) {
			// Sprite effects come straight from the pool and are not auto-recycled here, unlike
			// the particle branch below.
			GameObject go = ObjectPool.Instance.Instantiate(cellBallEffectPrefab.gameObject, localStartPosition, Quaternion.identity, true);
            effect = go.GetComponent<CellBallEffect>();

            NGUIUtils.SetActiveDownwards(go, true);
            go.transform.localPosition = localStartPosition;
        }
        else if(cellBallEffectPrefab.effectType == CellBallEffectLOD.EffectMaterialType.ParticleSystem) {
            var particle = InstantiateParticle( cellBallEffectPrefab.name, cellBallEffectPrefab.gameObject, localStartPosition, Quaternion.identity, true);
            effect = particle.GetComponent<CellBallEffect>();

            var ps = effect.GetComponentInChildren<ParticleSystem>();

            // The size grows by 0.016 per cell and is capped at 3. For example, 50 cells give 0.8,
            // and 188 or more cells hit the cap.
            float size = 0.02f * cellCount * 0.8f;
            if (size > 3) { size = 3; }
            ps.startSize = size;
            if (cellValue < cellBallEffectColors.Length) {
                ps.startColor = cellBallEffectColors[cellValue];
            }
        }
        // Null when the chosen prefab's type is neither UISprite nor ParticleSystem.
        return effect;
    }

    /// <summary>
    /// Returns the highest index whose minCellCount is at most the chain length, falling back to 0.
    /// For example, with minCellCount 5 and 10 at indices 1 and 2, a chain of 7 gives 1 and a chain
    /// of 12 gives 2.
    /// </summary>
    public int CalculateBallEffectLODLevel( Chain chain )
    {
        int lod = 0;
        for(int i = 1; i < this.cellBallEffectPrefab.Length; i++) {
            if(chain.Length >= cellBallEffectPrefab[i].minCellCount) {
                lod = i;
            }
        }
        return lod;
    }
    
    public float cellBallEffectDuration = 0.6f;
    public float cellBallEffectAllyDelayTime = 0.15f;
    public float cellBallEffectCellDelayTime = 0.07f;

    #endregion

    #region ダメージ数値表示について

    public float affinityHighScale = 1.5f;
    public float affinityLowScale = 0.75f;
    public float affinityHighTranslate = 20;
    public float affinityLowTranslate = -20;

    /// <summary>
    /// High returns 1.5 and Low returns 0.75 with the defaults; any other affinity returns 1.
    /// </summary>
    public float GetDamagePointsShowScale(WeaponAffinity affinity)
    {
        if (affinity == WeaponAffinity.High) {
            return affinityHighScale;
        }
        else if (affinity == WeaponAffinity.Low) {
            return affinityLowScale;
        }
        return 1f;
    }

    /// <summary>
    /// High shifts by +20 and Low by -20 with the defaults; any other affinity gives 0.
    /// </summary>
    public float GetDamagePointsShowTranslate(WeaponAffinity affinity)
    {
        if (affinity == WeaponAffinity.High) {
            return affinityHighTranslate;
        }
        else if (affinity == WeaponAffinity.Low) {
            return affinityLowTranslate;
        }
        return 0;
    }

    #endregion

    #region ポッド

    public float podStoreDuration = 1.3f;
    public float podRollingPeriod = 8f;

    #endregion

    #region 吹き出しUI

    /// <summary>
    /// One balloon per actor type is created on first use and reused. Each call retargets it,
    /// repositions its "Offset" child, and shows the text for dispDuration.
    /// </summary>
    public void ShowSpeechBalloon(uint actorType, string text, float dispDuration, Transform attachTarget, Vector3 offset, Action onComplete)
    {
        UISpeechBalloon speechBalloon = null;
        switch (actorType)
        {
            case 1: speechBalloon = this._speechBalloonAlly; break;   // 味方
            case 2: speechBalloon = this._speechBalloonEnemy; break;  // 敵
        }

        if(speechBalloon == null)
        {
            GameObject prefab = null;
            switch (actorType)
            {
                case 1: prefab = this.speechBalloonAllyPrefab; break;   // 味方
                case 2: prefab = this.speechBalloonEnemyPrefab; break;  // 敵
            }

            GameObject go = Instantiate(prefab) as GameObject;
            // The follower is added only when attachTarget is non-null, so it may be absent
            // further down.
            ConvertToUI(go, this._topLayer, attachTarget);

            go.transform.localPosition = prefab.transform.localPosition;
            go.transform.localScale = prefab.transform.localScale;

            speechBalloon = go.GetComponent<UISpeechBalloon>();

            Vector3 trPosScreen = Camera.main.camera.WorldToScreenPoint(topRight.transform.position);
            Vector3 blPosScreen = Camera.main.camera.WorldToScreenPoint(bottomLeft.transform.position);
            // The balloon's rectangle is the screen area between the two anchors, 40 pixels
            // shorter. For example, anchors at (0,0) and (1280,720) give Rect(0, 0, 1280, 680).
            Rect rect = new Rect(blPosScreen.x, blPosScreen.y, trPosScreen.x - blPosScreen.x, trPosScreen.y - blPosScreen.y - 40);

            speechBalloon.Setup(rect);

            switch (actorType)
            {
                case 1: this._speechBalloonAlly = speechBalloon; break;   // 味方
                case 2: this._speechBalloonEnemy = speechBalloon; break;  // 敵
            }
        }

        var follower = speechBalloon.gameObject.GetComponent<BattlePositionFollower>();
        // A reused balloon is pointed at the new speaker so it follows that speaker rather than
        // the previous one.
        if(follower != null) {
            follower.destroyOnNull = false;
            follower.target = attachTarget;
        }

        Transform trOffset = speechBalloon.transform.Find("Offset");
        trOffset.localPosition = offset;

        speechBalloon.Show(text, dispDuration, onComplete);
    }

    /// <summary>
    /// Hides both cached balloons without destroying them, so later calls reuse them.
    /// </summary>
    public void HideSpeechBalloon()
    {
        if(this._speechBalloonAlly != null)
        {
            this._speechBalloonAlly.Hide();
        }

        if(this._speechBalloonEnemy != null)
        {
            this._speechBalloonEnemy.Hide();
        }
    }
    #endregion

    /// <summary>
    /// 本OB特殊チェインのUI
    /// </summary>
    /// <param name="value"></param>
    #region スーパーチェインUI

    // 倍数文字
    public void ShowSuperChainTotalLabel(uint value, Action onComplete = null)
    {
        this.superChainTotalLabel.StartUI(value, onComplete);
    }

    // 本OBのThanks UI
    public void ShowSuperChainGrade(int value, Action onComplete = null)
    {
        this.superChainGrade.StartUI(value, onComplete);
    }

    // UI_090 画面下部に表示されるリーダースキルの帯
    public void ShowSuperChainLeaderSkillBanner(AllyController ally, string skillName,string description)
    {
        this.superChainLeaderSkillBanner.ShowUI(ally,skillName,description);
    }

    public void ResetSuperChainLeaderSkillBanner()
    {
        this.superChainLeaderSkillBanner.ResetState();
    }

    public void ShowLeaderSkillBanner(AllyController ally, string skillName, string description)
    {;
        this.leaderSkillBanner.ShowUI(ally, skillName, description);
    }

    #endregion

    #region

    /// <summary>
    /// Like Shake and SetScenarioColor, this does nothing until a scenario has loaded.
    /// </summary>
    public void SetScenarioFadeColor(Color color, float time)
    {
        if(_scenario != null)
        {
            _scenario.SetLayerFadeColor(color, time);
        }
    }
    
    public void Shake(float target_time, float speed, float range)
    {
        if (_scenario != null)
        {
            _scenario.Shake(target_time, speed, range);
        }
    }

    public void SetScenarioColor(Color color)
    {
        if (_scenario != null)
        {
            _scenario.SetLayerColor(color);
        }
    }
    #endregion

    #region 敵スキル名

    public void ShowEnemySkillName(string skillName, EnemyController enemy)
    {
        this.enemySkillName.ShowUI(skillName, enemy);
    }

    #endregion

    /// <summary>
    /// Null until CreateScenario succeeds; UnloadAll does not clear it.
    /// </summary>
    public UIAtlas GetScenarioUIAtlas()
    {
        return scenarioAtlas;
    }
}
