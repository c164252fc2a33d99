/*
 * Wraps a tween callback so that it runs only after being invoked a set number of times; each
 * wrapper keeps its own captured counter.
 */
using System;
using Holoville.HOTween.Core;

public class CallbackUtils
{
    public CallbackUtils()
    {
    }

    /// <summary>
    /// Returns null when complete is null. With max 3, calls one and two do nothing, call three
    /// runs complete, and later calls log an error. A max of 0 or less never runs complete.
    /// </summary>
    public static TweenDelegate.TweenCallback CompleteCountDelegate(TweenDelegate.TweenCallback complete, int max)
    {
        if (complete == null)
        {
            return null;
        }

        int count = 0;
        TweenDelegate.TweenCallback callback = () =>
        {
            count++;
            if (count > max)
            {
                Dbg.Error("Unexpected call to delegate", null);
            }
            else if (count == max)
            {
                complete();
            }
        };
        return callback;
    }

    /// <summary>
    /// Counts the same way, but each call before max passes the new count to next; max 3 gives
    /// next(1), next(2), then complete.
    /// </summary>
    public static TweenDelegate.TweenCallback CompleteCountDelegate(TweenDelegate.TweenCallback complete, Action<int> next, int max)
    {
        if (complete == null)
        {
            return null;
        }

        int count = 0;
        TweenDelegate.TweenCallback callback = () =>
        {
            count++;
            if (count > max)
            {
                Dbg.Error("Unexpected call to delegate", null);
            }
            else if (count == max)
            {
                complete();
            }
            else if (next != null)
            {
                next(count);
            }
        };
        return callback;
    }
}
