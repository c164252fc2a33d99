/*
 * Shows one tip in a popup with previous and next buttons. Instantiate is emptied, so the screen
 * builds only when Load supplies the category and tip ids and then runs the base instantiation.
 * BuildCells yields no grid cells. Instead it puts the popup in a new container with its own
 * UIPanel.
 */
using I18n;
using System.Collections.Generic;
using UnityEngine;

public class TipDetailScreen : SimpleListMenuScreen
{
    public GameObject popupPrefab;
    private int _categoryId;
    private int _tipId;

    public override void Instantiate()
    {
    }

    public void Load(int categoryId, int tipId)
    {
        this._categoryId = categoryId;
        this._tipId = tipId;
        // The ids must be stored first, because the header and BuildCells read them during
        // instantiation.
        base.Instantiate();
    }

    protected override void BuildLocalizedHeader(LocalizableBase localizedHeader)
    {
        localizedHeader.I18nKey = TipDictionary.GetCategoryKey(this._categoryId) + ".title";
        localizedHeader.UpdateTranslation();
    }

    protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
    {
        // The passed transform is replaced; the container is parented under Contents/MiddlePanel,
        // next to its List child.
        t = base._transform.Find("Contents/MiddlePanel");
        GameObject obj2 = new GameObject("TipContainer");
        NGUIUtils.InitInstance(obj2, t, t.Find("List"));
        obj2.layer = base.gameObject.layer;
        obj2.AddComponent<UIPanel>();
        t = obj2.transform;
        TipPopup popup = (TipPopup) SimpleScreen.Instantiate(this.popupPrefab, t);
        popup.Setup(this._categoryId, this._tipId);
        popup.SetupLeftButton("prev", delegate (bool isDown, SimpleButton button) {
            if (!isDown)
            {
                popup.Previous();
            }
        });
        popup.SetupRightButton("next", delegate (bool isDown, SimpleButton button) {
            if (!isDown)
            {
                popup.Next();
            }
        });
        popup.Show();
        // Yields nothing, so the grid gets no cells; the popup is the only content.
        yield break;
    }
}
