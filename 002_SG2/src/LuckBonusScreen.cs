/*
 * Shows the luck bonus result after a won multiplayer quest as a scrolling list with one
 * LuckBonusRow per party member. Load stores the quest win response and hooks the full-screen
 * outline button so that releasing it pops the screen. Only then does Load run the base
 * Instantiate, because this screen's own Instantiate override is empty. BuildCells matches the
 * participation arrays by index against the party list to fill each row, and
 * GetDropCharacterRarities supplies each player's dog tag rarities. The remaining handlers send
 * network error popups and back presses to the base back handling.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class LuckBonusScreen : SimpleListMenuScreen
{
    
    [SerializeField]
    protected GameObject rowPrefab;
    [SerializeField]
    protected SimpleButton outlineButton;

    protected SG2.UserCharacterGrantDataMap grantCharacterMap = null;
    protected List<SG2.MultiPlayQuestParty> questParty = null;

    // クエスト終了時のマイランク
    protected uint myRankAfterQuest = 0u;

    public LuckBonusScreen() : base() { }

    public override void Instantiate() { }

    public override void PopContext()
    {
        base.PopContext();
    }

    public void Load(
        SG2.MultiPlayQuestWinResponse questWinResponse,
        System.Action failed
    )
    {
        this.grantCharacterMap = questWinResponse.characterGrants;
        this.questParty = questWinResponse.multiPlayQuestParty;
        this.myRankAfterQuest = questWinResponse.profile.rank;

        this.outlineButton.OnPressDelegate += this.OnPressScreenEvent;

        // Runs after the three fields are set, because BuildCells and GetDropCharacterRarities
        // read them.
        base.Instantiate();
    }

    protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader) { }

    protected override void InitializeGrid()
    {
        this._grid.showScrollBars = UISimpleGrid.ShowCondition.WhenDragging;
        base.InitializeGrid();
    }

    protected override void InitializeActions() { }

    // ルーレット終了後、最後に幸運値を表示する
    protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
    {
        // プレイヤー情報の取得
        string[] multiplayPartyIds = SG2Instance.User.Data.currentQuestParticipation.multiplayUserIds;
        string[] multiplayNickNames = SG2Instance.User.Data.currentQuestParticipation.multiplayNicknames;
        uint[] multiplayUserRanks = SG2Instance.User.Data.currentQuestParticipation.multiplayUserRanks;

        string idMyself = SG2Instance.User.Data.registry.userId;

        // 自分のインデックス検索
        int indexMyself = -1;
        // The ids, nicknames and ranks arrays are read in parallel by index, so position i refers
        // to the same player in each. indexMyself stays -1 when the local user id is not among
        // them.
        for (int i = 0; i < multiplayPartyIds.Length; ++i)
        {
            if (multiplayPartyIds[i] == idMyself)
            {
                indexMyself = i;
                break;
            }
        }

        // 自分のランクを更新
        if (indexMyself != -1)
        {
            // Replaces the local player's rank with the rank after the quest, so that row shows
            // the updated value.
            multiplayUserRanks[indexMyself] = myRankAfterQuest;
        }

        // マルチプレイの人数分作成  
        for (int i = 0; i < multiplayPartyIds.Length; i++)
        {
            GameObject go = NGUIUtils.InstantiateFarAway(this.rowPrefab, t);
            var cell = go.GetComponent<UISimpleGridCell>();

            SG2.MultiPlayQuestParty userData = null;
            foreach (var tmpUserData in this.questParty)
            {
                // Party entries are matched by comparing their userId, as a string, with the
                // participation id; a player without a matching entry yields no cell.
                if (tmpUserData.userId.ToString() == multiplayPartyIds[i])
                {
                    userData = tmpUserData;
                    break;
                }
            }

            if (userData == null) continue;

            var useCharacterRarities = this.GetDropCharacterRarities(multiplayPartyIds[i]);

            var rowScript = go.GetComponent<LuckBonusRow>();
            rowScript.UpdateNickName(multiplayNickNames[i]);
            rowScript.UpdateRank(multiplayUserRanks[i]);

            var proxy = SG2.UserCharacterProxy.CreateVirtualUserCharacterProxy(
                userData.characterId,
                userData.level,
                userData.skillLevel,
                userData.luck
            );
            rowScript.SetThumb(proxy, this._grid);

            rowScript.CopyLongPressEventToPress();
            // Display order is 1-based, so the first participant shows as "1".
            rowScript.UpdateUserIndex((i + 1).ToString());
            rowScript.UpdateLuck(userData.luck);
            rowScript.SetDogtag(useCharacterRarities);

            yield return cell;
        }
    }

    private void _OnDisconnectError(RealTimeNetworkErrorInfo errorInfo)
    {
       Dbg.Error("####### [MatchingRoom]OnDisconnectError ####");
       // Replaces the incoming error with a fixed one that has code 0 and a localization key;
       // confirming the popup goes back.
       RealTimeNetworkErrorInfo info = new RealTimeNetworkErrorInfo(0, "multiplay_error.connect_fail_room");
       this.ShowNetworkErrorPopup(info, this.OnConnectionFailComfirmed);
   }

    protected void OnMasterClientSwitchedComfirmed(bool isDown, SimpleButton button)
    {
        base.OnBackPressed(isDown, button);
    }

    protected void OnConnectionFailComfirmed(bool isDown, SimpleButton button)
    {
        base.OnBackPressed(isDown, button);
    }

    protected void OnScreenBack(bool isDown, SimpleButton button)
    {
        base.OnBackPressed(isDown, button);
    }

    protected void ShowNetworkErrorPopup(RealTimeNetworkErrorInfo errorInfo, SimpleButton.OnPressHandler callback)
    {
        ScreenController.Instance.ShowMultiPlayErrorPopup(errorInfo, callback);
    }

    // ギフトを送ったプレイヤーのレアリティのダックタグを表示するために
    // ギフトを送ったキャラクターのレアリティを返す
    protected List<uint> GetDropCharacterRarities(string userId)
    {
        // Returns an empty list when no grant map was loaded, and SetDogtag treats an empty list
        // as no tags.
        var rarityList = new List<uint>();

        if (this.grantCharacterMap == null) return rarityList;
        
        foreach (var userCharacterId in this.grantCharacterMap.Keys)
        {
            SG2.UserCharacterGrantData data = this.grantCharacterMap[userCharacterId];

            if (data.userId.ToString() != userId) continue; // ギフトを送ったプレイヤーかどうか

            // ラックボーナス
            if (data.luckBonus == false) continue;

            // Map keys are user character ids, looked up in the local user's deck; the master data
            // for that character supplies the rarity. One rarity is added per matching grant, in
            // the map's key order.
            SG2.IUserCharacterData userChara = SG2Instance.User.Data.deck[userCharacterId];
            SG2.MasterCharacterData masterChara = SG2Instance.Master.Data.characters[userChara.characterId];
            rarityList.Add(masterChara.rarityLevel);
        }

        return rarityList;
    }

    protected void OnPressScreenEvent(bool isDown, SimpleButton button)
    {
        // Pops the screen only on release, and only while the button is enabled.
        if (isDown == false && button.enabled == true)
        {
            ScreenController.Instance.PopScreen();
        }
    } 
}
