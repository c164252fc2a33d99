/*
 * Data-driven HOTween playback. HOTMotionTween serializes one property tween: target, property,
 * plug type and value, timing, easing, loops and event names; HOTMotionSeq holds an array of them.
 * Play kills whatever is running, then starts each entry as its own Tweener or, when isSequence is
 * set, inserts them into one looping Sequence at their startTime. The event names in onStart and
 * onComplete are raised through OnDidStart and OnDidComplete with the name as the parameter. The
 * copy constructors let one configured motion play on another hierarchy by looking up each target
 * again under a reference Transform.
 */
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using System;
using UnityEngine;


[Serializable]
public class HOTMotionTween
{
    /// <summary>
    /// Selects the plugin PlayTweener builds; the X, Y and Z kinds use only that component of
    /// vector3Value.
    /// </summary>
    public enum PlugType
    {
        PlugVector3,
        PlugVector3X,
        PlugVector3Y,
        PlugVector3Z,
        PlugFloat,
        PlugInt,
        PlugColor,
        PlugVector3Shake,
    }

    public enum TweenMethod
    {
        To,
        From,
    }

    public string id;

    public Transform target;
    /// <summary>
    /// Child path looked up under a reference Transform by the copy constructor; empty means the
    /// reference itself.
    /// </summary>
    public string targetName;
    /// <summary>
    /// Type name of a component on target to tween instead of the Transform.
    /// </summary>
    public string componentName;

    public string property;
    public bool isRelative;

    public TweenMethod tweenMethod;
    public PlugType plugType;
    public Vector3 vector3Value;
    public float floatValue;
    public int intValue;
    public Color colorValue;

    /// <summary>
    /// Offset inside a sequence; unused when isSequence is false.
    /// </summary>
    public float startTime;
    public float delay;
    public bool speedBased;
    public float duration;
    public EaseType easeType;
    public LoopType loopType;
    public int loops;

    public string onStart;
    public string onComplete;

    /// <summary>
    /// Live tweener in non-sequence mode; marked NonSerialized so it is not saved with the data.
    /// </summary>
    [NonSerialized]
    public Tweener _tweener = null;

    public HOTMotionTween()
    {

    }

    /// <summary>
    /// Copies every setting; with a non-null reference the target is looked up again, and
    /// reference.Find yields null when the child path is absent.
    /// </summary>
    public HOTMotionTween(HOTMotionTween other, Transform reference)
    {
        target = other.target;
        targetName = other.targetName;

        if (reference != null)
        {
            if (String.IsNullOrEmpty(targetName))
            {
                target = reference;
            }
            else
            {
                target = reference.Find(targetName);
            }
        }

        componentName = other.componentName;

        property = other.property;
        isRelative = other.isRelative;

        tweenMethod = other.tweenMethod;
        plugType = other.plugType;
        vector3Value = other.vector3Value;
        floatValue = other.floatValue;
        intValue = other.intValue;
        colorValue = other.colorValue;

        startTime = other.startTime;
        delay = other.delay;
        speedBased = other.speedBased;
        duration = other.duration;

        easeType = other.easeType;
        loopType = other.loopType;
        loops = other.loops;

        onStart = other.onStart;
        onComplete = other.onComplete;
    }

    /// <summary>
    /// Entries with no property serve only as event markers in sequence mode.
    /// </summary>
    public bool IsEmpty
    {
        get { return string.IsNullOrEmpty(property); }
    }
}

[Serializable]
public class HOTMotionSeq
{
    /// <summary>
    /// Receives the event name stored in onStart or onComplete.
    /// </summary>
    public delegate void OnEventHandler(string parameter);
    public event OnEventHandler OnDidStart;
    public event OnEventHandler OnDidComplete;

    /// <summary>
    /// True plays all tweens in one Sequence; false runs them independently.
    /// </summary>
    public bool isSequence;
    public LoopType loopType;
    public int loops = -1;     // -1 means infinity
    public HOTMotionTween[] tweens;

    [NonSerialized]
    protected Sequence _seq = null;

    public HOTMotionSeq()
    {

    }

    /// <summary>
    /// Builds new tween objects from other's, so the copy's runtime tweeners start null and stay
    /// separate from other's.
    /// </summary>
    public HOTMotionSeq(HOTMotionSeq other, Transform reference = null)
    {
        this.isSequence = other.isSequence;
        this.loopType = other.loopType;
        this.loops = other.loops;
        this.tweens = new HOTMotionTween[other.tweens.Length];
        for (int i = 0; i < this.tweens.Length; ++i)
        {
            this.tweens[i] = new HOTMotionTween(other.tweens[i], reference);
        }
    }

    /// <summary>
    /// Builds the plugin for the entry's plug type, adds loops, the summed delay, speed basis and
    /// event callbacks, then starts it with HOTween.To or From on the resolved instance.
    /// </summary>
    protected Tweener PlayTweener(HOTMotionTween motion, float delay = 0)
    {
        ABSTweenPlugin plugin;

        switch (motion.plugType)
        {
            case HOTMotionTween.PlugType.PlugVector3X:
                plugin = new PlugVector3X(motion.vector3Value.x, motion.easeType, motion.isRelative);
                break;
            case HOTMotionTween.PlugType.PlugVector3Y:
                plugin = new PlugVector3Y(motion.vector3Value.y, motion.easeType, motion.isRelative);
                break;
            case HOTMotionTween.PlugType.PlugVector3Z:
                plugin = new PlugVector3Z(motion.vector3Value.z, motion.easeType, motion.isRelative);
                break;
            case HOTMotionTween.PlugType.PlugFloat:
                plugin = new PlugFloat(motion.floatValue, motion.easeType, motion.isRelative);
                break;
            case HOTMotionTween.PlugType.PlugInt:
                plugin = new PlugInt(motion.intValue, motion.easeType, motion.isRelative);
                break;
            case HOTMotionTween.PlugType.PlugColor:
                plugin = new PlugColor(motion.colorValue, motion.easeType, motion.isRelative);
                break;
            case HOTMotionTween.PlugType.PlugVector3Shake:
                plugin = new PlugVector3Shake(motion.vector3Value, motion.easeType, motion.isRelative);
                break;
            case HOTMotionTween.PlugType.PlugVector3:
            default:
                plugin = new PlugVector3(motion.vector3Value, motion.easeType, motion.isRelative);
                break;
        }

        TweenParms parms = new TweenParms();
        parms.NewProp(motion.property, plugin);
        parms.Loops(motion.loops, motion.loopType);
        parms.Delay(motion.delay + delay);

        if (motion.speedBased)
        {
            parms.SpeedBased();
        }

        TweenDelegate.TweenCallback callback;

        callback = GetTweenerStartCallback(motion);
        if (callback != null)
        {
            parms.OnStart(callback);
        }

        callback = GetTweenerCompleteCallback(motion);
        if (callback != null)
        {
            parms.OnComplete(callback);
        }

        // Tweens the Transform unless componentName names a component found on it; an unknown name
        // falls back to the Transform.
        object instance = motion.target;
        if (!string.IsNullOrEmpty(motion.componentName))
        {
            object component = motion.target.GetComponent(motion.componentName);
            if (component != null)
            {
                instance = component;
            }
        }

        switch (motion.tweenMethod)
        {
            case HOTMotionTween.TweenMethod.To:
                return HOTween.To(instance, motion.duration, parms);

            case HOTMotionTween.TweenMethod.From:
                return HOTween.From(instance, motion.duration, parms);

            default:
                return HOTween.To(instance, motion.duration, parms);
        }
    }

    protected TweenDelegate.TweenCallback GetTweenerStartCallback(HOTMotionTween motion)
    {
        if (string.IsNullOrEmpty(motion.onStart))
        {
            return null;
        }

        // The handler is read when the tween fires, so subscribers added after Play still get the
        // event.
        return delegate
        {
            if (this.OnDidStart != null)
            {
                this.OnDidStart(motion.onStart);
            }
        };
    }

    protected TweenDelegate.TweenCallback GetTweenerCompleteCallback(HOTMotionTween motion)
    {
        if (string.IsNullOrEmpty(motion.onComplete))
        {
            return null;
        }

        return delegate
        {
            if (this.OnDidComplete != null)
            {
                this.OnDidComplete(motion.onComplete);
            }
        };
    }

    /// <summary>
    /// Counts both start and complete matches, so one entry that uses the name for both adds 2.
    /// </summary>
    public int GetEventNameCount(string eventName)
    {
        int count = 0;

        foreach (HOTMotionTween tween in tweens)
        {
            if (tween.onStart == eventName)
            {
                count++;
            }

            if (tween.onComplete == eventName)
            {
                count++;
            }
        }

        return count;
    }

    public void Play(float delay = 0)
    {
        Sequence seq = null;
        // Killing first stops repeated Play calls from stacking tweens on the same properties.
        Kill();

        if (isSequence)
        {
            SequenceParms seqParms = new SequenceParms();
            seqParms.Loops(loops, loopType);

            seq = new Sequence(seqParms);
        }

        foreach (HOTMotionTween motion in tweens)
        {
            if (seq == null)
            {
                // Without a sequence each entry starts at once, shifted only by its own delay plus
                // delay; startTime plays no part.
                Tweener tweener = PlayTweener(motion, delay);
                motion._tweener = tweener;
            }
            else
            {
                if (!motion.IsEmpty)
                {
                    // In a sequence the extra delay goes into the insert time rather than into the
                    // tweener.
                    Tweener tweener = PlayTweener(motion);
                    seq.Insert(motion.startTime + delay, tweener);
                }
                else
                {
                    TweenDelegate.TweenCallback callback;
                    float time;

                    callback = GetTweenerStartCallback(motion);
                    time = motion.startTime + delay;
                    if (callback != null)
                    {
                        seq.InsertCallback(time, callback);
                    }

                    callback = GetTweenerCompleteCallback(motion);
                    if (callback != null)
                    {
                        // An empty entry's complete event comes duration after its start event,
                        // but at least 0.01 s later: startTime 1, delay 0 and duration 0 put the
                        // events at 1 and 1.01.
                        time = Mathf.Max(time + 0.01f, time + motion.duration);
                        seq.InsertCallback(time, callback);
                    }
                }
            }
        }

        if (seq != null)
        {
            // Kill and Complete use _seq in sequence mode; the entries' _tweener fields are not
            // set there.
            _seq = seq;
            seq.Play();
        }
    }

    public void Kill()
    {
        if (tweens != null)
        {
            foreach (HOTMotionTween motion in tweens)
            {
                HOTweenUtils.Kill(ref motion._tweener);
            }
        }

        HOTweenUtils.Kill(ref _seq);
    }

    /// <summary>
    /// Jumps to the end: the whole sequence if there is one, otherwise each live tweener.
    /// </summary>
    public void Complete()
    {
        if (_seq != null)
        {
            _seq.Complete();
            return;
        }

        foreach (HOTMotionTween motion in tweens)
        {
            if (motion._tweener != null)
            {
                motion._tweener.Complete();
            }
        }
    }
}
