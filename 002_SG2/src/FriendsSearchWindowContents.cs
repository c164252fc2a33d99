/*
 * Builds the friend-search panel. On construction it finds child objects by path, wires the copy,
 * back, search and review buttons, and installs a validator and a formatter on the ID input field.
 * It also switches a transparent guard and a hint as the field gains or loses selection. Start
 * then shows the player's own invite ID in four-character groups and fills a profile block from
 * the current party's leader character. Searches go out through the single handler set via
 * OnSubmitDelegate, so a caller must assign it for a search to have any effect.
 */
using System;
using UnityEngine;
using I18n;
using SG2;

public class FriendsSearchWindowContents : MonoConstructable
{
    /// <summary>
    /// Receives the text of the ID input field when a search is submitted.
    /// </summary>
    public delegate void OnSubmitHandler(String id);

    //----------------------------------------
    //	メンバ
    //----------------------------------------
    protected Transform				_myIdTrans;
    protected Transform				_hintTrans;						// UIFormattedSysInputのhintとして使うとフィードバックが返ってこない為、独自に実装
    /// <summary>
    /// Disabled at construction and enabled only while the input field is selected.
    /// </summary>
    protected BoxCollider			_guardCollider;					// 入力フィールド外前面の透明ガード

    /// <summary>
    /// Input field that uses ValidateID and FormatID; its text is what both submit paths pass on.
    /// </summary>
    protected UIFormattedSysInput 	_searchInput;

    /// <summary>
    /// Header and placeholder handed to the ability-icon builder; the ability section is skipped
    /// unless both are assigned.
    /// </summary>
    [SerializeField]
    protected Transform transAbilityHeader;

    [SerializeField]
    protected Transform transAbilityNoneText;

    protected OnSubmitHandler _onSubmitHandler;

    /// <summary>
    /// Write-only; assigning replaces any earlier handler rather than adding to it.
    /// </summary>
    public OnSubmitHandler OnSubmitDelegate { set { _onSubmitHandler = value; } }

    //----------------------------------------
    //	メソッド
    //----------------------------------------
    protected override bool OnConstruct()
    {
        // Paths are relative to this object; the back, search and guard objects are looked up with
        // a presence check, the others are used directly.
        Transform subTrans = null;

        // 自分のID
        subTrans = _transform.Find("Search/ID/Label");
        _myIdTrans = subTrans;

        // コピーボタン
        subTrans = _transform.Find("Search/ID/Button/Background");
        SimpleButton subBtn = subTrans.GetComponent<SimpleButton>();
        // Button handlers receive a press flag, and every handler here acts on release only.
        subBtn.OnPressDelegate = OnCopyPressed;

        // アクションボタン
        Transform actionsTrans = _transform.Find("Actions");

        // 戻るボタン
        subTrans = actionsTrans.Find("Left/Background");
        if (subTrans)
        {
            subBtn = subTrans.GetComponent<SimpleButton>();
            subBtn.OnPressDelegate = OnBackPressed;
        }

        // 検索ボタン
        subTrans = actionsTrans.Find("Right/Background");
        if (subTrans)
        {
            subBtn = subTrans.GetComponent<SimpleButton>();
            subBtn.OnPressDelegate = OnSearchPressed;
        }

        // IDの入力フィールド
        subTrans = _transform.Find("Search/Search_Box/ID_bg");
        _searchInput = subTrans.GetComponent<UIFormattedSysInput>();
        // Each typed character goes through ValidateID, and the text is displayed through
        // FormatID.
        _searchInput.validator = ValidateID;
        _searchInput.formatter = FormatID;

        // クチコミページに飛ぶリンク
        subTrans = _transform.Find("Review/Review_Button/Background");
        subBtn = subTrans.GetComponent<SimpleButton>();
        subBtn.OnPressDelegate = OnReviewPressed;

        // 入力フィールドに入るHint
        subTrans = _transform.Find("Search/Search_Box/Hint");
        _hintTrans = subTrans;

        // 入力フィールド外前面の透明ガード
        subTrans = _transform.Find("Guard/Background");
        if (subTrans)
        {
            _guardCollider = subTrans.GetComponent<BoxCollider>();
            if (_guardCollider != null)
            {
                // The guard starts off and is switched on by the selection callback below.
                _guardCollider.enabled = false;
            }
        }

        // While the field is selected the guard collider is on; on deselect the hint reappears
        // only if the field is empty, so after typing "1234" and deselecting, the hint stays
        // hidden.
        _searchInput.onChangeSelectedState += (bool isSelected) =>
        {
            // ガードを切り替え
            if (_guardCollider != null)
            {
                _guardCollider.enabled = isSelected;
            }

            // 表示を切り替え
            if (isSelected == false && string.IsNullOrEmpty(_searchInput.text))
            {
                _hintTrans.gameObject.SetActive(true);
            }
            else
            {
                _hintTrans.gameObject.SetActive(false);
            }
        };

        // The review link is hidden in Apple review or beta mode.
        if ( ScreenController.IsAppleReview || ScreenController.IsBeta )  
        {        
            Transform review = _transform.Find("Review");
            if ( review != null )
            {
                review.gameObject.SetActive(false);   
            }
        }

        return true;
    }

    // ユーザープロフィールを更新
    protected void UpdateUserProfile()
    {
        // Uses the component's transform to find the profile block; if it is absent, nothing is
        // updated.
        Transform containerTrans = transform.Find("Search/Helper");
        if(containerTrans != null)
        {
            UserProxy userManager = new UserProxy();
            UserPartyProxy partyManager = new UserPartyProxy();
            UserCharacterProxy leaderUserCharacter = null;
            // May be null; each use below checks it, and the leader-skill and skill texts then
            // fall back to empty values.
            leaderUserCharacter = partyManager.GetLeaderUserCharacterFromCurrentParty();

            // キャラクターのサムネイル
            Transform thumbnailContainerTrans = containerTrans.transform.Find("Thumbnail");
            Transform characterNameTrans      = containerTrans.transform.Find("Profile/Name");
            Transform characterRankTrans      = containerTrans.transform.Find("Profile/Rank");
            Transform leaderSkillNameTrans    = containerTrans.transform.Find("LeaderSkill/Name");
            Transform leaderSkillInfoTrans    = containerTrans.transform.Find("LeaderSkill/Effect");
            Transform leaderSkillNoneNameTrans= containerTrans.transform.Find("LeaderSkill/NameNone");
            Transform skillNameTrans          = containerTrans.transform.Find("Skill/Name");
            Transform skillInfoTrans          = containerTrans.transform.Find("Skill/Effect");

            if(thumbnailContainerTrans != null && leaderUserCharacter != null)
            {
                // キャラクターのサムネイルを読みこむ
                Transform thumbnailTrans  = thumbnailContainerTrans.transform.Find("CharacterThumb");
                CharacterThumb thumb = thumbnailTrans.GetComponent<CharacterThumb>();

                // The thumbnail gets a fresh record holding only the leader's character ID and
                // level, with experience set to 0, wrapped in a proxy with no collection map or
                // master data.
                UserCharacterData characterData = new UserCharacterData();
                characterData.characterId = leaderUserCharacter.characterId;
                characterData.level = leaderUserCharacter.level;
                characterData.experiencePoints = 0;

                UserCharacterProxy charaStatus = new UserCharacterProxy(null,
                                                                        characterData, // SG2.IUserCharacterData
                                                                        null,          // SG2.IUserCharacterCollectionDataMap
                                                                        null);         // SG2.IMasterData

                thumb.LoadCharacter(charaStatus, null, true, CharacterThumb.ParameterType.Level, false);
                // The thumbnail's button is turned off so it cannot be pressed here.
                thumb.button.enabled = false;
            }

            if(characterNameTrans != null)
            {
                string name = string.Empty;
                if(userManager != null)
                {
                    name = userManager.nickName;
                }

                LocalizableBase localizedText = characterNameTrans.GetComponent<LocalizableBase>();
                localizedText.SetTranslated(name);
            }

            if(characterRankTrans != null)
            {
                uint rank = 0;

                if(userManager != null)
                {
                    rank = userManager.rank;
                }

                LocalizableBase localizedText = characterRankTrans.GetComponent<LocalizableBase>();
                localizedText.SetTranslated(rank.ToString());
            }

            // Either the leader skill's name and effect are shown and the 'none' label is cleared,
            // or the name and effect are cleared and the 'none' label shows the not_leaderskill
            // translation, so the two never carry text together.
            if (leaderUserCharacter != null && leaderUserCharacter.HasLeaderSkill)
            {
                if(leaderSkillNameTrans != null)
                {
                    LocalizableBase localizedText = leaderSkillNameTrans.GetComponent<LocalizableBase>();
                    localizedText.SetTranslated(leaderUserCharacter.leaderSkillName);
                }

                if(leaderSkillInfoTrans != null)
                {
                    LocalizableBase localizedText = leaderSkillInfoTrans.GetComponent<LocalizableBase>();
                    // クライアントで解釈をした結果を表示
                    localizedText.SetTranslated(leaderUserCharacter.LeaderSkillExplanation);
                }

                if(leaderSkillNoneNameTrans != null)
                {
                    LocalizableBase localizedText = leaderSkillNoneNameTrans.GetComponent<LocalizableBase>();
                    localizedText.SetTranslated(string.Empty);
                }
            }
            else
            {
                if(leaderSkillNameTrans != null)
                {
                    LocalizableBase localizedText = leaderSkillNameTrans.GetComponent<LocalizableBase>();
                    localizedText.SetTranslated(string.Empty);
                }

                if(leaderSkillInfoTrans != null)
                {
                    LocalizableBase localizedText = leaderSkillInfoTrans.GetComponent<LocalizableBase>();
                    localizedText.SetTranslated(string.Empty);
                }
                
                if(leaderSkillNoneNameTrans != null)
                {
                    LocalizableBase localizedText = leaderSkillNoneNameTrans.GetComponent<LocalizableBase>();
                    // リーダースキルがない場合のテキスト
                    localizedText.i18nKey = "menu.character_info.not_leaderskill";
                    localizedText.UpdateTranslation();
                }
            }

            if(skillNameTrans != null)
            {
                string skillName  = String.Empty;
                uint   skillLevel = 0;
                if(leaderUserCharacter != null)
                {
                    skillName = leaderUserCharacter.skillName;
                    skillLevel = leaderUserCharacter.skillLevel;
                }

                LocalizableBase localizedText = skillNameTrans.GetComponent<LocalizableBase>();
                // Skill name and level are passed as parameters to the label's own translation
                // template; with no leader they are an empty string and 0.
                localizedText.I18nParameters  = new object[] {skillName, skillLevel};
                localizedText.UpdateTranslation();
            }

            if(skillInfoTrans != null)
            {
                string skillInfo = string.Empty;
                if(leaderUserCharacter != null)
                {
                    skillInfo = leaderUserCharacter.SkillExplanation;
                }

                LocalizableBase localizedText = skillInfoTrans.GetComponent<LocalizableBase>();
                localizedText.SetTranslated(skillInfo);
            }

            // 能力値
            if(transAbilityHeader != null && transAbilityNoneText != null)
            {
                // The grid is taken from this same GameObject and handed to the icon builder along
                // with the leader, which may be null.
                UISimpleGrid uiSimpleGrid = this.GetComponent<UISimpleGrid>();

                UIPartsCreator.Instance.CreateAbilityIcon(
                    transAbilityHeader,
                    leaderUserCharacter,
                    uiSimpleGrid,
                    transAbilityNoneText,
                    true,
                    true
                );
            }
        }
    }

    protected void Start()
    {
        // 自分のIDの作成
        UISysFontLabel sysFontLabel     = _myIdTrans.GetComponent<UISysFontLabel>();
        // The ID comes from the user registry and is shown in the same grouped form as the input
        // field and the copied text.
        sysFontLabel.Text = FormatID(SG2Instance.User.Data.registry.inviteId);
        sysFontLabel.enabled = true;

        UpdateUserProfile();
    }

    // フォーマット前の文字列から最大文字数以上入らないよう入力を制限
    protected char ValidateID(string currentText, char nextChar)
    {
        // Once the text reaches maxChars, each further character is refused by returning '\0'.
        if ( currentText.Length >= _searchInput.maxChars)
        {
            return '\0';
        }

        // A '\0' result from the filter is returned unchanged; any other character is upper-cased.
        nextChar = TextUtils.FilterNonNumeric(nextChar);
        if (nextChar != '\0') { nextChar = Char.ToUpper(nextChar); }
        return nextChar;
    }

    // 4文字ごとに区切る形式に変更
    public string FormatID(string str)
    {
        // Null or empty input yields an empty string.
        if(String.IsNullOrEmpty(str)) return string.Empty;

        int    splitCount            = 4;
        string splitSpace            = "  ";
        int    length                = str.Length;

        string formattedIdString = string.Empty;
        // Walks the string in steps of four, putting two spaces between groups and shortening the
        // last group; "1234567890" (10 chars) gives "1234  5678  90", the last step cutting
        // splitCount to 10 - 8 = 2.
        for (int i = 0; i < length; i += splitCount)
        {
            if (formattedIdString.Length > 0) { formattedIdString += splitSpace; }
            if (i + splitCount > str.Length)  { splitCount = str.Length - i; }

            formattedIdString += str.Substring(i, splitCount);
        }
        return formattedIdString;
    }

    //
    // OnCopyPressed - コピーボタンが押された時の処理
    //
    public void OnCopyPressed(bool isDown, SimpleButton button)
    {
        // Ignored while the component is disabled, and acts on release rather than press.
        if (!enabled) { return; }
        if (isDown) { return; }

        // The copied text is the grouped form, two-space separators included.
        var id = FormatID(SG2Instance.User.Data.registry.inviteId);
        CopyPaste.CopyToClipboard(id);
    }

    //
    // OnSearchPressed - 検索ボタンが押された時の処理
    //

    public void OnSearchPressed(bool isDown, SimpleButton button)
    {
        if (!enabled) { return; }
        if (isDown) { return; }

        // Sends the input field's text, which may be empty; nothing happens if no handler is
        // assigned.
        if (_onSubmitHandler != null)
        {
            _onSubmitHandler(_searchInput.text);
        }
    }

    //
    //	OnBackPressed - 戻るボタンが押された時の処理
    //
    public void OnBackPressed(bool isDown, SimpleButton button)
    {
        if (!enabled) { return; }
        if (isDown) { return; }

        // Leaves this window by popping the current screen.
        ScreenController.Instance.PopScreen();
    }

    //
    // OnSearchSubmit - 検索ボタンが押された時の処理
    //
    public void OnSearchSubmit(string inputString)
    {
        // Also submits _searchInput.text rather than the inputString argument, and has no release
        // check since it takes no press flag.
        if (!enabled) { return; }
        if (_onSubmitHandler != null)
        {
            _onSubmitHandler(_searchInput.text);
        }
    }

    /// <summary>
    /// Returns the OS major version times 100, taken from the text before the first dot: "14.2"
    /// gives "14" and so 1400. Without a dot IndexOf yields -1 and Substring throws; that case and
    /// any parse failure return -1.
    /// </summary>
    public static int GetOSVersion()
    {
        try
        {
            int dotIndex = DeviceInfo.OSVersion.IndexOf(".");
            string major = DeviceInfo.OSVersion.Substring(0, dotIndex);
            return (int)(float.Parse(major)*100);
        }
        catch
        {
            return -1;
        }
    }

    //
    // OnReviewPressed - クチコミアドバタイズボタンが押された時の処理
    //
    public void OnReviewPressed(bool isDown, SimpleButton button)
    {
        if (!enabled) { return; }
        if (isDown) { return; }

        // Opens the store review page; the button is hidden in review and beta modes at
        // construction.
        AppMarketUtils.OpenAppReviewURL();
    }
}
