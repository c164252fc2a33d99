/*
 * Plays a pooled effect that flies from a start point to an end point along a randomly curved
 * cubic Bézier path, shown either as a sprite animation or as a particle system. Play resets the
 * visuals and hands off to SetTween, which builds one HOTween Sequence for the movement and, for
 * sprites, a shrinking scale. When the sequence completes, it hides and resets the sprite
 * animator, invokes the caller's callback, and recycles the object to ObjectPool.
 * CellBallEffectLOD pairs a minimum cell count with the prefab to use.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using Holoville.HOTween.Core;
using TweenCallback = Holoville.HOTween.Core.TweenDelegate.TweenCallback;

/// <summary>
/// セルがボールになって移動する時のエフェクト
/// </summary>
[System.Serializable]
public class CellBallEffectLOD
{
    /// <summary>
    /// Chooses which components Awake, Play and the completion callback use.
    /// </summary>
    public enum EffectMaterialType
    {
        UISprite,
        ParticleSystem,
    }

    /// <summary>
    /// 適用さいそう数
    /// </summary>
    public int minCellCount = 0;

    /// <summary>
    /// 表示する画像のプレファ
    /// </summary>
    public CellBallEffect prefab = null;
}

/// <summary>
/// セルがボールになって移動する時のエフェクト
/// </summary>
public class CellBallEffect : MonoBehaviour
{
    /// <summary>
    /// エフェクト種類
    /// </summary>
    public CellBallEffectLOD.EffectMaterialType effectType;

    /// <summary>
    /// エフェクトの表示に使うanim
    /// </summary>
    protected UISpriteAnimator _animator = null;

    /// <summary>
    /// Fetched in Awake only for UISprite effects; it stays null for the particle type.
    /// </summary>
    protected UISprite _sprite = null;

    /// <summary>
    /// エフェクト終了後に呼ばれる
    /// </summary>
    protected TweenCallback _onfinish;

    /// <summary>
    /// モーション 
    /// </summary>
    protected Sequence _seq;

    /// <summary>
    /// エフェクトが発生している間変化する方向
    /// </summary>
    protected static float curvedirection = 1.0f;

    /// <summary>
    /// 設定
    /// </summary>
    private void Awake()
    {
        if (effectType == CellBallEffectLOD.EffectMaterialType.UISprite)
        {
            _animator = GetComponent<UISpriteAnimator>();
            _sprite = GetComponent<UISprite>();
            // Hidden until Play, so a pooled instance shows nothing while idle.
            _sprite.enabled = false;
        }

        _onfinish = null;
    }

    /// <summary>
    /// 終了処理
    /// </summary>
    private void OnDestroy()
    {
        // Kills the running sequence so it does not keep tweening a destroyed transform.
        HOTweenUtils.Kill(ref _seq);
    }

    /// <summary>
    /// 開始地点から終点までの動く間のキーフレーム作成
    /// </summary>
    /// <param name="duration">徐去る終了までの時間</param>
    /// <param name="start">開始座標</param>
    /// <param name="end">終点座標</param>
    private void SetTween(float delay, float duration, Vector2 start, Vector2 end, float endDelay)
    {
        Vector2 direction = end - start;
        // Crossing with the z axis gives a unit vector perpendicular to the flight line, used to
        // bend the path sideways.
        Vector2 basedir = (Vector2)Vector3.Cross(direction, new Vector3(0.0f, 0.0f, 1.0f)).normalized;

        float curveHeight = UnityEngine.Random.Range(5.0f, 200.0f) * curvedirection;
        // curvedirection is static and shared by every instance, so successive balls arc to
        // alternating sides.
        curvedirection = -curvedirection;
        // Control points sit at 40% and 80% along the line, offset by 1.2 and 0.5 times the curve
        // height, giving a bulge near the start that flattens toward the end.
        Vector2 curve1 = Vector2.Lerp(start, end, 0.4f) + basedir * curveHeight * 1.2f;
        Vector2 curve2 = Vector2.Lerp(start, end, 0.8f) + basedir * curveHeight * 0.5f;

        CubicBezierInterpolate2 interpolate = new CubicBezierInterpolate2(start, end, curve1, curve2);
        // Samples ten points on the curve; the path plugin then moves linearly between them.
        Vector3[] keyFrames = new Vector3[10];
        interpolate.InterpolatePositions(ref keyFrames);

        // 終了時
        TweenCallback onCompleteTween = () =>
        {
            if (effectType == CellBallEffectLOD.EffectMaterialType.UISprite)
            {
                _sprite.enabled = false;
                _animator.Stop();
                // 起動前の設定へ戻しておく
                _animator.UsePixelScale = false;
                _animator.PixelScale = Vector2.one;
            }

            if (_onfinish != null)
                _onfinish();

            // Recycling comes last so the callback runs while the object is still in place.
            ObjectPool.SafeRecycle(gameObject);
        };

        // 描画のやつ
        var seq = new Sequence(new SequenceParms().OnComplete(onCompleteTween));

        TweenParms tw = new TweenParms();
        tw.Prop("localPosition", new PlugVector3Path(keyFrames, EaseType.EaseInCubic, false, PathType.Linear));

        seq.Insert(delay, HOTween.To(transform, duration, tw));

        // アニメーションの再生
        if (effectType == CellBallEffectLOD.EffectMaterialType.UISprite)
        {
            tw = new TweenParms();
            tw.Prop("PixelScale", new PlugVector2(new Vector2(0.2f, 0.2f), EaseType.EaseInExpo, false));
            seq.Insert(delay, HOTween.To(_animator, duration, tw));
        }

        // add another move for end delay
        if (endDelay > 0)
        {
            tw = new TweenParms();
            // This z-only tween lasts duration + endDelay, which lengthens the sequence so
            // completion fires endDelay after the path ends.
            tw.Prop("localPosition", new PlugVector3Z(0.0f, EaseType.Linear, true));
            seq.Insert(delay, HOTween.To(transform, duration + endDelay, tw));
        }

        // Kills any sequence left from an earlier play, so a reused pooled object never runs two
        // at once.
        HOTweenUtils.Kill(ref _seq);
        _seq = seq;
        _seq.Play();
    }

    /// <summary>
    /// 呼び出すとき
    /// </summary>
    public void Play(Transform target, float delay, float duration, float endDelay, Vector2 startPosition, Vector2 endPosition, uint type, TweenCallback onFinish)
    {
        _onfinish = onFinish;
        transform.localPosition = startPosition;

        if (effectType == CellBallEffectLOD.EffectMaterialType.UISprite)
        {
            // 描画とアニメ再生は namidaの移動の timeline時間に合わせて処理する
            _sprite.enabled = true;
            // UsePixelScale is enabled so the PixelScale tween shows; the completion callback
            // turns it back off.
            _animator.UsePixelScale = true;
            _animator.PixelScale = Vector2.one;
            _animator.Play(TypeToName(type), true);
        }
        else if (effectType == CellBallEffectLOD.EffectMaterialType.ParticleSystem)
        {
            // Particle effects need a ParticleController on the same object.
            var particleController = GetComponent<ParticleController>();
            particleController.ForceRestart();
        }

        SetTween(delay, duration, startPosition, endPosition, endDelay);
    }

    /// <summary>
    /// 種類ID変換
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    private string TypeToName(uint type)
    {
        // Any type other than sword, gun or bit falls back to "shield".
        if (type == (uint)SpecialPanel.Damage.ARMS_TYPE_SWORD)
        {
            return "sword";
        }
        else if (type == (uint)SpecialPanel.Damage.ARMS_TYPE_GUN)
        {
            return "gun";
        }
        else if (type == (uint)SpecialPanel.Damage.ARMS_TYPE_BIT)
        {
            return "bit";
        }
        
        return "shield";
    }
}
