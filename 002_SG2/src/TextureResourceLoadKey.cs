/*
 * Texture load request: asyncRead chooses the WWW file read, and colored chooses the material
 * variant.
 */
using UnityEngine;

public class TextureResourceLoadKey : ResourceLoadKey
{
	public bool asyncRead;

	public bool colored;
}
