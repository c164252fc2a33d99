/*
 * Builds sound objects whose audio clip comes from an asset bundle, and keeps the bundle handle so
 * the bundle can be released later. GetResourceId derives the bundle id from a numeric clip id
 * plus BGM and loop flags. AddBGMClip uses that id to check which variants of a BGM exist. Create
 * asks AssetBundleManager for a load, appends the returned operation to the caller's list, and
 * later hands the finished sound to the callback. Unload stops playback and releases the stored
 * handle.
 */
using UnityEngine;
using System.Collections.Generic;

public class BundledAudioSound : AudioSound
{
    /// <summary>
    /// Receives null when the bundle handle comes back null.
    /// </summary>
    public delegate void OnDidCreateHandler(BundledAudioSound sound);

    /// <summary>
    /// Computes the resource id once, at construction, from the clip id and loop flag, always as a
    /// BGM id.
    /// </summary>
    public class BGMInfo
    {
        public readonly uint clipId;
        public readonly string resourceId;
        public readonly bool isLoop;

        public BGMInfo(uint clipId, bool isLoop)
        {
            this.clipId = clipId;
            this.isLoop = isLoop;
            this.resourceId = BundledAudioSound.GetResourceId(clipId, true, isLoop);
        }
    }

    /// <summary>
    /// Set only by Create; it stays null for sounds built directly with the constructor, and then
    /// Unload skips the release.
    /// </summary>
    protected AssetBundleHandle _bundleHandle = null;
    
    public BundledAudioSound(string resourceId, AudioClip clip, bool isBGM = false, float volume = 1f, float pitch = 1f, int repeatCount = 0) : base(resourceId, clip, isBGM, volume, pitch, repeatCount)
    {
    }
    
    /// <summary>
    /// Takes SoundManager's id for the clip id's string and appends "_loop" only when isLoop, then
    /// ".u3d". For example, clip 12 as a looping BGM gives SoundManager's BGM id for "12" followed
    /// by "_loop.u3d".
    /// </summary>
    public static string GetResourceId(uint clipId, bool isBGM, bool isLoop = false)
    {
        string ext = ".u3d";
        string loop = (isLoop) ? "_loop" : string.Empty;
        return SoundManager.GetResourceId(clipId.ToString(), isBGM) + loop + ext;
    }
    
    /// <summary>
    /// Always adds exactly two entries per call, non-loop then loop, and either may be null.
    /// Non-loop is null when its id is invalid and force is false. Loop is null unless the non-loop
    /// check passed and the loop id is itself valid. With force, the non-loop entry is kept even if
    /// its id is invalid.
    /// </summary>
    public static void AddBGMClip(List<BGMInfo> list, uint clipId, bool force = false)
    {
        BGMInfo nonloop = new BGMInfo(clipId, false);
        BGMInfo loop = null;
        
        if (force || SG2Instance.ClientResource.IsValidResourceId(nonloop.resourceId))
        {
            // Check for the loop, and add it if it exists.
            loop = new BGMInfo(clipId, true);
            if (!SG2Instance.ClientResource.IsValidResourceId(loop.resourceId))
            {
                loop = null;
            }
        }
        else
            nonloop = null;
        
        list.Add(nonloop);
        list.Add(loop);
    }
    
    public static void Create(uint clipId, string resourceName, bool asyncRead, bool asyncLoad, ResourceLoadQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperationList ops, OnDidCreateHandler complete, bool isBGM = false, bool isLoop = false, float volume = 1f, float pitch = 1f, int repeatCount = 0)
    {
        string resourceId = GetResourceId(clipId, isBGM, isLoop);
        OperationQueue<AssetBundleLoadKey, AssetBundleHandle>.EnqueueOperation op =
            AssetBundleManager.Instance.Load(resourceId, resourceName, typeof(AudioClip), asyncRead, asyncLoad, (bundleHandle) =>
                                             {
                                                 // complete is called with null on failure rather
                                                 // than skipped, so it must be non-null and must
                                                 // handle null.
                                                 if (null == bundleHandle)
                                                 {
                                                     complete(null);
                                                     return;
                                                 }
                                                 AudioClip clip = (AudioClip)bundleHandle.Obj;
                                                 BundledAudioSound sound = new BundledAudioSound(resourceId, clip, isBGM, volume, pitch, repeatCount);
                                                 // Storing the handle ties the bundle's lifetime to
                                                 // this sound until Unload.
                                                 sound._bundleHandle = bundleHandle;
                                                 complete(sound);
                                             });
        ops.Add(op);
    }
    
    public void Unload()
    {
        Stop();
        this._clip = null;
        if (null != _bundleHandle)
        {
            // The field is cleared before Release, so a second Unload finds null and does not
            // release the same handle twice.
            AssetBundleHandle handle = this._bundleHandle;
            this._bundleHandle = null;
            handle.Release();
        }
    }
}
