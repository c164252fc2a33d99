/*
 * Banner slider that caches its UISimpleGridCell during construction so a grid can lay it out.
 * CreateQuestBanner sets the cell to height 250 and moves the outline offset to match.
 */
using SG2;
using UnityEngine;

public class PlayModeBannerSlider : BannerSlider
{
    protected UISimpleGridCell _cell;

    public UISimpleGridCell Cell
    {
        get { return this._cell; }
    }

    protected override bool OnConstruct()
    {
        base.OnConstruct();
        this._cell = this._transform.GetComponent<UISimpleGridCell>();

        return true;
    }

    public void CreateQuestBanner()
    {
        var size = new Vector2( 0f, 250f );
        this.Cell.size = size;
        this.Outline.pixelOffset.y = size.y;
    }


}
