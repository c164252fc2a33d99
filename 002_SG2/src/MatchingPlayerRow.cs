/*
 * Presents one player slot in a multiplayer matching room: thumbnail, rank, name, skills, leader
 * skill, friend status, remaining time, ready mark and a player-order sprite. Awake finds each
 * part by a fixed child path and sets the thumbnail pressed color and alpha to 1. Callers then use
 * the Update and Set methods to fill or restyle the slot. SetThumb registers SetThumbnailAlpha as
 * the thumbnail load callback, so ThumbPressedColor and ThumbailAlpha must be set before the load
 * reports back to take effect. Several text updates write already-translated strings through
 * I18n.LocalizableBase.
 */
using UnityEngine;

/// <summary>
/// マルチプレイヤー情報
/// </summary>
public class MatchingPlayerRow : CharacterThumbRowContents
{
    // 持ち主
    protected const string OWNER_BG_SPRITE = "window_A_red";
    // ゲスト
    protected const string GUEST_BG_SPRITE = "window_A_green";
    // 空き枠
    protected const string RECRUITMENT_BG_SPRITE = "window_A";

    // Transform
    protected Transform _rankIcon;
    protected Transform _skillExplanation;
    protected Transform _leaderSkill;
    protected Transform _leaderSkillExplanation;
    protected Transform _leaderSkillNone;
    protected Transform _friendPointIcon;
    protected Transform _remainingTimeIconTrans;
    protected Transform _remainingTimeValueTrans;

    /// <summary>
    /// Roots that SetEmpty toggles to switch between the joined and not-joined layouts.
    /// </summary>
    protected Transform _joinedRootTrans;
    protected Transform _notJoinedRootTrans;
    protected Transform _readyTrans;
    protected Transform _playerNameTrans;
    protected Transform _bgSpriteTrans;
    protected Transform _thumbnailRootTrans;

    protected Transform _thumbOverlayTrans;


    // リアルタイムで変動する数字ラベル用、プレイヤーの順番
    protected UISprite _playerIndexSprite;

    /// <summary>
    /// Gray level used for all three color channels of the thumbnail button's pressed color; 1
    /// leaves it white.
    /// </summary>
    protected float _thumbPressedColor;
    /// <summary>
    /// Alpha given to the thumbnail texture and its label once the thumbnail has loaded.
    /// </summary>
    protected float _thumbnailAlpha;

    [SerializeField]
    protected UIStretchEx backgroundStretch;

    public float ThumbPressedColor
    {
        get { return this._thumbPressedColor; }
        set { this._thumbPressedColor = value; }
    }

    public float ThumbailAlpha
    {
        get { return this._thumbnailAlpha; }
        set { this._thumbnailAlpha = value; }
    }

    protected override void Awake()
    {
        base.Awake();

        // Find returns null for a missing path; the skill, leader skill and remaining time methods
        // check for that and return early.
        this._nickNameTrans = this._transform.Find("JoinedRoot/UserData/RankAndName/NickName");
        this._rankTrans = this._transform.Find("JoinedRoot/UserData/RankAndName/Rank/Value");
        this._rankIcon = this._transform.Find("JoinedRoot/UserData/RankAndName/Rank/Icon");
        this._skillTrans = this._transform.Find("JoinedRoot/UserData/Skill/Title");
        this._skillExplanation = this._transform.Find("JoinedRoot/UserData/Skill/Explanation");
        this._leaderSkill = this._transform.Find("JoinedRoot/UserData/LeaderSkill/Title");
        this._leaderSkillExplanation = this._transform.Find("JoinedRoot/UserData/LeaderSkill/Explanation");
        this._leaderSkillNone = this._transform.Find("JoinedRoot/UserData/LeaderSkill/TitleNone");
        this._friendPointTrans = this._transform.Find("JoinedRoot/Friend/FriendPoint");
        this._friendPointIcon = this._transform.Find("JoinedRoot/Friend/Icon");

        this._remainingTimeIconTrans = 
            this._transform.Find("JoinedRoot/UserData/RankAndName/RemainingTime/Icon");
        this._remainingTimeValueTrans = 
            this._transform.Find("JoinedRoot/UserData/RankAndName/RemainingTime/Value");

        this._thumbContainer = this._transform.Find("Thumbnail");
        this._joinedRootTrans = this._transform.Find("JoinedRoot");
        this._notJoinedRootTrans = this._transform.Find("NotJoinedRoot");
        this._readyTrans = this._transform.Find("JoinedRoot/readyOK");
        this._playerNameTrans = this._transform.Find("JoinedRoot/PlayerName");
        this._bgSpriteTrans = this._transform.Find("Background");
        this._thumbnailRootTrans = this._transform.Find("Thumbnail");
        this._thumbOverlayTrans = this._transform.Find("ThumbnailOverlay");

        // This lookup uses its result immediately, so the prefab must contain a PlayerIndex child
        // with a UISprite.
        this._playerIndexSprite = this._transform.Find("PlayerIndex").gameObject.GetComponent<UISprite>();

        // These defaults of 1 keep the thumbnail fully opaque and its pressed color white unless a
        // caller changes them.
        this.ThumbPressedColor = 1f;
        this.ThumbailAlpha = 1f;
    }

    /// <Summary>
    /// Thumbnail表示
    /// </Summary>
    public override void SetThumb(uint characterId, uint level, uint skillLevel, UISimpleGrid grid)
    {
        // The callback is set before the base call so that it is already in place for whatever
        // load result that call triggers.
        this.OnDidLoadThumbnailEvent = this.SetThumbnailAlpha;

        base.SetThumb(characterId, level, skillLevel, grid); 
    }


    /// <Summary>
    /// 準備完了フラグ
    /// </Summary>
    /// <param name="isReady">準備完了(OK，NG)</param>
    public void UpdateReadyState(bool isReady)
    {
        this._readyTrans.gameObject.SetActive(isReady);
    }

    /// <Summary>
    /// Thumbnail初期化
    /// サムネイル内にキャラクターが1つ以上いれば発動
    /// </Summary>
    public void ResetThumb()
    {
        // Unity defers Destroy to the end of the frame, so childCount and the child indices stay
        // stable while this loop runs.
        for (int i = 0; i < this._thumbContainer.childCount; ++i)
        {
            UnityEngine.Object.Destroy(this._thumbContainer.GetChild(i).gameObject);
        }
    }

    public void SetEmpty(bool isEmpty)
    {
        if (isEmpty)
        {
            this._joinedRootTrans.gameObject.SetActive(true);
            this._notJoinedRootTrans.gameObject.SetActive(false);
        }
        else
        {
            this._joinedRootTrans.gameObject.SetActive(false);
            this._notJoinedRootTrans.gameObject.SetActive(true);
        }
    }

    public void SetThumbnailOverlay(bool isEnable)
    {
        this._thumbOverlayTrans.gameObject.SetActive(isEnable);
    }

    // フレンドポイントの値変更
    public void UpdateIsFriend(bool isFriend, bool isNpc)
    {
        var friendPointSprite = this._friendPointIcon.GetComponent<UISprite>();
        var friendPointText = this._friendPointTrans.GetComponent<I18n.LocalizableBase>();
        // A single parameter slot is created if none exists. Each branch below then prefixes the
        // current first parameter with an NGUI color tag and re-translates the text.
        if (friendPointText.I18nParameters == null)
        {
            friendPointText.I18nParameters = new string[1];
        }

        // NPC is checked first, so an NPC that is also a friend gets the green sprite.
        if (isNpc)
        {
            friendPointSprite.spriteName = "bg_friendPointGreen";
            friendPointText.I18nParameters[0] = "[0c2438]" + friendPointText.I18nParameters[0];
            friendPointText.UpdateTranslation();
        }
        else if (isFriend == true)
        {
            friendPointSprite.spriteName = "bg_friendPointPink";
            friendPointText.I18nParameters[0] = "[0c2438]" + friendPointText.I18nParameters[0];
            friendPointText.UpdateTranslation();
        }
        else
        {
            friendPointSprite.spriteName = "bg_friendPointWhite";
            friendPointText.I18nParameters[0] = "[0c2438]" + friendPointText.I18nParameters[0];
            friendPointText.UpdateTranslation();

            // ハートいないと、ハート表示が消える
            if (this._isFriendTrans != null)
            {
                // A non-friend loses the heart marker from the base class; the null check covers a
                // row without one.
                UnityEngine.Object.Destroy(this._isFriendTrans.gameObject);
            }
        }
        // Resizes the friend point sprite to the native size of whichever sprite was just chosen.
        friendPointSprite.MakePixelPerfect();
    }

    public void UpdateNpc(bool isNpc)
    {
        if (isNpc == false) return;
        // An NPC shows no rank value, so that label is removed and the rank icon is replaced with
        // the NPC icon.
        Destroy(this._rankTrans.gameObject);
        var _locaHelper = this._rankIcon.GetComponent<LocalizedUISpriteHelper>();
        _locaHelper.enabled = false; // スモールかラージで切り替わるから
        var _sprite = this._rankIcon.GetComponent<UISprite>();
        _sprite.spriteName = "icon_NPC_S";
    }

    /// リーダースキル名の変更
    public void UpdateLeaderSkill(string title)
    {
        if (this._leaderSkill == null) return;
        var hogehoge = this._leaderSkill.GetComponent<I18n.LocalizableBase>(); 
        hogehoge.SetTranslated(title);
    }

    /// <Summary>
    /// リーダースキル説明文の変更
    /// </Summary>
    public void UpdateLeaderSkillExplanation(string desc)
    {
        if (this._leaderSkillExplanation == null) return;
        var lsExp = this._leaderSkillExplanation.GetComponent<I18n.LocalizableBase>(); 
        lsExp.SetTranslated(desc);
    }

    /// <Summary>
    /// リーダースキルがない場合のタイトル変更
    /// </Summary>
    public void UpdateLeaderSkillNone(string title)
    {
        if (this._leaderSkillNone == null) return;
        var lsNone = this._leaderSkillNone.GetComponent<I18n.LocalizableBase>(); 
        lsNone.SetTranslated(title);
    }

    /// <Summary>
    /// スキル説明文の変更
    /// </Summary>
    public void UpdateSkillExplanation(string desc)
    {
        if (this._skillExplanation == null) return;   
        var hoge = this._skillExplanation.GetComponent<I18n.LocalizableBase>(); 
        hoge.SetTranslated(desc);
    }

    public void UpdateRemainingTime(string relativeTime)
    {
        // Both parts are required, and the icon sprite is enabled only when a time is actually
        // set.
        if (this._remainingTimeIconTrans == null || this._remainingTimeValueTrans == null) return;
        var sprite = this._remainingTimeIconTrans.GetComponent<UISprite>();
        sprite.enabled = true;
        var localizable = this._remainingTimeValueTrans.GetComponent<I18n.LocalizableBase>();
        localizable.SetTranslated(relativeTime);
    }

    /// <Summary>
    /// スキル名とLvの変更
    /// </Summary>
    public void UpdateSkill(string title, uint level)
    {
        if (this._skillTrans == null) return;
        var component = this._skillTrans.GetComponent<I18n.LocalizableBase>();
        // The skill title takes two parameters, the name and the level as text; for level 5 the
        // second parameter is "5".
        if (component.I18nParameters == null)
        {
            component.I18nParameters = new string[2];
        }
        component.I18nParameters[0] = title;
        component.I18nParameters[1] = level.ToString();
        component.UpdateTranslation();
    }

    /// <Summary>
    /// プレイヤー名の変更
    /// </Summary>
    public void UpdatePlayerName(string name)
    {
        var player = this._playerNameTrans.gameObject.GetComponent<UISysFontLabel>();
        player.Text = name;
    }

    public void CreateAbilityIcon(RoomParty roommPartyData)
    {
        // Builds a virtual character proxy from the room party's cid, plv and slv fields and
        // passes it to UIPartsCreator to fill the ability header, along with transAbilityNoneText.
        var charaProxy = UIPartsCreator.CreateVirtualUserCharacterProxy(
           (uint)roommPartyData.cid,
            (uint)roommPartyData.plv,
            (uint)roommPartyData.slv,
            1
        );
        UIPartsCreator.Instance.CreateAbilityIcon(
            this.transAbilityHeader,
            charaProxy,
            null,
            this.transAbilityNoneText,
            false,
            true
        );
    }

    /// プレイヤー枠の高さの変更
    public void SetBackgroundHight(float y)
    {
        // Only the Y scale changes while X and Z keep their current values, so this stretches the
        // frame vertically.
        this._bgSpriteTrans.localScale = new Vector3(
            this._bgSpriteTrans.localScale.x,
            y,
            this._bgSpriteTrans.localScale.z
        ); 
    }

    /// プレイヤー枠の画像変更
    public void SetBackgroundSprite(MatchingRoomMenu.PlayerType playerType)
    {
        UISlicedSprite sprit = this._bgSpriteTrans.gameObject.GetComponent<UISlicedSprite>();
        // Any other player type keeps the current sprite name, but the sprite is still resized to
        // its native size.
        if (playerType == MatchingRoomMenu.PlayerType.Owner)
        {
            sprit.spriteName = OWNER_BG_SPRITE;
        }
        else if (playerType == MatchingRoomMenu.PlayerType.Guest)
        {
            sprit.spriteName = GUEST_BG_SPRITE;
        }
        else if (playerType == MatchingRoomMenu.PlayerType.Recruitment)
        {
            sprit.spriteName = RECRUITMENT_BG_SPRITE;
        }
        sprit.MakePixelPerfect();
    }

    /// サムネイルのサイズ変更
    public void SetThumbnailScale(float x, float y, float z)
    {
       
        this._thumbnailRootTrans.localScale = new Vector3(x, y, z);
    }

    /// <summary>
    /// The X and Y variants keep the other axis at its current pixel offset.
    /// </summary>
    public void SetThumbnailAnchorPositionX(float x)
    {
        var anchor = this._thumbnailRootTrans.gameObject.GetComponent<UIAnchorEx>();
        this.SetThumbnailAnchorPosition(x, anchor.pixelOffset.y);
    }

    public void SetThumbnailAnchorPositionY(float y)
    {
        var anchor = this._thumbnailRootTrans.gameObject.GetComponent<UIAnchorEx>();
        this.SetThumbnailAnchorPosition(anchor.pixelOffset.x, y);
    }

    public void SetThumbnailAnchorPosition(float x, float y, UIAnchorEx anchor = null)
    {
        // A caller that already holds the anchor can pass it in to skip another GetComponent
        // lookup.
        if (anchor == null)
        {
            anchor = this._thumbnailRootTrans.gameObject.GetComponent<UIAnchorEx>();
        }

        anchor.pixelOffset.x = x;
        anchor.pixelOffset.y = y;
    }

    protected void SetThumbnailAlpha(SimpleButton button, ResourceUITexture texture, LocalizedUILabelHelper label, bool success)
    {
        // Runs as the thumbnail load callback and changes nothing on failure. With
        // ThumbPressedColor 0.5, for example, the pressed color becomes (0.5, 0.5, 0.5, 1).
        if (success)
        {
            button.backgroundPressedColor = new Color(this.ThumbPressedColor, this.ThumbPressedColor, this.ThumbPressedColor, 1f);

            texture.Texture.alpha = this.ThumbailAlpha;
            label.Label.alpha = this.ThumbailAlpha;
        }
    }

    // リアルタイムで変動する数字ラベル用
    // ここからプレイヤーの順番を変更する
    public void SetIndexSprite(string spriteName, bool isActive)
    {
        // The sprite name changes only when the sprite is shown; hiding it keeps the previous
        // name.
        if (isActive)
        {
            this._playerIndexSprite.spriteName = spriteName;
        }
        this._playerIndexSprite.gameObject.SetActive(isActive);
    }
}
