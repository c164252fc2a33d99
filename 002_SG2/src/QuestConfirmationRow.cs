/*
 * Builds the quest confirmation row: one slider cell per saved party, each cell holding a
 * character thumbnail with an overlay in every slot, plus a separate helper thumbnail beside them.
 * It keeps the leader skill text, the party number label and the confirm button state in step with
 * the selected party. Load must run first, because it calls Construct, which creates the empty
 * thumbnail lists and a snapshot of the user's parties, before any cell is built. The selected
 * party lives in _partyIndex, which the slider callback or RefreshParty changes.
 * RestrictionPassage leaves the restriction message in the confirm button's Data, where the
 * screen's press handler reads it.
 */
using SG2;
using System.Collections.Generic;
using UnityEngine;

public class QuestConfirmationRow : MonoConstructable
{
    /// <summary>
    /// Quest restriction taken from the quest info in Load, checked against ConfirmPartyProxy each
    /// time RestrictionPassage runs.
    /// </summary>
    protected IMasterQuestRestrictionData _restriction;

    public I18n.LocalizableBase dungeonTitle;
    public I18n.LocalizableBase questTitle;

    public GameObject thumbPrefab;

    /// <summary>
    /// Cached transform of thumbPrefab, filled on the first instantiation and passed to
    /// NGUIUtils.Instantiate on every later one.
    /// </summary>
    protected Transform _thumbTrans = null;

    public GameObject overlayPrefab;

    protected Transform _overlayTrans = null;

    // others prefabs
    public Transform helperThumbContainer;

    // slot
    public GameObject slotsPrefab;
    public PartySlider slider;

    protected UserPartyProxy _userPartyProxy;
    protected uint _partyIndex;

    protected class ThumbnailData
    {
        public CharacterThumb thumb;
        public CharacterThumbOverlay overlay;
    }

    /// <summary>
    /// The outer index is the party index and the inner index is the slot. CreatePartySlot fills it
    /// in the enumeration order of Parties, and UpdateParty reads it with GetParty(partyIdx), so
    /// both orders must agree.
    /// </summary>
    protected List<List<ThumbnailData>> _partiesThumbs;
    /// <summary>
    /// Helper slot, kept outside _partiesThumbs with a null overlay, so favorite handling and
    /// leader skill lookups never touch it.
    /// </summary>
    protected ThumbnailData _friendThumb;

    public I18n.LocalizableBase partiesLabel;

    protected UserDeckProxy _needsReloadCheckDeckProxy;

    // skill
    public I18n.LocalizableBase leaderSkillName;
    public I18n.LocalizableBase leaderSkillExplanation;
    public I18n.LocalizableBase noneLeaderSkill;

    public LocalizedUISysFontLabelHelper friendSkillName;
    public LocalizedUISysFontLabelHelper friendSkillExplanation;
    public LocalizedUISysFontLabelHelper noneFriendSkill;

    // confirm button
    public SimpleButton confirmButton;
    public SimpleButton partyEditButton;

    public UISprite recommendedWeaponTypeSprite;

    /// <summary>
    /// Returns the selected party's thumbnail proxies in slot order, then the helper's proxy as the
    /// last element. The capacity of 5 is only an initial size; the count is PartySize plus one.
    /// </summary>
    public List<UserCharacterProxy> ConfirmPartyProxy
    {
        get
        {
            var _partyProxies = new List<UserCharacterProxy>(5);

            foreach (var data in _partiesThumbs[(int)_partyIndex])
            {
                _partyProxies.Add(data.thumb.Proxy);
            }

            _partyProxies.Add(_friendThumb.thumb.Proxy);

            return _partyProxies;
        }
    }

    public uint PartyIndex { get { return _partyIndex; } }

    /// <summary>
    /// Runs after the formation screen closes. It redraws only when UpdatedPartyProxy reports a
    /// change, which has already swapped in the new proxy. No cells are created here, so the number
    /// of parties must match the one seen at Load.
    /// </summary>
    public void RefreshParty()
    {
        if (UpdatedPartyProxy())
        {
            UpdateParty();
            UpdateLeaderSkill();
            UpdatePartiesLabel();

            RestrictionPassage();
        }
    }

    /// <summary>
    /// Prepares the state that CreateParties enumerates and indexes. Load reaches it through
    /// Construct.
    /// </summary>
    protected override bool OnConstruct()
    {
        _partiesThumbs = new List<List<ThumbnailData>>();

        _userPartyProxy = new UserPartyProxy();

        return true;
    }

    /// <summary>
    /// The order of these steps matters. _restriction must be set before RestrictionPassage.
    /// CreateParties fills _partiesThumbs, which UpdateLeaderSkill indexes. CreateFriendSlot sets
    /// _friendThumb, which ConfirmPartyProxy reads during the final restriction check.
    /// </summary>
    public void Load(QuestStartDetailInfo questInfo, UserPublicProfileProxy helper)
    {
        Construct();

        _restriction = questInfo.restriction;

        UpdateTitle(questInfo.dungeon, questInfo.quest);

        CreateParties();

        CreateFriendSlot(helper);

        UpdateRecommendWeaponType(questInfo.quest.recommendedWeaponType);

        RestrictionPassage();
    }

    protected void UpdateTitle(IMasterDungeonData dungeon, IMasterQuestData quest)
    {
        dungeonTitle.SetTranslated(dungeon.name.ToString());
        questTitle.SetTranslated(quest.name.ToString());
    }

    protected void UpdateRecommendWeaponType(uint recommendedWeaponType)
    {
        // 0の場合リソースが存在していないので、属性を非表示
        if (recommendedWeaponType == 0)
        {
            NGUIUtils.SetActiveDownwards(recommendedWeaponTypeSprite.gameObject, false);
            return;
        }

        // The sprite name is the prefix plus the number, so a type of 3 gives "icon_effectively3";
        // MakePixelPerfect then resizes the sprite to that image.
        recommendedWeaponTypeSprite.spriteName = "icon_effectively" + recommendedWeaponType;
        recommendedWeaponTypeSprite.MakePixelPerfect();
    }

    /// <summary>
    /// Creates one slider cell per party, loads the characters into them, and only then lays the
    /// cells out and hooks the index-change callback.
    /// </summary>
    protected void CreateParties()
    {
        foreach (var party in _userPartyProxy.Parties)
        {
            var obj = slider.CreateCell(slotsPrefab, null);

            CreatePartySlot(obj.transform, party);
        }

        UpdateParty();

        slider.Reposition();

        slider.OnDidChangeIndexDelegate = OnDidChangeIndex;

        UpdateLeaderSkill();
        UpdatePartiesLabel();
    }

    /// <summary>
    /// Each slot looks up a child named "Slot0", "Slot1" and so on in the cell, so the slot prefab
    /// needs PartySize such children. The overlay is parented under the thumbnail itself.
    /// </summary>
    protected void CreatePartySlot(Transform trans, List<UserCharacterProxy> party)
    {
        List<ThumbnailData> thumbList = new List<ThumbnailData>();

        // 1パーティ
        for (int i = 0; i < _userPartyProxy.PartySize; ++i)
        {
            // characterのTransForm
            var thumbTrans = trans.Find("Slot" + i);
            CharacterThumb thumb = InstantiateCharacter(thumbTrans);
            
            // ドラッグを親に委任する
            slider.AddPartySliderDragger(thumb);

            CharacterThumbOverlay overlay = InstantiateThumbOverlay(thumb.transform);

            var data = new ThumbnailData();


            data.thumb = thumb;
            data.overlay = overlay;

            thumbList.Add(data);
        }

        _partiesThumbs.Add(thumbList);
    }

    /// <summary>
    /// Resets _partyIndex from the proxy's current index and then reloads every slot of every
    /// party. Because the loop runs up to MaxParties, _partiesThumbs must hold at least that many
    /// lists.
    /// </summary>
    protected void UpdateParty()
    {
        _partyIndex = _userPartyProxy.CurrentPartyIndex;

        // 必ずしもcenterになる訳じゃないので
        slider.InitialIndex((int)_partyIndex);

        for (int partyIdx = 0; partyIdx < _userPartyProxy.MaxParties; ++partyIdx)
        {
            var currentParty = _userPartyProxy.GetParty(partyIdx);

            var thumbList = _partiesThumbs[partyIdx];


            for (int charIdx = 0; charIdx < _userPartyProxy.PartySize; ++charIdx)
            {
                // characterのTransForm
                var thumbData = thumbList[charIdx];
                var character = currentParty[charIdx];

                thumbData.thumb.RefreshUserDeck();

                // Detail display is turned off during the tutorial.
                thumbData.thumb.LoadCharacter(character, null, !(MenuController.Instance.tutorial.IsEnabled));

                // The favorite icon shows only for an occupied slot whose character is a favorite;
                // an empty slot always hides it.
                if (thumbData.thumb.Proxy != null && thumbData.thumb.Proxy.isFavorite)
                {
                    thumbData.overlay.ShowFavoriteIcon();
                }
                else {
                    thumbData.overlay.HideFavoriteIcon();
                }
            }
        }
    }

    /// <summary>
    /// Slider callback. It changes only the selection and what depends on it, without reloading any
    /// thumbnails.
    /// </summary>
    protected void OnDidChangeIndex(uint didChangeIndex)
    {
        // UpdatePartyが走る前にここを呼ぶ発生がある
        if (_partiesThumbs == null)
        {
            return;
        }

        _partyIndex = didChangeIndex;

        UpdateLeaderSkill();
        UpdatePartiesLabel();

        RestrictionPassage();
    }

    /// <summary>
    /// Slot 0 of the selected party is treated as the leader. If that slot is empty, the method
    /// returns before any label or visibility changes, so the labels keep what they last showed.
    /// </summary>
    protected void UpdateLeaderSkill()
    {
        var proxy = _partiesThumbs[(int)_partyIndex][0].thumb.Proxy;

        if (proxy == null)
        {
            return;
        }

        var hasLeaderSkill = proxy.HasLeaderSkill;

        if (hasLeaderSkill)
        {
            var leaderSkillNameStr = (string)proxy.leaderSkillName;
            var leaderSkillExplanationStr = proxy.LeaderSkillExplanation;

            leaderSkillName.SetTranslated(leaderSkillNameStr);
            leaderSkillExplanation.SetTranslated(leaderSkillExplanationStr);
        }
        else
        {
            noneLeaderSkill.UpdateTranslation();
        }

        NGUIUtils.SetActiveSelf(leaderSkillName, hasLeaderSkill);
        NGUIUtils.SetActiveSelf(leaderSkillExplanation, hasLeaderSkill);
        NGUIUtils.SetActiveSelf(noneLeaderSkill, !hasLeaderSkill);
    }

    protected void UpdatePartiesLabel()
    {
        // The parameter array is created once with a single element and reused on later updates.
        // For example, _partyIndex 0 fills it with "1".
        if (partiesLabel.I18nParameters == null)
        {
            partiesLabel.I18nParameters = new string[1];
        }

        // argumentを1～3にしているのでindexを1つずらしてパーティラベルを更新
        partiesLabel.I18nParameters[0] = (_partyIndex + 1).ToString();

        partiesLabel.UpdateTranslation();
    }

    /// <summary>
    /// A thumbnail is always created, even without a helper, so _friendThumb and ConfirmPartyProxy
    /// always have an entry. With a helper, a character record is built from the helper leader's
    /// id, level and skill level. The friend skill labels are set only in that case.
    /// </summary>
    protected void CreateFriendSlot(UserPublicProfileProxy helper)
    {
        CharacterThumb thumb = InstantiateCharacter(helperThumbContainer);

        if (helper != null)
        {
            var proxyData = new UserCharacterData();
            proxyData.characterId = helper.Leader.characterId;
            proxyData.level = helper.Leader.level;
            proxyData.skillLevel = helper.Leader.skillLevel;

            proxyData.experiencePoints = uint.MaxValue;

            // ここで作成するケースは中のProxyが不要なのでcollectionの引数はnullで問題無い
            // masterの引数へnullを指定するとSG2Instance.Master.Dataが仕様されテーブルを参照するため
            // 毎回nullになる
            var proxy = new UserCharacterProxy(null, proxyData, null, null);

            thumb.LoadCharacter(proxy, null, !(MenuController.Instance.tutorial.IsEnabled));
            UpdateFriendSkill(proxy);
        }

        _friendThumb = new ThumbnailData();
        _friendThumb.thumb = thumb;
        _friendThumb.overlay = null;

        UpdateFriendSpriteState(helper);

        // The background's y scale shrinks by 40 only for a helper who is a friend.
        if (helper != null && helper.IsFriend)
        {
            var backgroundTrans = _transform.Find("Background").transform;
            var scale = backgroundTrans.localScale;
            scale.y -= 40;
            backgroundTrans.localScale = scale;
        }
    }

    /// <summary>
    /// A null proxy or one without a leader skill only retranslates the "none" label; no label
    /// visibility is changed here.
    /// </summary>
    protected void UpdateFriendSkill(UserCharacterProxy proxy)
    {
        if (proxy != null && proxy.HasLeaderSkill)
        {
            var leaderSkillNameStr = (string)proxy.leaderSkillName;
            var leaderSkillExplanationStr = proxy.LeaderSkillExplanation;

            friendSkillName.SetTranslated(leaderSkillNameStr);
            friendSkillExplanation.SetTranslated(leaderSkillExplanationStr);
        }
        else
        {
            noneFriendSkill.UpdateTranslation();
        }
    }

    /// <summary>
    /// Handles three cases. With no helper, it uses the no-friend skill base sprites, shows the
    /// info flag and hides the badge. With a friend helper, it hides the flag and picks the NPC or
    /// normal badge sprite. With any other helper, it hides both. Children are found by path, so
    /// renaming them in the prefab breaks this.
    /// </summary>
    protected void UpdateFriendSpriteState(UserPublicProfileProxy helper)
    {
        var trans = _transform.Find("FriendFrame").transform;

        if (helper == null)
        {
            // ヘルパーがいない
            var sprite = trans.Find("Background/SkillBase/Left").GetComponent<UISprite>();
            sprite.spriteName = "bg_charaSkillNoFriend_side";

            sprite = trans.Find("Background/SkillBase/Right").GetComponent<UISprite>();
            sprite.spriteName = "bg_charaSkillNoFriend_center";

            var goFlag = trans.Find("IsFriendLeaderSkillInfo").gameObject;
            NGUIUtils.SetActiveDownwards(goFlag, true);

            SetStateFriendBadge(false);
        }
        else
        {
            var goFlag = trans.Find("IsFriendLeaderSkillInfo").gameObject;
            NGUIUtils.SetActiveDownwards(goFlag, false);

            if (helper.IsFriend)
            {
                // フレンドのスキルを利用
                var sprite = trans.Find("FriendBadge").GetComponent<UISprite>();
                if (helper.IsNpc == true)
                {
                    sprite.spriteName = "icon_NPCfriend_S";
                }
                else
                {
                    sprite.spriteName = "icon_friend_S";
                }
                sprite.MakePixelPerfect();
            }
            else
            {
                SetStateFriendBadge(false);
            }
        }
    }

    protected void SetStateFriendBadge(bool isShow)
    {
        var trans = _transform.Find("FriendFrame").transform;
        var goFlag = trans.Find("FriendBadge").gameObject;
        NGUIUtils.SetActiveDownwards(goFlag, isShow);
    }

    /// <summary>
    /// Used for the party slots and the helper slot alike. Each thumbnail is locked, starts empty
    /// and forwards detail-open and favorite changes back to this row.
    /// </summary>
    protected CharacterThumb InstantiateCharacter(Transform parent)
    {
        if (_thumbTrans == null)
        {
            _thumbTrans = thumbPrefab.transform;
        }

        var assetObj = NGUIUtils.Instantiate(thumbPrefab, parent, _thumbTrans);

        var newThumb = assetObj.GetComponent<CharacterThumb>();
        newThumb.gameObject.name = "Character";

        newThumb.LockEnabled = true;

        newThumb.LoadCharacter(null, null, true);

        newThumb.OnWillOpenCharacterDetailInfo = OnWillOpenCharacterDetailInfo;

        newThumb.OnDidChangeIsFavorite = OnDidChangeIsFavorite;

        return newThumb;
    }

    protected CharacterThumbOverlay InstantiateThumbOverlay(Transform parent)
    {
        if (_overlayTrans == null)
        {
            _overlayTrans = overlayPrefab.transform;
        }

        var assetObj = NGUIUtils.Instantiate(overlayPrefab, parent, _overlayTrans);
        var newOverlay = assetObj.GetComponent<CharacterThumbOverlay>();

        assetObj.name = "Overlay";

        var checkTrump = assetObj.transform.localPosition;
        // The overlay is placed at local z -3 relative to its thumbnail.
        checkTrump.z = -3.0f;
        assetObj.transform.localPosition = checkTrump;

        return newOverlay;
    }

    protected virtual void OnWillOpenCharacterDetailInfo()
    {
        SetNeedsReloadCheckDeckProxy();
    }

    /// <summary>
    /// One character can sit in several parties, so every occupied slot with the same Id gets its
    /// icon updated, not only the thumbnail that raised the change.
    /// </summary>
    protected void OnDidChangeIsFavorite(CharacterThumb thumb, bool state)
    {
        foreach (List<ThumbnailData> thumbList in _partiesThumbs)
        {
            foreach (ThumbnailData data in thumbList)
            {
                if (data.thumb.Proxy != null && data.thumb.Id == thumb.Id)
                {
                    if (state)
                    {
                        data.overlay.ShowFavoriteIcon();
                    }
                    else {
                        data.overlay.HideFavoriteIcon();
                    }
                }
            }
        }
    }

    protected void SetNeedsReloadCheckDeckProxy()
    {
        _needsReloadCheckDeckProxy = new UserDeckProxy();
    }

    /// <summary>
    /// Takes a fresh snapshot of the parties. It counts as unchanged only when both the parties and
    /// the current index match. If the user only switched the selected party, the index differs and
    /// this returns true. On a change, the snapshot replaces _userPartyProxy.
    /// </summary>
    protected bool UpdatedPartyProxy()
    {
        var partyProxy = new UserPartyProxy();

        bool isEqualProxy = false;

        if (UserPartyProxy.IsEqual(_userPartyProxy, partyProxy) && partyProxy.CurrentPartyIndex == _partyIndex)
        {
            isEqualProxy = true;
        }

        if (!isEqualProxy)
        {
            _userPartyProxy = partyProxy;
        }

        return !isEqualProxy;
    }


    /// <summary>
    /// A null or empty message means the party may start. The button then uses its "normal" and
    /// "press" states; otherwise both states are "off". ForceUpdate applies the new state at once,
    /// and Data carries the message to the press handler.
    /// </summary>
    protected void RestrictionPassage()
    {
        var isPassage = true;

        string restrictionMessage = MissionUtils.BuildQuestConfirmRestrictionMessage(ConfirmPartyProxy, _restriction);

        if (!string.IsNullOrEmpty(restrictionMessage))
        {
            isPassage = false;
        }

        confirmButton.normalStateName = isPassage ? "normal" : "off";
        confirmButton.pressedStateName = isPassage ? "press" : "off";
        confirmButton.ForceUpdate();
        confirmButton.Data = restrictionMessage;
    }
}
