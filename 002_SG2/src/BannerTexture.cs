/*
 * Banner image holder that, on construction, finds its child "Texture" UITexture and stretch and,
 * when given a size, fixes the stretch to that pixel size once.
 */
using UnityEngine;

public class BannerTexture : ResourceUITexture {

	protected UIStretchEx _stretch;

	public UITexture Texture { get { return _uiTexture; } }

	protected override bool OnConstruct()
	{
		var trans = _transform.Find("Texture");
		_uiTexture = trans.GetComponent<UITexture>();
		_stretch = trans.GetComponent<UIStretchEx>();
		
		return true;
	}

	/// <summary>
	/// Setting the initial size and the clamp maximum to the same values, applying once and then
	/// disabling the stretch keeps the texture at exactly the given pixel size.
	/// </summary>
	protected override void UpdateScale (int sWidth, int sHeight)
	{
		//	Set Size
		_stretch.initialSize.x = sWidth; 
		_stretch.initialSize.y =sHeight; 
		_stretch.pixelClampMax.x =sWidth; 
		_stretch.pixelClampMax.y =sHeight; 
		_stretch.applyClamp = true;
		_stretch.ForceUpdate();
		_stretch.enabled = false;
		
	}
}
