/*
 * Plays background music and sound effects through capped sets of AudioChannel objects, each on a
 * child GameObject holding an AudioSource and kept in separate BGM and SE lists. PlayBGM and
 * PlaySE build an AudioSound from a clip that LoadResource loads and caches. A channel is free
 * while its Sound is null, and GetNewChannel hands out a free one or creates one up to the cap.
 * Mute flags are pushed to every channel of their kind. UnloadAndStopAll fades everything out and
 * releases cached clips and the theme song.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// BGM と SE の再生。AudioSound に AudioChannel (AudioSource 1つずつ) を貸し出す。
/// クリップは Resources の "sounds/bgm/名前" / "sounds/se/名前" から読む。
/// 最初に Instance を参照したときに、シーンをまたいで残る GameObject に作られる。
/// </summary>
public class SoundManager : MonoBehaviour
{
	public delegate void OnDidUpdateMuteStateHandler(bool isMuted);

	public const int MAX_BGM_CHANNELS = 4;
	public const int MAX_SE_CHANNELS = 16;

	protected static SoundManager _instance;

	public event OnDidUpdateMuteStateHandler OnDidUpdateBGMMuteState;

	protected List<AudioChannel> _bgmChannels = new List<AudioChannel>();
	protected List<AudioChannel> _seChannels = new List<AudioChannel>();
	protected Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();
	protected bool _isBGMMuted;
	protected bool _isSEMuted;
	protected BundledAudioSound _themaSongAudio;

	public static SoundManager Instance
	{
		get
		{
			if (_instance == null) {
				GameObject go = new GameObject("SoundManager");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<SoundManager>();
			}
			return _instance;
		}
	}

	public static string GetResourceId(string name, bool isBGM = false)
	{
		// E.g. ("title", true) gives "sounds/bgm/title" and ("click") gives "sounds/se/click";
		// IsPlayingBGM compares against the same form.
		return (isBGM ? "sounds/bgm/" : "sounds/se/") + name;
	}

	protected void Awake()
	{
		// AddComponent runs Awake at once, so _instance is already set when Instance assigns it; a
		// SoundManager placed in a scene becomes the instance only if none exists yet.
		if (_instance == null) {
			_instance = this;
		}
	}

	public bool IsBGMMuted
	{
		get { return _isBGMMuted; }
		set
		{
			// Unchanged values return early, so OnDidUpdateBGMMuteState fires only on a real
			// change; IsSEMuted below has no such check and no event.
			if (_isBGMMuted == value) {
				return;
			}
			_isBGMMuted = value;
			foreach (AudioChannel channel in _bgmChannels) {
				channel.IsMuted = value;
			}
			if (OnDidUpdateBGMMuteState != null) {
				OnDidUpdateBGMMuteState(value);
			}
		}
	}

	public bool IsSEMuted
	{
		get { return _isSEMuted; }
		set
		{
			_isSEMuted = value;
			foreach (AudioChannel channel in _seChannels) {
				channel.IsMuted = value;
			}
		}
	}

	/// <summary>
	/// 差し替えると前の曲は止めて解放する
	/// </summary>
	public BundledAudioSound ThemaSongAudio
	{
		get { return _themaSongAudio; }
		set
		{
			if (_themaSongAudio != null && _themaSongAudio != value) {
				_themaSongAudio.Unload();
			}
			_themaSongAudio = value;
		}
	}

	/// <summary>
	/// 空いているチャンネル。なければ上限まで作る。上限に達していれば null
	/// </summary>
	public AudioChannel GetNewChannel(bool isBGM)
	{
		List<AudioChannel> channels = isBGM ? _bgmChannels : _seChannels;
		foreach (AudioChannel channel in channels) {
			if (channel != null && channel.Sound == null) {
				return channel;
			}
		}
		if (channels.Count >= (isBGM ? MAX_BGM_CHANNELS : MAX_SE_CHANNELS)) {
			return null;
		}
		GameObject go = new GameObject(isBGM ? "BGM" : "SE");
		go.transform.parent = transform;
		go.AddComponent<AudioSource>();
		AudioChannel newChannel = go.AddComponent<AudioChannel>();
		// A new channel starts with the current mute flag, since the mute setters only reach
		// channels that already exist.
		newChannel.IsMuted = isBGM ? _isBGMMuted : _isSEMuted;
		channels.Add(newChannel);
		return newChannel;
	}

	public AudioClip LoadResource(string resourceId)
	{
		AudioClip clip;
		// A cached clip that Unity reports as null is loaded again; a failed load is not cached,
		// so it is retried on each call and null is returned.
		if (!_clips.TryGetValue(resourceId, out clip) || clip == null) {
			clip = Resources.Load(resourceId, typeof(AudioClip)) as AudioClip;
			if (clip != null) {
				_clips[resourceId] = clip;
			}
		}
		return clip;
	}

	public bool IsPlayingAnyBgm()
	{
		foreach (AudioChannel channel in _bgmChannels) {
			if (channel != null && channel.Sound != null) {
				return true;
			}
		}
		return false;
	}

	public bool IsPlayingBGM(string name)
	{
		string resourceId = GetResourceId(name, true);
		foreach (AudioChannel channel in _bgmChannels) {
			if (channel != null && channel.Sound != null && channel.Sound.ResourceId == resourceId) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// ループ再生する
	/// </summary>
	public void PlayBGM(string name, float volume)
	{
		string resourceId = GetResourceId(name, true);
		// Loops with repeat count -1 and pitch 1; unlike PlaySE it checks no mute flag and returns
		// nothing.
		AudioSound sound = new AudioSound(resourceId, LoadResource(resourceId), true, volume, 1f, -1);
		sound.Play();
	}

	/// <summary>
	/// SE がミュートなら鳴らさずに null
	/// </summary>
	public AudioSound PlaySE(string name, float volume = 1f, float pitch = 1f, int repeatCount = 0)
	{
		if (_isSEMuted) {
			return null;
		}
		string resourceId = GetResourceId(name, false);
		AudioSound sound = new AudioSound(resourceId, LoadResource(resourceId), false, volume, pitch, repeatCount);
		sound.Play();
		return sound;
	}

	public void StopAllBgm()
	{
		foreach (AudioChannel channel in _bgmChannels) {
			if (channel != null) {
				channel.Stop();
			}
		}
	}

	/// <summary>
	/// すべての音を duration 秒でフェードアウトして止め、読み込んだクリップを解放する
	/// </summary>
	public void UnloadAndStopAll(float duration)
	{
		// Both lists are merged into one copy, and each fade runs as a coroutine on its own
		// channel.
		List<AudioChannel> channels = new List<AudioChannel>(_bgmChannels);
		channels.AddRange(_seChannels);
		foreach (AudioChannel channel in channels) {
			if (channel != null && channel.Sound != null) {
				channel.StartCoroutine(channel.FadeOutAndStop(duration));
			}
		}
		// Going through the setter unloads the current theme song.
		ThemaSongAudio = null;
		foreach (AudioClip clip in _clips.Values) {
			if (clip != null) {
				Resources.UnloadAsset(clip);
			}
		}
		_clips.Clear();
	}
}
