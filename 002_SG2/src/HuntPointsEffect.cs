/*
 * Flies an object from its position to a target along a cubic Bézier curve with a random bend,
 * using a HOTween sequence. The start is delayed by a per-effect number, the end-of-flight
 * callback plays a sound for even numbers and stops the particle, and callBack fires only for
 * number 0. complete runs when the whole sequence ends, and OnDestroy kills any running sequence.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;

public class HuntPointsEffect : MonoBehaviour
{
    public ParticleSystem particle;
    protected Sequence _seq;

    protected void OnDestroy()
    {
        HOTweenUtils.Kill(ref _seq);
    }

    protected void SetBezierPath(Vector3[] path, Vector2 startPos, Vector2 targetPos)
    {
        float Xmax = 0.5f;
        float Ymax = 0.2f;
        // ここを乱数に渡す引数で制御。
        Vector2 rand = new Vector2(UnityEngine.Random.Range(-Xmax, Xmax), UnityEngine.Random.Range(-Ymax, Ymax));
        // Control points for start (0,0) and target (4,0): middle is (2,0), fixPos1 is (1,0), a
        // quarter of the way from the start, and fixPos2 is that point moved up to ±0.5 in x and
        // ±0.2 in y.
        Vector2 middlePos = targetPos + (startPos - targetPos) / 2;
        Vector2 fixPos1 = middlePos + (startPos - targetPos) / 4;
        Vector2 fixPos2 = fixPos1 + rand;
        Vector2 fixPos3 = middlePos;
        new CubicBezierInterpolate2(startPos, targetPos, fixPos2, fixPos3).InterpolatePositions(ref path);
    }

    public void Animate(int number, Vector2 pos, Vector2 targetPos, TweenDelegate.TweenCallback callBack, TweenDelegate.TweenCallback complete = null)
    {
        transform.localPosition = pos;
        Vector3[] path = new Vector3[10];
        // The path starts at the world position reached after setting the local position, and the
        // tween animates "position", so targetPos is treated as a world position.
        SetBezierPath(path, transform.position, targetPos);
        
        Sequence seq = new Sequence(new SequenceParms()
        .OnComplete( () =>
        {
            if (complete != null)
                complete();    
        }));
        // The delay staggers effects by number; for example, number 10 waits 0.5 seconds.
        seq.AppendInterval(number / 20.0f);
        var tp = new TweenParms();
        tp.Ease(EaseType.EaseInQuart);
        tp.Prop("position", new PlugVector3Path(path, EaseType.EaseInQuart, false, PathType.Curved));
        seq.Append(HOTween.To(transform, 1.0f, tp));
        seq.AppendCallback(() =>
        {
            // number % 2 != 1 holds for even numbers, so the sound plays on every other effect.
            if (number % 2 != 1) SoundManager.Instance.PlaySE("11", 0.7f, 1.0f);
            particle.Stop();
            if (number == 0)
            {
                callBack();
            }
        });
        seq.AppendInterval(1.0f);
        // Any earlier sequence on this object is killed before the new one replaces it, so two
        // flights never run at once.
        HOTweenUtils.Kill(ref _seq);
        _seq = seq;
        _seq.Play();
    }
}
