/*
 * Hosts the confirmation row in a list, with an optional row of quest restriction text above it,
 * and runs the flow from a confirm press to starting the quest. Setup is deferred: Instantiate
 * does nothing, so the grid is built only when LoadConfirm has stored the quest info and helper. A
 * confirm press checks the restriction message, then stamina, then the character limit, and then
 * starts the quest. The screen's enabled flag acts as a lock against repeated presses; each popup
 * or callback that ends a branch turns it back on. The public delegates let outside code observe
 * steps, and OnWillEditParty and OnWillSlide can also veto or configure them.
 */
using SG2;
using System.Collections.Generic;
using UnityEngine;

public class QuestConfirmationScreen : SimpleListMenuScreen
{
    public GameObject formationPrefab;
    public GameObject rowPrefab;
    public GameObject descriptionRowPrefab;

    protected QuestConfirmationRow _confirmationRow;

    protected QuestStartDetailInfo _questInfo;

    protected UserPublicProfileProxy _helper;

    public delegate void OnDidAddRowHandler(SimpleButton button);

    public OnDidAddRowHandler OnDidAddRow;

    public delegate void OnWillConfirmHandler();

    public OnWillConfirmHandler OnWillConfirm;

    public delegate bool OnWillEditPartyHalder();

    public OnWillEditPartyHalder OnWillEditParty;

    public delegate bool OnWillSlideHandler();

    public OnWillSlideHandler OnWillSlide;

    public delegate void OnWillStartQuestHandler();

    public OnWillStartQuestHandler OnWillStartQuest;

    public delegate void OnWillInstantiateQuestParticipationHandler();

    public OnWillInstantiateQuestParticipationHandler OnWillInstantiateQuestParticipation;

    public delegate void OnDidFailStartQuestHandler();

    public OnDidFailStartQuestHandler OnDidFailStartQuest;

    public override void PopContext()
    {
        base.PopContext();
    }

    /// <summary>
    /// Detaches the slider callback after the base close. This relies on BuildCells having already
    /// set _confirmationRow.
    /// </summary>
    public override void Close()
    {
        base.Close();

        if (_confirmationRow.slider != null)
        {
            _confirmationRow.slider.OnDidChangeIndexDelegate = null;
        }
    }

    /// <summary>
    /// ヘッダー情報を更新する
    /// </summary>
    protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader)
    {
        localizedHeader.I18nKey = "menu.screen.header.quest.confirmation";
        localizedHeader.UpdateTranslation();
    }

    /// <summary>
    /// Left empty so the base setup runs only from LoadConfirm, once the data BuildCells needs is
    /// in place.
    /// </summary>
    public override void Instantiate()
    {
    }

    public void LoadConfirm(QuestStartDetailInfo questInfo, UserPublicProfileProxy helper)
    {
        _questInfo = questInfo;
        _helper = helper;

        base.Instantiate();
    }

    /// <summary>
    /// グリッドが作成された直後に通知されます
    /// チュートリアル用のイベントを発火させる
    /// </summary>
    protected override void InitializeGrid()
    {
        // Centers the grid and raises the tutorial event before the base grid setup runs.
        _grid.side = UISimpleGrid.Side.Center;

        MenuController.RaiseTutorialEvent(MenuTutorialEvent.OnQuestConfirmationScreenDidInitialize, this);

        base.InitializeGrid();
    }

    /// <summary>
    /// This is an iterator, so its body runs as the grid enumerates cells. The description row
    /// comes first, and only when the restriction text is non-empty. The row is loaded before the
    /// slider setting, the button wiring and OnDidAddRow.
    /// </summary>
    protected override IEnumerable<UISimpleGridCell> BuildCells(Transform t)
    {
        var restrictionExplanation = MissionUtils.BuildQuestRestrictionMessage(_questInfo.restriction);

        if (!string.IsNullOrEmpty(restrictionExplanation))
        {
            yield return BuildDescriptionRow(t, restrictionExplanation);
        }

        Transform prefabTrans = rowPrefab.transform;

        var go = NGUIUtils.InstantiateFarAway(rowPrefab, t, prefabTrans);
        var cell = go.GetComponent<UISimpleGridCell>();
        _confirmationRow = go.GetComponent<QuestConfirmationRow>();

        _confirmationRow.Load(_questInfo, _helper);

        if (OnWillSlide != null)
        {
            // The callback's result decides whether the slider slides; with no callback, the
            // prefab's setting stays.
            _confirmationRow.slider.isSlider = OnWillSlide.Invoke();
        }

        UpdateAction();

        if (OnDidAddRow != null)
        {
            OnDidAddRow(_confirmationRow.confirmButton);
        }

        yield return cell;
    }

    /// <summary>
    /// The description prefab must have a child named "Label" that carries a LocalizableBase.
    /// </summary>
    public UISimpleGridCell BuildDescriptionRow(Transform t, string restrictionExplanation)
    {
        Transform descriptionRowTrans = descriptionRowPrefab.transform;

        GameObject go = NGUIUtils.InstantiateFarAway(descriptionRowPrefab, t, descriptionRowTrans);
        UISimpleGridCell cell = go.GetComponent<UISimpleGridCell>();
        I18n.LocalizableBase localizable = cell.transform.Find("Label").GetComponent<I18n.LocalizableBase>();
        localizable.SetTranslated(restrictionExplanation);

        return cell;
    }

    protected void UpdateAction()
    {
        _confirmationRow.confirmButton.OnPressDelegate = OnConfirmPressed;

        _confirmationRow.partyEditButton.OnPressDelegate = OnEditPressed;
    }

    /// <summary>
    /// Acts on release only. OnWillConfirm is called even when a later check blocks the start. The
    /// screen is disabled just before StartQuest and turned back on in OnStartQuest if the start
    /// fails.
    /// </summary>
    protected void OnConfirmPressed(bool isDown, SimpleButton button)
    {
        if (enabled == false)
        {
            return;
        }

        if (isDown == false)
        {
            if (OnWillConfirm != null)
            {
                OnWillConfirm();
            }

            if (!string.IsNullOrEmpty(button.Data as string))
            {
                ShowRestrictionPopup(button.Data as string);
                return;
            }

            var proxy = new UserProxy();

            var requiredStamina = _questInfo.requiredStamina;

            // 現在のスタミナがクエスト開始前に必要な最低スタミナ未満
            if (proxy.Stamina < requiredStamina)
            {
                ShowRecoveryStaminaConfirmation(proxy, _questInfo.questId);

                return;
            }

            // 所持合計超過チェック
            if (!MenuController.Instance.CheckCharactersLimit())
            {
                return;
            }

            enabled = false;

            StartQuest();
        }
    }

    /// <summary>
    /// Acts on release, and OnWillEditParty returning false cancels the edit. The formation screen
    /// opens on the row's selected party, and the row refreshes when that screen closes.
    /// </summary>
    protected void OnEditPressed(bool isDown, SimpleButton button)
    {
        if (enabled == false)
        {
            return;
        }

        if (isDown == false)
        {
            if (OnWillEditParty != null)
            {
                if (!OnWillEditParty())
                {
                    return;
                }
            }

            enabled = false;

            MenuController.Instance.PushScreen(formationPrefab, screen =>
            {
                var formationScreen = (PartyFormationScreen)screen;

                AddOnDidCloseRefreshParty(screen);

                // 編成画面表示時のパーティがquestConfirmationRowのindexと一致する必要がある
                formationScreen.InitializePartyIndex(_confirmationRow.PartyIndex);
            });
        }
    }

    /// <summary>
    /// The handler captures its own variable so it can unsubscribe itself. Clearing that variable
    /// makes the refresh run only on the first close, even if the event fires again.
    /// </summary>
    protected void AddOnDidCloseRefreshParty(SimpleScreen setScreen)
    {
        SimpleScreen.OnDidCloseHandler onDidCloseHandler = null;
        onDidCloseHandler = screen =>
        {
            if (onDidCloseHandler != null)
            {
                setScreen.OnDidClose -= onDidCloseHandler;

                onDidCloseHandler = null;

                _confirmationRow.RefreshParty();
            }
        };

        setScreen.OnDidClose += onDidCloseHandler;
    }

    /// <summary>
    /// NPC data takes priority. If npcData is set, helperId is cleared and useHelperNpc becomes
    /// true, even when a helperId exists. In both helper cases, _helper.Data is sent along, so
    /// _helper must be non-null there.
    /// </summary>
    protected void StartQuest()
    {
        _questInfo.partyIndex = _confirmationRow.PartyIndex;

        UserCurrentQuestParticipationData extraData = new UserCurrentQuestParticipationData();

        if (_questInfo.npcData != null)
        {
            // NPCヘルパーを使っている場合
            _questInfo.helperId = null;
            _questInfo.useHelperNpc = true;
            extraData.helper = _helper.Data;
        }
        else if (!string.IsNullOrEmpty(_questInfo.helperId))
        {
            // 一般プレイヤーヘルパーを使っている場合
            _questInfo.useHelperNpc = false;
            _questInfo.helperNpcId = 0;
            extraData.helper = _helper.Data;
        }
        else
        {
            // ヘルパー無し
            _questInfo.helperId = null;
            _questInfo.useHelperNpc = false;
            _questInfo.helperNpcId = 0;
            extraData.helper = null;
        }

        MenuController.Instance.StartQuest(_questInfo, extraData, OnStartQuestInstantiateParticipation, OnStartQuest);
    }

    protected void OnStartQuestInstantiateParticipation()
    {
        if (OnWillInstantiateQuestParticipation != null)
        {
            OnWillInstantiateQuestParticipation();
        }
    }

    /// <summary>
    /// The start fails if either error is non-null; the screen is then turned back on and the
    /// caller is notified. On success the screen stays disabled.
    /// </summary>
    protected void OnStartQuest(APIError apiError, ClientResourceError resourceError)
    {
        var failed = (apiError != null || resourceError != null);

        if (failed)
        {
            enabled = true;

            if (apiError != null)
            {
                if (_questInfo.restriction != null)
                {
                    Dbg.Warning("Restriction " + apiError.Code + " : " + _questInfo.restriction.ToLogString());
                }
                else
                {
                    Dbg.Warning("Restriction " + apiError.Code + " : null");
                }
            }

            if (OnDidFailStartQuest != null)
            {
                OnDidFailStartQuest();
            }
        }
        else
        {
            if (OnWillStartQuest != null)
            {
                OnWillStartQuest();
            }
        }
    }

    protected void ShowMaxStaminaInsufficientPopup()
    {
        var popup = ScreenController.Instance.CreateSimpleMessagePopup("quest_start_maxstamina_insufficient");
        popup.SetupMiddleButton("ok", (isDown, button) =>
        {
            // Closes on release only while the popup is still enabled, so a second tap does not
            // close it again.
            if (!isDown && popup.enabled)
            {
                popup.Close();

                enabled = true;
            }
        });

        popup.Show();
    }

    /// <summary>
    /// The price comes from master data. The screen is turned back on as soon as the spend popup
    /// closes. After login, stamina is checked again: below the maximum with enough currency, the
    /// recovery request is sent; below the maximum without enough currency, the shop is shown;
    /// otherwise the limit popup appears.
    /// </summary>
    protected void ShowRecoveryStaminaConfirmation(UserProxy proxy, uint questId)
    {
        SpendPopup.SpendType spendType = SpendPopup.SpendType.Currency;
        uint currentAmount = 0;
        uint needAmount = 0;

        var recoveryStaminaCurrencyCost = SG2Instance.Master.Data.commonDefinitions.recoverStaminaPrice;
        spendType = SpendPopup.SpendType.Currency;
        needAmount = recoveryStaminaCurrencyCost;
        currentAmount = proxy.GetDeviceCurrencyAmount(); // ユーザーが持つ通貨数

        ScreenController.Instance.ShowSpendPopup(SpendPopup.SpendSituation.Stamina, spendType, needAmount, currentAmount, false, (cancelled) =>
        {
            enabled = true;

            if (cancelled)
            {
                return;
            }
            ScreenController.Instance.ContinueLoginUser((success) =>
            {
                if (!success)
                {
                    enabled = true;
                    return;
                }

                // ここでサーバから最新スタミナを取得する
                // サーバスタミナ取得後にスタミナが満タン以下なら
                if (proxy.Stamina < proxy.maxStamina)
                {
                    if (proxy.GetDeviceCurrencyAmount() >= recoveryStaminaCurrencyCost)
                    {
                        ShowRecoveryStaminaPopup(false, questId);
                    }
                    else
                    {
                        MenuController.Instance.ShowShopStoneInsufficient(shopSuccess =>
                        {
                            enabled = true;
                        });
                    }
                }
                else
                {
                    ShowRecoveryStaminaLimitPopup();
                }
            }, ScreenController.ShowLoginReason.LoginRequired);
        });
    }
    /// <summary>
    /// Besides re-enabling the screen, this reports the start as failed through
    /// OnDidFailStartQuest.
    /// </summary>
    protected void ShowRecoveryStaminaLimitPopup()
    {
        var popup = ScreenController.Instance.CreateSimpleMessagePopup("shop_stamina_recovery_limit");

        popup.SetupMiddleButton("ok", (isDown, button) =>
        {
            if (!isDown && popup.enabled)

            {
                popup.Close();

                enabled = true;

                if (OnDidFailStartQuest != null)
                {
                    OnDidFailStartQuest();
                }
            }
        });

        popup.Show();
    }

    /// <summary>
    /// On an error it turns the screen back on. On success it records analytics with this scene
    /// name and the quest id, then shows a popup. The quest does not start on its own; the player
    /// has to press confirm again.
    /// </summary>
    protected void ShowRecoveryStaminaPopup(bool useTickets, uint questId)
    {
        ShopStaminaRequest request = new ShopStaminaRequest();
        request.useTickets = useTickets;

        var api = new ShopStaminaAPI(request);
        ScreenController.Instance.ExecuteClientAPI(api, "shop_stamina", error =>
        {
            if (error != null)
            {
                enabled = true;
                return true;
            }
            string fromScene = "menu.quest_confirmation";
            ScreenController.Instance.RecoverStaminaAnalytics(request, fromScene, questId.ToString());
            OnDidRecoverStaminaSuccessfully();
            return true;
        }, ScreenController.Instance.ShopStaminaErrorHandler, true, false);
    }
    protected void OnDidRecoverStaminaSuccessfully()
    {
        var popup = ScreenController.Instance.CreateSimpleMessagePopup("stamina_recovered");
        popup.SetupMiddleButton("ok", (isDown, button) =>
        {
            if (!isDown && popup.enabled)
            {
                popup.Close();
                enabled = true;
            }
        });
        popup.Show();
    }

    protected void ShowRestrictionPopup(string restrictionMessage)
    {
        // The restriction message is passed as the popup's detail parameter.
        var popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup("quest_confirm_no_entry", "quest_start_restriction", null, new object[]{restrictionMessage});
        popup.SetupMiddleButton("ok", (isDown, button) =>
        {
            if (!isDown && popup.enabled)
            {
                popup.Close();
                enabled = true;
            }
        });

        popup.Show();
    }
}
