/*
 * Holds one clip with its volume, pitch, repeat and BGM settings, and plays it by borrowing an
 * AudioChannel from SoundManager.Instance. A held channel can later play some other sound, so
 * every control call first checks that the channel's Sound still points back to this object. Pause
 * records the channel's sample position and then stops. Unpause asks for a fresh channel and seeks
 * it to that saved position. Stop clears the channel reference so that the next Play requests a
 * new channel.
 */
using UnityEngine;
using System.Collections;

public class AudioSound
{
    public enum PlayingState
    {
        Stopped,
        Playing
    };

    // member data
    protected AudioSound.PlayingState _state;
    protected AudioChannel _channel;
    protected string _resourceId;
    protected AudioClip _clip;
    protected float _volume;
    protected float _pitch;
    protected int _repeatCount;
    protected bool _isBGM;
    protected bool _loop;
    /// <summary>
    /// Sample position saved by Pause and restored by Unpause; it stays zero until the first
    /// successful pause.
    /// </summary>
    protected int _pausedTimeSamples;

    // constructors/destructors
    public AudioSound(string resourceId, AudioClip clip, bool isBGM = false, float volume = 1, float pitch = 1, int repeatCount = 0, int loopTimeSamples = 0)
    {
        _resourceId = resourceId;
        _channel = null;
        _state = AudioSound.PlayingState.Stopped;
        _clip = clip;
        _isBGM = isBGM;
        // Looping needs both flags: isBGM true with repeatCount -1 gives true, while a non-BGM
        // sound with -1 gives false.
        _loop = isBGM && repeatCount < 0; // loop if BGM and negative repeatcount passed
        _volume = volume;
        _pitch = pitch;
        _repeatCount = repeatCount;
        _pausedTimeSamples = 0;
    }

    // helper methods
    protected bool IsChannelPlayingThis
    {
        get
        {
            // Holding _channel is not enough, because that channel may already be playing another
            // sound.
            return _channel != null && _channel.Sound == this;
        }
    }

    // public methods -----------------------------------------------------------------
    // accessors
    public AudioSound.PlayingState State
    {
        get { return _state; }
    }
    public string ResourceId
    {
        get { return _resourceId; }
    }
    public AudioClip Clip
    {
        get { return _clip; }
    }
    public float Volume
    {
        set { _volume = value; }
        get { return _volume; }
    }
    public float Pitch
    {
        set { _pitch = value; }
        get { return _pitch; }
    }
    public int RepeatCount
    {
        set { _repeatCount = value; }
        get { return _repeatCount; }
    }
    public bool IsBGM
    {
        set { _isBGM = value; }
        get { return _isBGM; }
    }
    public bool Loop
	{
		set { _loop = value; }
		get { return _loop; }
	}
	
    public float Length
    {
        get
        {
            // Gives zero whenever no channel is held, for example before the first Play or after
            // Stop.
            return (_channel != null) ? _channel.Length : 0.0f;
        }
    }

    // coroutines
    public IEnumerator FadeOutAndStop(float duration)
    {
        // The fade runs only while this sound still owns a playing channel; otherwise the
        // coroutine ends at once. The fade runs as a coroutine on the channel and is awaited here.
        if (IsChannelPlayingThis && _state == AudioSound.PlayingState.Playing)
            yield return _channel.StartCoroutine(_channel.FadeOutAndStop(duration));
    }

    // methods
    public bool Play()
    {
        // Returning early keeps a second channel from being taken while one is still playing this
        // sound.
        if (IsChannelPlayingThis) return true; // already playing

        // play on channel
        _channel = SoundManager.Instance.GetNewChannel(_isBGM);
        if (_channel == null)
            return false; // failed to play

        // play sound on channel
        _state = AudioSound.PlayingState.Playing;
        _channel.Play(this);

        return true;
    }

    public bool PlayDelayed(double delay)
    {
        if (IsChannelPlayingThis) return true; // already playing

        // play on channel
        _channel = SoundManager.Instance.GetNewChannel(_isBGM);
        if (_channel == null)
            return false; // failed to play

        // play sound on channel
        _state = AudioSound.PlayingState.Playing;
        _channel.PlayDelayed(this, delay);

        return true;
    }

    public bool Rewind()
    {
        if (IsChannelPlayingThis)
        { // already playing
            // A sound that is already playing is rewound on its current channel by setting the
            // sample position to zero; otherwise Play starts it from the beginning on a new
            // channel.
            _channel.TimeSamples = 0;
            return true;
        }
        else
        { // start playing from beginning
            return Play();
        }
    }

    public bool Pause()
    {
        if (IsChannelPlayingThis)
        { // already playing
            // The position is read before Stop because Stop drops the channel reference.
            _pausedTimeSamples = _channel.TimeSamples;
            Stop();
            return true;
        }
        // Returns false when no channel is playing this sound, and the saved position is left
        // unchanged.
        return false;
    }

    public bool Unpause()
    {
        if (!IsChannelPlayingThis)
        { // start playing again
            // Only acts when nothing is playing this sound; it returns false if the sound is
            // already playing or if no channel is available.
            if (Play())
            { // playing
                // The seek must come after Play, since Play is what assigns the new channel.
                _channel.TimeSamples = _pausedTimeSamples;
                return true;
            }
        }
        return false;
    }

    public void Stop()
    {
        // Once the state is Stopped, later calls return here, so repeated Stop calls do nothing.
        if (_state == AudioSound.PlayingState.Stopped) return;
        _state = AudioSound.PlayingState.Stopped;

        // if channel is playing us, tell it to stop
        if (IsChannelPlayingThis)
        {
            // The field is cleared before the channel is told to stop, and the local variable
            // keeps the reference for that call.
            AudioChannel oldChannel = _channel;
            _channel = null;
            oldChannel.Stop();
        }
        else if (_channel != null)
        {
            // otherwise just clear it
            _channel = null;
        }
    }
}
