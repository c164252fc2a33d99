/*
 * Wraps the AudioSource on the same object so that one AudioSound at a time plays through it. Play
 * and PlayDelayed copy the sound's clip, volume, pitch and loop settings onto the source and
 * enable it, and Stop clears them and disables it again. The IsPlaying getter also replays the
 * clip while the sound still has repeats left, and Update calls it every frame and stops the
 * channel once it reports false. Muting stops the current sound and makes later play calls do
 * nothing. FadeOutAndStop is a coroutine that lowers the volume frame by frame until the channel
 * stops.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(AudioSource))]
public class AudioChannel : MonoBehaviourBase
{
	protected AudioSource _source;
	protected AudioSound _sound;
	protected bool _isMuted;

	protected bool _isFadingOut;

	protected override void Awake()
	{
		base.Awake();
		
		_isFadingOut = false;
		_sound = null;
		// The source stays disabled and without a clip until a play call sets it up.
		_source = audio;
		_source.playOnAwake = false;
		_source.enabled = false;
	}

	public AudioSource Source
	{
		get { return _source; }
	}

	public AudioSound Sound
	{
		get { return _sound; }
	}

	/// <summary>
	/// This getter has side effects: once the clip has ended, it replays it if repeats remain. A
	/// negative RepeatCount is never decremented, so such a sound replays without end.
	/// </summary>
	public bool IsPlaying
	{
		get
		{
			if (_isMuted)
			{
				return false;
			}

			if (_sound != null)
			{
				// A nonzero sample position counts as still playing, so a paused or scheduled clip
				// is not treated as finished.
				if (_source.isPlaying || _source.timeSamples > 0)
				{
					return true;
				}
			}

			if (_sound == null || _sound.RepeatCount == 0)
			{
				return false;
			}
			else
			{
				if (_sound.RepeatCount > 0)
				{
					_sound.RepeatCount--;
				}
				_source.enabled = true;
				_source.Play();
				return true;
			}
		}
	}

	public float Volume
	{
		get { return _source.volume; }
		set { _source.volume = value; }
	}

	public float Pitch
	{
		get { return _source.pitch; }
		set { _source.pitch = value; }
	}

	public bool Loop
	{
		get { return _source.loop; }
		set { _source.loop = value; }
	}

	public int TimeSamples
	{
		get { return _source.timeSamples; }
		set { _source.timeSamples = value; }
	}

	public float Length
	{
		get
		{
			if (_source != null && _source.clip != null)
			{
				return _source.clip.length;
			}
			return 0f;
		}
	}

	public bool IsMuted
	{
		get { return _isMuted; }
		set
		{
			if (_isMuted != value)
			{
				_isMuted = value;

				if (_isMuted)
				{
					Stop();
				}
			}
		}
	}

	/// <summary>
	/// Runs every frame, so a finished sound with no repeats left is stopped and the source is
	/// disabled within one frame.
	/// </summary>
	public void Update()
	{
		if (!IsPlaying)
		{
			Stop();
		}
	}

	public void Play(AudioSound sound)
	{
		Stop();

		if (_isMuted)
		{
			return;
		}

		_sound = sound;
		_source.clip = _sound.Clip;
		_source.volume = _sound.Volume;
		_source.pitch = _sound.Pitch;
		_source.loop = _sound.Loop;
		_source.enabled = true;
		_source.Play();
		_sound.Play();
	}

	public void PlayDelayed(AudioSound sound, double delay)
	{
		Stop();

		if (_isMuted)
		{
			return;
		}

		_sound = sound;
		_source.clip = _sound.Clip;
		_source.volume = _sound.Volume;
		_source.pitch = _sound.Pitch;
		_source.loop = _sound.Loop;
		_source.enabled = true;
		_sound.PlayDelayed(delay);
		// Uses the DSP clock so the start is sample-accurate, and the AudioSound is told the same
		// delay.
		_source.PlayScheduled(AudioSettings.dspTime + delay);
	}

	public void Stop()
	{
		if (_sound != null)
		{
			AudioSound sound = _sound;
			// Clearing the flag ends any running FadeOutAndStop at its next check.
			_isFadingOut = false;
			_sound = null;
			_source.clip = null;
			_source.enabled = false;
			// do this last so the _sound is null just in case Stop() gets called recursively
			sound.Stop();
		}
	}

	public IEnumerator FadeOutAndStop(float duration)
	{
		if (_isFadingOut)
		{
			yield break;
		}

		_isFadingOut = true;
		AudioSound fadingSound = _sound;

		// Each frame scales the volume by newDuration / duration, with the frame delta capped at
		// 0.2 s. For example, duration 1 and delta 0.1 gives a factor of 0.9. Once the remaining
		// duration reaches zero the factor becomes 0, so the next pass stops the channel.
		while (IsPlaying)
		{
			if (_source.volume < 0.01f)
			{
				Stop();
			}
			else
			{
				yield return (null);
				// Quits if another sound was started or Stop was called while waiting for the
				// frame.
				if (_sound != fadingSound || !_isFadingOut)
				{
					yield break;
				}
				float newDuration = duration - Mathf.Min(RealTimeManager.realTimeDelta, 0.2f);
				_source.volume *= Mathf.InverseLerp(0f, duration, newDuration);
				duration = newDuration;
			}
		}
	}
}
