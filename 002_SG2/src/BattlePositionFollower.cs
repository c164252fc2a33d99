/*
 * Keeps this object's x and y on the target's position, keeping its own z, on Start, after every
 * frame's updates and on Setup when asked; if the target is missing it can destroy itself instead.
 */
using UnityEngine;

public class BattlePositionFollower : MonoBehaviourBase {
    public Transform target;
    public bool destroyOnNull;

    // Use this for initialization
    protected void Start()
    {
        ForceUpdate();
    }

    // Update is called once per frame
    protected void LateUpdate()
    {
        ForceUpdate();
    }

    public void Setup(Transform target, bool destroyOnNull,  bool forceUpdate)
    {
        this.target = target;
        this.destroyOnNull = destroyOnNull;
        if( forceUpdate ) ForceUpdate();
    }

    public override void ForceUpdate()
    {
        if (target == null)
        {
            if (destroyOnNull)
            {
                Destroy(gameObject);
            }
            return;
        }

        var targetPos = target.position;
        var currentPos = _transform.position;
        // Only x and y follow the target, so the object keeps its own depth.
        targetPos.z = currentPos.z;

        // Writes the position only when it differs, which skips the assignment on frames where
        // nothing moved.
        if (currentPos != targetPos)
        {
            _transform.position = targetPos;
        }
    }
}
