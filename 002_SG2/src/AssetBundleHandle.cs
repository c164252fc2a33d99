/*
 * Ties a loaded asset to the AssetBundle it came from, so unloading the handle also unloads the
 * bundle and, on automatic unload, removes the handle from its AssetBundleManager.
 */
using System;
using UnityEngine;

public class AssetBundleHandle : ResourceHandle<UnityEngine.Object>
{
	protected AssetBundleManager _manager;

	protected AssetBundle _bundle;

	public AssetBundleHandle(string resourceId, UnityEngine.Object obj, AssetBundle bundle, AssetBundleManager manager) : base(resourceId, obj)
	{
		this._bundle = bundle;
		this._manager = manager;
	}

	public override bool Retain()
	{
		// After Unload has cleared the bundle, any further retain is refused.
		if (this._bundle == null)
		{
			Dbg.Error("ResourceHandle: Cannot retain " + this._resourceId + " as null", null);
			return false;
		}
		return base.Retain();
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
		base.Unload(automatic);
		if (this._bundle != null)
		{
			// Passing true also destroys the assets loaded from the bundle, Obj included.
			this._bundle.Unload(true);
			this._bundle = null;
		}
	}
}
