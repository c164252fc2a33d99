/*
 * Shared base for resource load queues. It adds a coroutine that reads a local file into bytes and
 * disposes of any handle that no waiting operation received. It also offers a list for detaching
 * the callbacks of a batch of enqueued operations.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class ResourceLoadQueue<K, H> : OperationQueue<K, H> where K : ResourceLoadKey where H : class, IResourceHandle
{
	public class EnqueueOperationList
	{
		protected List<OperationQueue<K, H>.EnqueueOperation> _ops;

		public EnqueueOperationList(int capacity)
		{
			this._ops = new List<OperationQueue<K, H>.EnqueueOperation>(capacity);
		}

		public void Add(OperationQueue<K, H>.EnqueueOperation op)
		{
			if (op != null)
			{
				this._ops.Add(op);
			}
		}

		/// <summary>
		/// Clears each operation's handler, then empties the list.
		/// </summary>
		public void CancelPendingLoads()
		{
			foreach (OperationQueue<K, H>.EnqueueOperation current in this._ops)
			{
				if (current != null)
				{
					if (current.handler != null)
					{
						current.handler = null;
					}
				}
			}
			this._ops.Clear();
		}
	}

	protected delegate void OnDidLoadFromFileHandler(byte[] bytes);

	public ResourceLoadQueue(int maxSimultaneous, int capacity) : base(maxSimultaneous, capacity)
	{
	}

	protected IEnumerator LoadFromFile(string filePath, ResourceLoadQueue<K, H>.OnDidLoadFromFileHandler complete)
	{
		byte[] bytes = null;
		// complete is called exactly once: with null on a WWW error or empty data, otherwise with
		// the file's bytes.
		using (WWW www = new WWW("file://" + filePath))
		{
			yield return www;
			if (!string.IsNullOrEmpty(www.error))
			{
				Dbg.Error("ResourceLoadQueue: Error while reading resource from " + filePath + ": " + www.error, null);
				www.Dispose();
				complete(bytes);
				yield break;
			}
			bytes = www.bytes;
			www.Dispose();
		}
		if (bytes == null || bytes.Length <= 0)
		{
			bytes = null;
			Dbg.Error("ResourceLoadQueue: No resource data could be read from " + filePath, null);
		}
		complete(bytes);
	}

	protected override uint ProcessHandlers(List<OperationQueue<K, H>.EnqueueOperation> ops, K key, H handle)
	{
		uint num = base.ProcessHandlers(ops, key, handle);
		// When the base returns zero, GarbageCollect unloads the handle unless something has
		// retained it.
		if (num == 0u && handle != null)
		{
			handle.GarbageCollect();
			handle = (H)((object)null);
		}
		return num;
	}
}
