/*
 * Maps gimmick kinds to the effect prefabs, audio clips and SimpleSE objects set in the inspector.
 * Awake turns the serialized effects and sounds arrays into dictionaries keyed by kind. The three
 * getters read those dictionaries, so they work only after Awake has run.
 */
using System.Collections.Generic;
using UnityEngine;

public class GimmickAssetContainer : MonoBehaviour
{
	[SerializeField]
	public GimmickEffectData[] effects;
	[SerializeField]
	public GimmickSoundData[] sounds;

	private Dictionary<GimmickEffectData.KIND, GimmickEffectData> refGimmickEffects;
	private Dictionary<GimmickSoundData.KIND, GimmickSoundData> refGimmickSounds;

	/// <summary>
	/// Returns a fixed resource path. string.Format gets no arguments, so the text comes back
	/// exactly as written.
	/// </summary>
	public static string GetResourceId()
	{
		return string.Format("puzzle/gimmick.u3d", new object[0]);
	}

	private void Awake()
	{
		this.refGimmickEffects = new Dictionary<GimmickEffectData.KIND, GimmickEffectData>();
		this.refGimmickEffects.Clear();
		GimmickEffectData[] effs = this.effects;
		for (int i = 0; i < effs.Length; i++)
		{
			GimmickEffectData eff = effs[i];
			// Dictionary.Add throws on a repeated kind, so each kind may appear at most once in
			// effects. The same holds for sounds below.
			this.refGimmickEffects.Add(eff.kind, eff);
		}
		this.refGimmickSounds = new Dictionary<GimmickSoundData.KIND, GimmickSoundData>();
		this.refGimmickSounds.Clear();
		GimmickSoundData[] array = this.sounds;
		for (int j = 0; j < array.Length; j++)
		{
			GimmickSoundData se = array[j];
			this.refGimmickSounds.Add(se.kind, se);
		}
	}

	public GameObject GetEffectObject(GimmickEffectData.KIND effect_kind)
	{
		// Both NONE and a kind missing from the inspector arrays yield null, so callers must
		// handle a null result.
		if (effect_kind == GimmickEffectData.KIND.NONE)
		{
			return null;
		}
		if (!this.refGimmickEffects.ContainsKey(effect_kind))
		{
			return null;
		}
		return this.refGimmickEffects[effect_kind].effectPrefab;
	}

	public AudioClip GetAudioClip(GimmickSoundData.KIND sound_kind)
	{
		if (sound_kind == GimmickSoundData.KIND.NONE)
		{
			return null;
		}
		if (!this.refGimmickSounds.ContainsKey(sound_kind))
		{
			return null;
		}
		return this.refGimmickSounds[sound_kind].audioClip;
	}

	public SimpleSE GetSimpleSE(GimmickSoundData.KIND sound_kind)
	{
		if (sound_kind == GimmickSoundData.KIND.NONE)
		{
			return null;
		}
		if (!this.refGimmickSounds.ContainsKey(sound_kind))
		{
			return null;
		}
		return this.refGimmickSounds[sound_kind].innerSE;
	}
}
