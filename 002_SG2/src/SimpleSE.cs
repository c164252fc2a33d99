/*
 * Describes a sound effect that can be set in the inspector. Play appends a suffix to the clip
 * name and returns the playing AudioSound, or null when the name is empty or no SoundManager
 * exists. For example, clip "tap" with suffix "_2" plays "tap_2". The static Play also returns
 * null for a null entry.
 */
using UnityEngine;

[System.Serializable]
public class SimpleSE
{
	public string clipName;
	public int repeatCount;
	public float volume = 1f;
	public float pitch = 1f;
    
    public AudioSound Play( string suffix = "" )
    {
        if( string.IsNullOrEmpty( clipName ) )
        {
            return null;
        }

        var sm = SoundManager.Instance;
        if( sm == null )
        {
            return null;
        }

        return sm.PlaySE( clipName + suffix, volume, pitch, repeatCount );
    }

    public static AudioSound Play( SimpleSE se, string suffix = "" )
    {
        if( se == null )
        {
            return null;
        }
        return se.Play( suffix );
    }
}
