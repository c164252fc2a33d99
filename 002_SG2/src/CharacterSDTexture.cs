/*
 * Loads a character's stand-up image from "characters/{id}/sd.png" (id 7 gives
 * "characters/7/sd.png") through either Load overload. After each scale update it sizes an
 * attached UIStretchEx to the image.
 */
using UnityEngine;
using SG2;

public class CharacterSDTexture : ResourceUITexture {

	/**
	 * @brief リソースIDを取得する
	 * @param characterId キャラクターID
	 * @return リソースID
	 */
	public static string GetResourceId(uint characterId)
	{
		return string.Format("characters/{0}/sd.png", characterId);
	}

	public void Load(UserCharacterProxy character, bool colored, bool asyncRead, OnDidLoadHandler complete)
	{
		Load(character.characterId, colored, asyncRead, complete);
	}

	public void Load(uint characterId, bool colored, bool asyncRead, OnDidLoadHandler complete)
	{
		Load(GetResourceId(characterId), colored, asyncRead, complete);
	}

	// ================================================================ //

	/**
	 * @see ResourceUITexture::UpdateScale()
	 */
	protected override void UpdateScale(int sWidth, int sHeight)
	{
		base.UpdateScale(sWidth, sHeight);

		UIStretchEx stretch = _transform.GetComponent<UIStretchEx>();
		if (stretch != null)
		{
			// The stretch is sized to the image, applied once, then disabled so it stops resizing
			// the texture.
			stretch.initialSize.x = sWidth;
			stretch.initialSize.y = sHeight;
			stretch.ForceUpdate();
			stretch.enabled = false;
		}
	}
}
