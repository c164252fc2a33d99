/*
 * Registry of loaded resource handles by id, shared by the concrete managers. Load queues pass new
 * handles through LoadHandle, which keeps the first handle stored for an id and retains it. A
 * handle's automatic unload calls OnWillUnloadHandle to drop its entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class ResourceManager<H> : MonoConstructable where H : class, IResourceHandle
{
	protected Dictionary<string, H> _resources;

	public delegate void OnDidLoadHandler(H handle);

	public IEnumerable<KeyValuePair<string, H>> Handles
	{
		get
		{
			using (Dictionary<string, H>.Enumerator handles = this._resources.GetEnumerator())
			{
				while (handles.MoveNext())
				{
					KeyValuePair<string, H> resource = handles.Current;
					yield return resource;
				}
			}
			yield break;
		}
	}

	protected ResourceManager()
	{
	}

	protected override bool OnConstruct()
	{
		this._resources = new Dictionary<string, H>(128);
		return true;
	}

	protected virtual void OnDestroy()
	{
		this.UnloadAll();
	}

	public virtual void UnloadAll()
	{
		Dbg.Warning("ResourceManager: Unloading all handles...", null);
		foreach (KeyValuePair<string, H> current in this._resources)
		{
			H value = current.Value;
			if (value != null)
			{
				// Unload() runs with automatic false, so handles do not call OnWillUnloadHandle
				// and change the dictionary during this loop; Clear empties it afterwards.
				value.Unload();
			}
		}
		this._resources.Clear();
	}

	protected H LoadHandle(string resourceId, H handle)
	{
		if (handle == null)
		{
			return (H)((object)null);
		}
		H handle2 = this.GetHandle(resourceId);
		// A handle for the same id already exists, so the new one is unloaded if unreferenced and
		// the stored one is returned.
		if (handle2 != null && handle2 != handle)
		{
			handle.GarbageCollect();
			return handle2;
		}
		if (!handle.Retain())
		{
			return (H)((object)null);
		}
		this._resources[resourceId] = handle;
		return handle;
	}

	public void OnWillUnloadHandle(string resourceId, H handle)
	{
		H handle2 = this.GetHandle(resourceId);
		if (handle2 != handle)
		{
			// Only the stored instance is removed; a stale handle for the id leaves the entry
			// alone.
			Dbg.Error("ResourceManager: Unloading unmanaged handle for " + resourceId, null);
		}
		else
		{
			this._resources.Remove(resourceId);
		}
	}

	protected H GetHandle(string resourceId)
	{
		H result = (H)((object)null);
		this._resources.TryGetValue(resourceId, out result);
		return result;
	}
}
