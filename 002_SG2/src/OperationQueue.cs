/*
 * A keyed work queue that runs at most maxSimultaneous operations at once. Enqueue records each
 * key once, along with its per-call handlers, and Process pulls keys in FIFO order into the
 * abstract Process(K). The subclass reports each result through FinishProcess, which calls the
 * handlers and then either starts more work or raises OnDidStop. Pausing only blocks new starts,
 * and unpausing resumes them.
 */
using System.Collections.Generic;

public abstract class OperationQueue<K, V>
{
	public delegate void OnDidProcessHandler(K k, V v);
	public delegate void OnDidStopHandler();

	public event OnDidStopHandler OnDidStop;
	public event OnDidProcessHandler OnDidProcess;
	
	protected int _simultaneous;
	protected int _maxSimultaneous;

	/// <summary>
	/// Holds every key that is queued or in progress, mapped to its handlers; the list is null when
	/// no handler was given. A key stays here until it finishes.
	/// </summary>
	protected Dictionary<K, List<EnqueueOperation>> _keys;
	protected List<K> _queue;

	protected bool _isPaused;

	public OperationQueue(int maxSimultaneous, int capacity)
	{
		_simultaneous = 0;
		_maxSimultaneous = maxSimultaneous;

		_queue = new List<K>(capacity);
		_keys = new Dictionary<K, List<EnqueueOperation>>(capacity);
	}

	public bool IsPaused
	{
		get { return _isPaused; }

		set
		{
			if (value != _isPaused)
			{
				_isPaused = value;
				if (!_isPaused)
				{
					// Resume any paused operations
					Process();
				}
			}
		}
	}

	public bool IsRunning
	{
		get { return _simultaneous > 0; }
	}

	protected bool IsEmpty
	{
		get { return _queue.Count == 0; }
	}

	protected bool Contains(K k)
	{
		return _keys.ContainsKey(k);
	}

	protected EnqueueOperation EnqueueNew(K k, OnDidProcessHandler h)
	{
		List<EnqueueOperation> ops = null;
		EnqueueOperation op = null;
		if (h != null)
		{
			ops = new List<EnqueueOperation>(1);
			op = new EnqueueOperation(h);
			ops.Add(op);
		}
		_keys[k] = ops;
		_queue.Add(k);
		return op;
	}

	protected EnqueueOperation EnqueueExisting(K k, OnDidProcessHandler h)
	{
		EnqueueOperation op = null;
		if (h != null)
		{
			List<EnqueueOperation> ops = _keys[k];
			if (ops == null)
			{
				ops = new List<EnqueueOperation>(1);
				_keys[k] = ops;
			}
			op = new EnqueueOperation(h);
			ops.Add(op);
		}
		return op;
	}

	public EnqueueOperation Enqueue(K k, OnDidProcessHandler h = null)
	{
		EnqueueOperation op;
		if (!Contains(k))
		{
			op = EnqueueNew(k, h);
		}
		else
		{
			// A key that is already queued or running is not queued again. Its new handler is
			// attached to the existing entry and fires when that entry finishes.
			op = EnqueueExisting(k, h);
		}
		Process();
		return op;
	}

	protected void Process()
	{
		while (_simultaneous < _maxSimultaneous && !_isPaused && !IsEmpty)
		{
			Dequeue();
		}
	}

	protected void Dequeue()
	{
		K k = _queue[0];
		_queue.RemoveAt(0);
		
		// The count is raised before Process(k) runs, so a subclass that finishes synchronously
		// still leaves the count balanced.
		_simultaneous++;
		Process(k);
	}

	protected abstract void Process(K k);

	/// <summary>
	/// Must be called exactly once for each dequeued key. The key is removed before the handlers
	/// run, so a handler can enqueue the same key as a fresh operation.
	/// </summary>
	protected void FinishProcess(K k, V v)
	{
		List<EnqueueOperation> ops = _keys[k];
		_keys.Remove(k);

		_simultaneous--;

		ProcessHandlers(ops, k, v);
		
		// OnDidStop fires only when nothing is running and nothing more will start, either because
		// the queue is empty or because it is paused.
		if (_simultaneous == 0 && (_isPaused || IsEmpty))
		{
			if (OnDidStop != null)
			{
				OnDidStop();
			}
		}
		else
		{
			Process();
		}
	}

	/// <summary>
	/// Calls the global OnDidProcess first and then each per-call handler, returning how many were
	/// invoked.
	/// </summary>
	protected virtual uint ProcessHandlers(List<EnqueueOperation> ops, K k, V v)
	{
		uint count = 0;
		if (OnDidProcess != null)
		{
			count++;
			OnDidProcess(k, v);
		}
		if (ops != null)
		{
			foreach (EnqueueOperation op in ops)
			{
				if (op != null && op.handler != null)
				{
					count++;
					op.handler(k, v);
				}
			}
		}
		return count;
	}

	public class EnqueueOperation
	{
		public OnDidProcessHandler handler;

		public EnqueueOperation(OnDidProcessHandler handler)
		{
			this.handler = handler;
		}
	}
}
