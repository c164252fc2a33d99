// Stand-in for the Unity engine: AudioSource, AudioClip, AudioSettings. No sound is made; a source plays
// its clip on the engine clock (AudioSettings.dspTime) so isPlaying and timeSamples move as they would.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length;
		public int frequency = 44100;
	}

	public static class AudioSettings
	{
		/// <summary>
		/// Here this is the engine's real-time clock; Unity reads the audio system's own clock,
		/// which counts the samples played.
		/// </summary>
		public static double dspTime { get { return Time.realtimeSinceStartup; } }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;
		double startTime = -1;
		int startSample;

		double Elapsed { get { return (AudioSettings.dspTime - startTime) * pitch; } }

		public bool isPlaying
		{
			get
			{
				if (startTime < 0 || clip == null || !enabled) return false;
				if (AudioSettings.dspTime < startTime) return true;
				return loop || startSample / (double)clip.frequency + Elapsed < clip.length;
			}
		}

		public int timeSamples
		{
			get
			{
				if (startTime < 0 || clip == null || AudioSettings.dspTime < startTime) return startSample;
				int total = (int)(clip.length * clip.frequency);
				int s = startSample + (int)(Elapsed * clip.frequency);
				if (total <= 0) return 0;
				return loop ? s % total : (s < total ? s : 0);
			}
			set
			{
				startSample = value;
				if (startTime >= 0) startTime = AudioSettings.dspTime;
			}
		}

		public void Play() { PlayScheduled(AudioSettings.dspTime); }

		public void PlayScheduled(double time)
		{
			startTime = time;
		}

		public void Stop()
		{
			startTime = -1;
			startSample = 0;
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
		{
			var go = new GameObject("One shot audio");
			go.transform.position = position;
			AudioSource source = go.AddComponent<AudioSource>();
			source.clip = clip;
			source.Play();
			Object.Destroy(go, clip != null ? clip.length : 0f);
		}
	}
}
