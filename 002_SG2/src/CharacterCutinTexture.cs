/*
 * Loads a character's cut-in image into a child UITexture and offsets it by half its scale.
 */
using UnityEngine;

public class CharacterCutinTexture : ResourceUITexture
{
	protected bool	_isInitialized;

	public static string GetResourceId(uint characterId)
	{
		return string.Format("characters/{0}/cutin.png", characterId);
	}

	/// <summary>
	/// Looks up the child named Texture only once; Load calls this first so _uiTexture is set
	/// before loading.
	/// </summary>
	protected void Initialize()
	{
		if(!_isInitialized)
		{
			_isInitialized = true;
		
			Transform tf = _transform.Find("Texture");
			_uiTexture = tf.GetComponent<UITexture>();
		}
	}
	
	public void Load(SG2.UserCharacterProxy character, bool asyncRead, OnDidLoadHandler complete)
	{
		string path = GetResourceId(character.characterId);
		Initialize();
		base.Load(path, false, asyncRead, complete);
	}

	public void UpdateAlignment()
	{
		if(!IsLoaded){
			return;
		}
		var pos = _uiTexture.transform.localPosition;
		var width = _uiTexture.cachedTransform.localScale.x;
		var height = _uiTexture.cachedTransform.localScale.y;
		// A scale of 200 by 100 gives position (-100, 50).
		pos.x = -width / 2;
		pos.y = height / 2;
		_uiTexture.transform.localPosition = pos;
	}
}
