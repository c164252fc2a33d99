/*
 * Banner slider for one gacha entry in a grid. On construct it caches its UISimpleGridCell and the
 * "FirstFreeContainer" anchor. CreateGachaBanner stores the gacha record and id, then sizes the
 * cell and outline from bannerHeight. IsFirstFreeBanner and SetStepUpGachaBanner must be called
 * after CreateGachaBanner, because both read _data and _gachaId. Together they show or hide the
 * first-free marker and the step label for this banner.
 */
using UnityEngine;
using SG2;

public class GachaBannerSlider : BannerSlider
{
    protected UISimpleGridCell _cell;
    protected IMasterGachaData _data;
    protected uint _gachaId;
	
	
    protected UIAnchorEx firstFreeContainer;

    public GachaBannerSlider()
    {
    }

    public UISimpleGridCell Cell
    {
        get
        {
            return _cell;
        }
    }

    public IMasterGachaData Data
    {
        get
        {
            return _data;
        }
    }

    public uint GachaId
    {
        get
        {
            return _gachaId;
        }
    }

    protected override bool OnConstruct()
    {
        // Base construction runs first, then the cell and first-free anchor are looked up on this
        // transform.
        base.OnConstruct();
        this._cell = base._transform.GetComponent<UISimpleGridCell>();


        Transform trans = _transform.Find("FirstFreeContainer");
        firstFreeContainer = trans.GetComponent<UIAnchorEx>();
        return true;
    }

    public void CreateGachaBanner(IMasterGachaData data, uint gachaId)
    {
        this._gachaId = gachaId;
        _data = data;

        // Only the height comes from bannerHeight; the width is set to 0. The outline's vertical
        // pixel offset is given the same value.
        Vector2 a = new Vector2(0f, (float) _data.bannerHeight);
        Cell.size = a;
        Outline.pixelOffset.y = a.y;
    }



    public void IsFirstFreeBanner()
    {
        IUserGachaHistoryData gachaHistoryData = null;
        if (this._data.isFirstFree == true)
        {
            gachaHistoryData = GachaCommon.GetGachaHistoryData(_gachaId);
        }

        // The marker is shown only for a first-free gacha with no user history, meaning it has
        // never been played.
        if (this._data.isFirstFree && gachaHistoryData == null)
        {
           
            // Example: a bannerHeight of 300 places the marker at 300 / 2 - 50 = 100. ForceUpdate
            // applies the new offset before the marker is activated.
            firstFreeContainer.pixelOffset.y = _data.bannerHeight / 2f - 50f;
            firstFreeContainer.ForceUpdate();
            NGUIUtils.SetActiveDownwards(this.firstFreeContainer.gameObject, true);
        }
        else
        {
            NGUIUtils.SetActiveDownwards(this.firstFreeContainer.gameObject, false);
        }
    }



  

    public void SetStepUpGachaBanner()
    {
        GameObject stepDataRoot = this.transform.FindChild("CurrentStepContainer").gameObject;
        if (stepDataRoot == null)
        {
                return;
        }

        if (_data.IsStepUpGacha == false)
        {
            stepDataRoot.SetActive(false);
        }
        else
        {
            // The label shows GachaCommon's step count plus one, so a count of 2 displays "Step:
            // 3".
            uint stepUpCount = GachaCommon.GetStepUpCount(_gachaId);
            stepUpCount++;

            stepDataRoot.SetActive(true);

            GameObject valueRoot = stepDataRoot.transform.FindChild("StepLabel").gameObject;
            UISysFontLabel label;
            label = valueRoot.GetComponent<UISysFontLabel>();
            label.Text = "Step: " + stepUpCount.ToString();
        }
    }
}
