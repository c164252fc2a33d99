/*
 * Shares texture handles through a scene singleton. Load hands back an existing handle at once
 * after retaining it, and otherwise queues a load. The queued result passes through LoadHandle
 * before it reaches the caller.
 */
using UnityEngine;

public class TextureResourceManager : ResourceManager<TextureResourceHandle>
{
	protected TextureResourceLoadQueue _queue;

	protected static TextureResourceManager _instance = null;
	/// <summary>
	/// Stays null until the scene has a GameObject with exactly this name that carries this
	/// component.
	/// </summary>
	public static TextureResourceManager Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = GameObject.Find("TextureResourceManager");
				if (go != null)
				{
					_instance = go.GetComponent<TextureResourceManager>();
					if (_instance != null)
					{
						_instance.Construct();
					}
				}
			}
			
			return _instance;
		}
	}

	protected override bool OnConstruct()
	{
		_queue = new TextureResourceLoadQueue(5, 32, this);
		return base.OnConstruct();
	}

	/// <summary>
	/// Clearing the static makes the next Instance access search the scene again.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public override void UnloadAll()
	{
		// cancels all loading
		_queue.IsPaused = true;
		base.UnloadAll();
	}

	/// <summary>
	/// A null return means complete has already run synchronously. complete is called without a
	/// null check, so it must be non-null.
	/// </summary>
	public OperationQueue<TextureResourceLoadKey, TextureResourceHandle>.EnqueueOperation Load(string resourceId, bool colored, bool asyncRead, ResourceManager<TextureResourceHandle>.OnDidLoadHandler complete)
	{
		if (string.IsNullOrEmpty(resourceId))
		{
			// invalid handle
			Dbg.Error("TextureResourceManager: Cannot load null texture resource id");
			complete(null);
			return null;
		}
		else
		{
			// load existing handle
			TextureResourceHandle handle = GetHandle(resourceId);
			if (handle != null)
			{
				// retain existing handle
				if (!handle.Retain())
				{
					// couldn't load
					handle = null;
				}

				// return retained handle
				complete(handle);
				return null;
			}

			// load new handle
			TextureResourceLoadKey key = new TextureResourceLoadKey();
			key.resourceId = resourceId;
			key.colored = colored;
			key.asyncRead = asyncRead;
			return _queue.Enqueue(key, delegate(TextureResourceLoadKey key2, TextureResourceHandle handle2)
			{
				// this is called on completion of loading or if the resource was already cached while processing queue item
				handle2 = LoadHandle(key2.resourceId, handle2);
				complete(handle2);
			});
		}
	}
}
