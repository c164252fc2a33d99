using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Shows a texture in a sibling UITexture, owned either as a shared retained handle or as a locally
/// owned image texture plus material.
/// </summary>
public class ResourceUITexture : MonoConstructable
{
	public delegate void OnDidLoadHandler(ResourceUITexture t, bool success);

	protected UITexture _uiTexture;
	protected OperationQueue<TextureResourceLoadKey, TextureResourceHandle>.EnqueueOperation _resourceLoadOp;
	protected TextureResourceHandle		_imageTextureHandle;
	protected TextureLoader.ImageTexture _imageTexture;
	protected Material _material;
	private TextureLoader.ImageTexture _pendingImageTexture;
	public bool autoEnable = true;

	public UITexture Texture { get
	{
		Construct();
		return _uiTexture;
	}}

	/// <summary>
	/// A pending load doesn't count as loaded, so calling Load twice while waiting cancels and
	/// restarts the first request.
	/// </summary>
	public virtual bool IsLoaded { get
	{
		// we're "loaded" if the uitexture is valid and we have a handle or image texture
		return (_uiTexture != null && (_imageTextureHandle != null || _imageTexture != null));
	}}

	protected override bool OnConstruct()
	{
		_uiTexture = _transform.GetComponent<UITexture>();
		return true;
	}

	protected virtual void OnDestroy()
	{
		Unload();
		if (_pendingImageTexture != null)
		{
			_pendingImageTexture.Destroy();
			_pendingImageTexture = null;
		}
	}

	/// <summary>
	/// Reads raw image bytes from a TextAsset in Resources; an empty or missing asset fails
	/// synchronously through the callback.
	/// </summary>
	public void LoadFromResources(string resourceId, bool colored, OnDidLoadHandler complete)
	{
		// return true if we're already loaded
		if (IsLoaded)
		{
			if (complete != null)
			{
				complete(this, true);
			}
		}
		else
		{
			// load the resource as a text asset
			TextAsset textAsset = (TextAsset)UnityEngine.Resources.Load(resourceId, typeof(TextAsset));
			if (textAsset == null || textAsset.bytes == null || textAsset.bytes.Length <= 0)
			{
				// couldn't load
				if (textAsset != null)
				{
					UnityEngine.Resources.UnloadAsset(textAsset);
					textAsset = null;
				}

				if (complete != null)
				{
					complete(this, false);
				}
				return;
			}

			// load into image texture
			TextureLoader.ImageTexture imageTexture = new TextureLoader.ImageTexture();
			bool result = imageTexture.LoadFromBytes(textAsset.bytes);

			// unload the text asset
			UnityEngine.Resources.UnloadAsset(textAsset);
			textAsset = null;

			// error?
			if (!result)
			{
				//Log error
				Dbg.Error("ResourceUITexture: Error loading texture from " + resourceId);
				imageTexture.Destroy();
				if (complete != null)
				{
					complete(this, false);
				}
				return;
			}

			// completed?
			else if (imageTexture.IsLoaded)
			{
				CompleteLoadFromResources(resourceId, imageTexture, colored, complete);
			}

			// async load required?
			else
			{
				// Decoding didn't finish at once, so the loader is polled once per frame by the
				// coroutine.
				_pendingImageTexture = imageTexture;
				StartCoroutine(LoadFromResourcesDelayed(resourceId, imageTexture, colored, complete));
			}
		}
	}

	protected IEnumerator LoadFromResourcesDelayed(string resourceId, TextureLoader.ImageTexture imageTexture, bool colored, OnDidLoadHandler complete)
	{
		// update the loader
		while (true)
		{
			yield return null;
			// The first Update runs only after one yielded frame; a false result ends the load as
			// a failure.
			if (!imageTexture.Update())
			{
				//Log error
				Dbg.Error("TextureResourceLoadQueue: Error loading texture from " + resourceId);
				if (_pendingImageTexture == imageTexture)
				{
					_pendingImageTexture = null;
				}
				imageTexture.Destroy();
				if (complete != null)
				{
					complete(this, false);
				}

				// exit coroutine
				yield break;
			}
			else if (imageTexture.IsLoaded)
			{
				break;
			}
		}

		if (_pendingImageTexture == imageTexture)
		{
			_pendingImageTexture = null;
		}
		CompleteLoadFromResources(resourceId, imageTexture, colored, complete);
	}

	protected void CompleteLoadFromResources(string resourceId, TextureLoader.ImageTexture imageTexture, bool colored, OnDidLoadHandler complete)
	{
		// Clears any earlier handle or texture first so the previous material and image texture
		// aren't leaked.
		Unload();

		// store the image texture in our local variable
		_imageTexture = imageTexture;

		// create material
		_material = imageTexture.CreateMaterial(colored);

		// apply to our UITexture
		ApplyTexture(_imageTexture, _material);
		
		// completed
		if (complete != null)
		{
			complete(this, true);
		}
	}

	/// <summary>
	/// Returns true when already loaded or when the result came synchronously; false means an
	/// operation is still queued.
	/// </summary>
	public bool Load(string resourceId, bool colored, bool asyncRead, OnDidLoadHandler complete = null)
	{
		// just return true if we're alreday loaded
		if (IsLoaded)
		{
			if (complete != null)
			{
				complete(this, true);
			}
			return true;
		}

		// cancel any pending loads
		CancelPendingLoad();

		// A null Instance here throws, so the manager object must exist in the scene before the
		// first load.
		_resourceLoadOp = TextureResourceManager.Instance.Load(resourceId, colored, asyncRead, delegate(TextureResourceHandle imageTextureHandle)
		{
			if (imageTextureHandle == null)
			{
				// something went wrong trying to load the resource
				if (complete != null)
				{
					complete(this, false);
				}
				return;
			}

			// unload again
			Unload();

			// store handle in a member variable, constructing resource if necessary
			_imageTextureHandle = imageTextureHandle;
	
			// apply to our UITexture
			ApplyTexture(imageTextureHandle.Obj, imageTextureHandle.Material);
	
			// completed
			if (complete != null)
			{
				complete(this, true);
			}
		}
		);
		
		// return false if we started a resource loading operation
		return _resourceLoadOp == null;
	}

	/// <summary>
	/// Detaches the handler instead of removing the queued item, so the load may finish but no
	/// longer touches this widget.
	/// </summary>
	protected void CancelPendingLoad()
	{
		// cancel any pending loads
		if (_resourceLoadOp != null)
		{
			_resourceLoadOp.handler = null;
			_resourceLoadOp = null;
		}
	}

	public virtual void Unload()
	{
		// disable our texture, clear it, immediately disable it
		if (_uiTexture != null)
		{
			// clear our texture when it isn't shared through a handle
			if (_imageTextureHandle == null)
			{
				_uiTexture.mainTexture = null;
			}

			// clear our material
			_uiTexture.material = null;

			// disable
			_uiTexture.enabled = false;
		}

		// cancel any pending loads
		CancelPendingLoad();

		// release our imageTextureHandle
		if (_imageTextureHandle != null)
		{
			// The field is cleared before Release so the handle can't be released twice if this
			// runs again during release.
			TextureResourceHandle h = _imageTextureHandle;
			_imageTextureHandle = null;
			h.Release();
			h = null;
		}

		// release our material
		if (_material != null)
		{
			// material must not reference a texture after it's destroyed
			_material.mainTexture = null;
			UnityEngine.Object.Destroy(_material);
			_material = null;
		}

		// release our lock local image texture
		if (_imageTexture != null)
		{
			_imageTexture.Destroy();
			_imageTexture = null;
		}
	}

	protected void ApplyTexture(TextureLoader.ImageTexture imageTexture, Material material)
	{
		// upon kicking off a load, we need to immediately initialize the various properties of the UITexture,
		// so that it will correctly layout after enabling, but before the load completed.
		UITexture	uiTexture = Texture;

		// enable the renderer setting the texture.
		uiTexture.enabled = autoEnable;

		// apply the material
		uiTexture.material = material;

		// only set the rect, as setting serializable members causes NGUI to think it's "dirty"?
		uiTexture.uvRect = imageTexture.UVRect;

		// update our scale
		UpdateScale(imageTexture.ImageWidth, imageTexture.ImageHeight);
	}

	/// <summary>
	/// Scale is in pixels: a 256x128 image gives localScale (256, 128, 1).
	/// </summary>
	protected virtual void UpdateScale(int sWidth, int sHeight)
	{
		// set our scale to texture
		_uiTexture.transform.localScale = new Vector3(sWidth, sHeight, 1);
	}
}
