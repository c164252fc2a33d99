// Stand-in for the Unity engine: what a coroutine can yield (WaitForSeconds, WaitForEndOfFrame, a Coroutine, an AsyncOperation).
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	// Anything a coroutine waits on until it is done (WWW, asset bundle requests).
	internal interface IWaitable
	{
		bool keepWaiting { get; }
	}

	public class AsyncOperation : YieldInstruction, IWaitable
	{
		public bool isDone { get; internal set; }
		bool IWaitable.keepWaiting { get { return !isDone; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { None, NextFrame, Seconds, EndOfFrame, Child, Waitable }

		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal readonly string methodName;
		internal Wait wait;
		internal int readyFrame;
		internal float resumeTime;
		internal Coroutine child;
		internal Coroutine waiter;
		internal IWaitable waitable;
		internal bool finished;
		internal bool stopped;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.routine = routine;
			this.methodName = methodName;
		}

		internal bool over { get { return finished || stopped; } }
	}
}
