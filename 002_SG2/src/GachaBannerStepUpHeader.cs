/*
 * Header for step-up gacha banners. It shows the price of the next step, the next step number and
 * the remaining step count, all read from GachaCommon.
 */
using SG2;
using UnityEngine;




public class GachaBannerStepUpHeader : GachaBannerHeaderBase
{
    public UILabel priceValue;
    public I18n.LocalizableBase countLabel;

    protected uint _gachaId;

    public GachaBannerStepUpHeader()
    {
    }



    public override void Initialize(IMasterGachaData masterGachaData, uint gachaId, BadgeController.OnDidChangeBadgeCountHandler onChangeBadgeCount = null)
    {
        // _gachaId is stored before calling the base because base Initialize calls UpdatePoints,
        // which reads it.
        this._gachaId = gachaId;
        base.Initialize(masterGachaData, gachaId, onChangeBadgeCount);
       
    }


    public override void UpdatePoints()
    {
        // When the step-up gacha cannot be spun, every label keeps its previous text.
        if (GachaCommon.CanSpinStepUpGacha(this._masterGachaData, _gachaId) == false)
        {
            return;
        }

        uint stepUpCount = GachaCommon.GetStepUpCount(_gachaId);
       
        uint nextPrice = GachaCommon.GetNextStepUpPrice(this._masterGachaData ,_gachaId);

        // Price
        this.priceValue.text = nextPrice.ToString("#,0");

        // STEP
        countLabel.I18nParameters = new string[] { (stepUpCount + 1).ToString() };
        // The step parameter is the current count plus one, so a count of 0 shows step 1.
        countLabel.UpdateTranslation();

        // 残り回数

        uint remian = GachaCommon.GetStepUpRemainCount(this._masterGachaData, _gachaId);
        // The remaining-count label is looked up by path on every refresh rather than cached.
        Transform remainStepTransform = _transform.Find("Value/Remain/CountLabel");
        I18n.LocalizableBase remainStepLocal = remainStepTransform.GetComponent<I18n.LocalizableBase>();

        remainStepLocal.SetTranslated(remian.ToString());


    }
    
}
