/*
 * Initializes HOTween in Awake from its three Inspector flags, turns on the overwrite manager when
 * allowed, then destroys its own GameObject.
 */
using UnityEngine;
using Holoville.HOTween;

public class HOTweenInitializer : MonoBehaviour
{
    public bool permanentInstance;
    public bool renameInstanceToCountTweens;
    public bool allowOverwriteManager = true;
    
    protected void Awake()
    {
        HOTween.Init(permanentInstance, renameInstanceToCountTweens, allowOverwriteManager);

        if (allowOverwriteManager)
        {
            HOTween.EnableOverwriteManager(true);
        }
        
		Destroy(this.gameObject);
    }
}
