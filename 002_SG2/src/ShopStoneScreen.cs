/*
 * Builds the stone shop screen as one scrolling grid: a header cell showing the user's stone
 * total, then the inherited product rows, then a footer with a rules button and a detail button.
 * InitializeGrid measures those three parts and centres short content vertically. It then disables
 * the screen before the cells are built. base.enabled serves as an input lock throughout. Each
 * button handler checks it and clears it before opening a popup, and the popup's close callback
 * sets it again. BuildCells restores it once purchase cleanup finishes.
 */
using I18n;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShopStoneScreen : ShopStonePurchaseScreen
{
    public GameObject framePrefab;
    public GameObject headerPrefab;
    public GameObject footerPrefab;
    protected Transform _headerGo;
    /// <summary>
    /// Passed as the context argument when the footer's rules button opens its alert popup.
    /// </summary>
    protected string _context = "shop.stones";

    public override void Instantiate()
    {
        base.Instantiate();
        isClearCellsOnInit = false;
    }

    /// <summary>
    /// Content height is header + rows × row height + footer, plus top and bottom margins. For
    /// example, with an 800-high area and 600 of content, 200 is left over, so 100 is added to each
    /// of margin.y and margin.w and scrollbars are hidden.
    /// </summary>
    protected override void InitializeGrid()
    {
        // Runs before _productIds.Count is read below, so the row count reflects the list data
        // just built.
        this.BuildMenuListData();
        this._grid.Initialize();
        int count = this._productIds.Count;
        Vector2 zero = Vector2.zero;
        float y = 0f;
        zero = (Vector2) (zero + this.headerPrefab.GetComponent<UISimpleGridCell>().GetSize(false));
        // Every product row is taken to be the size of rowPrefab, so three rows of height 120 add
        // 360.
        zero = (Vector2) (zero + (count * this.rowPrefab.GetComponent<UISimpleGridCell>().GetSize(false)));
        zero = (Vector2) (zero + this.footerPrefab.GetComponent<UISimpleGridCell>().GetSize(false));
        // Keeps the height without margins; CreateFrame uses it as the frame's height.
        y = zero.y;
        Vector4 margin = this._grid.margin;
        // margin packs left, top, right, bottom as x, y, z, w. Left and right add to width; top
        // and bottom add to height.
        zero = (Vector2) (zero + (new Vector2(margin.x, margin.y) + new Vector2(margin.z, margin.w)));
        Vector2 vector3 = (Vector2) (this._grid.Area - zero);
        float num4 = vector3.y / 2f;
        // Only content shorter than the area is centred; taller content keeps its margins and
        // scrollbar setting.
        if (num4 > 0f)
        {
            this._grid.margin.y += num4;
            this._grid.margin.w += num4;
            this._grid.showScrollBars = UISimpleGrid.ShowCondition.No;
        }
        // Padding is zeroed in both axes whether or not centring happened.
        vector3.x = 0f;
        vector3.y = 0f;
        this._grid.padding = vector3;
        // Blocks input while cells build; the callback at the end of BuildCells re-enables it.
        if (base.enabled)
        {
            base.enabled = false;
        }
        this.CreateFrame(this._grid.transform, y);
        base.InitializeGrid();
    }

    /// <summary>
    /// The frame is pinned at its top edge. Its relative stretch height is set to zero, so its
    /// height comes only from the pixel offset.
    /// </summary>
    protected void CreateFrame(Transform parentTransform, float height)
    {
        UIStretchEx ex;
        GameObject obj2 = NGUIUtils.Instantiate(this.framePrefab, parentTransform, null);
        obj2.GetComponent<UISprite>().pivot = UIWidget.Pivot.Top;
        (ex = obj2.GetComponent<UIStretchEx>()).relativeSize.y = 0f;
        ex.pixelOffset.y = height;
    }

    /// <summary>
    /// Yields header, inherited rows, then footer. The purchase cleanup starts only when
    /// enumeration continues past the footer, and its callback unlocks the screen.
    /// </summary>
    protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
    {
        UISimpleGridCell iteratorVariable0 = this.CreateHeader(t);
        yield return iteratorVariable0;
        foreach (UISimpleGridCell iteratorVariable1 in base.BuildCells(t))
        {
            yield return iteratorVariable1;
        }
        yield return this.CreateFooter(t, "menu.shop.footer.basic_view", "menu.shop.header.detail", "http://www.shop-rules.example/marketpolicy/market.html");
        this.StartCleanUpAndRecoverPurchase(() => base.enabled = true);
    }

    protected UISimpleGridCell CreateHeader(Transform t)
    {
        Transform prefab = this.headerPrefab.transform;
        // _headerGo must be set before UpdateUserProxy, because UpdateCosmoLabel looks up its
        // value label under it.
        this._headerGo = NGUIUtils.Instantiate(this.headerPrefab, t.transform, prefab).transform;
        UISimpleGridCell component = this._headerGo.GetComponent<UISimpleGridCell>();
        this.UpdateUserProxy();
        return component;
    }

    protected void ShowDetail(bool isDown, SimpleButton button)
    {
        // Acts on release only. It clears enabled before login so repeated presses are ignored.
        if ((base.enabled && !isDown) && base.enabled)
        {
            base.enabled = false;
            ScreenController.Instance.ContinueLoginUser(delegate (bool success) {
                if (success)
                {
                    this.ShowDetailPopup();
                }
                else
                {
                    // Login failed, so no popup will unlock the screen; it is unlocked here
                    // instead.
                    base.enabled = true;
                }
            }, ScreenController.ShowLoginReason.LoginRequired);
        }
    }

    protected void ShowDetailPopup()
    {
        // Format arguments are purchased stones, provided stones, and their sum, in that order.
        SimpleMessageWithDetailPopup popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup(I18nInstance.LocalizeI18nKeyForPlatform("shop_header_detail_title"), I18nInstance.LocalizeI18nKeyForPlatform("shop_header_detail_stones"), null, new object[] { base._userProxy.purchase, base._userProxy.provision, base._userProxy.provision + base._userProxy.purchase });
        popup.SetupMiddleButton("close", delegate (bool isDown, SimpleButton buttonNo) {
            if (!isDown && popup.enabled)
            {
                popup.Close();
                // Closing the popup unlocks the screen that ShowDetail locked.
                base.enabled = true;
            }
        });
        popup.Show();
    }

    protected UISimpleGridCell CreateFooter(Transform t, string ruleI18Key, string detailI18Key, string url)
    {
        UISimpleGridCell component = NGUIUtils.Instantiate(this.footerPrefab, t.transform, this.footerPrefab.transform).GetComponent<UISimpleGridCell>();
        // Child paths are fixed; the footer prefab must contain Rule/Button/... and
        // Detail/Button/... nodes.
        Transform transform2 = component.transform.Find("Rule/Button/Label");
        LocalizableBase base2 = transform2.GetComponent<LocalizableBase>();
        base2.I18nKey = ruleI18Key;
        base2.UpdateTranslation();
        Transform transform3 = component.transform.Find("Rule/Button/Background");
        (transform3.GetComponent<SimpleButton>()).OnPressDelegate = delegate (bool isDown, SimpleButton button) {
            if (base.enabled && !isDown)
            {
                // The standard query parameters are appended directly to url, so url must accept
                // them as a suffix.
                string standardQueryParameters = WebViewUtils.GetStandardQueryParameters();
                base.enabled = false;
                ScreenController.Instance.ShowAlertPopup(url + standardQueryParameters, "popup.main.loading_shop_rules", this._context, delegate {
                    base.enabled = true;
                });
            }
        };
        Transform transform4 = component.transform.Find("Detail/Button/Label");
        LocalizableBase base3 = transform4.GetComponent<LocalizableBase>();
        base3.I18nKey = detailI18Key;
        base3.UpdateTranslation();
        Transform transform5 = component.transform.Find("Detail/Button/Background");
        (transform5.GetComponent<SimpleButton>()).OnPressDelegate = new SimpleButton.OnPressHandler(this.ShowDetail);
        return component;
    }

    protected override void UpdateUserProxy()
    {
        this.UpdateCosmoLabel(base._userProxy);
    }

    /// <summary>
    /// A null proxy shows 0. Otherwise provision and purchase are summed as uint and shown with
    /// "N0" group separators, for example 12345 as "12,345" in an English culture.
    /// </summary>
    protected void UpdateCosmoLabel(SG2.UserProxy userProxy)
    {
        uint num = 0;
        if (userProxy != null)
        {
            num = userProxy.provision + userProxy.purchase;
        }
        LocalizableBase base2 = this._headerGo.Find("Point/Value").GetComponent<LocalizableBase>();
        base2.SetTranslated(num.ToString("N0"));
    }
}
