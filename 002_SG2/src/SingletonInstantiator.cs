/*
 * The first instance builds a persistent Singletons parent and creates a named copy of each prefab
 * under it. Every instance then destroys its own GameObject, and later instances skip creation
 * because the static field is already set.
 */
using UnityEngine;

public class SingletonInstantiator : MonoBehaviour
{
    public GameObject[] prefabs;

    protected static GameObject _singletons = null;

    void Awake()
    {
        if (_singletons == null)
        {
            _singletons = new GameObject("Singletons");
            foreach (var prefab in prefabs)
            {
                GameObject go = Instantiate(prefab) as GameObject;
                go.name = prefab.name;
                go.transform.parent = _singletons.transform;
            }
            DontDestroyOnLoad(_singletons);
        }

        // destroy myself
        Destroy(gameObject);
    }
}
