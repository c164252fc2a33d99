/*
 * Sets the texture pivot to Top before each base rescale of the banner.
 */
using UnityEngine;

public class HuntEventBannerTexture : ResourceUITexture
{		
	protected override void UpdateScale(int sWidth, int sHeight)
	{
		UITexture tex = transform.GetComponent<UITexture>();
		tex.pivot = UIWidget.Pivot.Top;
		base.UpdateScale (sWidth, sHeight);
	}
}
