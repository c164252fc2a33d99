/*
 * Reference-counted wrapper around a loaded object. Retain and Release count users, and the last
 * Release unloads with automatic set, which subclasses use to tell their manager.
 */
using UnityEngine;

public abstract class ResourceHandle<T> : IResourceHandle where T : class
{
	protected T _obj;

	protected uint _refCount;

	protected string _resourceId;

	public T Obj
	{
		get
		{
			return this._obj;
		}
	}

	public uint RefCount
	{
		get
		{
			return this._refCount;
		}
	}

	public ResourceHandle(string resourceId, T obj)
	{
		this._resourceId = resourceId;
		this._refCount = 0u;
		this._obj = obj;
	}

	public virtual bool Retain()
	{
		// uint.MaxValue is the ceiling; one more retain would wrap the count to zero.
		if (this._refCount >= 4294967295u)
		{
			Dbg.Error("ResourceHandle: Too many retains", null);
			return false;
		}
		this._refCount += 1u;
		return true;
	}

	public virtual void Release()
	{
		// Releasing at zero logs an error but still unloads.
		if (this._refCount <= 0u)
		{
			Dbg.Error("ResourceHandle: Trying to unload " + this._resourceId + " too many times", null);
		}
		else
		{
			this._refCount -= 1u;
			if (this._refCount > 0u)
			{
				return;
			}
		}
		this.Unload(true);
	}

	public void GarbageCollect()
	{
		// Unloads without notifying a manager, and only when no one holds a reference.
		if (this._refCount <= 0u)
		{
			this.Unload(false);
		}
	}

	public void Unload()
	{
		this.Unload(false);
	}

	protected virtual void Unload(bool automatic)
	{
		this._obj = (T)((object)null);
	}
}
