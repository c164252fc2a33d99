/*
 * Turns a queued AssetBundleLoadKey into an AssetBundleHandle. The client resource manager
 * supplies a local file path, and the file is read either through a WWW coroutine or
 * synchronously. A second coroutine, run on the manager, then builds the bundle and pulls out the
 * requested asset. Every failure ends with FinishProcess(key, null). Failures after the path is
 * known also delete the cached client resource through the failed delegate.
 */
using SG2;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AssetBundleLoadQueue : ResourceLoadQueue<AssetBundleLoadKey, AssetBundleHandle>
{
	protected delegate void OnLoadFailedHandler();

	protected AssetBundleManager _manager;

	public AssetBundleLoadQueue(int maxSimultaneous, int capacity, AssetBundleManager manager) : base(maxSimultaneous, capacity)
	{
		this._manager = manager;
	}

	protected override void Process(AssetBundleLoadKey key)
	{
		if (this._manager == null)
		{
			this.FinishProcess(key, null);
			return;
		}
		ClientResourceManager clientResource = SG2Instance.ClientResource;
		if (clientResource == null)
		{
			this.FinishProcess(key, null);
			return;
		}
		clientResource.GetResource(key.resourceId, delegate(ClientResourceRequest req, ClientResourceError error, string path)
		{
			if (error != null)
			{
				this.FinishProcess(key, null);
				return;
			}
			// Removes the cached file for this id when reading or unpacking it fails.
			AssetBundleLoadQueue.OnLoadFailedHandler failed = delegate
			{
				if (clientResource != null)
				{
					clientResource.DeleteResource(key.resourceId);
				}
			};
			if (key.asyncRead)
			{
				this._manager.StartCoroutine(this.LoadFromFile(path, delegate(byte[] bytes)
				{
					this._manager.StartCoroutine(this.LoadFromBytes(key, bytes, failed));
				}));
			}
			else
			{
				this._manager.StartCoroutine(this.LoadFromBytes(key, IOUtils.ReadBinaryFile(path), failed));
			}
		});
	}

	protected IEnumerator LoadFromBytes(AssetBundleLoadKey key, byte[] bytes, AssetBundleLoadQueue.OnLoadFailedHandler failed)
	{
		string resourceId = key.resourceId;
		if (bytes == null)
		{
			failed();
			this.FinishProcess(key, null);
			yield break;
		}
		AssetBundleCreateRequest creation = AssetBundle.CreateFromMemory(bytes);
		// Drops the local reference to the array while the coroutine waits on the bundle.
		bytes = null;
		while (!creation.isDone)
		{
			yield return creation;
		}
		AssetBundle bundle = creation.assetBundle;
		if (bundle == null)
		{
			Dbg.Error("AssetBundleLoadQueue: Error creating bundle from " + resourceId, null);
			failed();
			this.FinishProcess(key, null);
			yield break;
		}
		UnityEngine.Object obj = null;
		// An empty resourceName takes the bundle's main asset. Otherwise the named asset of
		// resourceType is loaded, either blocking or through LoadAsync, depending on asyncLoad.
		if (string.IsNullOrEmpty(key.resourceName))
		{
			obj = bundle.mainAsset;
		}
		else
		{
			if (!key.asyncLoad)
			{
				obj = bundle.Load(key.resourceName, key.resourceType);
			}
			else
			{
				AssetBundleRequest loading = bundle.LoadAsync(key.resourceName, key.resourceType);
				while (!loading.isDone)
				{
					yield return loading;
				}
				obj = loading.asset;
			}
		}
		AssetBundleHandle handle = null;
		if (obj == null)
		{
			Dbg.Error("AssetBundleLoadQueue: Error loading bundle from " + resourceId, null);
			// The bundle is unloaded here because no handle will own it.
			bundle.Unload(true);
			failed();
		}
		else
		{
			handle = new AssetBundleHandle(resourceId, obj, bundle, this._manager);
		}
		obj = null;
		bundle = null;
		this.FinishProcess(key, handle);
	}
}
