/*
 * Keeps one pool per prefab so instances can be handed out again instead of being created anew.
 * Instantiate takes a live instance from the free stack, or makes one through the
 * InstantiateHandler or Object.Instantiate, and records it in _used. SafeRecycle looks it up there
 * to push it back; it destroys the object when the stack is full or the object never came from a
 * pool. SafeClear drops pools and destroys what they hold.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// プレハブごとに使い終わったインスタンスを取っておき、次の Instantiate で使い回す。
/// 取っておくのは Register の max 個まで。使い回すときは RecycleHandler で初期化し直す。
/// </summary>
public class ObjectPool
{
	public delegate GameObject InstantiateHandler(GameObject prefab, Vector3 position, Quaternion rotation);
	public delegate void RecycleHandler(GameObject go, GameObject prefab, Vector3 position, Quaternion rotation);

	protected class Pool
	{
		public GameObject prefab;
		public int max;
		public InstantiateHandler instantiator;
		public RecycleHandler recycler;
		public Stack<GameObject> free = new Stack<GameObject>();
	}

	protected static ObjectPool _instance;

	protected Dictionary<GameObject, Pool> _pools = new Dictionary<GameObject, Pool>();
	// 貸し出し中のインスタンス → 元のプール
	protected Dictionary<GameObject, Pool> _used = new Dictionary<GameObject, Pool>();

	public static ObjectPool Instance
	{
		get
		{
			if (_instance == null) {
				_instance = new ObjectPool();
			}
			return _instance;
		}
	}

	public bool IsRegistered(GameObject prefab)
	{
		return prefab != null && _pools.ContainsKey(prefab);
	}

	/// <summary>
	/// preallocate 個を先に作っておく
	/// </summary>
	public void Register(GameObject prefab, int preallocate, int max, InstantiateHandler instantiator, RecycleHandler recycler)
	{
		if (prefab == null || IsRegistered(prefab)) {
			return;
		}
		Pool pool = new Pool();
		pool.prefab = prefab;
		pool.max = max;
		pool.instantiator = instantiator;
		pool.recycler = recycler;
		_pools[prefab] = pool;
		// Preallocation stops at max, e.g. preallocate 10 with max 4 builds only 4 inactive
		// instances.
		for (int i = 0; i < preallocate && i < max; ++i) {
			GameObject go = Create(pool, prefab.transform.position, prefab.transform.rotation);
			go.SetActive(false);
			pool.free.Push(go);
		}
	}

	public GameObject Instantiate(GameObject prefab, bool activate)
	{
		return Instantiate(prefab, prefab.transform.position, prefab.transform.rotation, activate);
	}

	public GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation, bool activate)
	{
		Pool pool;
		if (!_pools.TryGetValue(prefab, out pool)) {
			// An unregistered prefab gets a pool with no handlers and a limit of int.MaxValue, so
			// every recycled instance of it is kept.
			Register(prefab, 0, int.MaxValue, null, null);
			pool = _pools[prefab];
		}

		GameObject go = null;
		// 破棄済み (シーン遷移など) のものは飛ばす
		while (go == null && pool.free.Count > 0) {
			go = pool.free.Pop();
		}
		if (go == null) {
			go = Create(pool, position, rotation);
		} else if (pool.recycler != null) {
			pool.recycler(go, prefab, position, rotation);
		} else if (pool.instantiator == null) {
			go.transform.position = position;
			go.transform.rotation = rotation;
		}
		_used[go] = pool;
		go.SetActive(activate);
		return go;
	}

	protected GameObject Create(Pool pool, Vector3 position, Quaternion rotation)
	{
		if (pool.instantiator != null) {
			return pool.instantiator(pool.prefab, position, rotation);
		}
		return Object.Instantiate(pool.prefab, position, rotation) as GameObject;
	}

	/// <summary>
	/// プールから出したものはプールに戻し (max を超える分は破棄)、それ以外は破棄する
	/// </summary>
	public static void SafeRecycle(GameObject go)
	{
		if (go == null) {
			return;
		}
		Pool pool;
		if (_instance == null || !_instance._used.TryGetValue(go, out pool)) {
			Object.Destroy(go);
			return;
		}
		_instance._used.Remove(go);
		// Destroyed objects still in the stack count toward max; e.g. with max 3 and three entries
		// already free, the returned object is destroyed.
		if (pool.free.Count >= pool.max) {
			Object.Destroy(go);
			return;
		}
		go.SetActive(false);
		pool.free.Push(go);
	}

	/// <summary>
	/// すべてのプールを空にして登録も消す。取っておいたものは破棄、貸し出し中のものは戻されたときに破棄される
	/// </summary>
	public static void SafeClear()
	{
		if (_instance == null) {
			return;
		}
		// Keys are copied because SafeClear(prefab) removes entries from _pools during the loop.
		foreach (GameObject prefab in new List<GameObject>(_instance._pools.Keys)) {
			SafeClear(prefab, false);
		}
	}

	/// <summary>
	/// prefab のプールを空にして登録を消す。destroyUsed なら貸し出し中のものも破棄する
	/// </summary>
	public static void SafeClear(GameObject prefab, bool destroyUsed = true)
	{
		Pool pool;
		if (_instance == null || prefab == null || !_instance._pools.TryGetValue(prefab, out pool)) {
			return;
		}
		_instance._pools.Remove(prefab);
		foreach (GameObject go in pool.free) {
			if (go != null) {
				Object.Destroy(go);
			}
		}
		pool.free.Clear();
		// Iterates a copy since entries are removed from _used inside the loop; with destroyUsed
		// false, the removal alone means a later SafeRecycle no longer finds the object and
		// destroys it.
		foreach (KeyValuePair<GameObject, Pool> pair in new List<KeyValuePair<GameObject, Pool>>(_instance._used)) {
			if (pair.Value == pool) {
				_instance._used.Remove(pair.Key);
				if (destroyUsed && pair.Key != null) {
					Object.Destroy(pair.Key);
				}
			}
		}
	}
}
