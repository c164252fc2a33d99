/*
 * Handle for a decoded image that also owns a Material made from it, colored or not. Unloading
 * destroys both and, when triggered by the last Release, removes the handle from its
 * TextureResourceManager.
 */
using System;
using UnityEngine;

public class TextureResourceHandle : ResourceHandle<TextureLoader.ImageTexture>
{
	protected TextureResourceManager _manager;

	protected Material _material;

	public Material Material
	{
		get
		{
			return this._material;
		}
	}

	public TextureResourceHandle(string resourceId, TextureLoader.ImageTexture obj, bool colored, TextureResourceManager manager) : base(resourceId, obj)
	{
		this._manager = manager;
		this._material = base._obj.CreateMaterial(colored);
	}

	protected override void Unload(bool automatic)
	{
		if (this._manager != null)
		{
			if (automatic)
			{
				this._manager.OnWillUnloadHandle(this._resourceId, this);
			}
			this._manager = null;
		}
		if (this._material != null)
		{
			this._material.mainTexture = null;
			UnityEngine.Object.Destroy(this._material);
			this._material = null;
		}
		if (this._obj != null)
		{
			// A non-zero count here means the handle was unloaded directly, for example by the
			// manager's UnloadAll, while still in use.
			if (this._refCount != 0u)
			{
				Dbg.Warning(string.Concat(new object[]
				{
					"TextureResourceHandle: Unloading ",
					this._resourceId,
					" with ",
					this._refCount,
					" references still active"
				}), null);
			}
			base._obj.Destroy();
			base._obj = null;
		}
	}
}
