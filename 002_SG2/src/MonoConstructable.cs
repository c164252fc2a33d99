using UnityEngine;

// represents a unity3d MonoBehaviour that is constructed at Awake time
// use this for all MonoBehaviours instead of using Awake/Start/Update, use Construct/ForceUpdate
public abstract class MonoConstructable : MonoBehaviourBase
{
    // member data
    protected bool _isConstructed;

    // constructors
    protected MonoConstructable() { }

    // public methods -----------------------------------------------------------------
    // methods
    protected override void Awake()
    {
        // Awake forwards here so Construct can also be called early by other code.
        Construct();
    }
    
    public void Construct()
    {
        // Guards against running twice; a false from OnConstruct lets a later call retry.
        if (!_isConstructed)
        {
            base.Awake(); // call base
            _isConstructed = OnConstruct();
        }
    }

    protected virtual bool OnConstruct() { return false; }
}
