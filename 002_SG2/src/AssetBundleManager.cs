/*
 * Keeps one AssetBundleHandle per resource id and hands out retained references. A request for an
 * id already held is answered at once. Any other request goes through an AssetBundleLoadQueue
 * built with maxSimultaneous 5 and capacity 32, and each finished handle is stored via LoadHandle
 * before the caller's callback runs.
 */
using System;
using UnityEngine;

public class AssetBundleManager : ResourceManager<AssetBundleHandle>
{
	protected static AssetBundleManager _instance = null;

	protected AssetBundleLoadQueue _queue;

	public static AssetBundleManager Instance
	{
		get
		{
			// Found lazily by GameObject name; stays null if no such object or component exists.
			if (AssetBundleManager._instance == null)
			{
				GameObject gameObject = GameObject.Find("AssetBundleManager");
				if (gameObject != null)
				{
					AssetBundleManager._instance = gameObject.GetComponent<AssetBundleManager>();
					if (AssetBundleManager._instance != null)
					{
						AssetBundleManager._instance.Construct();
					}
				}
			}
			return AssetBundleManager._instance;
		}
	}

	protected override bool OnConstruct()
	{
		this._queue = new AssetBundleLoadQueue(5, 32, this);
		return base.OnConstruct();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (AssetBundleManager._instance == this)
		{
			AssetBundleManager._instance = null;
		}
	}

	public override void UnloadAll()
	{
		this._queue.IsPaused = true;
		base.UnloadAll();
	}

	public OperationQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperation Load(string resourceId, string resourceName, Type resourceType, bool asyncRead, bool asyncLoad, ResourceManager<AssetBundleHandle>.OnDidLoadHandler complete)
	{
		// Empty ids and ids already held complete synchronously and return null, so a null return
		// does not by itself mean failure.
		if (string.IsNullOrEmpty(resourceId))
		{
			Dbg.Error("AssetBundleManager: Cannot load null bundle resource id", null);
			complete(null);
			return null;
		}
		AssetBundleHandle handle = base.GetHandle(resourceId);
		if (handle != null)
		{
			// The caller receives one extra reference and must Release it; if Retain fails, null
			// is passed instead.
			if (!handle.Retain())
			{
				handle = null;
			}
			complete(handle);
			return null;
		}
		AssetBundleLoadKey assetBundleLoadKey = new AssetBundleLoadKey();
		assetBundleLoadKey.resourceId = resourceId;
		assetBundleLoadKey.resourceName = resourceName;
		assetBundleLoadKey.resourceType = resourceType;
		assetBundleLoadKey.asyncRead = asyncRead;
		assetBundleLoadKey.asyncLoad = asyncLoad;
		return this._queue.Enqueue(assetBundleLoadKey, delegate(AssetBundleLoadKey key2, AssetBundleHandle handle2)
		{
			handle2 = this.LoadHandle(key2.resourceId, handle2);
			complete(handle2);
		});
	}
}
