/*
 * Base for gacha banner headers that sit in a UISimpleGridCell. OnConstruct caches the cell.
 * Initialize stores the master gacha record, lets the subclass refresh its numbers through
 * UpdatePoints, then sizes the cell from the header background.
 */
using SG2;
using UnityEngine;


public abstract class GachaBannerHeaderBase : MonoConstructable
{
    protected UISimpleGridCell _cell;
    protected IMasterGachaData _masterGachaData;
    public UISprite headerBG;

    protected GachaBannerHeaderBase()
    {
    }

    protected override bool OnConstruct()
    {
        this._cell = this._transform.GetComponent<UISimpleGridCell>();
        return true;
    }

    /// <summary>
    /// The cell's size is copied from headerBG's local scale, x and y.
    /// </summary>
    protected void GridCellReSize()
    {
        Vector3 headerScale = this.headerBG.transform.localScale;
        this._cell.size.x = headerScale.x;
        this._cell.size.y = headerScale.y;
    }

    public virtual void Initialize(IMasterGachaData masterGachaData, uint gachaId, BadgeController.OnDidChangeBadgeCountHandler onChangeBadgeCount = null)
    {
        // The record is stored first because UpdatePoints overrides read _masterGachaData.
        this._masterGachaData = masterGachaData;
        this.UpdatePoints();
        this.GridCellReSize();
    }

    public abstract void UpdatePoints();
}
