/*
 * Shows one grid row: a character thumbnail, a name label and leader-skill labels, with a
 * background button that reports a press as (key, UserId) through the delegate set by
 * OnSetSelectedLeaderSkill. Initialize caches the child transforms and wires the button, so it
 * must run before SetThumb and the row-size methods. SetThumb builds the character proxy that
 * UpdateLeaderSkill reads. UpdateSelectedRow and UpdateUnSelectedRow switch the row between its
 * Big and Min sizes.
 */
using UnityEngine;

public class SelectLeaderSkillThumbRow : CharacterThumbRowContents
{
    public delegate void OnSelectedLeaderSkill(int key, string userId);

    protected OnSelectedLeaderSkill onSelected;
    protected Transform thumbnailRootTrans;
    protected UISysFontLabel playerName;
    protected SG2.UserCharacterProxy characterProxy;
    protected SimpleButton selectButton;
    /// <summary>
    /// Party index of this row: 0 for the player row, 1 and up for helpers. It is reported back on
    /// a press.
    /// </summary>
    protected int key;
    protected UISimpleGrid grid;
    protected GameObject redFrameObj;
    protected Transform thumbTexTrans;
    protected UIAnchorEx thumbAnchor;
    protected Transform backgroundTrans;
    public UIAnchorEx leaderSkillAnchor;

    /// <summary>
    /// Each Min/Big pair below is applied as a set: UpdateUnSelectedRow uses the Min values and
    /// UpdateSelectedRow the Big ones.
    /// </summary>
    public float cellMinHeight = 120f;
    public float cellBigHeight = 180f;

    public Vector2 thumbMinOffset = new Vector2(50, 3);
    public Vector2 thumbBigOffset = new Vector2(63, 3);

    public Vector2 thumbMinScale = new Vector2(0.7f, 0.7f);
    public Vector2 thumbBigScale = new Vector2(1f, 1f);

    public float backMinHeight = 120f;
    public float backBigHeight = 160f;

    protected string userId;
    public string UserId
    {
        set
        {
            userId = value;
        }
        get
        {
            return userId;
        }
    }

    public void Initialize(int key)
    {
        this.key = key;
        thumbnailRootTrans = transform.FindChild("Thumbnail");
        this.playerName = transform.FindChild("JoinedRoot/PlayerName").GetComponent<UISysFontLabel>();
        backgroundTrans = transform.FindChild("Background");
        this.selectButton = backgroundTrans.GetComponent<SimpleButton>();
        this.thumbAnchor = thumbnailRootTrans.GetComponent<UIAnchorEx>();
        this.selectButton.OnPressDelegate = OnSelectLeaderSkillPress;
    }

    public override void SetThumb(uint characterId, uint level, uint skillLevel, UISimpleGrid grid)
    {
        this.grid =  grid;
        UserCharacterId = characterId;

        var characterData = new SG2.UserCharacterData();
        characterData.characterId = characterId;
        characterData.level = level;
        characterData.skillLevel = skillLevel;
        characterData.experiencePoints = 0;    // 캐릭터 경험치 보상 없음으로 인해 강제값 입력

        characterProxy = new SG2.UserCharacterProxy(null, characterData, null, null);
        

        // Any earlier thumbnail is destroyed so repeated calls, as when the party list changes,
        // replace it instead of stacking another one.
        if (this._thumb != null)
        {
            Object.Destroy(this._thumb.gameObject);
        }

        base.SetThumb(characterId, level, skillLevel, grid);
        // Thumbnail presses are turned off so only the background button selects the row.
        SetEnableThumbnailPress(false);

        // The leader-skill anchor is pointed at the new sprite because the old thumbnail was
        // destroyed.
        if (this.leaderSkillAnchor != null)
        {
            var widget = _thumb.CharacterSprite;
            leaderSkillAnchor.widgetContainer = widget;
        }
    }

    public void UpdateThumbScale(Vector3 scale)
    {
        thumbnailRootTrans.localScale = scale;
    }

    public void UpdateThumbScale(float x, float y, float z)
    {
        thumbnailRootTrans.localScale = new Vector3(x, y, z);
    }

    public override void UpdateNickName(string nickName)
    {
        playerName.Text = nickName;
    }

    /// <summary>
    /// Reads characterProxy, so SetThumb must have run first.
    /// </summary>
    public void UpdateLeaderSkill()
    {
        UISysFontLabel leaderSkillTitleLabel = this.transform.FindChild("JoinedRoot/UserData/LeaderSkill/Title").GetComponent<UISysFontLabel>();
        UISysFontLabel leaderSkillExplanationLabel = this.transform.FindChild("JoinedRoot/UserData/LeaderSkill/Explanation").GetComponent<UISysFontLabel>();

        leaderSkillTitleLabel.Text = characterProxy.leaderSkillName;
        leaderSkillExplanationLabel.Text = characterProxy.LeaderSkillExplanation;
    }

    /// <summary>
    /// Caches the RedFrame child on the first call. The row-size methods toggle the frame only
    /// after it is cached, so a row that never called this method shows no frame.
    /// </summary>
    public void SetRedFrame(bool visible=false)
    {
        if (redFrameObj == null)
        {
            redFrameObj = this.transform.FindChild("RedFrame").gameObject;
        }

        redFrameObj.SetActive(visible);
    }

    protected void OnSelectLeaderSkillPress(bool isDown, SimpleButton button)
    {
        // Fires on release only, and not after UnSetSelectButton has disabled the button.
        if (isDown == false && button.enabled)
        {
            if (this.onSelected != null)
            {
                this.onSelected(key, UserId);
            }
        }
    }

    public void UpdateUnSelectedRow()
    {
        UISimpleGridCell cellGrid = GetComponent<UISimpleGridCell>();

        if (redFrameObj != null)
        {
            redFrameObj.SetActive(false);
        }

        thumbAnchor.pixelOffset = thumbMinOffset;
        UpdateThumbScale(thumbMinScale);
        
        // Only the y scale of the background changes; x and z are kept.
        Vector3 scale = backgroundTrans.localScale;
        scale.y = backMinHeight;
        backgroundTrans.localScale = scale;

        // Width 0 and, by default, height 120 (180 when selected). Callers run UpdateCellsPosition
        // on the grid afterwards to apply the new height.
        cellGrid.size = new Vector2(0, cellMinHeight);
    }
    
    public void UpdateSelectedRow()
    {
        UISimpleGridCell cellGrid = GetComponent<UISimpleGridCell>();

        if (redFrameObj != null)
        {
            redFrameObj.SetActive(true);
        }

        thumbAnchor.pixelOffset = thumbBigOffset;
        UpdateThumbScale(thumbBigScale);
        
        Vector3 scale = backgroundTrans.localScale;
        scale.y = backBigHeight;
        backgroundTrans.localScale = scale;
        
        cellGrid.size = new Vector2(0, cellBigHeight);
    }

    public void OnSetSelectedLeaderSkill(OnSelectedLeaderSkill onSelected)
    {
        this.onSelected = onSelected;
    }

    public void UnSetSelectButton()
    {
        this.selectButton.enabled = false;
    }

    /// <summary>
    /// Changes only the key reported on a press.
    /// </summary>
    public void UpdateRowsKey(int key)
    {
        this.key = key;
    }

    public void UpdateUserId(string userId)
    {
        this.userId = userId;
    }
}
