/*
 * Banner info carrying only the texture resource id that BannerSlider reads through IBannerInfo.
 */
using UnityEngine;

public class GachaBannerInfo : BannerSlider.IBannerInfo
{
    protected string _textureResourceId;

    public GachaBannerInfo(string id)
    {
        this._textureResourceId = id;
    }

    public string TextureResourceId
    {
        get
        {
            return this._textureResourceId;
        }
    }
}
