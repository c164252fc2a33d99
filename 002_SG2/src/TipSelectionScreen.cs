/*
 * Lists the tips of one category and opens a detail screen for the tip pressed. Instantiate is
 * emptied, so Load must supply the category id before the base instantiation builds the header and
 * list. Pressing a tip locks the screen and pushes the detail prefab, passing the category and tip
 * ids through TipDetailScreen.Load.
 */
using I18n;
using System.Collections.Generic;
using UnityEngine;

public class TipSelectionScreen : StandardListMenuScreen
{
    public GameObject tipsPopupPrefab;
    protected int _categoryId;

    public override void Instantiate()
    {
    }

    public void Load(int categoryId)
    {
        this._categoryId = categoryId;
        base.Instantiate();
    }

    protected override void BuildLocalizedHeader(LocalizableBase localizedHeader)
    {
        localizedHeader.I18nKey = TipDictionary.GetCategoryKey(this._categoryId) + ".title";
        localizedHeader.UpdateTranslation();
    }

    protected override StandardListMenuScreen.Menu[] BuildMenuListData()
    {
        List<StandardListMenuScreen.Menu> list = new List<StandardListMenuScreen.Menu>();
        foreach (int num in TipDictionary.GetCategoryTips(this._categoryId))
        {
            string tipKey = TipDictionary.GetTipKey(this._categoryId, num);
            // The tip id goes in as the entry's data; OnTipPressed casts button.Data back to int.
            StandardListMenuScreen.Menu item = new StandardListMenuScreen.Menu(new SimpleListMenuScreen.OnPressHandler(this.OnTipPressed), tipKey, null, null, null, null, num, null, BalloonManager.BalloonPlaceKind.Invalid, BalloonManager.BalloonIndexKind.Invalid);
            list.Add(item);
        }
        return list.ToArray();
    }

    protected void OnTipPressed(SimpleButton button)
    {
        if (base.enabled)
        {
            // Locks the screen so a second press cannot push a second detail screen.
            base.enabled = false;
            int tipId = (int) button.Data;
            this.OpenTip(tipId);
        }
    }

    protected void OpenTip(int tipId)
    {
        ScreenController.Instance.PushScreen(this.tipsPopupPrefab, delegate (SimpleScreen screen) {
            TipDetailScreen screen2 = (TipDetailScreen) screen;
            // The category comes from this screen's field; the tip id is captured from the press.
            screen2.Load(this._categoryId, tipId);
        });
    }

    protected override void UpdateTitle(Transform trans, string key, object[] prms)
    {
        // LocalizeI18nKeyForPlatform yields a platform-specific key. It replaces the generic key
        // only when a translation exists for it; otherwise the plain ".title" key is used.
        string str = key + ".title";
        string str2 = I18nInstance.LocalizeI18nKeyForPlatform(str);
        if (I18nInstance.HasTranslation(str2))
        {
            str = str2;
        }
        LocalizableBase base2 = trans.Find("Title").GetComponent<LocalizableBase>();
        base2.I18nKey = str;
        base2.I18nParameters = prms;
        base2.UpdateTranslation();
        UIAnchorEx ex = trans.Find("Title").GetComponent<UIAnchorEx>();
        // Title is anchored to the left with no vertical offset, and ForceUpdate applies this at
        // once.
        ex.pixelOffset.y = 0f;
        ex.side = UIAnchorEx.Side.Left;
        ex.ForceUpdate();
    }

    protected override void UpdateExplanation(Transform trans, string key, object[] prms)
    {
        LocalizableBase base2 = trans.Find("Explanation").GetComponent<LocalizableBase>();
        base2.I18nKey = key + ".explanation";
        base2.I18nParameters = prms;
        base2.UpdateTranslation();
    }
}
