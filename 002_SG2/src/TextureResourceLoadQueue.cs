/*
 * Turns a queued TextureResourceLoadKey into a TextureResourceHandle. The client resource manager
 * supplies a file path, and the file is read through WWW or synchronously. A coroutine on the
 * manager then decodes the bytes into an ImageTexture over several frames. Every failure ends with
 * FinishProcess(key, null), and failures after the path is known also delete the cached client
 * resource.
 */
using SG2;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TextureResourceLoadQueue : ResourceLoadQueue<TextureResourceLoadKey, TextureResourceHandle>
{
	protected delegate void OnLoadFailedHandler();

	protected TextureResourceManager _manager;

	public TextureResourceLoadQueue(int maxSimultaneous, int capacity, TextureResourceManager manager) : base(maxSimultaneous, capacity)
	{
		this._manager = manager;
	}

	protected override void Process(TextureResourceLoadKey key)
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
			TextureResourceLoadQueue.OnLoadFailedHandler failed = delegate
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

	protected IEnumerator LoadFromBytes(TextureResourceLoadKey key, byte[] bytes, TextureResourceLoadQueue.OnLoadFailedHandler failed)
	{
		string resourceId = key.resourceId;
		if (bytes == null)
		{
			failed();
			this.FinishProcess(key, null);
			yield break;
		}
		TextureLoader.ImageTexture imageTexture = new TextureLoader.ImageTexture();
		// A false result fails the load before any frame is waited on.
		bool success = imageTexture.LoadFromBytes(bytes);
		bytes = null;
		if (!success)
		{
			Dbg.Error("TextureResourceLoadQueue: Error loading texture from " + resourceId, null);
			imageTexture.Destroy();
			failed();
			this.FinishProcess(key, null);
			yield break;
		}
		// Update runs once per frame until IsLoaded; a false result destroys the image and fails
		// the load.
		while (!imageTexture.IsLoaded)
		{
			yield return null;
			if (!imageTexture.Update())
			{
				Dbg.Error("TextureResourceLoadQueue: Error loading texture from " + resourceId, null);
				imageTexture.Destroy();
				failed();
				this.FinishProcess(key, null);
				yield break;
			}
		}
		TextureResourceHandle handle = new TextureResourceHandle(resourceId, imageTexture, key.colored, this._manager);
		// The handle now owns the image and destroys it when unloaded.
		imageTexture = null;
		this.FinishProcess(key, handle);
	}
}
