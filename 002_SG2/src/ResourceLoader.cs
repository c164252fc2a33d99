/*
 * Loads prefabs out of asset bundles for two kinds of resource, effects and puzzles, and keeps one
 * retained AssetBundleHandle per prefab. LoadResources maps each id to a bundle path, skips ids
 * already held and loads the rest through AssetBundleManager. It then reports whether any load
 * failed. GetResourcePrefab returns a stored prefab, and UnloadAll detaches pending callbacks and
 * releases every handle.
 */
using Holoville.HOTween.Core;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ResourceLoader : MonoConstructable
{
	public enum ResourceKind
	{
		Effect,
		Puzzle
	}

	private static ResourceLoader instance = null;

	protected ResourceLoadQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperationList resourceLoadOps;

	/// <summary>
	/// Keyed by bundle path without extension, for example effects/fire.
	/// </summary>
	protected Dictionary<string, AssetBundleHandle> resourcePrefabHandles;

	protected ResourceLoadQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperationList ResourceLoadOps
	{
		get
		{
			if (this.resourceLoadOps == null)
			{
				this.resourceLoadOps = new ResourceLoadQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperationList(8);
			}
			return this.resourceLoadOps;
		}
	}

	public static ResourceLoader Instance
	{
		get
		{
			// Found by GameObject name on first use, then constructed and kept across scene loads.
			if (ResourceLoader.instance == null)
			{
				GameObject gameObject = GameObject.Find("ResourceLoader");
				if (gameObject != null)
				{
					ResourceLoader.instance = gameObject.GetComponent<ResourceLoader>();
					if (ResourceLoader.instance != null)
					{
						ResourceLoader.instance.Construct();
						UnityEngine.Object.DontDestroyOnLoad(gameObject);
					}
				}
			}
			return ResourceLoader.instance;
		}
	}

	protected override bool OnConstruct()
	{
		this.resourcePrefabHandles = new Dictionary<string, AssetBundleHandle>();
		return true;
	}

	public void LoadResources(string[] resourceIds, ResourceLoader.ResourceKind kind, Action<bool> callback)
	{
		bool errors = false;
		// The set removes duplicate ids before any load is started.
		HashSet<string> hashSet = new HashSet<string>();
		for (int i = 0; i < resourceIds.Length; i++)
		{
			string resourceId = resourceIds[i];
			string resourcePath = this.GetResourcePath(resourceId, kind, false);
			if (!this.resourcePrefabHandles.ContainsKey(resourcePath))
			{
				hashSet.Add(resourceId);
			}
		}
		if (hashSet.Count == 0)
		{
			callback(false);
		}
		TweenDelegate.TweenCallback complete = CallbackUtils.CompleteCountDelegate(delegate
		{
			callback(errors);
		}, hashSet.Count);
		foreach (string current in hashSet)
		{
			string resourcePath2 = this.GetResourcePath(current, kind, true);
			// Example: Effect id fire gives the path effects/fire.u3d, the key effects/fire and
			// the resource name fire.
			string key = this.RemoveExtensionFromFileName(resourcePath2);
			string resourceName = this.GetResourceName(resourcePath2, kind);
			OperationQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperation item = AssetBundleManager.Instance.Load(resourcePath2, resourceName, typeof(GameObject), false, false, delegate(AssetBundleHandle handler)
			{
				if (handler == null)
				{
					errors = true;
					// complete is called once per load, whether it succeeds or fails; errors
					// records any failure for the final callback.
					complete();
				}
				else
				{
					// Two ids can map to one key, such as fire and effects/fire; the later handle
					// is released so only one reference is kept.
					if (this.resourcePrefabHandles.ContainsKey(key))
					{
						handler.Release();
						complete();
					}
					else
					{
						this.resourcePrefabHandles[key] = handler;
						complete();
					}
				}
			});
			this.ResourceLoadOps.Add(item);
		}
	}

	protected string GetResourcePath(string resourceId, ResourceLoader.ResourceKind kind, bool isIncludeExtension = true)
	{
		Dictionary<ResourceLoader.ResourceKind, string> dictionary = new Dictionary<ResourceLoader.ResourceKind, string>();
		dictionary.Add(ResourceLoader.ResourceKind.Effect, "effects");
		dictionary.Add(ResourceLoader.ResourceKind.Puzzle, "puzzle");
		string text = resourceId;
		// An id that already begins with the folder text, even without a slash, is not prefixed;
		// puzzle id 7 becomes puzzle/7.u3d.
		if (!text.StartsWith(dictionary[kind]))
		{
			text = string.Format("{0}/{1}", dictionary[kind], text);
		}
		if (!text.EndsWith(".u3d"))
		{
			text = string.Format("{0}.u3d", text);
		}
		if (!isIncludeExtension)
		{
			text = this.RemoveExtensionFromFileName(text);
		}
		return text;
	}

	protected string GetResourceName(string resourcePath, ResourceLoader.ResourceKind resourceKind)
	{
		// Effects load the bundle asset named after the file. Puzzles get an empty name, so the
		// load queue takes the bundle's main asset.
		string text = string.Empty;
		Dictionary<ResourceLoader.ResourceKind, string> dictionary = new Dictionary<ResourceLoader.ResourceKind, string>();
		dictionary.Add(ResourceLoader.ResourceKind.Effect, string.Empty);
		if (resourceKind == ResourceLoader.ResourceKind.Effect)
		{
			text = resourcePath.Substring(resourcePath.LastIndexOf("/") + 1);
			text = this.RemoveExtensionFromFileName(text);
		}
		return text;
	}

	protected string RemoveExtensionFromFileName(string fileName)
	{
		// Cuts at the last dot anywhere in the string; names with no dot, or whose only dot is at
		// index 0, are returned unchanged.
		int num = fileName.LastIndexOf(".");
		if (num > 0)
		{
			fileName = fileName.Substring(0, num);
		}
		return fileName;
	}

	public GameObject GetResourcePrefab(string resourceId, ResourceLoader.ResourceKind kind)
	{
		string resourcePath = this.GetResourcePath(resourceId, kind, false);
		if (this.resourcePrefabHandles.ContainsKey(resourcePath))
		{
			return (GameObject)(this.resourcePrefabHandles[resourcePath].Obj);
		}
		return null;
	}

	public void UnloadAll(bool destroy, bool destroyUnits)
	{
		if (this.ResourceLoadOps != null)
		{
			this.ResourceLoadOps.CancelPendingLoads();
		}
		if (destroy)
		{
			// Destroy takes effect at the end of the frame, so the handles below are still
			// released.
			UnityEngine.Object.Destroy(base.gameObject);
		}
		if (this.resourcePrefabHandles != null)
		{
			foreach (string current in this.resourcePrefabHandles.Keys)
			{
				AssetBundleHandle assetBundleHandle = this.resourcePrefabHandles[current];
				if (assetBundleHandle != null)
				{
					GameObject o = assetBundleHandle.Obj as GameObject;
					ObjectPool.SafeClear(o, false);
					// Gives back the reference that LoadResources stored.
					assetBundleHandle.Release();
				}
			}
			this.resourcePrefabHandles.Clear();
		}
	}
}
