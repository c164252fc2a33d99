// Stand-in for the Unity engine: Animation, Animator, AnimationCurve, ParticleSystem. Nothing is drawn;
// each keeps what it is told to play on the engine clock.
using System.Collections.Generic;

namespace UnityEngine
{
	// Length of the state's clip; no clips are written here, so 0.
	public class AnimationState
	{
		public float length { get; internal set; }
	}

	// Clips are art that is not written here: an Animation holds none, so a clip looked up by name is null.
	public class Animation : Behaviour
	{
		public AnimationState this[string name] { get { return null; } }

		public bool Play(string animation) { return false; }

		public void Stop() { }
	}

	public class Animator : Behaviour
	{
		internal string state;

		public void Play(string stateName) { state = stateName; }
	}

	public struct Keyframe
	{
		public float time;
		public float value;

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
		}
	}

	public class AnimationCurve
	{
		readonly Keyframe[] keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys ?? new Keyframe[0];
		}

		// Linear between keys, held at the ends.
		public float Evaluate(float time)
		{
			if (keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
				if (time <= keys[i].time)
				{
					Keyframe a = keys[i - 1], b = keys[i];
					return b.time > a.time ? Mathf.Lerp(a.value, b.value, (time - a.time) / (b.time - a.time)) : b.value;
				}
			return keys[keys.Length - 1].value;
		}
	}

	public class ParticleSystem : Component
	{
		public float duration = 5f;
		public bool loop = true;
		public float startDelay;
		public float startSize = 1f;
		public Color startColor = Color.white;
		float startTime = -1f;

		public void Play(bool withChildren = true)
		{
			startTime = Time.time;
			if (withChildren) foreach (ParticleSystem c in Children()) c.Play(false);
		}

		public void Stop(bool withChildren = true)
		{
			startTime = -1f;
			if (withChildren) foreach (ParticleSystem c in Children()) c.Stop(false);
		}

		public void Clear(bool withChildren = true) { }

		public bool IsAlive(bool withChildren = true)
		{
			if (startTime >= 0f && (loop || Time.time < startTime + startDelay + duration)) return true;
			if (withChildren)
				foreach (ParticleSystem c in Children())
					if (c.IsAlive(false)) return true;
			return false;
		}

		ParticleSystem[] Children()
		{
			var list = new List<ParticleSystem>(GetComponentsInChildren<ParticleSystem>(true));
			list.Remove(this);
			return list.ToArray();
		}
	}
}
