/*
 * Lists every tip category as a menu entry. Pressing one locks the screen and pushes the tip
 * selection screen, then hands it the chosen category id through Load. Titles and explanations
 * come from the category key with ".title" or ".explanation" appended.
 */
using I18n;
using System.Collections.Generic;
using UnityEngine;

public class TipCategorySelectionScreen : StandardListMenuScreen
{
    public GameObject tipSelection;

    protected override void BuildLocalizedHeader(LocalizableBase localizedHeader)
    {
        localizedHeader.I18nKey = "menu.screen.header.other.tips";
        localizedHeader.UpdateTranslation();
    }

    protected override StandardListMenuScreen.Menu[] BuildMenuListData()
    {
        List<StandardListMenuScreen.Menu> list = new List<StandardListMenuScreen.Menu>();
        foreach (int num in TipDictionary.GetCategories())
        {
            string categoryKey = TipDictionary.GetCategoryKey(num);
            // The category id goes in as the entry's data; OnCategoryPressed casts sender.Data
            // back to int, so it must stay an int.
            StandardListMenuScreen.Menu item = new StandardListMenuScreen.Menu(new SimpleListMenuScreen.OnPressHandler(this.OnCategoryPressed), categoryKey, null, null, null, null, num, null, BalloonManager.BalloonPlaceKind.Invalid, BalloonManager.BalloonIndexKind.Invalid);
            list.Add(item);
        }
        return list.ToArray();
    }

    protected void OnCategoryPressed(SimpleButton sender)
    {
        if (base.enabled)
        {
            // The screen stays locked after the push; nothing in this class unlocks it.
            base.enabled = false;
            int categoryId = (int) sender.Data;
            this.OpenCategory(categoryId);
        }
    }

    protected void OpenCategory(int categoryId)
    {
        // Load runs in the push callback. TipSelectionScreen's own Instantiate does nothing, so
        // its list is built only once the category id is set.
        ScreenController.Instance.PushScreen(this.tipSelection, delegate (SimpleScreen screen) {
            TipSelectionScreen screen2 = (TipSelectionScreen) screen;
            screen2.Load(categoryId);
        });
    }

    protected override void UpdateTitle(Transform trans, string key, object[] prms)
    {
        LocalizableBase base2 = trans.Find("Title").GetComponent<LocalizableBase>();
        base2.I18nKey = key + ".title";
        base2.I18nParameters = prms;
        base2.UpdateTranslation();
    }

    protected override void UpdateExplanation(Transform trans, string key, object[] prms)
    {
        LocalizableBase base2 = trans.Find("Explanation").GetComponent<LocalizableBase>();
        base2.I18nKey = key + ".explanation";
        base2.I18nParameters = prms;
        base2.UpdateTranslation();
    }
}
