/*
 * Header for rare gacha banners. It shows the gacha's master price formatted with thousands
 * separators.
 */
using SG2;
using UnityEngine;

public class GachaBannerRareHeader : GachaBannerHeaderBase
{
    public UILabel priceValue;

    public GachaBannerRareHeader()
    {
    }

    public override void UpdatePoints()
    {
        this.priceValue.text = this._masterGachaData.price.ToString("#,0");
    }
}
