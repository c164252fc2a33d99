/*
 * Lobby list row for one searched room, showing quest icon and titles, owner name and rank, member
 * count, comment and recommended weapon. Awake caches child transforms. The list must call Load
 * first, since it stores the dungeon and quest data that the icon, title and weapon setters read.
 * The other setters fill the labels, and SetSearchedRoomData keeps the room so the press handler
 * can read it back through RoomData.
 */
using UnityEngine;
using I18n;

public class RoomInfoRow : CharacterThumbRowContents {
    //Row UI項目
    public ResourceUITexture    questIcon;
    public UISysFontLabel questTitleLabel;
    public UISysFontLabel questSubTitleLabel;

    public UISysFontLabel membersLabel;
    public UILabel rankLabel;
	public UISysFontLabel nickNameLabel;
	public UISysFontLabel commentLabel;

    public SimpleButton contentButton;

    //ダンジョンクエストデータ
    private SG2.MasterDungeonData _dungeon;
    private SG2.MasterQuestData _quest;

    //上部位置
    protected Transform _memberTrans;         //メンバー部(1/4)
    protected Transform _subTitleTrans;       //クエストサブタイトル
    protected Transform _commentTrans;        //コメント
    protected Transform _recommendWeaponType; //推奨武器アイコン

    //部屋情報
    protected SearchedRoomData _roomData;

    protected LobbyManager _lobbyManager;

    public SearchedRoomData RoomData { get { return _roomData; } }

    /// <summary>
    /// Finds each child transform once by a fixed path, so renaming these children in the prefab
    /// leaves the field null.
    /// </summary>
    protected override void Awake()
    {
        //ベース情報
        base.Awake();

        //上部位置取得
        _nickNameTrans = _transform.Find("UserData/UserParam/NickName");
        _rankTrans = _transform.Find("UserData/UserParam/Rank");
        _memberTrans = _transform.Find("UserData/RoomInfo/Members");
        _subTitleTrans = _transform.Find("QuestInfo/QuestTitle/SubTitle");
        _commentTrans = _transform.Find("QuestInfo/commenct/0_NoneText");
        _recommendWeaponType = _transform.Find("UserData/QuestInfo/RecommendWeaponType");
    }


    /// <summary>
    /// Dungeon and quest must be non-null here, because UpdateIcon and UpdateTitle read them at
    /// once. The button handler is replaced, not added.
    /// </summary>
    public void Load(LobbyManager lobbyManager, SG2.MasterDungeonData dungeon, SG2.MasterQuestData quest, SimpleButton.OnPressHandler handler)
    {
        _lobbyManager = lobbyManager;
        _dungeon = dungeon;
        _quest = quest;

        UpdateIcon();
        UpdateTitle();

        contentButton.OnPressDelegate = handler;
    }


    public override void SetThumb(uint characterId, uint level, uint skillLevel, UISimpleGrid grid = null)
    {
        base.SetThumb(characterId, level, skillLevel, grid);
    }


    public void SetSearchedRoomData(SearchedRoomData roomData)
    {
        _roomData = roomData;
    }


    public void SetUserParam(string nickName, int rank)
    {
        nickNameLabel.Text = nickName;

        LocalizableBase localizedHeader = rankLabel.GetComponent<LocalizableBase>();
        // The rank is passed as a translation parameter so the localized header text holds the
        // number.
        localizedHeader.I18nParameters = new string[] { rank.ToString() };
        localizedHeader.UpdateTranslation();
    }


    public void SetRoomInfo(int player_count, int max_player, string comment)
    {
        // For example, 2 players in a room of 4 shows "2/4".
        membersLabel.Text = player_count + "/" + max_player;
        commentLabel.Text = comment;
    }


    public void UpdateTitle()
    {
        questTitleLabel.Text = (string)_dungeon.name;
        questSubTitleLabel.Text = (string)_quest.name;
    }


    protected void UpdateIcon()
    {
        // The icon path comes from the dungeon's iconId, using the same scheme as the dungeon
        // selection rows.
        string    resourceId = DungeonSelectionRow.GetResourceId(_dungeon.iconId);

        //  画像のピボットをBottomに変更
        questIcon.Texture.pivot = UIWidget.Pivot.Bottom;

        // The callback hides the icon on failure and shows it again on success, so a reused row
        // does not keep a stale state.
        bool ret = questIcon.Load(resourceId, true, true, (ResourceUITexture texture, bool success) => {

            if (success == false)
            {
                questIcon.enabled = false;
                return;
            }

            if (questIcon.enabled == false)
                questIcon.enabled = true;
        });

        // A false return means the load was not started, so the icon is hidden now.
        if (ret == false)
            questIcon.enabled = false;
    }

    /// <summary>
    /// A quest value of 0 hides the sprite. Any other value picks a sprite by name, for example 3
    /// gives "icon_effectively3", sized pixel-perfect.
    /// </summary>
    public void  SetRecomendType()
    {
        UISprite    weaponSprite = _recommendWeaponType.gameObject.GetComponent<UISprite>();

        var rec_weapon_type = (uint)_quest.recommendedWeaponType;
        if (rec_weapon_type == 0U) 
        {
            weaponSprite.enabled = false;
            return;
        }

        weaponSprite.enabled = true;
        weaponSprite.spriteName = "icon_effectively" + rec_weapon_type;
        weaponSprite.MakePixelPerfect();
    }
}
