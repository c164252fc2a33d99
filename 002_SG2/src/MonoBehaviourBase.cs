using UnityEngine;
using System.Collections;

// represents a unity3d MonoBehaviour that is constructed at Awake time
// use this for all MonoBehaviours instead of using Awake/Start/Update, use Construct/ForceUpdate
public class MonoBehaviourBase : MonoBehaviour
{
    // member data
    protected Transform _transform;

    // public methods -----------------------------------------------------------------
    // accessors
    public new Transform transform
    {
        get
        {
            return _transform;
        }
    }
    public Transform Transform
    {
        get
        {
            return _transform;
        }
    }

    // methods
    protected virtual void Awake()
    {
        // Turns off OnGUI layout passes for this behaviour.
        useGUILayout = false;
        _transform = gameObject.transform;
    }

    // coroutines
    public static IEnumerator WaitForRealTimeSeconds(float seconds)
    {
        float current = 0f;
        // Counts unscaled time, so it still ends when Time.timeScale is 0.
        while (current < seconds)
        {
            yield return null;
            // Needs an active RealTimeManager; without one the delta stays 0 and the loop never
            // ends.
            current += RealTimeManager.realTimeDelta;
        }
    }
    
    // update methods
    public virtual void ForceUpdate() { }
}
