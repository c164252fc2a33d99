/*
 * Tracks unscaled real time in static fields by reading Time.realtimeSinceStartup on every Update.
 * The delta it publishes lets real-time waits keep running when game time is scaled.
 */
using UnityEngine;

public class RealTimeManager : MonoBehaviourBase
{
    protected const float DELTA_GRANULARITY = 0.001f;

    protected static float _realTime, _timeDelta, _timeStart = 0, _actual;
    protected static bool _timeStarted;

    public static float realTime { get { return _realTime; } }
    public static float realTimeDelta { get { return _timeDelta; } }

    public static bool HasExceededTimeSpan(float time, float span)
    {
        float delta = _realTime - time;
        // True once the span has elapsed or when the given time lies in the future. With realTime
        // at 10, a time of 8 and a span of 2 gives true, and a time of 11 also gives true.
        return delta < 0.0f || delta >= span;
    }

    // monobehaviour methods
    protected virtual void OnEnable()
    {
        RestartTimer();
    }

    protected void RestartTimer()
    {
        _realTime = Time.realtimeSinceStartup;
        _timeStarted = true;
        _timeStart = _realTime;
        _timeDelta = 0f;
    }
    protected void UpdateRealTimeDelta()
    {
        if (!_timeStarted)
        {
            RestartTimer();
            return;
        }

        float newRealTime = Time.realtimeSinceStartup;
        if (newRealTime < _timeStart)
        { // weird glitch where realtime goes backwards (happens on iphone on error messages)
            _timeStart = _realTime = newRealTime;
            _timeDelta = 0f;
            return;
        }

        float delta = (newRealTime - _timeStart);
        // Tiny frames do not move _timeStart, so the elapsed time keeps building up. For example,
        // 0.0004 s is skipped, and a next reading 0.0012 s past the start reports 0.0012.
        // _timeDelta keeps its previous value in the meantime.
        if (delta < DELTA_GRANULARITY)
        {// not even a millisecond elapsed, do not modify anything
            return;
        }

        _timeStart = _realTime = newRealTime; // scoot it up
        _timeDelta = delta;
    }
    protected void Update()
    {
        UpdateRealTimeDelta();
	}
}
