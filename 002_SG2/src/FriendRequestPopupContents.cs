/*
 * Fills a friend-request popup with a helper's public profile and sends the friend request to the
 * server. Load finds child objects under a "Helper" node by path and writes the leader character's
 * thumbnail, nickname, rank, leader skill, skill and ability icons into them, skipping any part
 * that is absent. SendFriendRequest runs the "friends_requests_send" API through ScreenController.
 * On success, OnSendFriendRequestSuccess shows a confirmation popup whose OK button calls the
 * caller's success handler. On failure the failure handler runs, while a separate mapping picks
 * which buttons the error dialog offers.
 */
using UnityEngine;
using I18n;
using SG2;

public class FriendRequestPopupContents : SimpleMessagePopup
{
    
	/// <summary>
	/// Header row and "none" text handed to the ability icon builder; the ability section is filled
	/// only when both are assigned in the Inspector.
	/// </summary>
	[SerializeField]
	protected Transform transAbilityHeader = null;
	[SerializeField]
	protected Transform transAbilityNoneText = null;
	
    /// <summary>
    /// Every lookup is relative to the child named "Helper", so nothing is filled if that child is
    /// missing. helperProxy and its Leader are read without null checks, so the caller must pass a
    /// profile that has a leader.
    /// </summary>
    public void Load(UserPublicProfileProxy helperProxy)
    {
        //--------------------
        // Helper
        Transform helper = transform.Find("Helper");
        if(helper != null)
        {
            Transform thumbnail = helper.transform.Find("Thumbnail");
            Transform name = helper.transform.Find("Profile/Name");
            Transform rank = helper.transform.Find("Profile/Rank");
            Transform leaederSkillName = helper.transform.Find("LeaderSkill/Name");
            Transform leaederSkillContent = helper.transform.Find("LeaderSkill/Effect");
            Transform noLeaederSkillName = helper.transform.Find("LeaderSkill/NameNone");
            Transform skillName = helper.transform.Find("Skill/Name");
            Transform skillContent = helper.transform.Find("Skill/Effect");

            //--------------
            if(thumbnail != null)
            {
				// Builds a temporary character record from the leader's id and level, with
				// experience fixed at 0, only so CharacterThumb can render it. The thumbnail's
				// button is then disabled so tapping it does nothing.
				Transform thTransform = thumbnail.transform.Find("CharacterThumb");
                CharacterThumb th = thTransform.GetComponent<CharacterThumb>();
				var userCharacterData = new SG2.UserCharacterData();
				userCharacterData.characterId	= helperProxy.Leader.characterId;
				userCharacterData.level			= helperProxy.Leader.level;
				userCharacterData.experiencePoints = 0;
				th.LoadCharacter(new SG2.UserCharacterProxy(null,userCharacterData,null,null),null,true,CharacterThumb.ParameterType.Level);
				th.button.enabled = false;
            }

            //--------------
            if(name != null)
            {
                I18n.LocalizableBase lb = name.GetComponent<I18n.LocalizableBase>();
				lb.SetTranslated(helperProxy.nickName);
            }

            //--------------
            if(rank != null)
            {
                I18n.LocalizableBase lb = rank.GetComponent<I18n.LocalizableBase>();
                lb.SetTranslated(helperProxy.rank.ToString());
            }

            //--------------
            if (helperProxy.Leader.HasLeaderSkill)
            {
                if(leaederSkillName != null)
                {
                    I18n.LocalizableBase lb = leaederSkillName.GetComponent<I18n.LocalizableBase>();
                    lb.SetTranslated((string)helperProxy.Leader.leaderSkillName);
                }

                //--------------
                if(leaederSkillContent != null)
                {
                    I18n.LocalizableBase lb = leaederSkillContent.GetComponent<I18n.LocalizableBase>();
                    lb.SetTranslated(helperProxy.Leader.LeaderSkillExplanation);
                }
            }
            else if (noLeaederSkillName != null)
            {
                I18n.LocalizableBase lb = noLeaederSkillName.GetComponent<I18n.LocalizableBase>();
                lb.i18nKey = "menu.character_info.not_leaderskill";
                lb.UpdateTranslation();
            }

            //--------------
            if(skillName != null)
            {
                I18n.LocalizableBase lb = skillName.GetComponent<I18n.LocalizableBase>();
                // Skill name uses a parameterized translation: slot 0 holds the skill name and
                // slot 1 the skill level. A two-slot array is created only when none exists, so an
                // existing array is reused in place.
                if (lb.I18nParameters == null)
                {
                    lb.I18nParameters = new string[2];
                }
                lb.I18nParameters[0] = helperProxy.Leader.skillName.ToString();
                lb.I18nParameters[1] = helperProxy.Leader.skillLevel.ToString();
                lb.UpdateTranslation();
            }

            //--------------
            if(skillContent != null)
            {
                I18n.LocalizableBase lb = skillContent.GetComponent<I18n.LocalizableBase>();
                lb.SetTranslated(helperProxy.Leader.SkillExplanation);
            }
            
			//---------------
			if(transAbilityHeader != null && transAbilityNoneText != null)
			{
				var parent = this.GetComponent<UISimpleGrid>();
				UIPartsCreator.Instance.CreateAbilityIcon(transAbilityHeader,helperProxy.Leader,parent,transAbilityNoneText,true,true);
			}
        }
    }

    //-------------------
    // Send Request
    public delegate void SendFriendRequestSucceedHandler();
    public delegate void SendFriendRequestFailedHandler();
    /// <summary>
    /// Both handlers are optional. The first callback given to ExecuteClientAPI gets the outcome: a
    /// non-null error calls failedHandler and returns true, while success shows the sent
    /// confirmation and returns false. The returned bool goes back to ScreenController.
    /// </summary>
    public void SendFriendRequest(string userId, SendFriendRequestSucceedHandler succeedHandler = null, SendFriendRequestFailedHandler failedHandler = null)
    {
        FriendRequestSendRequest req = new FriendRequestSendRequest();
        req.userId = userId;
        req.needsAsync = false;
        
        FriendRequestSendAPI api = new FriendRequestSendAPI(req);

        ScreenController.Instance.ExecuteClientAPI(api, "friends_requests_send",
        (APIError error) => {
                
                if (error != null) // SendFriendRequest API failed.
                {
                    if (failedHandler != null)
                    {
                        failedHandler();
                    }
                    return true;
                }
                
                OnSendFriendRequestSuccess(succeedHandler);
                
                return false;
                
            }, (error2, context2) => {
                
                // Maps server error codes to the dialog ScreenController shows. Transient system
                // errors offer cancel or retry, request-state and friend-limit errors offer only
                // OK, and network or response-reading errors offer retry only. Any code not listed
                // keeps the CANCEL_RETRY default.
                ScreenController.APIErrorDialogType result = ScreenController.APIErrorDialogType.CANCEL_RETRY;
                
                switch(error2.Code)
                {
                    case "system_timeout":					//---- システムエラー (タイムアウト).
                    case "system_failure":					//---- システムエラー.
                    case "unspecified":						//---- 未知のシステムエラー.
                        result = ScreenController.APIErrorDialogType.CANCEL_RETRY;
                        break;
                    case "status_invalid":					//---- 受付APIのステータスが異なり処理できない.
                    case "self_found":						//---- フレンドリストにユーザ自身が含まれていた.
                    case "not_found":						//---- root には指定ユーザーが存在するが、リクエストが存在しない.
                    case "gone":							//---- 指定IDのリクエストが期限切れでキャンセルされている.
                    case "syntax_invalid":					//---- 依頼、回答いずれかの syntax エラー.
                    case "friends_limit":					//---- フレンド数上限に達しmembers に新たに加えることができない.
                    case "requester_friends_limit":			//---- フレンド数上限に達し requester に新たに加えることができない.
                    case "requester_authorization":			//---- フレンドリクエスター自身がフレンド申請できない.
                    case "already_executed":				//---- すでに依頼者、被依頼者いずれかが申請結果を回答行った.
                    case "friend_found":					//---- すでにユーザが登録されてしまっていたため辞退する.
                        result = ScreenController.APIErrorDialogType.OK;
                        break;
                    case "internet_unreachable":			//---- 接続コネクション確立が無理.
                    case "connection":						//---- ネットワーク接続エラー (timeout を含む).
                    case "response_read":					//---- レスポンスBODY読込失敗.
                    case "response_parse":					//---- レスポンスのパース失敗 (json, xml との syntax エラーと推定).
                        result = ScreenController.APIErrorDialogType.RETRY;
                        break;
                }
                
                return result;
                
            }, true, false);
    }
    
    /// <summary>
    /// Shows the "friend_request_sent" popup. succeedHandler runs only after OK is released and the
    /// popup closes, so the caller continues only once the user acknowledges. The isDown and
    /// enabled checks make the button act on release and only while the popup is enabled.
    /// </summary>
    protected void OnSendFriendRequestSuccess(SendFriendRequestSucceedHandler succeedHandler)
    {
        SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup("friend_request_sent");
        popup.SetupMiddleButton("ok", (bool isDown, SimpleButton button) => {
            if ((isDown == false) && (popup.enabled == true))
            {
                popup.Close();
                
                if (succeedHandler != null)
                {
                    succeedHandler();
                }
            }
        });
        popup.Show();
    }
}
