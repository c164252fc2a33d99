/*
 * Animates one trail particle line: it floats up and down on local Y with an endless yoyo tween,
 * and Hide stops the tween and the particle.
 */
using System;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

public class AllyTrailLineController : MonoConstructable
{
    protected ParticleController    _particle;
    protected Tweener               _idleTween;
    
    protected override bool OnConstruct ()
    {
        _particle = gameObject.GetComponent<ParticleController>();
        return true;
    }
    
    protected void OnDestroy()
    {
        UnloadAll();
    }

    public void UnloadAll ()
    {
        KillMotions();
    }

    protected void KillMotions ()
    {
        HOTweenUtils.Kill(ref _idleTween);
    }

    public void Show (float rangeMin, float rangeMax, float speed)
    {
        Construct();

        float y = UnityEngine.Random.Range (rangeMin, rangeMax);
        // Random.Range with ints leaves out the upper bound, so the values run 1 to 9 and the sign
        // flips for 6 to 9, four times in nine.
        if ((UnityEngine.Random.Range(1, 10) > 5) == true) y = -y;
        
        IdleFloat (y, speed);
    }

    public void Hide (bool clear)
    {
        Construct();
        
        KillMotions();
        _particle.Stop (clear);
    }

    /// <summary>
    /// The line starts at local X and Y zero, keeping its Z, and tweens to -y and back forever.
    /// Each leg lasts |y| / speed, so y = 20 at speed 40 takes 0.5 s.
    /// </summary>
    protected void IdleFloat (float y, float speed)
    {
        // local Y でアニメーション
        Transform t = _transform;
        Vector3 pos = t.localPosition;
        pos.x = 0;
        pos.y = y;
        pos.y = 0;
        t.localPosition = pos;
        
        float _playTime = Mathf.Abs(y) / speed;
        ABSTweenPlugin posYMotion = new PlugVector3Y (-y, EaseType.EaseInOutSine, false); 
        TweenParms parms = new TweenParms().Prop("localPosition", posYMotion).Loops(-1, LoopType.YoyoInverse);
        
        // Any earlier tween is killed first so only one float runs at a time.
        HOTweenUtils.Kill(ref _idleTween);
        _idleTween = HOTween.To(t, _playTime, parms);
    }
}
