// Stand-in for NGUI: UISprite and its sliced, filled and tiled kinds (a named sprite of an atlas).
using UnityEngine;

public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName;

	float mFillAmount = 1f;

	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }

	public UIAtlas.Sprite GetAtlasSprite()
	{
		return atlas != null ? atlas.GetSprite(spriteName) : null;
	}

	// The scale becomes the sprite's pixel size.
	public override void MakePixelPerfect()
	{
		UIAtlas.Sprite sp = GetAtlasSprite();
		if (sp != null) transform.localScale = new Vector3(Mathf.Round(sp.inner.width), Mathf.Round(sp.inner.height), 1f);
		base.MakePixelPerfect();
	}
}

public class UISlicedSprite : UISprite { }

public class UIFilledSprite : UISprite { }

public class UITiledSprite : UISprite { }
