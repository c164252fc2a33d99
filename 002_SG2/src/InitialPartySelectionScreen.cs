/*
 * Lets a new player choose a starting party from the master data's initial character groups. Load
 * copies the group ids and shuffles them. GetResourcesAndInitialize downloads three textures for
 * each group's first character, then runs the base build, or calls failed on an error. BuildCells
 * makes one InitialPartySelectionRowContents per group, showing a level 1 character built from
 * that group's first character id. Pressing a row opens a detail screen, and its confirm action
 * asks for confirmation before OnDidChooseParty receives the chosen group id.
 */
using System.Collections.Generic;
using UnityEngine;

public class InitialPartySelectionRowContents : MonoConstructable {
    public InitialPartyTexture texture;
    public UISprite backgroundSprite;
    public UISprite weaponSprite;
    public UISysFontLabel nameLabel;
    public I18n.LocalizableBase localizedDescription;
    public LocalizedUISysFontLabelHelper localizedWeaponType;
    public SimpleButton button;

    /// <summary>
    /// Raised on button release with the row itself, so the handler can read GroupId and Proxy.
    /// </summary>
    public delegate void OnPressedHandler(InitialPartySelectionRowContents row);

    public event OnPressedHandler OnPressed;

    protected uint _groupId;
    protected SG2.UserCharacterProxy _proxy;

    public uint GroupId {
        get { return _groupId; }
    }

    public SG2.UserCharacterProxy Proxy {
        get { return _proxy; }
    }

    /// <summary>
    /// Stores the group and character, then refreshes the name, weapon visuals and texture, in that
    /// order.
    /// </summary>
    public void Load(uint groupId, SG2.UserCharacterProxy proxy) {
        _groupId = groupId;
        _proxy = proxy;

        UpdateName();
        UpdateWeapon();
        UpdateTexture();
    }

    protected void UpdateName() {
        nameLabel.Text = _proxy.name.ToString();
        nameLabel.enabled = true;
    }

    protected void UpdateWeapon() {
        var type = _proxy.WeaponTypeNumber;

        // Sprite names and i18n keys are built from the weapon type number; for example, type 2
        // gives "bg_nameIndex_2" and "attribute_L_2".
        backgroundSprite.spriteName = "bg_nameIndex_" + type;
        backgroundSprite.enabled = true;

        weaponSprite.spriteName = "attribute_L_" + type;
        weaponSprite.MakePixelPerfect();
        weaponSprite.enabled = true;

        localizedDescription.I18nKey = "initial_party_selection.weapon_explanation." + type;
        localizedDescription.UpdateTranslation();

        localizedWeaponType.I18nKey = "initial_party_selection.weapon_type." + type;
        Color color;
        // Types 1 to 4 get fixed label colors, with 3 and 4 sharing the same green; any other type
        // is white.
        switch (type) {
        case 1:
            color = new Color32(251, 78, 78, 255);
            break;
        case 2:
            color = new Color32(27, 205, 255, 255);
            break;
        case 3:
            color = new Color32(12, 255, 0, 255);
            break;
        case 4:
            color = new Color32(12, 255, 0, 255);
            break;
        default:
            color = Color.white;
            break;
        }
        localizedWeaponType.Label.color = color;
        localizedWeaponType.UpdateTranslation();

        // Plain assignment, so loading a row again replaces the handler instead of adding a second
        // one.
        button.OnPressDelegate = OnButtonPressed;
        button.enabled = true;
    }

    protected void UpdateTexture() {
        // The pivot is set before Load so the loaded texture is placed from its bottom-right
        // corner.
        texture.Texture.pivot = UIWidget.Pivot.BottomRight;
        texture.Load(_proxy, true, false, null);
    }

    protected void OnButtonPressed(bool isDown, SimpleButton button) {
        // The event fires only on release, and only when someone has subscribed.
        if (!isDown && OnPressed != null) {
            OnPressed(this);
        }
    }
}

public class InitialPartySelectionScreen : SimpleListMenuScreen {
    public delegate void OnDidChoosePartyHandler(uint groupId);

    // Prefabs
    public GameObject rowPrefab;
    public GameObject infoPrefab;

    protected SG2.MasterInitialCharacterGroupGrantDataMap _initialCharacterGroupGrants;
    protected List<uint> _initialCharacterGroupGrantIds;

    public OnDidChoosePartyHandler OnDidChooseParty;

    // Methods
    public override void Instantiate() {
        // Purposefully do nothing	
    }

    public void Load(System.Action failed) {
        var master = SG2Instance.Master.Data;

        _initialCharacterGroupGrants = master.initialCharacterGroupGrants;
        // The keys are copied into a list so the order can be changed and then reused for both
        // downloads and rows.
        _initialCharacterGroupGrantIds = new List<uint>(_initialCharacterGroupGrants.Keys);

        BuildMenuListData();
        GetResourcesAndInitialize(failed);
    }

    protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader) {
        localizedHeader.I18nKey = "menu.screen.header.register.select_leader";
        localizedHeader.UpdateTranslation();
    }

    protected void GetResourcesAndInitialize(System.Action failed) {
        // Each group needs at least one character id; only the first is used, and three texture
        // resource ids are queued for it.
        var resources = new List<string>(_initialCharacterGroupGrants.Count * 2);
        foreach (var id in _initialCharacterGroupGrantIds) {
            var grant = _initialCharacterGroupGrants[id];
            var characterId = grant.characterIds[0];
            resources.Add(CharacterDetailTexture.GetResourceId(characterId));
            resources.Add(InitialPartyTexture.GetResourceId(characterId));
            resources.Add(CharacterSDTexture.GetResourceId(characterId));
        }

        ScreenController.Instance.DownloadResourcesWithPopup(resources, true, true, (error, downloadStates, popup) => {
            if (popup != null) {
                popup.Close();
            }

            // When failed is null, an error does not stop the build, and base.Instantiate still
            // runs.
            if (error != null && failed != null) {
                failed();
                return;
            }

            base.Instantiate();
        });
    }

    protected override void InitializeGrid() {
        _grid.side = UISimpleGrid.Side.Center;
        _grid.Initialize();

        var count = _initialCharacterGroupGrantIds.Count;
        var prefabSize = Vector2.zero;
        // Example: 3 rows of height 200, vertical margins of 20 each and a grid area 900 high give
        // 900 - 640 = 260 of free space, so the padding is 260 / 2 / 3 ≈ 43.3.
        prefabSize += count * rowPrefab.GetComponent<UISimpleGridCell>().GetSize(false);
        var margin = _grid.margin;
        prefabSize += new Vector2(margin.x, margin.y) + new Vector2(margin.z, margin.w);

        var spaceSize = _grid.Area - prefabSize;
        var padding = spaceSize.y / 2f / count;
        _grid.padding.y = padding;

        base.InitializeGrid();
    }

    protected void BuildMenuListData() {
        // Rows are built in this list's order, so BuildCells shows whatever order Shuffle leaves.
        _initialCharacterGroupGrantIds.Shuffle();
    }

    protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t) {
        var prefabTrans = rowPrefab.transform;
        foreach (var id in _initialCharacterGroupGrantIds) {
            var go = NGUIUtils.InstantiateFarAway(rowPrefab, t, prefabTrans);
            var cell = go.GetComponent<UISimpleGridCell>();
            var row = go.GetComponent<InitialPartySelectionRowContents>();
            row.Load(id, CreateUserCharacter(id));
            // The screen subscribes to each row so a press opens that row's detail screen.
            row.OnPressed += OnPartyPressed;

            yield return cell;
        }
    }

    protected SG2.UserCharacterProxy CreateUserCharacter(uint groupId) {
        var grant = _initialCharacterGroupGrants[groupId];
        var characterId = grant.characterIds[0];

        var data = new SG2.UserCharacterData();
        data.characterId = characterId;
        // A preview character at level 1 with no experience, built only from master ids; the proxy
        // gets nulls for its other arguments.
        data.level = 1;
        data.experiencePoints = 0;

        return new SG2.UserCharacterProxy(null, data, null, null);
    }

    protected void OnPartyPressed(InitialPartySelectionRowContents row) {
        // Social Report
        UnityEngine.Social.ReportProgress(
            "ACHIEVEMENT_ID_FIRST_FORMATION"
            , 100.0
            , (bool success) => { }
        );

        // The guard stops a second detail screen from opening while the screen is disabled.
        if (enabled) {
            //表示される祷にscreenのenabledもfalse
            enabled = false;

            ScreenController.Instance.PushScreen(infoPrefab, delegate (SimpleScreen screen) {
                var detailScreen = (CharacterDetailSliderScreen) screen;
                detailScreen.UpdateAction("initial_party_selection.action.confirm", delegate () {
                    // The detail screen's action button leads to the confirmation popup for this
                    // row.
                    ConfirmPartySelection(detailScreen, row);
                });
                //force:falseはupdateが走らないので、start側でupdateする
                detailScreen.LoadCharacter(row.Proxy, false);
            });
        }
    }

    protected void ConfirmPartySelection(CharacterDetailSliderScreen detailScreen,
        InitialPartySelectionRowContents row) {

        var popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup(
            "select_initial_party", "select_initial_party_confirmation", null, null);

        // Cancel only closes the popup and leaves the detail screen open.
        popup.SetupLeftButton("cancel", delegate (bool isDown, SimpleButton button) {
            if (!isDown && popup.enabled) {
                popup.Close();
            }
        });
        // Confirming closes the popup and the detail screen, then passes the group id to
        // OnDidChooseParty if a handler is set.
        popup.SetupRightButton("yes_", delegate (bool isDown, SimpleButton button) {
            if(!isDown && popup.enabled) {
                popup.Close();
                detailScreen.Close();
                if (OnDidChooseParty != null) {
                    OnDidChooseParty(row.GroupId);
                }
            }
        });

        popup.Show();

        // Social Report
        UnityEngine.Social.ReportProgress(
            "ACHIEVEMENT_ID_CHOICE_S"
            , 100.0
            , (bool success) => { }
        );

    }
}
