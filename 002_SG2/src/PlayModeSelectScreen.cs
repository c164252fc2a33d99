/*
 * Quest mode select list. The Instantiate override is empty, so the grid is built only when Load
 * sets SOLO mode and calls base.Instantiate. BuildCells yields the menu prefab cell, then a banner
 * slider cell for the newest published dungeon that has a banner resource, if there is one.
 * Tapping the banner turns its resource id back into a dungeon id, and SelectDungeon pushes the
 * quest selection screen. The slider's lazy loading starts off and is turned on by the first drag
 * or after half a second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Play mode select screen.
/// </summary>
public class PlayModeSelectScreen : SimpleListMenuScreen
{
    /// <summary>
    /// Menu prefab resource for quests.
    /// </summary>
    [SerializeField]
    protected GameObject menuPrefab;

    [SerializeField]
    protected GameObject bannerPrefab;

    [SerializeField]
    protected GameObject selectQuestPrefab;

    /// <summary>
    /// Left empty so the screen builds nothing until Load is called.
    /// </summary>
    public override void Instantiate()
    {
    }

    /// <summary>
    /// In Pop Context.
    /// </summary>
    public override void PopContext()
    {
        base.PopContext();
    }

    /// <summary>
    /// Build the localized header.
    /// </summary>
    /// <param name="localizedHeader">Localized header.</param>
    protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader)
    {
        localizedHeader.I18nKey = "menu.screen.header.quest.mode_select";
        localizedHeader.UpdateTranslation();
    }

    public void Load()
    {
        //クエスト選択からSOLOで遷移する際,通信タイプを更新
        MenuController.Instance.MultiplayModeState = MenuController.MultiplayMode.SOLO;
        // The caller that pushes this screen must call Load, or no cells are built.
        base.Instantiate();
    }

    protected override void InitializeGrid()
    {
        Debug.Log("PlayModeSelectScreen InitializeGrid");
        // Set before base.InitializeGrid so the grid starts with scroll bars hidden except while
        // dragging.
        this._grid.showScrollBars = UISimpleGrid.ShowCondition.WhenDragging;
        base.InitializeGrid();
    }

    protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
    {
        Debug.Log("PlayModeSelectScreen BuildCells");
        var go = NGUIUtils.InstantiateFarAway(this.menuPrefab, t, null);
        var trans = go.transform;
        var cell = go.GetComponent<UISimpleGridCell>();
        yield return cell;

        cell = CreateSlideBanner(t, 2);
        // A null cell means no banner qualified, so the grid holds only the menu cell.
        if (cell != null)
            yield return cell;


    }

    protected UISimpleGridCell CreateSlideBanner(Transform t, uint questId)
    {
        //バナー生成作成
        var bannerResourceList = this.CreateBannerResourceList(questId);
        if (bannerResourceList == null)
        {
            Debug.Log("Banner is NULL:");
            return null;
        }

        var p = this.bannerPrefab.transform;
        var bannerObj = NGUIUtils.Instantiate(this.bannerPrefab, t.transform, p);
        var slider = bannerObj.GetComponent<PlayModeBannerSlider>();

        //バナーサイズ修正
        slider.CreateQuestBanner();
        slider.OnDidPressTexture += (BannerSlider.IBannerInfo bannerInfo) =>
        {
            Debug.Log("bannerInfo.TextureResourceId:" + bannerInfo.TextureResourceId);
            // Strips the path prefix and the suffix to get the dungeon id. Example:
            // "dungeons/banner/105.png" becomes "105" and parses to 105. A parse failure is logged
            // and the tap is ignored.
            var resourceId = bannerInfo.TextureResourceId.Replace(this.GetBannerResourcePath(), string.Empty);
            resourceId = resourceId.Replace(this.GetBannerResourceSuffix(), string.Empty);

            uint dungeonId = 0;
            try
            {
                dungeonId = uint.Parse(resourceId);
            }
            catch (System.Exception e)
            {
                Dbg.Error(e.Message);
                return;
            }
            // force is true, so a banner tap opens the dungeon even if it is already cleared.
            this.SelectDungeon(dungeonId, true);
        };

        //バナー読み込み完調完了時に発生イベント登録
        slider.OnDidLoadedBannder += new BannerSlider.OnDidBannerLoadedHandler(this.OnDidBannerLoaded);

        //バナー非表示時のバナー生成を有効にする
        slider.AllowLazyLoad = false;

        //バナースライド開始時にバナー生成を有効にする
        slider.OnWillDrag += (() =>
        {
            slider.AllowLazyLoad = true;
        });

        // バナー画像生成
        slider.LoadBanners(bannerResourceList);

        // Runs on this screen and enables lazy loading after 0.5 seconds unless the slider is gone
        // or disabled by then.
        StartCoroutine(this.DelayedEnableLazyLoad(slider));

        return slider.Cell;
    }

    public void SelectDungeon(uint dungeonId, bool force = false)
    {
        var participation = MissionUtils.GetDungeonParticipationFromDungeonId(dungeonId);

        // Ignored while the screen is disabled or when no participation exists for the id. Without
        // force, cleared dungeons are ignored too.
        if (this.enabled && participation != null)
        {
            if (force || participation.clearState != SG2.UserDungeonParticipationListProxy.ClearState.Cleared)
            {
                // Disabling here blocks a second selection while the quest screen is being pushed.
                this.enabled = false;
                //シングル選択時に通信タイプを更新
                MenuController.Instance.MultiplayModeState = MenuController.MultiplayMode.SOLO;

                ScreenController.Instance.PushScreen(this.selectQuestPrefab, (screen) =>
                {
                    var questSelectionScreen = (QuestSelectionScreen)screen;

                    questSelectionScreen.LoadQuests(participation);
                });
            }
        }
    }

    /// <summary>
    /// Ons the did banner loaded.
    /// </summary>
    /// <param name="slider">Slider.</param>
    protected void OnDidBannerLoaded(BannerSlider slider)
    {
        Debug.Log("OnDidBannerLoaded ");
    }

    protected IEnumerator DelayedEnableLazyLoad(BannerSlider slider)
    {
        yield return new WaitForSeconds( 0.5f );
        if ( slider != null && slider.enabled )
        {
            slider.AllowLazyLoad = true;
        }
    }

    protected List<BannerSlider.IBannerInfo> CreateBannerResourceList(uint questId)
    {
        List<BannerSlider.IBannerInfo> resourceList = null;
        string resourceId;
        uint dungeonId = 0;

        //t_dungeonmaster_participationデータ取得
        SG2.UserDungeonParticipationListProxy questSeriesParticipations = new SG2.UserDungeonParticipationListProxy(1, false);

        //データ取得のレスポンスが遅く、スライド修正されていた場合にクラッシュしない様にアルゴリズム変更
        IList<SG2.UserDungeonParticipationListProxy.DungeonParticipation> participationsReference = questSeriesParticipations.Participations;
        // Scanning backward from the last entry means the first usable one is the latest published
        // dungeon. Example: with entries A, B, C where C is unpublished and B has no banner, A is
        // chosen.
        int cnt = participationsReference.Count - 1;
        int end = 0;
        int selectCount = 0;

        //publishAt順に並べ替えられているので、末尾から走査
        for (int i = cnt; i >= end; i--)
        {
            //まだ公開されていない
            if (participationsReference[i].proxy.publishAt > participationsReference[i].proxy.GetNowDate())
            {
                //スキップ
                continue;
            }

            //特定のdungeonマスターデータのDungeonIdをリソースパスに変換
            resourceId = string.Format("{0}{1}{2}", GetBannerResourcePath(), participationsReference[i].proxy.DungeonId, this.GetBannerResourceSuffix());
            if (!this.HasBannerResource(resourceId))
            {
                Dbg.Error("Not Found Resource[bannerSelectCount]" + resourceId);
                continue;
            }

            if (resourceList == null)
            {
                resourceList = new List<BannerSlider.IBannerInfo>(4);
            }
            resourceList.Add(new GachaBannerInfo(resourceId));

            selectCount++;
            // Stops at the first match, so the list holds at most one banner and stays null when
            // none qualify.
            if (selectCount >= 1)
                break;
        }

        return resourceList;
    }

    /// <summary>
    /// File path of the resource.
    /// </summary>
    /// <param name="resourceId">Resource identifier.</param>
    protected bool HasBannerResource(string resourceId)
    {
        // A banner counts only if its path is a valid id in SG2Instance.ClientResource.
        return SG2Instance.ClientResource.IsValidResourceId(resourceId);
    }

    /// <summary>
    /// Gets the banner resource path.
    /// </summary>
    /// <returns>The banner resource path.</returns>
    protected string GetBannerResourcePath()
    {
        return "dungeons/banner/";
    }

    /// <summary>
    /// Gets the banner resource suffix.
    /// </summary>
    /// <returns>The banner resource suffix.</returns>
    protected string GetBannerResourceSuffix()
    {
        return ".png";
    }
}
