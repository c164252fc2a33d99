/*
 * Runs the menu-side tutorial: nickname entry, a story screen, a walkthrough of fortifying a party
 * leader, and a walkthrough of picking a helper for a quest. Initialize reads dungeon
 * participation and user data to set Index, StepIndex and SubStepIndex and to decide whether the
 * tutorial runs at all. Resume picks the entry point for the current state, and RaiseEvent
 * receives "screen did initialize" events from other screens, advances SubStepIndex and calls the
 * next ShowXxxSub method. Each step locks the UI by disabling buttons and installing veto
 * callbacks on the screen, points with an arrow or popup, and chains to the next step from a
 * popup-close or selection callback.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using SG2;

public class MenuTutorialController : TutorialController
{
	/// <summary>
	/// Character id looked for among deck thumbs in ShowPartyFortifyTutorialSub3 to choose the
	/// fortify material.
	/// </summary>
	protected const UInt32 fortifyCharacterId = 11041;

	#region MENU

	protected SG2.UserDungeonParticipationListProxy _participations = null;
	private SG2.UserProxy _userProxy = null;
	[SerializeField]private GameObject nameInputPrefab = null;
	private UserProfileNameInput _nameInput = null;
	public GameObject storyPrefab = null;

	/// <summary>
	/// Read from the first participation, so it needs Initialize to have built _participations
	/// first.
	/// </summary>
	protected UInt32 DungeonId
	{
		get
		{
			return this.DungeonParticipation.proxy.DungeonId;
		}
	}

	/// <summary>
	/// Index selects the quest within the first dungeon participation. Initialize sets Index to -1
	/// when the tutorial is off, so this is only valid while _isEnabled is true.
	/// </summary>
	protected UInt32 QuestId
	{
		get
		{
			return this.DungeonParticipation.questParticipations[this.Index].questId;
		}
	}

	protected SG2.UserDungeonParticipationListProxy.DungeonParticipation DungeonParticipation
	{
		get
		{
			return this._participations.Participations[0];
		}
	}

	private enum TutorialStep
	{
		FORTIFY_NOT_DOING = 0,
	};

	/// <summary>
	/// Also runs again after the nickname is saved and after the fortify walkthrough ends. Each run
	/// rebuilds the proxies, so the step indices reflect the latest server-side progress.
	/// </summary>
	public void Initialize()
	{
		this.Construct();

		UInt32 i = 0;
		this._participations = new UserDungeonParticipationListProxy(i, true);
		this._userProxy = new SG2.UserProxy();
		this.Index = this._participations.TutorialQuestClearCount;
		this.StepIndex = 0;
		this.SubStepIndex = 0;

		// && binds tighter than ||, so the tutorial runs when there is no nickname yet, or when it
		// is not cleared and Index is 0, 1 or 2. For example, with a nickname set and a cleared
		// count of 3, it is disabled.
		this._isEnabled = (this._userProxy.nickName == null || !this._participations.IsTutorialCleared && this.Index >= 0 && this.Index <= 2);
		if (!this._isEnabled) {
			this.Index = -1;
			return;
		}
		if (this.StateMatches((int)TutorialController.State.MATERIAL))
		{
			// A leader that has already been fortified skips step 0 (fortify guide) and starts at
			// step 1 (helper selection), which Resume dispatches separately.
			this.StepIndex = (this.CheckIsFortifyDone() ? 1U : 0U);
		}
	}

	/// <summary>
	/// Returns true when it started a tutorial sequence. The order of checks matters because the
	/// MATERIAL checks are split by step.
	/// </summary>
	public bool Resume()
	{
		if (!this._isEnabled)
		{
			return false;
		}
		if (this.StateMatches((int)TutorialController.State.STORY))
		{
			this.ShowTutorialStory();
			return true;
		}
		//強化案内
		if (this.StateMatches((int)TutorialController.State.MATERIAL, 0))
		{
			this.ShowPartyFortifyTutorialSub0();
			return true;
		}
		//ヘルパー選択案内
		if (this.StateMatches((int)TutorialController.State.MATERIAL, 1))
		{
			this.ShowHelperSelectionTutorialSub0();
			return true;
		}
		//ニックネームの設定
		if (this.StateMatches((int)State.NICKNAME))
		{
			this.prepareInputNickname();
			return true;
		}
		return false;
	}

	//ニックネームの設定・準備
	private void prepareInputNickname()
	{
		// The nickname form opens only after this popup is closed.
		this.ShowPopupSequence (1U, new ScreenController.OnDidCloseTutorialPopupHandler ( () => {
			this.inputNickname();
		}),TutorialPopup.Side.Center, "ok");
	}

	//ニックネームの設定
	private void inputNickname()
	{
		// Instantiated under this controller's transform and loaded with an empty name. Its middle
		// button routes to OnChangePressed.
		this._nameInput = (UserProfileNameInput)UserProfileNameInput.Instantiate(this.nameInputPrefab, this._transform);
		this._nameInput.Load(string.Empty);
		this._nameInput.SetupMiddleButton("terms_of_use", new SimpleButton.OnPressHandler(this.OnChangePressed));
		this._nameInput.Show();
	}

	/// <summary>
	/// Acts on button release only. Setting enabled to false blocks repeat presses until an error
	/// path turns it back on (ShowErrorPopup's OK button or a failed API call).
	/// </summary>
	protected void OnChangePressed(bool isDown, SimpleButton button)
	{
		if (!isDown && base.enabled)
		{
			base.enabled = false;
			string nicknameString = this._nameInput.GetNickName();
			// The limit counts UTF-16 code units, so a name of 16 characters passes and 17 fails.
			if (string.IsNullOrEmpty(nicknameString) || nicknameString.Length > 16) {
				this.ShowErrorPopup("user_nickname.syntax_invalid");
				return;
			} else if (TextUtils.RemoveSurrogateString(nicknameString) != nicknameString) {
				this.ShowErrorPopup("user_nickname.invalid_character");
				return;
			} else {
				// Valid names do not go straight to the nickname API. The device environment is
				// registered first, and its success callback calls NickNameSend.
				this.PreRegisterSendEnvironment();
			}
		}
	}

	/// <summary>
	/// Second API call of the nickname chain, made only after PreRegisterSendEnvironment succeeds.
	/// It reads the name again from the still-open input.
	/// </summary>
	protected void NickNameSend()
	{
		UserNickNameRequest param = new UserNickNameRequest();
		param.nickName = this._nameInput.GetNickName();

		UserNickNameAPI api = new UserNickNameAPI(param);

		ScreenController.Instance.ExecuteClientAPI(api,"user_nickname",
			new ScreenController.OnAPIExecutionFinished(( APIError error ) => {
				// On failure the controller is re-enabled so the user can press the button again.
				if (error != null) {
					/* エラー処理 */
					base.enabled = true;
				} else {
					// Success pops the screen, starts the free gacha tutorial and closes the
					// input. Initialize then rereads progress so that a now-set nickname changes
					// _isEnabled.
					ScreenController.Instance.PopScreen(null);
					/* ゲーム説明最初のパートへ */
					this.ShowFirstFreeRareGachaTutorialSub0();
					/* ニックネーム設定インプットを閉じる */
					this._nameInput.Close();
					/* ゲーム内情報を最新版に更新する */
					this.Initialize();
				}
				return true;
			}),
			new ScreenController.APIErrorDialogTypeHandler(this.UserNickNameSendAPIErrorDialogTypeHandler),
			true,false
		);

	}

	/// <summary>
	/// Shared by both API calls in the nickname chain. Codes not listed keep the initial
	/// CANCEL_RETRY; input and state errors get a plain OK dialog.
	/// </summary>
	private ScreenController.APIErrorDialogType UserNickNameSendAPIErrorDialogTypeHandler(APIError error, string context)
	{
		ScreenController.APIErrorDialogType type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
		switch (error.Code)
		{
		case "unspecified":
			type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
			break;
		case "syntax_invalid":
		case "improper_words":
		case "status_invalid":
			type = ScreenController.APIErrorDialogType.OK;
			break;
		case "internet_unreachable":
		case "connection":
		case "response_read":
		case "response_parse":
			type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
			break;
		case "duplicated_data":
			type = ScreenController.APIErrorDialogType.OK;
			break;
		}
		return type;
	}

	//ニックネーム登録時の環境登録
	protected void PreRegisterSendEnvironment()
	{
		// Fields are copied from freshly created environment data plus the stored UDID.
		UserDeviceUpdateRequest param = new UserDeviceUpdateRequest();
		UserEnvironmentData envData = SG2Instance.UserAccount.CreateEnvironmentData();
		param.langCode = envData.langCode;
		param.countryCode = envData.countryCode;
		param.currencyCode = envData.currencyCode;
		param.deviceModel = envData.deviceModel;
		param.operatingSystem = envData.operatingSystem;
		param.pushToken = envData.pushToken;
		param.udId = UdidManager.UDID;

		UserDeviceUpdateAPI api = new UserDeviceUpdateAPI(param);
		api.User = SG2Instance.UserAccount.DataManager;
		api.UserAccount = SG2Instance.UserAccount;

		ScreenController.Instance.ExecuteClientAPI(api,"users_device",
			new ScreenController.OnAPIExecutionFinished(( APIError error ) => {
				// An error re-enables the button and ends the chain. On success the chain
				// continues to NickNameSend.
				if (error != null) {
					/* エラー処理 */
					base.enabled = true;
					return true;
				} else {
					this.NickNameSend();
					return false;
				}
			}),
			new ScreenController.APIErrorDialogTypeHandler(this.UserNickNameSendAPIErrorDialogTypeHandler),
			true,false
		);
	}


	private void ShowErrorPopup(string i18nKey)
	{
		// After validation errors, OK closes the popup and re-enables this controller, undoing the
		// disable in OnChangePressed.
		SimpleMessagePopup simpleMessagePopup = ScreenController.Instance.CreateSimpleMessagePopup(i18nKey, null);
		simpleMessagePopup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button)
		{
			if (!isDown && simpleMessagePopup.enabled)
			{
				simpleMessagePopup.Close();
				base.enabled = true;
			}
		});
		simpleMessagePopup.Show();
	}

	protected void ShowTutorialStory()
	{
		ScreenController.Instance.PushScreen(this.storyPrefab, delegate(SimpleScreen screen)
		{
			TutorialStoryScreen storyScreen = (TutorialStoryScreen)screen;
			// Uses DungeonId and QuestId from the current participation and Index.
			storyScreen.Load(this.DungeonId, this.QuestId);
			storyScreen.Show();
		});
	}

	//強化が完了しているかチェック
	protected bool CheckIsFortifyDone()
	{
		// Returns true as soon as any party's leader has level above 1 or any experience. With
		// MaxParties equal to 0 the loop does nothing and it returns false.
		SG2.UserPartyProxy partyProxy = new UserPartyProxy();

		for (int i = 0; i < partyProxy.MaxParties; i++)
		{
			UserCharacterProxy leaderProxy = partyProxy.GetLeaderUserCharacterFromPartyIndex((Int32)i);

			if (leaderProxy.level > 1 || leaderProxy.experiencePoints > 0)
			{
				return true;
			}
		}
		return false;
	}

	//強化：ガイドの開始
	protected void ShowPartyFortifyTutorialSub0()
	{
		//ポップアップ
		this.ShowPopupSequence(1U, new ScreenController.OnDidCloseTutorialPopupHandler(() =>
		{
			this.ShowPartyFortifyTutorialSub1();}),
		TutorialPopup.Side.Center, "ok");
	}

	//強化：ガイド パーティボタン点滅
	protected void ShowPartyFortifyTutorialSub1()
	{
		// Disables the header's only managed button and every footer button except Party.
		HeaderController header = MenuController.Instance.Header;
		FooterController footer = MenuController.Instance.Footer;
		this.DisableAllButOneHeaderButton(header, null);
		this.DisableAllButOneFooterButton(footer, footer.PartyButton);
		// The arrow appears once the footer animation finishes, and only if the state is still at
		// sub-step 1 by then.
		footer.Show(delegate(UIAnchorExAnimator anim)
		{
			if (this.StateMatches((int)TutorialController.State.MATERIAL, 0, 1))
			{
				this.ShowArrow(footer.PartyButton, TutorialArrow.Direction.Down, 0f, 1f);
			}
		});
	}

	/// <summary>
	/// Reached from RaiseEvent at (MATERIAL, 0, 1) after it increments SubStepIndex to 2.
	/// </summary>
	protected void ShowPartyFortifyTutorialSub2(PartyMainScreen screen)
	{
		DestroyArrow();
		HeaderController header = MenuController.Instance.Header;
		FooterController footer = MenuController.Instance.Footer;
		this.DisableAllButOneHeaderButton(header, null);
		this.DisableAllButOneFooterButton(footer, null);
		// Only the menu with key "party.fortify" stays pressable. The arrow waits for its animator
		// to settle.
		StandardListMenuScreen.Menu menu = this.DisableAllButOneMenu(screen, "party.fortify");
		CaptureOnAnimatorDidShow(menu.button, delegate
		{
			if (this.StateMatches((int)State.MATERIAL, 0, 2))
			{
				this.ShowArrow(menu.button, TutorialArrow.Direction.Down, 0f, 0f);
			}
		});
	}

	/// <summary>
	/// Locks the fortify screen, then listens to characters as the deck box loads them. It needs a
	/// target (the party member at index 0) and a material before continuing.
	/// </summary>
	protected void ShowPartyFortifyTutorialSub3(PartyFortifyScreen screen)
	{
		DestroyArrow();
		this.PartyFortifyTutorialDisableAll(screen);
		CharacterThumb target = null;
		CharacterThumb material = null;
		DeckBox.OnDidLoadCharacterHandler del = null;
		// del refers to itself so it can unsubscribe once both thumbs are found. The null guard
		// ignores any call that arrives after that.
		del = new DeckBox.OnDidLoadCharacterHandler((CharacterThumb thumb) => {
			if (del == null) {
				return;
			}
			if (screen.IsPartyCharacterThumb(thumb) && screen.GetPartyCharacterIndex(thumb.Proxy) == 0) {
				target = thumb;
			} else if (!screen.IsPartyCharacterThumb(thumb)) {
				// && binds before ||: a deck thumb qualifies if its character id is
				// fortifyCharacterId, or if it is the last deck thumb. A later qualifying thumb
				// replaces an earlier one until the target is also found.
				if (thumb != null && thumb.Proxy != null && thumb.Proxy.characterId == fortifyCharacterId || screen.IsLastDeckCharacterThumb(thumb)) {
					material = thumb;
				}
			}
			if (target != null && material != null) {
				// Unsubscribing before the popup keeps later loads from changing target or
				// material mid-sequence.
				screen.DeckBox.OnDidLoadCharacter -= del;
				del = null;
				this.ShowPopupSequence(1U, new ScreenController.OnDidCloseTutorialPopupHandler(() =>
				{
					this.ShowPartyFortifyTutorialSub4(screen, target, material);}),
				TutorialPopup.Side.Center, "ok");
			}
			return;
		});
		screen.DeckBox.OnDidLoadCharacter += del;
	}

	protected void ShowPartyFortifyTutorialSub4(PartyFortifyScreen screen, CharacterThumb target, CharacterThumb material)
	{
		this.PartyFortifyTutorialDisableAll(screen);
		// Only the chosen target may be picked as the base. On a match the screen is locked again,
		// which also replaces this handler, so a second selection is refused.
		screen.OnWillSelectBaseCharacter = ((CharacterThumb thumb) => {
			if (target != thumb)
			{
				return false;
			}
			this.DestroyArrow();
			this.PartyFortifyTutorialDisableAll(screen);
			this.SubStepIndex++;
			this.ShowPartyFortifyTutorialSub5(screen, target, material);
			return true;
		});
		this.ShowArrow(target, TutorialArrow.Direction.Down, 0f, 0.25f);
	}

	protected void ShowPartyFortifyTutorialSub5(PartyFortifyScreen screen, CharacterThumb target, CharacterThumb material)
	{
		this.ShowPopupSequence(1U, new ScreenController.OnDidCloseTutorialPopupHandler(() =>
		{
				this.ShowPartyFortifyTutorialSub6(screen, target, material);}),
		TutorialPopup.Side.Center, "ok");
	}

	/// <summary>
	/// Mirrors Sub4, but for the material slot.
	/// </summary>
	protected void ShowPartyFortifyTutorialSub6(PartyFortifyScreen screen, CharacterThumb target, CharacterThumb material)
	{
		this.PartyFortifyTutorialDisableAll(screen);
		screen.OnWillSelectMaterialCharacter = ((CharacterThumb thumb) => {
			if (material != thumb)
			{
				return false;
			}
			this.DestroyArrow();
			this.PartyFortifyTutorialDisableAll(screen);
			this.SubStepIndex++;
			this.ShowPartyFortifyTutorialSub7(screen);
			return true;
		});
		this.ShowArrow(material, TutorialArrow.Direction.Down, 0f, 0.25f);
	}

	protected void ShowPartyFortifyTutorialSub7(PartyFortifyScreen screen)
	{
		this.ShowPopupSequence(1U, new ScreenController.OnDidCloseTutorialPopupHandler(() =>
		{
				this.ShowPartyFortifyTutorialSub8(screen);}),
		TutorialPopup.Side.Center, "ok");
	}

	protected void ShowPartyFortifyTutorialSub8(PartyFortifyScreen screen)
	{
		// Both hooks are installed only here, after PartyFortifyTutorialDisableAll has set them to
		// refuse in earlier steps.
		this.ShowArrow(screen.executeButton, TutorialArrow.Direction.Up, 0f, 0f);
		screen.OnWillConfirmExecute = (() => {
			this.DestroyArrow();
			return true;
		});
		// A failed execute shows the arrow again for a retry. A successful one locks the screen
		// and advances SubStepIndex; RaiseEvent then waits at sub-step 9 for the fortify screen to
		// initialize again.
		screen.OnDidExecute = delegate(bool success)
		{
			if (success) {
				this.PartyFortifyTutorialDisableAll(screen);
				this.SubStepIndex++;
				this.ShowPartyFortifyTutorialSub9();
			} else {
				this.ShowArrow(screen.executeButton, TutorialArrow.Direction.Up, 0f, 0f);
			}
		};
	}

	protected void ShowPartyFortifyTutorialSub9()
	{
	}

	/// <summary>
	/// Ends the fortify walkthrough. Initialize and Resume run after the popup closes, so
	/// CheckIsFortifyDone now returns true and StepIndex moves to the helper selection guide.
	/// </summary>
	protected void ShowPartyFortifyTutorialSub10(PartyFortifyScreen screen)
	{
		this.EmitStepAnalytics("finish_fortify_character");
		this.PartyFortifyTutorialDisableAll(screen);
		this.ShowPopupSequence(1U, new ScreenController.OnDidCloseTutorialPopupHandler(() =>
		{
			this.Initialize();
			this.Resume();} ),
		TutorialPopup.Side.Center, "ok");
	}

	/// <summary>
	/// Replaces every veto hook on the fortify screen with one that refuses, and makes OnDidExecute
	/// do nothing. Later steps reopen exactly one hook at a time, so this must run before each of
	/// them.
	/// </summary>
	protected void PartyFortifyTutorialDisableAll(PartyFortifyScreen screen)
	{
		screen.OnWillReturnBack = (() => {
			return false;
		});
		screen.OnWillShowInfo = (() => {
			return false;
		});
		screen.OnWillUndo = (() => {
			return false;
		});
		screen.OnWillAllClear = (() => {
			return false;
		});
		screen.OnWillSort = (() => {
			return false;
		});
		screen.OnWillSelectBaseCharacter = ((CharacterThumb thumb) => {
			return false;
		});
		screen.OnWillSelectMaterialCharacter = ((CharacterThumb thumb) => {
			return false;
		});
		screen.OnWillDeSelectBaseCharacter = ((CharacterThumb thumb) => {
			return false;
		});
		screen.OnWillDeSelectMaterialCharacter = ((CharacterThumb thumb) => {
			return false;
		});
		screen.OnWillConfirmExecute = (() => {
			return false;
		});
		screen.OnDidExecute = delegate(bool success)
		{
		};
	}

	//初回チュートリアル後のレアガチャ無料引きチュートリアル 引く所まで
	public void ShowFirstFreeRareGachaTutorialSub0()
	{
		this.EmitStepAnalytics("finish_free_gacha");
		// Any existing popup is destroyed before _popup is replaced with the id-3 popup.
		this.DestroyPopup();
		this._popup = ScreenController.Instance.CreateTutorialPopup(3U, 0U, 0U, TutorialPopup.Side.Center, "ok", new ScreenController.OnDidCloseTutorialPopupHandler(() =>
		{
			//クエスト画面を表示する
			MenuController.Instance.ShowQuestScreenFromDungeonType(0U, false, false, 0U, false);

			FoxPlugin.sendLtv(3635);
		}));
		this._popup.Show(false);
	}

	//ヘルパー選択 チュートリアル 挨拶
	protected void ShowHelperSelectionTutorialSub0()
	{
		this.ShowPopupSequence(1U, new ScreenController.OnDidCloseTutorialPopupHandler(() =>
		{
			this.ShowHelperSelectionTutorialSub1();
		}),
		TutorialPopup.Side.Center, "ok");
	}
	
	//ヘルパー選択 チュートリアル クエストボタン点滅
	protected void ShowHelperSelectionTutorialSub1()
	{
		HeaderController header = MenuController.Instance.Header;
		FooterController footer = MenuController.Instance.Footer;
		this.DisableAllButOneHeaderButton(header, null);
		
		//クエストボタンだけ点滅
		this.DisableAllButOneFooterButton(footer, footer.QuestButton);
		
		// Set before the footer is shown. The field is static, so the value persists beyond this
		// tutorial.
		DungeonSelectionScreen.type = 0U;
		footer.Show(delegate(UIAnchorExAnimator anim)
		            {
			// As in the fortify guide, the arrow appears only if the state is still at sub-step 1
			// when the animation completes.
			if (this.StateMatches((int)TutorialController.State.MATERIAL, 1, 1))
			{
				this.ShowArrow(footer.QuestButton, TutorialArrow.Direction.Down, 0f, 1f);
			}
		});
	}

	//ヘルパー選択 チュートリアル ダンジョンを選択
	protected void ShowHelperSelectionTutorialSub2(DungeonSelectionScreen screen)
	{
		this.DestroyArrow();
		HeaderController header = MenuController.Instance.Header;
		FooterController footer = MenuController.Instance.Footer;
		this.DisableAllButOneHeaderButton(header, null);
		this.DisableAllButOneFooterButton(footer, null);
		screen.OnWillOpenAchievement = (() => {
			return false;
		});
		screen.OnWillSwitchMode = ((uint isSpecial) => {
			return false;
		});
		SG2.UserDungeonParticipationListProxy.DungeonParticipation participation = null;
		// Only the first row reported is used. The handler clears itself, records that row's
		// participation and points at it once the row's animation has settled.
		screen.OnDidAddRow = delegate(DungeonSelectionRow row)
		{
			if (screen.OnDidAddRow != null)
			{
				screen.OnDidAddRow = null;
				participation = row.Participation;
				//設定アニメーションが落ち着くのを待つ
				this.CaptureOnAnimatorDidShow(row, delegate
				                              {
					if (this.StateMatches((int)TutorialController.State.MATERIAL, 1, 2))
					{
						this.ShowArrow(row, TutorialArrow.Direction.Up, 0f, -1f);
					}
				});
			}
		};
		// Only the recorded participation can be chosen. The handler clears itself on success, so
		// the null check refuses a stale second call.
		screen.OnWillSelectRow = delegate(SG2.UserDungeonParticipationListProxy.DungeonParticipation selectedParticipation)
		{
			if (screen.OnWillSelectRow == null || participation != selectedParticipation)
			{
				return false;
			}
			screen.OnWillSelectRow = null;
			this.DestroyArrow();
			return true;
		};
	}

	//ヘルパー選択 クエスト選択画面
	protected void ShowHelperSelectionTutorialSub3(QuestSelectionScreen screen)
	{
		// UInt32.MaxValue is a placeholder, so no quest id matches until the first row reports its
		// own.
		UInt32 questId = UInt32.MaxValue;
		screen.OnWillReturnBack = (() => {
			return false;
		});
		screen.OnWillOpenAchievement = (() => {
			return false;
		});
		screen.OnDidAddRow = delegate(UISimpleGridCell row, UInt32 rowQuestId)
		{
			if (screen.OnDidAddRow != null)
			{
				screen.OnDidAddRow = null;
				questId = rowQuestId;
				this.CaptureOnAnimatorDidShow(row, delegate
				{
					if (this.StateMatches((int)TutorialController.State.MATERIAL, 1, 3))
					{
						this.ShowArrow(row, TutorialArrow.Direction.Up, 0f, -1f);
					}
				});
			}
		};
		screen.OnWillSelectRow = delegate(UInt32 selectedQuestId)
		{
			if (screen.OnWillSelectRow == null || questId != selectedQuestId)
			{
				return false;
			}
			screen.OnWillSelectRow = null;
			this.DestroyArrow();
			return true;
		};
	}

	//ヘルパー選択　ヘルパー選択
	protected void ShowHelperSelectionTutorialSub4(HelperSelectionScreen screen)
	{
		screen.OnWillReturnBack = (() => {
			return false;
		});
		// Tapping a thumb is refused; only selecting a whole row is allowed.
		screen.OnWillPressThumb = ((CharacterThumb thumb) => {
			return false;
		});
		screen.OnDidAddRow = delegate(CharacterThumbRowContents row)
		{
			if (screen.OnDidAddRow != null)
			{
				screen.OnDidAddRow = null;
				CaptureOnAnimatorDidShow(row, delegate
				{
					if (this.StateMatches((int)TutorialController.State.MATERIAL, 1, 4))
					{
						this.ShowArrow(row, TutorialArrow.Direction.Up, 0f, -1f);
					}
				});
			}
		};
		// Any helper is accepted, but only once. The arrow and the popup shown below are removed
		// when the choice is made.
		screen.OnWillSelectRow = delegate(SG2.UserPublicProfileProxy helper)
		{
			if (screen.OnWillSelectRow != null)
			{
				screen.OnWillSelectRow = null;
				DestroyArrow();
				//ポップアップ
				DestroyPopup();
				return true;
			}
			return false;
		};
		//ポップアップ
		ShowPopup(delegate
		          {
			},
		TutorialPopup.Side.Bottom,
		false);
	}

	//ヘルパー選択 確認画面
	protected void ShowHelperSelectionTutorialSub5(QuestConfirmationScreen screen)
	{
		SimpleButton confirmButton = null;
		screen.OnWillReturnBack = (() => {
			return false;
		});
		screen.OnWillEditParty = (() => {
			return false;
		});
		screen.OnDidAddRow = delegate(SimpleButton button)
		{
			if (screen.OnDidAddRow != null)
			{
				// The button is kept so that OnDidFailStartQuest can point at it again.
				confirmButton = button;
				screen.OnDidAddRow = null;
				CaptureOnAnimatorDidShow(button, delegate
				{
					//設定された矢印を表示
					this.HelperSelectionTutorialShowArrowForConfirmation(button);
				});
			}
		};
		screen.OnWillSlide = (() => {
			return false;
		});
		screen.OnWillConfirm = delegate
		{
			this.DestroyArrow();
		};
		// Starting the quest ends the helper guide. StepIndex moves to 2, which Resume does not
		// handle, and SubStepIndex resets to 0.
		screen.OnWillInstantiateQuestParticipation = delegate
		{
			EmitStepAnalytics("finish_select_helper");
			SubStepIndex = 0;
			StepIndex++;
		};
		screen.OnDidFailStartQuest = delegate()
		{
			HelperSelectionTutorialShowArrowForConfirmation(confirmButton);
		};
	}

	//矢印表示
	protected void HelperSelectionTutorialShowArrowForConfirmation(SimpleButton button)
	{
		// The arrow is shown only while the state is still at sub-step 5.
		if (this.StateMatches((int)TutorialController.State.MATERIAL, 1, 5))
		{
			this.ShowArrow(button, TutorialArrow.Direction.Up, 0f, -0.75f);
		}
	}

	/// <summary>
	/// Enables the first menu whose key matches and disables every other menu, including later
	/// duplicates. Returns null when no key matches.
	/// </summary>
	protected StandardListMenuScreen.Menu DisableAllButOneMenu(StandardListMenuScreen screen, string titleI18nKey)
	{
		StandardListMenuScreen.Menu result = null;
		IEnumerator<StandardListMenuScreen.Menu> enumerator = ((IEnumerable<StandardListMenuScreen.Menu>)screen.Menus).GetEnumerator();
		while (enumerator.MoveNext())
		{
			StandardListMenuScreen.Menu current = enumerator.Current;
			if (result == null && current.titleI18nKey == titleI18nKey)
			{
				result = current;
				result.button.enabled = true;
			}
			else
			{
				current.button.enabled = false;
			}
			// ForceUpdate runs for every menu so the enabled state shows right away.
			current.button.ForceUpdate();
		}
		return result;
	}

	protected void CaptureOnAnimatorDidShow(Component component, MenuTutorialController.Callback complete)
	{
		GameObject gameObject = component.transform.gameObject;
		// NGUITools.FindInParents checks the object itself and then its ancestors. The callback
		// fires once that animator reports completion.
		UIAnchorExAnimator uIAnchorExAnimator = NGUITools.FindInParents<UIAnchorExAnimator>(gameObject);
		uIAnchorExAnimator.HandleCompleteOnce(true, delegate(UIAnchorExAnimator animator)
		                                      {
			complete();
		});
	}

	/// <summary>
	/// Passing null disables OtherButton, the one header button this covers.
	/// </summary>
	protected void DisableAllButOneHeaderButton(HeaderController header, SimpleButton button)
	{
		this.DisableUnlessMatchesButton(header.OtherButton, button);
	}

	/// <summary>
	/// Covers the five footer buttons. Passing null disables all of them.
	/// </summary>
	protected void DisableAllButOneFooterButton(FooterController footer, SimpleButton button)
	{
		this.DisableUnlessMatchesButton(footer.QuestButton, button);
		this.DisableUnlessMatchesButton(footer.PartyButton, button);
		this.DisableUnlessMatchesButton(footer.ShopButton, button);
		this.DisableUnlessMatchesButton(footer.GachaButton, button);
		this.DisableUnlessMatchesButton(footer.FriendsButton, button);
	}

	protected void DisableUnlessMatchesButton(SimpleButton button, SimpleButton target)
	{
		button.enabled = (button == target);
		button.ForceUpdate();
	}

	/// <summary>
	/// Always returns false. The first branch whose state matches handles the event, and an event
	/// that doesn't fit that branch is ignored. Each branch increments SubStepIndex before calling
	/// the Show method, because that method's arrow check expects the new value.
	/// </summary>
	public bool RaiseEvent(MenuTutorialEvent e, object p1)
	{
		if (!this._isEnabled)
		{
			return false;
		}
		//一言メッセージの時
		if (this.StateMatches((Int32)TutorialController.State.STORY, 0, 0))
		{
			//一言メッセージから戻ってきた時点でチュートリアル終了
			if (e == MenuTutorialEvent.WHEN_BACK )
			{
				this.EmitStepAnalytics("finish_story");
			}
		}
		else if (this.StateMatches((Int32)TutorialController.State.MATERIAL, 0, 1))
		{
			if (e == MenuTutorialEvent.OnPartyMainScreenDidInitialize)
			{
				this.SubStepIndex++;
				this.ShowPartyFortifyTutorialSub2((PartyMainScreen)p1);
			}
		}
		else if (this.StateMatches((Int32)TutorialController.State.MATERIAL, 0, 2))
		{
			if (e == MenuTutorialEvent.OnPartyFortifyScreenDidInitialize)
			{
				this.SubStepIndex++;
				this.ShowPartyFortifyTutorialSub3((PartyFortifyScreen)p1);
			}
		}
		else if (this.StateMatches((Int32)TutorialController.State.MATERIAL, 0, 9))
		{
			if (e == MenuTutorialEvent.OnPartyFortifyScreenDidInitialize)
			{
				this.SubStepIndex++;
				this.ShowPartyFortifyTutorialSub10((PartyFortifyScreen)p1);
			}
		}
		else if (this.StateMatches((Int32)TutorialController.State.MATERIAL, 1, 1))
		{
			if (e == MenuTutorialEvent.OnDungeonSelectionScreenDidInitialize)
			{
				this.SubStepIndex++;
				this.ShowHelperSelectionTutorialSub2((DungeonSelectionScreen)p1);
			}
		}
		else if (this.StateMatches((Int32)TutorialController.State.MATERIAL, 1, 2))
		{
			if (e == MenuTutorialEvent.OnQuestSelectionScreenDidInitialize)
			{
				this.SubStepIndex++;
				this.ShowHelperSelectionTutorialSub3((QuestSelectionScreen)p1);
			}
		}
		else if (this.StateMatches((Int32)TutorialController.State.MATERIAL, 1, 3))
		{
			if (e == MenuTutorialEvent.OnHelperSelectionScreenDidInitialize)
			{
				this.SubStepIndex++;
				this.ShowHelperSelectionTutorialSub4((HelperSelectionScreen)p1);
			}
		}
		else if (this.StateMatches((Int32)TutorialController.State.MATERIAL, 1, 4))
		{
			if (e == MenuTutorialEvent.OnQuestConfirmationScreenDidInitialize)
			{
				this.SubStepIndex++;
				this.ShowHelperSelectionTutorialSub5((QuestConfirmationScreen)p1);
			}
		}
		else if (this.StateMatches((Int32)State.NICKNAME))
		{
			// In the nickname state, the quest confirmation screen initializing brings up the
			// nickname prompt.
			if (e == MenuTutorialEvent.OnQuestConfirmationScreenDidInitialize)
			{
				//ニックネームの設定準備
				prepareInputNickname();
			}
		}
		return false;
	}

	protected delegate void Callback();
	protected delegate bool BoolCallback();

	#endregion
}
