/*
 * Base Unity controller that keeps a stack of full screens under mainContainer and a single
 * tracked popup under topPopupContainer, and builds the message, tutorial, spend, login and
 * download popups on top of them. Pushes and pops run as coroutines: a push waits for the current
 * top screen's OnDidPushContext before creating the new screen, and a pop closes screens one at a
 * time, waiting for each OnWillDestroy. Client API calls go through ExecuteClientAPI. It only
 * processes a result once both the loading popup has shown and the API has answered, then sends
 * errors to forced login, forced update, UDID retry or a configurable error dialog. It also
 * downloads missing resources with progress and retry callbacks, queries beta and review status
 * over HTTP, plays two-part BGM and emits analytics events. InitializeTopPopupContainer, called
 * from OnConstruct, creates the screen stack, so screen methods need construction to have run
 * first.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using CRA;
using URLClient;
using SG2;
using FiveRocksUnity;

using CallErrorRetryContinueHandler = System.Action<System.Action, System.Action>;

/// <summary>
/// Subclasses supply the header and footer behaviour and the background resource ids; everything
/// else here is shared popup, screen, API and download plumbing.
/// </summary>
public abstract class ScreenController : MonoConstructable
{
	protected static ScreenController _instance = null;
	/// <summary>
	/// Each read calls Construct on the stored instance before returning it, so callers get a
	/// constructed controller. It returns null while _instance is unset.
	/// </summary>
	public static ScreenController Instance
	{
		get {
			if (_instance != null) {
				_instance.Construct();
			}
			return _instance;
		}
	}
	
	public Transform mainContainer;
	
	public Transform topPopupContainer;
	/// <summary>
	/// Child named "Shade" under topPopupContainer. Its GameObject acts as the input-blocking
	/// collider and its sprite as the visible dim behind popups.
	/// </summary>
	protected Transform _topPopupContainerShade;
	protected UISprite _topPopupContainerShadeSprite;

	public SimplePopup TopPopup { get { return _currentPopup; } }
	/// <summary>
	/// Only one popup is tracked at a time. CreateTopPopup overwrites it, and OnWillDestroyPopup
	/// clears it only when the popup being destroyed is still this one.
	/// </summary>
	protected SimplePopup _currentPopup;
	/// <summary>
	/// Loading popup left open by the last ExecuteClientAPI call. A continuation call reuses it
	/// instead of opening another, and it is cleared once an onFinished callback returns true.
	/// </summary>
	protected SimplePopup _lastExecuteAPIPopup;

	public Stack<SimpleScreen> Screens { get { return _screens; } }
	/// <summary>
	/// Created in InitializeTopPopupContainer; TopScreen and every push or pop read it, so they
	/// fail with a null stack if construction has not run.
	/// </summary>
	protected Stack<SimpleScreen> _screens;
	protected SimpleScreen TopScreen { get { return (_screens.Count > 0) ? _screens.Peek() : null; } }

	/// <summary>
	/// Prefab of the last requested screen. ShowScreen returns early when asked for the same prefab
	/// again unless force is set.
	/// </summary>
	protected GameObject _lastPrefab;
	/// <summary>
	/// Set to true inside the pop loop and cleared only by _PopScreenNow. Both push and pop
	/// coroutines wait a frame at a time while it is true, so a push cannot start mid-pop.
	/// </summary>
	protected bool _switchingScreen;

	//------------------------------------------------
	// Old Prefabs
	//------------------------------------------------
	public GameObject scaleFadePrefab;
	public GameObject simpleMessagePrefab;
	public GameObject simpleMessageWithDetailPrefab;
	public GameObject threeButtonMessagePrefab;
	public GameObject communicationsPrefab;
	public GameObject downloadPrefab;
	public GameObject friendRequestPrefab;
	public GameObject tipPrefab;
	public GameObject alertPrefab;
	public GameObject informationAlertPrefab;
	public GameObject SupportFAQPopupPrefab;
	public GameObject tutorialPopupPrefab;
	public GameObject tutorialArrowPrefab;
	public GameObject loginUserPrefab;
	public GameObject loginUserTutorialPrefab;
	public GameObject loginUserContinuePrefab;
	public GameObject spendPopupPrefab;
	public GameObject extendCharacterPopupPrefab;
	public GameObject staminaRecoverPopupPrefab;

	/// <summary>
	/// Popup hidden by CreateTopFlexiblePopup so a flexible popup can sit over it;
	/// EnableParentPopup brings it back.
	/// </summary>
	protected SimplePopup parentPopup;

	//------------------------------------------------
	// New Prefabs
	//------------------------------------------------
	// AgeAuthenticationPopup.
	[UnityEngine.SerializeField] private GameObject abilityDetailPopupPrefab;
	/// <summary>
	/// Child paths inside the age authentication prefab whose button backgrounds receive the three
	/// age-range press handlers.
	/// </summary>
	private const string				AGE_AUTH_FIFTEEN_OR_LESS_BTN_PATH 		= "FifteenOrLess/Button/Background";
	private const string				AGE_AUTH_SIXTEEN_TO_NINETEEN_BTN_PATH 	= "SixteenToNineteen/Button/Background";
	private const string				AGE_AUTH_TWENTY_OR_MORE_BTN_PATH 		= "TwentyOrMore/Button/Background";

	// ability detail popup.
	private const string				ABILITY_ICON_PATH = "Icon";
	private const string				ABILITY_DETAIL_TITLE_PATH = "AbilityName";
	private const string				ABILITY_DETAIL_MESSAGE_PATH = "Description";
	private const string				ABILITY_DETAIL_CLOSE_BTN_PATH = "Close";

	// Music Manager
	private AudioSound _bgm;
	private AudioSound _bgmLoop;
	
	//------------------------------------------------
	// Beta Test
	//------------------------------------------------
	private const uint	BETA_TEST_CHECK_MAX_COUNT = 5;

	//----- Constructor -----

	protected override bool OnConstruct ()
	{
		// Runs once per Construct: caps rendering at 60 fps, keeps the device awake, resets time
		// scale to normal speed, and caches the popup container shade.
		Application.targetFrameRate = 60;

		//消灭・実行中スリープなしを強制
		UnityEngine.Screen.sleepTimeout = -1;

		Time.timeScale = 1;
		
		InitializeTopPopupContainer();

		return true;
	}
	//Most screens use each of these four different top popups so better to simply initialize them the same way.
	protected void InitializeTopPopupContainer()
	{
		// Creates a fresh stack, so calling this again would drop track of any screens already
		// pushed.
		_screens = new Stack<SimpleScreen>();
		
		_topPopupContainerShade = topPopupContainer.transform.Find("Shade");
		_topPopupContainerShadeSprite = _topPopupContainerShade.GetComponent<UISprite>();
	}

	/// <summary>
	/// The two flags are independent. For example, showBackground false with enableCollider true
	/// blocks touches behind the popup without drawing a dim.
	/// </summary>
	public void EnableBlockCollider(bool showBackground, bool enableCollider)
	{
		_topPopupContainerShade.gameObject.SetActiveSelf(enableCollider);
		_topPopupContainerShadeSprite.enabled = showBackground;
	}

	protected void DisableBlockCollider()
	{
		// Deactivates the whole popup container hierarchy, which hides the shade as well as any
		// remaining children.
		NGUIUtils.SetActiveDownwards(topPopupContainer, false);
	}

	/// <summary>
	/// With doReplace true the current popup is closed first. With false the old popup stays open,
	/// but _currentPopup now points only at the new one, so CloseTopPopup and OnWillDestroyPopup no
	/// longer reach the old one.
	/// </summary>
	public SimplePopup CreateTopPopup(GameObject prefab, bool doReplace = true)
	{
		if (doReplace && _currentPopup != null) {
			_currentPopup.Close();
		}
		
		// Reactivated here because closing the previous popup can run OnWillDestroyPopup, which
		// deactivates the container.
		topPopupContainer.gameObject.SetActiveSelf(true);
		
		_currentPopup = (SimplePopup)SimpleScreen.Instantiate(prefab, topPopupContainer);
		
		// Removing before adding keeps the handler registered exactly once even if the same popup
		// instance is hooked again.
		_currentPopup.OnWillDestroy -= OnWillDestroyPopup;
		_currentPopup.OnWillDestroy += OnWillDestroyPopup;
		
		return _currentPopup;
	}
	
	/// <summary>
	/// Used as the OnWillDestroy handler of a flexible popup opened with hasParentPopup. When a
	/// hidden parent exists it becomes the current popup again, gets its destroy hook and
	/// background back, and the container stays active. Otherwise it behaves like
	/// OnWillDestroyPopup.
	/// </summary>
	protected void EnableParentPopup(SimpleScreen screen)
	{
		if (parentPopup != null) {
			_currentPopup = parentPopup;
			_currentPopup.OnWillDestroy -= OnWillDestroyPopup;
			_currentPopup.OnWillDestroy += OnWillDestroyPopup;
			parentPopup.gameObject.SetActiveSelf(true);
			_currentPopup.SetBackground();
		} else {
			OnWillDestroyPopup(screen);
		}
	}
	
	/// <summary>
	/// Unlike CreateTopPopup this never closes the current popup; it hides it and stores it in
	/// parentPopup, overwriting any earlier one. Only with hasParentPopup true does closing the new
	/// popup reactivate the hidden one; with false the destroy hook is OnWillDestroyPopup, which
	/// does not bring it back.
	/// </summary>
	public FlexiblePopup CreateTopFlexiblePopup(GameObject prefab, bool hasParentPopup = false)
	{
		if (_currentPopup != null) {
			parentPopup = _currentPopup;
			parentPopup.gameObject.SetActiveSelf(false);
		}
		
		topPopupContainer.gameObject.SetActiveSelf(true);
		
		FlexiblePopup popup = (FlexiblePopup)SimpleScreen.Instantiate(prefab, topPopupContainer);
		
		_currentPopup = popup;
		
		if (hasParentPopup) {
			_currentPopup.OnWillDestroy -= EnableParentPopup;
			_currentPopup.OnWillDestroy += EnableParentPopup;
		} else {
			_currentPopup.OnWillDestroy -= OnWillDestroyPopup;
			_currentPopup.OnWillDestroy += OnWillDestroyPopup;
		}
		
		return popup;
	}
	
	public void CloseTopPopup()
	{
		if (_currentPopup != null) {
			_currentPopup.Close();
		}
	}
	
	/// <summary>
	/// The identity check stops a popup that was already replaced from tearing down the container
	/// of the newer popup when its own destroy event arrives late.
	/// </summary>
	protected void OnWillDestroyPopup(SimpleScreen screen)
	{
		if (_currentPopup == screen) {
			DisableBlockCollider();
			_currentPopup = null;
		}
	}
	
	//------------------------------------------------
	// Screen infrastructure methods
	//------------------------------------------------


	public delegate void OnDidPush(SimpleScreen screen);

	/// <summary>
	/// The log is wrapped in a try/catch so a logging failure cannot stop the push. The actual work
	/// is deferred to the _PushScreen coroutine.
	/// </summary>
	public void PushScreen(GameObject prefab, OnDidPush onDidPush = null)
	{
		try {
			if (prefab != null) {
				Dbg.Warning(string.Format("ScreenController: Pushing screen {0}", prefab.name));
			}
		} catch (Exception) {
		}

		_lastPrefab = prefab;
		StartCoroutine(_PushScreen(prefab, onDidPush));
	}
	
	/// <summary>
	/// Same as PushScreen, but the current top screen is removed from the stack and told to Replace
	/// once it has finished its push-context step.
	/// </summary>
	public void PushAndReplaceScreen(GameObject prefab, OnDidPush onDidPush = null)
	{
		_lastPrefab = prefab;
		StartCoroutine(_PushScreen(prefab, onDidPush, true));
	}
	
	public void PushAndReplaceScreenWithSelf(SimpleScreen screen, OnDidPush onDidPush = null)
	{
		PushAndReplaceScreen(screen.Prefab, onDidPush);
	}
	
	/// <summary>
	/// Waits out any pop in progress. With no screen on the stack, the new one is created at once.
	/// Otherwise a self-removing handler is attached to the top screen's OnDidPushContext before
	/// PushContext is called, so a signal raised synchronously is not missed. The new screen is
	/// instantiated only after that signal.
	/// </summary>
	protected IEnumerator _PushScreen(GameObject prefab, OnDidPush onDidPush, bool replace = false)
	{
		while (_switchingScreen) {
			yield return new WaitForEndOfFrame();
		}
		
		SimpleScreen topScreen = TopScreen;
		if (topScreen == null) {
			_PushScreenNow(prefab, onDidPush);
		} else {
			SimpleScreen.OnDidPushContextHandler del = null;
			del = delegate(SimpleScreen screen) {
				topScreen.OnDidPushContext -= del;
				del = null;
				if (replace) {
					_screens.Pop();
					topScreen.Replace();
				}
				_PushScreenNow(prefab, onDidPush);
			};
			topScreen.OnDidPushContext += del;
			topScreen.PushContext();
		}
		
		
	}

	/// <summary>
	/// The caller's callback runs after the screen is on the stack but before header and footer are
	/// updated, so it can still change showHeader or showFooter on the new screen.
	/// </summary>
	protected void _PushScreenNow(GameObject prefab, OnDidPush onDidPush)
	{
		SimpleScreen screen = SimpleScreen.Instantiate(prefab, mainContainer);
		_screens.Push(screen);
		if (onDidPush != null) {
			onDidPush(screen);
		}
		
		UpdateHeaderAndFooterVisibility();
	}
	
	public delegate void OnDidPop();
	
	/// <summary>
	/// Closes only the top screen, then lets the screen revealed beneath it run PopContext before
	/// onDidPop is called.
	/// </summary>
	public void PopScreen(OnDidPop onDidPop = null)
	{
		StartCoroutine(_PopScreens(onDidPop, true));
	}
	
	/// <summary>
	/// With isTopOnly false every screen is closed in turn. Each close waits, a frame at a time,
	/// until the screen's OnWillDestroy pops it from the stack. The newly exposed screen then gets
	/// PopContext, and onDidPop plus the clearing of _switchingScreen wait for its OnDidPopContext.
	/// Header and footer are refreshed straight after PopContext is requested, not after it
	/// finishes.
	/// </summary>
	protected IEnumerator _PopScreens(OnDidPop onDidPop, bool isTopOnly = false)
	{
		while (_switchingScreen) {
			yield return new WaitForEndOfFrame();
		}
		
		SimpleScreen screen;
		while ((screen = TopScreen) != null) {
			_switchingScreen = true;
			
			try {
				if (screen.Prefab != null) {
					Dbg.Warning(string.Format("ScreenController: Popping screen {0}", screen.Prefab.name));
				}
			} catch (Exception) {
			}
			
			bool didClose = false;
			SimpleScreen.OnWillDestroyHandler willDestroy = null;
			// The stack shrinks only here, when the screen reports its destruction, so TopScreen
			// keeps returning the closing screen until then.
			willDestroy = new SimpleScreen.OnWillDestroyHandler(delegate (SimpleScreen screen2) {
				screen.OnWillDestroy -= willDestroy;
				willDestroy = null;
				
				didClose = true;
				_screens.Pop();
			});
			screen.OnWillDestroy += willDestroy;
			screen.Close();
			
			while (!didClose) {
				yield return new WaitForEndOfFrame();
			}
			
			if (isTopOnly) {
				break;
			}
		}
		
		screen = TopScreen;
		// When no screen remains, there is no PopContext to wait for, so the pop finishes
		// immediately. This also clears _switchingScreen when the stack was empty from the start.
		if (screen == null) {
			_PopScreenNow(onDidPop);
		} else {
			SimpleScreen.OnDidPopContextHandler del = null;
			del = delegate(SimpleScreen screen2) {
				screen.OnDidPopContext -= del;
				del = null;
				_PopScreenNow(onDidPop);
			};
			screen.OnDidPopContext += del;
			screen.PopContext();
		}
		
		UpdateHeaderAndFooterVisibility();
	}
	
	protected void _PopScreenNow(OnDidPop onDidPop)
	{
		_switchingScreen = false;
		if (onDidPop != null) {
			onDidPop();
		}
	}

	public virtual void ShowHeader()
	{
	}
	public virtual void HideHeader()
	{
	}
	
	public virtual void ShowFooter()
	{
	}
	public virtual void HideFooter()
	{
	}
	
	/// <summary>
	/// The base Show and Hide methods do nothing, so this only has visible effect in subclasses
	/// that override them. An empty stack hides both.
	/// </summary>
	protected void UpdateHeaderAndFooterVisibility()
	{
		SimpleScreen screen = TopScreen;
		if (screen == null) {
			HideHeader();
			HideFooter();
			return;
		}

		if (screen.showHeader) {
			ShowHeader();
		} else {
			HideHeader();
		}
		
		if (screen.showFooter) {
			ShowFooter();
		} else {
			HideFooter();
		}
	}

	/// <summary>
	/// Replaces the whole stack: every screen is popped, then the prefab is pushed, and Show is
	/// called on it after the caller's callback. _lastPrefab is set before popping starts, so a
	/// repeated request for the same prefab during the transition is ignored unless forced.
	/// </summary>
	public void ShowScreen(GameObject prefab, bool force = false, OnDidPush onDidPush = null)
	{
		if (!force && _lastPrefab == prefab) {
			return;
		}
		
		_lastPrefab = prefab;
		StartCoroutine(_PopScreens(delegate {
			PushScreen(prefab, delegate (SimpleScreen screen) {
				if (onDidPush != null) {
					onDidPush(screen);
				}
				screen.Show();
			});
		}));
	}
	
	public ScaleFade CreateScaleFade()
	{
		// Instantiated under mainContainer rather than the popup container, so it is not tracked
		// as _currentPopup and no popup call closes it.
		GameObject fade = NGUIUtils.Instantiate(scaleFadePrefab, mainContainer, null);
		return fade.GetComponent<ScaleFade>();
	}
	
	//------------------------------------------------
	// Old Popup methods
	//------------------------------------------------

	public SimplePopup CreateCommunicationsLoadingPopup(bool doReplace = true)
	{
		return CreateTopPopup(communicationsPrefab, doReplace);
	}
	
	/// <summary>
	/// Returns null without creating anything when a communications popup is already current and
	/// force is false, so callers must allow a null result. Otherwise it replaces the current
	/// popup.
	/// </summary>
	public SimplePopup ShowCommunicationsLoadingPopup(bool force = false, bool showBackground = false)
	{
		if (!force && _currentPopup != null && _currentPopup.Prefab == communicationsPrefab) {
			return null;
		}
		
		SimplePopup popup = CreateCommunicationsLoadingPopup();
		popup.showBackground = showBackground;
		popup.Show();

		return popup;
	}

	/// <summary>
	/// Same guard as above, but the existing popup is left open and the loading popup is layered
	/// over it.
	/// </summary>
	public SimplePopup ShowAddCommunicationsLoadingPopup(bool force = false, bool showBackground = false)
	{
		if (!force && _currentPopup != null && _currentPopup.Prefab == communicationsPrefab) {
			return null;
		}

		SimplePopup popup = CreateCommunicationsLoadingPopup(false);
		popup.showBackground = showBackground;
		popup.Show();
		
		return popup;
	}
	
	public void ShowMultiPlayErrorPopup(RealTimeNetworkErrorInfo errorInfo, SimpleButton.OnPressHandler callback = null)
	{
		// The error's message key is shown with its numeric code as the only message parameter.
		SimpleMessagePopup popup = Instance.CreateSimpleMessagePopup(errorInfo.ShowMessageKey, new string[] { errorInfo.ErrorCode.ToString() });
		
		popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button) {
			// Acts on button release only, and popup.enabled turns false once closing starts, so a
			// second tap cannot close twice or fire the callback again. The same guard is used by
			// the other button handlers in this class.
			if (!isDown && popup.enabled) {
				popup.Close();
				if (callback != null)
					callback(isDown, button);
			}
		});
		
		popup.Show();
	}
	
	//------------------------------------------------
	// New Popup methods
	//------------------------------------------------

	public SimpleMessagePopup CreateSimpleMessagePopup(string messageKey, object[] parameters = null)
	{
		SimpleMessagePopup popup = (SimpleMessagePopup)CreateTopPopup(simpleMessagePrefab, true);
		
		popup.SetupMessage(messageKey, parameters);
		
		return popup;
	}
	
	public AlertPopup CreateAlertPopup(string messageKey, object[] parameters = null)
	{
		AlertPopup popup = (AlertPopup)CreateTopPopup(alertPrefab, true);
		
		popup.SetupMessage(messageKey, parameters);
		
		return popup;
	}
	
	public InformationAlertPopup CreateInformationAlertPopup(string messageKey, object[] parameters = null)
	{
		InformationAlertPopup popup = (InformationAlertPopup)CreateTopPopup(informationAlertPrefab, true);
		
		popup.SetupMessage(messageKey, parameters);
		
		return popup;
	}
	
	public SupportFAQPopup CreateSupportFAQPopup(string messageKey, object[] parameters = null)
	{
		SupportFAQPopup popup = (SupportFAQPopup)CreateTopPopup(SupportFAQPopupPrefab, true);
		
		popup.SetupMessage(messageKey, parameters);
		
		return popup;
	}
	/// <summary>
	/// Message and detail take separate parameter arrays, which ShowErrorPopup relies on to put its
	/// error code only in the detail text.
	/// </summary>
	public SimpleMessageWithDetailPopup CreateSimpleMessageWithDetailPopup(string messageKey, string detailKey, object[] messageParameters = null, object[] detailParameters = null)
	{
		SimpleMessageWithDetailPopup popup = (SimpleMessageWithDetailPopup)CreateTopPopup(simpleMessageWithDetailPrefab, true);
		
		popup.SetupMessage(messageKey, messageParameters);
		popup.SetupDetail(detailKey, detailParameters);
		
		return popup;
	}
	
	public SimpleMessagePopup CreateThreeButtonMessagePopup(string messageKey, object[] parameters = null)
	{
		SimpleMessagePopup popup = (SimpleMessagePopup)CreateTopPopup(threeButtonMessagePrefab, true);
		
		popup.SetupMessage(messageKey, parameters);
		
		return popup;
	}

	public FriendRequestPopupContents CreateFriendRequestPopup(UserPublicProfileProxy proxy)
	{
		FriendRequestPopupContents popup = (FriendRequestPopupContents)CreateTopPopup(friendRequestPrefab, true);
		popup.Load(proxy);

		return popup;
	}

	/// <summary>
	/// The manager receives pressedEvent before the buttons are wired, and each of the three
	/// age-range buttons is routed to the manager's matching handler. No parent popup is kept, so
	/// whatever popup was current stays hidden after this one closes.
	/// </summary>
	public FlexiblePopup CreateAgeAuthenticationPopup(AgeAuthenticationManager.OnPressedAuthenticationButtonDelegate pressedEvent)
	{
		// popup setup.
		FlexiblePopup popup = CreateTopFlexiblePopup(AgeAuthenticationManager.Instance.AgeAuthenticationPrefab, false);
		AgeAuthenticationManager.Instance.SetOnPressedAuthButtonEvent(pressedEvent);

		// 15歳以下のボタンに押した時のイベントを登録。
		popup.SetButtonPushEvent( AGE_AUTH_FIFTEEN_OR_LESS_BTN_PATH,
								  AgeAuthenticationManager.Instance.OnAuthenticateFifteenOrLess,
								  true);
		// 16歳～19歳のボタンに押した時のイベントを登録
		popup.SetButtonPushEvent( AGE_AUTH_SIXTEEN_TO_NINETEEN_BTN_PATH,
			                      AgeAuthenticationManager.Instance.OnAuthenticateSixteenToNineteen,
			                      true);
		// 20歳以上のボタンに押した時のイベントを登録
		popup.SetButtonPushEvent( AGE_AUTH_TWENTY_OR_MORE_BTN_PATH,
			                      AgeAuthenticationManager.Instance.OnAuthenticateTwentyOrMore,
			                      true);
		return popup;
	}

	/// <summary>
	/// With hasParentPopup true, closing this popup restores the popup that was current when it
	/// opened. The close button gets a null handler.
	/// </summary>
	public FlexiblePopup CreateAbilityDetailPopup(IMasterCharacterAbility abilityData, bool hasParentPopup)
	{
		// popup setup.
		FlexiblePopup popup = CreateTopFlexiblePopup(abilityDetailPopupPrefab, hasParentPopup);

		// Set ability data.
		popup.SetSprite (ABILITY_ICON_PATH, abilityData.abilityId);
		popup.SetMessageToUISysFontLabel (ABILITY_DETAIL_TITLE_PATH, abilityData.caption);
		popup.SetMessageToUISysFontLabel (ABILITY_DETAIL_MESSAGE_PATH, abilityData.description);

		// ボタンに押した時のイベントを登録。
		popup.SetButtonPushEvent (ABILITY_DETAIL_CLOSE_BTN_PATH, null, true);

		return popup;
	}

	/// <summary>
	/// Returns without any change when the popup has no child at the close button path.
	/// </summary>
	protected void SetAbilityPopupBackgroundVisible(FlexiblePopup popup, bool isEnable)
	{
		Transform closeTransform = popup.transform.Find(ABILITY_DETAIL_CLOSE_BTN_PATH);
		if (closeTransform == null || closeTransform.gameObject == null)	{
			return;
		}

		// 背景の表示フラグを更新
		NGUIUtils.SetActiveDownwards( transform, isEnable );
	}
	
	public delegate void OnDidCloseTutorialPopupHandler();
	/// <summary>
	/// The button only closes the popup; the caller learns about it through onDestroy, which must
	/// not be null because it is called without a check.
	/// </summary>
	public TutorialPopup CreateTutorialPopup(
		uint tutorialIndex,
		uint stepIndex,
		uint subStepIndex,
		TutorialPopup.Side side,
		string buttonKey,
		OnDidCloseTutorialPopupHandler onDestroy
	)
	{
		TutorialPopup popup = (TutorialPopup)CreateTopPopup(tutorialPopupPrefab, true);
		
		popup.Setup(tutorialIndex, stepIndex, subStepIndex, side);
		popup.SetupMiddleButton(buttonKey, delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled) {
				popup.Close();
			}
		});
		
		SimpleScreen.OnDidCloseHandler del = null;
		// Setting del to null inside makes the handler idempotent, so onDestroy runs exactly once
		// even if OnDidClose is raised more than once.
		del = delegate(SimpleScreen screen) {
			if (del != null) {
				popup.OnDidClose -= del;
				del = null;
				
				onDestroy();
			}
		};
		popup.OnDidClose += del;
		
		return popup;
	}
	
	/// <summary>
	/// The arrow is a child of mainContainer, but its z is shifted by the popup container's local z
	/// so it sits at the same depth as popups. The final argument to PointToPosition is passed
	/// through as 50.
	/// </summary>
	public TutorialArrow CreateTutorialArrow(Vector3 targetPos, TutorialArrow.Direction direction)
	{
		GameObject arrow = NGUIUtils.Instantiate(tutorialArrowPrefab, mainContainer, null);
		Transform xform = arrow.transform;
		Vector3 xpos = xform.localPosition;
		xpos.z += topPopupContainer.localPosition.z;
		xform.localPosition = xpos;
		
		TutorialArrow tutorialArrow = arrow.GetComponent<TutorialArrow>();
		tutorialArrow.PointToPosition(targetPos, direction, 50f);
		
		return tutorialArrow;
	}
	
	public SimpleMessagePopup CreateCommunicationsFailedMessagePopup()
	{
		SimpleMessagePopup popup = (SimpleMessagePopup)CreateTopPopup(simpleMessagePrefab, true);
		popup.SetupMessage("communications_failed");
		popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled) {
				popup.Close();
			}
		});
		return popup;
	}
	
	/// <summary>
	/// The -1 defaults are handed straight to Setup; this method gives them no meaning of its own.
	/// </summary>
	public TipPopup CreateTipPopup(int categoryId = -1, int tipId = -1)
	{
		TipPopup popup = (TipPopup)CreateTopPopup(tipPrefab, true);
		popup.Setup(categoryId, tipId);
		popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled) {
				popup.Close();
			}
		});
		return popup;
	}

	//------------------------------------------------
	// Beta Test
	//------------------------------------------------
	public delegate void BetaCheckMethodDelegate();
	public delegate void BetaCheckFailedOnReviewRequestDeletegate(BetaCheckMethodDelegate onSucceeded);

	/// <summary>
	/// Shape expected by CheckAppleReview when the response body is JSON rather than a bare true or
	/// false.
	/// </summary>
	public class AppleReviewResponse
	{
		public string status;
		public uint version;
	}

	/// <summary>
	/// Cache for CheckAppleReview. Once _checkAppleReview is true, later calls answer from
	/// _isAppleReview without another request. Failed checks leave it false, so the next call tries
	/// again.
	/// </summary>
	private static bool _checkAppleReview = false;
	private static bool _isAppleReview = false;

	public static bool IsAppleReview 
	{
		get {
			return false;
		}
	}

	public static bool IsCheckAppleReview 
	{
		get {
			return false;
		}
	}
	/// <summary>
	/// Written by the three CheckBetaTest coroutines from the trimmed response body.
	/// </summary>
	public static bool IsBeta { get { return _isBeta; } } private static bool _isBeta = false;



	/// <summary>
	/// A null onComplete ends the coroutine before any request. A body of exactly "true" or "false"
	/// after trimming means not in review; any other body is parsed as AppleReviewResponse, and
	/// only status "in_review" with version 9 counts as in review. Transport errors, a null
	/// response and parse exceptions all report false and leave the result uncached.
	/// </summary>
	protected IEnumerator CheckAppleReview(System.Action<bool /*isAppleReview*/, Error /* error */ > onComplete)
	{
		if (onComplete == null) 
		{
			yield break;
		}

		if (_checkAppleReview) 
		{
			onComplete.Invoke (_isAppleReview, null);
			yield break;
		}
		
		var req = new HTTPRequest ();
		var responseHandler = new HTTPResponseMemoryStreamHandler ();
		
		// Follows at most 10 redirects, refuses invalid certificates and bypasses the cache; the
		// 10-second connection timeout is set after the client is created.
		responseHandler.allowFollowRedirects = true;
		responseHandler.maxRedirectCount = 10;
		responseHandler.allowInvalidSSLCertificates = false;
		responseHandler.cachePolicy = CachePolicy.BypassCache;
		
		string url = "http://www.app-status.example/status/review";
		req.SetURL (url);
		
		HTTPClient httpClient = new HTTPClient (req, responseHandler);
		
		httpClient.SetConnectionTimeout (10.0f);
		// Polled once per frame until the request finishes; there is no limit here beyond the
		// client's own timeout.
		while (!httpClient.IsDone) 
		{
			yield return null;
		}
		
		httpClient.Dispose ();
		
		if (httpClient.Error != null) 
		{
			Dbg.Error ("IsAppleReview:" + httpClient.Error);
			
			onComplete.Invoke (false, httpClient.Error);
			yield break;
		}
		
		{
			var resp = httpClient.Response;
			if( resp == null) 
			{
				Dbg.Error ("IsAppleReview:Response null");
				onComplete.Invoke (false, null);
				yield break;
			}
			
			string rval = resp.ContentToString (null);
			if(!string.IsNullOrEmpty(rval))
			{
				rval = rval.Trim ();
			}
			
			try 
			{
				if (rval == "true" || rval == "false") 
				{
					//ビルドもレビュー完了させておいて、返ってきた値がtrue,falseの場合は問答無用でレビューではない
					_isAppleReview = false;
				}
				else 
				{
					var res = JsonFx.Json.JsonReader.Deserialize<AppleReviewResponse> (rval);
					if( res.status == "in_review" && res.version == 9 )
					{
						_isAppleReview = true;
					}
					else 
					{
						_isAppleReview = false;
					}
				}
			}
			catch (System.Exception ex) 
			{
				Dbg.Error (ex.Message);
				onComplete.Invoke (false, null);
				yield break;
			}
		}
		//チェック完了
		_checkAppleReview = true;
		onComplete.Invoke (_isAppleReview, null);
	}
	
	// エラー情報を設定する
	protected void SetBetaCheckInfo() {
		_isBetaTestChkError = true;
		_betaTestChkErrorCnt++;
	}

	public static bool IsBetaTestChkError { get { return _isBetaTestChkError; } set { _isBetaTestChkError = value; } }
	private static bool _isBetaTestChkError = false;

	public static uint BetaTestChkErrorCnt { get { return _betaTestChkErrorCnt; } set { _betaTestChkErrorCnt = value; } }
	private static uint _betaTestChkErrorCnt = 0;

	// リクエストクライアントを作成する
	protected HTTPClient CheckBeta(out HTTPRequest req, out HTTPResponseMemoryStreamHandler responseHandler) {

		IsBetaTestChkError = false;
		req = new HTTPRequest ();
		responseHandler = new HTTPResponseMemoryStreamHandler ();
		
		responseHandler.allowFollowRedirects = true;
		responseHandler.maxRedirectCount = 10;
		responseHandler.allowInvalidSSLCertificates = false;
		responseHandler.cachePolicy = CachePolicy.BypassCache;

		string url = "http://www.app-status.example/status/beta";
		req.SetURL (url);
		
		HTTPClient httpClient = new HTTPClient (req, responseHandler);

		httpClient.SetConnectionTimeout (10.0f);

		return httpClient;
	}
	
	/// <summary>
	/// On a transport error or a null response the failure is recorded, and onFailed is handed
	/// onSucceeded so it can retry. That only happens while the count is at most
	/// BETA_TEST_CHECK_MAX_COUNT. Example: the sixth failure makes the count 6, which is more than
	/// 5, so neither callback runs and the coroutine ends silently.
	/// </summary>
	public IEnumerator CheckBetaTestOnReviewRequest (BetaCheckMethodDelegate onSucceeded, BetaCheckFailedOnReviewRequestDeletegate onFailed)
	{
		HTTPRequest req;
		HTTPResponseMemoryStreamHandler responseHandler;
		
		var httpClient = CheckBeta (out req, out responseHandler);
		
		while (!httpClient.IsDone) {
			yield return null;
		}
		
		httpClient.Dispose ();
		
		if (httpClient.Error != null) 
		{
			SetBetaCheckInfo();

			if( BetaTestChkErrorCnt <= BETA_TEST_CHECK_MAX_COUNT ) 
			{
				onFailed( onSucceeded );
			}
			
			yield break;
		}
		
		if (httpClient.Response == null) 
		{
			SetBetaCheckInfo();

			if( BetaTestChkErrorCnt <= BETA_TEST_CHECK_MAX_COUNT ) 
			{
				onFailed( onSucceeded );
			}
			
			yield break;
		}
		
		string rval = httpClient.Response.ContentToString (null);
		if (!string.IsNullOrEmpty (rval)) 
		{
			rval = rval.Trim ();
		}
		
		// Only a trimmed body of exactly "true" means beta; any other text, an empty body or a
		// null one means not beta.
		_isBeta = rval == "true";
		onSucceeded ();
	}

	/// <summary>
	/// Failures show a connection error popup, and beta users get the purchase limit popup; both
	/// end with interruptFunction(false). Only a successful check that finds no beta calls
	/// purchaseFunction.
	/// </summary>
	public IEnumerator CheckBetaTestOnPurchase(BetaCheckMethodDelegate purchaseFunction, System.Action<bool> interruptFunction )
	{
		HTTPRequest req;
		HTTPResponseMemoryStreamHandler responseHandler;
		
		var httpClient = CheckBeta (out req, out responseHandler);
		
		while (!httpClient.IsDone) {
			yield return null;
		}

		httpClient.Dispose ();

		if (httpClient.Error != null) 
		{
			SetBetaCheckInfo ();

			ShowBetaCheckErrorDialog( interruptFunction );

			yield break;
		}
		
		if (httpClient.Response == null) 
		{
			SetBetaCheckInfo ();

			ShowBetaCheckErrorDialog( interruptFunction );

			yield break;
		}

		string rval = httpClient.Response.ContentToString (null);
		if (!string.IsNullOrEmpty(rval))
		{
			rval = rval.Trim ();
		}

		_isBeta = rval == "true";

		if (IsBeta) 
		{
			ShowBetaPurchaseLimitMessage( interruptFunction );
		}
		else
		{
			purchaseFunction();
		}
	}

	/// <summary>
	/// afterBetaCheck runs exactly once whatever happens; on failure _isBeta is forced to false
	/// before it is called.
	/// </summary>
	public IEnumerator CheckBetaTestOnForceUpdate( BetaCheckMethodDelegate afterBetaCheck )
	{
		HTTPRequest req;
		HTTPResponseMemoryStreamHandler responseHandler;
		
		var httpClient = CheckBeta (out req, out responseHandler);

		while (!httpClient.IsDone) {
			yield return null;
		}
		
		httpClient.Dispose ();
		
		if (httpClient.Error != null) 
		{
			SetBetaCheckInfo ();

			_isBeta = false;
			afterBetaCheck ();
			
			yield break;
		}
		
		if (httpClient.Response == null) 
		{
			SetBetaCheckInfo ();

			_isBeta = false;
			afterBetaCheck ();
			
			yield break;
		}
		
		string rval = httpClient.Response.ContentToString (null);
		if (!string.IsNullOrEmpty(rval)) 
		{
			rval = rval.Trim ();
		}
		
		_isBeta = rval == "true";

		afterBetaCheck ();
	}
	
	/// <summary>
	/// The ok button closes the popup and passes false to the callback; the same pattern is used by
	/// ShowBetaCheckErrorDialog.
	/// </summary>
	protected void ShowBetaPurchaseLimitMessage(System.Action<bool> onBetaTest)
	{
		SimpleMessagePopup popup = this.CreateSimpleMessagePopup( "beta_purchase_limit" );
		
		popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled) {
				popup.Close();
				onBetaTest(false);
			}
		});
		
		popup.Show();
	}

	// エラーポップアップ
	protected void ShowBetaCheckErrorDialog(System.Action<bool> onBetaTest)
	{
		SimpleMessagePopup popup = this.CreateSimpleMessagePopup( "connection" );
		
		popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled) {
				popup.Close();
				onBetaTest(false);
			}
		});
		
		popup.Show();
	}

	//------------------------------------------------
	// Downloading Resources
	//------------------------------------------------
	
	public class ResourceDownloadState
	{
		public uint downloadedBytes;
		public uint totalBytes;
		public bool isDone;
		public string path;
		
		public ResourceDownloadState(uint totalBytes)
		{
			this.downloadedBytes = 0;
			this.totalBytes = totalBytes;
			this.isDone = false;
			this.path = null;
		}
		
		public void Complete(string path)
		{
			isDone = true;
			downloadedBytes = totalBytes;
			this.path = path;
		}
		
		public void Fail()
		{
			isDone = false;
			downloadedBytes = 0;
			path = null;
		}
	}
	
	/// <summary>
	/// Keyed by resource id; built by CreateMissingResourceDownloadStates with one entry per
	/// missing id.
	/// </summary>
	public class ResourceMapDownloadState : Dictionary<string, ResourceDownloadState>
	{
	}
	
	public delegate void OnDownloadResourcesCompleteHandler(
		string resourceId,
		ResourceMapDownloadState downloadStates
	);
	public delegate void OnDownloadResourcesHandler(
		ClientResourceError error,
		ResourceMapDownloadState downloadStates
	);
	public delegate void OnDownloadResourcesProgressHandler(
		string resourceId,
		ResourceMapDownloadState downloadStates
	);
	public delegate void OnDownloadResourcesShouldRetryHandler(
		ClientResourceError error,
		ResourceMapDownloadState downloadStates,
		System.Action<bool> doRetry
	);
	public delegate void OnDownloadResourcesStartHandler(
		ResourceMapDownloadState downloadStates
	);
	public delegate void OnDownloadResourcesWithPopupHandler(
		ClientResourceError error,
		ResourceMapDownloadState downloadStates,
		DownloadPopup popup
	);

	public delegate void OnMatchingDownloadResourcesWithPopupHandler(
		ClientResourceError error,
		ResourceMapDownloadState downloadStates,
		MatchingSyncDownloadPopup popup
		);
	
	////////////////////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// バックグラウンドで処理を行う
	/// </summary>
	/// <returns><c>true</c>, if resources was downloaded, <c>false</c> otherwise.</returns>
	/// <param name="resourceIds">Resource identifiers.</param>
	/// <param name="done">Done.</param>
	public bool DownloadResourcesInBackground(
		List<string> resourceIds,
		OnDownloadResourcesHandler done
		)
	{
		// No popup and no retry handler, so the first failure ends the download. Clearing done
		// inside the wrapper keeps it from ever being called twice. The return value is true when
		// done has already run synchronously.
		return DownloadResources(resourceIds, null, null, null, null, (ClientResourceError error, ResourceMapDownloadState downloadStates) =>
			                          {
			if (done != null) {
				done(error, downloadStates);
				done = null;
			}
		});
	}

	/// <summary>
	/// ポップアップ含めて処理を行う
	/// </summary>
	/// <returns><c>true</c>, if resources was downloaded, <c>false</c> otherwise.</returns>
	/// <param name="resourceIds">Resource identifiers.</param>
	/// <param name="askRetry">If set to <c>true</c> ask retry.</param>
	/// <param name="askCancel">If set to <c>true</c> ask cancel.</param>
	/// <param name="done">Done.</param>
	public bool DownloadResourcesWithPopup(
		List<string> resourceIds,
		bool askRetry,
		bool askCancel,
		OnDownloadResourcesWithPopupHandler done
		)
	{
		// The progress popup is created lazily by the start callback and reused afterwards.
		// Progress refreshes are throttled to one per 0.1 seconds of real time, while every
		// completed file refreshes it at once. On success the popup is handed to done still open;
		// it is null when nothing needed downloading or after an error closed it.
		DownloadPopup popup = null;
		float lastUpdate = 0;
		
		OnDownloadResourcesStartHandler createOrUpdatePopup = (ResourceMapDownloadState downloadStates) => {
			if (popup != null) {
				UpdateDownloadPopup(popup, downloadStates);
				popup.Update();
			} else {
				popup = (DownloadPopup)CreateTopPopup(downloadPrefab, true);
				
				UpdateDownloadPopup(popup, downloadStates);
				popup.Setup();
				popup.Show();
			}
		};
		return DownloadResources(resourceIds, 
		                         (ResourceMapDownloadState downloadStates) => {
			createOrUpdatePopup(downloadStates);
		},
		                         (string resourceId, ResourceMapDownloadState downloadStates) => {
			if (RealTimeManager.HasExceededTimeSpan(lastUpdate, 0.1f)) {
				lastUpdate = RealTimeManager.realTime;
				createOrUpdatePopup(downloadStates);
			}
		}, 
		                         (string resourceId, ResourceMapDownloadState downloadStates) => {
			createOrUpdatePopup(downloadStates);
		}, 
		                         (ClientResourceError error, ResourceMapDownloadState downloadStates, System.Action<bool> doRetry) => {
			// Left means cancel and right means retry; each button exists only if its flag was
			// set. With neither flag, the failure is passed straight on to done.
			System.Action onLeft = null;
			System.Action onRight = null;
			if (askCancel) {
				onLeft = () => {
					doRetry(false);
				};
			}
			if (askRetry) {
				onRight = () => {
					// The popup was set to null when the error dialog opened, so this call builds
					// a new progress popup before the retry begins.
					createOrUpdatePopup(downloadStates);
					doRetry(true);
				};
			}
			
			if (onLeft == null && onRight == null) {
				doRetry(false);
			} else {
				if (popup != null) {
					popup.Close();
					popup = null;
				}
				 
				ShowDownloadErrorPopup(error, "cancel", onLeft, "retry", onRight);
			}
		},
		                         (ClientResourceError error, ResourceMapDownloadState downloadStates) => {
			done(error, downloadStates, popup);
		}
		); 
	}

	/// <summary>
	/// The matching popup is created once by the start callback and only updated afterwards. On
	/// failure it is closed and an error dialog with a single ok button is shown. doRetry is never
	/// called, so the download's own done callback never runs on failure; instead the caller's done
	/// runs from the ok button with a null popup.
	/// </summary>
	public bool MatchingDownloadResourcesWithPopup(
		List<string> resourceIds,
		RoomParty[] parties,
		QuestStartDetailInfo questInfo,
		MatchingManager matchingManager,
		MatchingSyncDownloadPopup.OnScreenBack screenBack,
		MatchingSyncDownloadPopup.OnCompleteAllDownloaded allCompleted,
		OnMatchingDownloadResourcesWithPopupHandler done
	)
	{
		MatchingSyncDownloadPopup popup = null;
		float lastUpdate = 0;
		// Records that the start callback ran, which does not happen when every resource was
		// already present.
		bool isOpned = false;

		OnDownloadResourcesStartHandler createPopup = (ResourceMapDownloadState downloadStates) => {

			if (popup == null) {
				popup = (MatchingSyncDownloadPopup)CreateTopPopup(matchingDownLoadPrefab, true);
				popup.Initialize( parties, questInfo, matchingManager, screenBack, allCompleted );
				popup.MyDownLoadProgresUpdate(downloadStates);
				popup.Show();
			}
		};

		OnDownloadResourcesStartHandler updatePopup = (ResourceMapDownloadState downloadStates) =>
		{
			if( popup != null )
			{
				popup.MyDownLoadProgresUpdate(downloadStates);
			}
		};

		return DownloadResources(resourceIds, (ResourceMapDownloadState downloadStates) => {
			isOpned = true;
			createPopup(downloadStates);
		},
		(string resourceId, ResourceMapDownloadState downloadStates) => {
			if (RealTimeManager.HasExceededTimeSpan(lastUpdate, 0.1f)) {
				lastUpdate = RealTimeManager.realTime;
				updatePopup(downloadStates);
			}
		}, 
		(string resourceId, ResourceMapDownloadState downloadStates) => {
			updatePopup(downloadStates);
		}, 
			(ClientResourceError error, ResourceMapDownloadState downloadStates, System.Action<bool> doRetry) =>
		{

			if( popup != null )
			{
				popup.Close();
				popup = null;
			}

			SimpleMessagePopup dlFailedPopup = ShowDownloadErrorPopup(error);
			SimpleButton.OnPressHandler handler = delegate(bool isDown, SimpleButton button) {
				if (!isDown && dlFailedPopup.enabled) {
					dlFailedPopup.Close();
					done(error, downloadStates, popup);
				}
			};
			dlFailedPopup.SetupMiddleButton("ok", handler);
			dlFailedPopup.Show();

		},
		(ClientResourceError error, ResourceMapDownloadState downloadStates) => {

			if( popup == null && isOpned == false )
			{
				createPopup(downloadStates);
				popup.SetDownloadCompleted ();	//ダウンロードが0の時は裏側で戻ってしまうので補てん
			}

			done(error, downloadStates, popup);
		}
		); 
	}

	/// <summary>
	/// Only actions that are not null get a button, so passing one null action leaves a
	/// single-button popup.
	/// </summary>
	protected void ShowDownloadErrorPopup(
		ClientResourceError error,
		string left,
		System.Action onLeft,
		string right,
		System.Action onRight
		)
	{
		SimpleMessagePopup popup = ShowDownloadErrorPopup(error);
		SimpleButton.OnPressHandler handlerLeft = delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled) {
				popup.Close();
				onLeft();
			}
		};
		SimpleButton.OnPressHandler handlerRight = delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled) {
				popup.Close();
				onRight();
			}
		};
		if (onLeft != null) {
			popup.SetupLeftButton(left, handlerLeft);
		}
		if (onRight != null) {
			popup.SetupRightButton(right, handlerRight);
		}
		popup.Show();
	}
	
	/// <summary>
	/// Sums bytes and completed files across all entries. Example: a is 300 of 1000 bytes and not
	/// done, b is 500 of 500 and done, giving TotalFiles 2, CurrentFiles 1, CurrentBytes 800 and
	/// TotalBytes 1500. Each uint is cast to int before adding, so values above int.MaxValue come
	/// out negative.
	/// </summary>
	protected void UpdateDownloadPopup(
		DownloadPopup popup,
		ResourceMapDownloadState downloadStates
	)
	{
		int xBytesCompleted = 0;
		int xTotalBytes = 0;
		int xFilesCompleted = 0;
		foreach (ResourceDownloadState state in downloadStates.Values) {
			xBytesCompleted += (int)state.downloadedBytes;
			xTotalBytes += (int)state.totalBytes;
			if (state.isDone) xFilesCompleted++;
		}
		
		popup.TotalFiles = downloadStates.Count;
		popup.CurrentFiles = xFilesCompleted;
		
		popup.CurrentBytes = xBytesCompleted;
		popup.TotalBytes = xTotalBytes;

	}
	
	////////////////////////////////////////////////////////////////////////////////////////
	
	public bool DownloadResources(
		List<string> resourceIds,
		OnDownloadResourcesStartHandler start,
		OnDownloadResourcesProgressHandler progress,
		OnDownloadResourcesCompleteHandler complete,
		OnDownloadResourcesShouldRetryHandler shouldRetry,
		OnDownloadResourcesHandler done
	)
	{
		ClientResourceManager resource = SG2Instance.ClientResource;
		ClientResourceError error = null;
		
		if (resource == null || resourceIds == null) {
			error = new ClientResourceError("resource_not_found", 0);
			done(error, null);
			return true;
		}
		
		ResourceMapDownloadState downloadStates = CreateMissingResourceDownloadStates(resourceIds, resource);
		if (downloadStates == null || downloadStates.Count <= 0) {
			done(null, null);
			return true;
		}
		
		DownloadMissingResources(
			downloadStates, resource, start, progress, complete, shouldRetry, done
		);
		
		return false;
	}

	/// <summary>
	/// Returns null rather than an empty map when every id is already present or the list is empty.
	/// Repeated ids produce a single entry, whose total size comes from the resource manager.
	/// </summary>
	protected ResourceMapDownloadState CreateMissingResourceDownloadStates(
		List<string> resourceIds,
		ClientResourceManager clientResource
	)
	{
		ResourceMapDownloadState downloadStates = null;
		foreach (string resourceId in resourceIds) {
			if (!clientResource.HasResource(resourceId)) {
				if (downloadStates == null || (downloadStates != null && !downloadStates.ContainsKey(resourceId))) {
					if (downloadStates == null) {
						downloadStates = new ResourceMapDownloadState();
					}
					
					uint totalBytes = clientResource.GetResourceSize(resourceId);
					downloadStates[resourceId] = new ResourceDownloadState(totalBytes);
				}
			}
		}
		return downloadStates;
	}
	
	/// <summary>
	/// Starts one request per missing resource at the same time and counts completions against the
	/// map size. After the last one, an error combined with a shouldRetry handler asks whether to
	/// retry; otherwise finish reports to done. Example: three files where the second fails, so
	/// processedCount reaches 3 with lastError set, and doRetry(true) clears the error, resets the
	/// count and requests all three again, including the two that succeeded.
	/// </summary>
	protected void DownloadMissingResources(
		ResourceMapDownloadState downloadStates,
		ClientResourceManager clientResource,
		OnDownloadResourcesStartHandler start,
		OnDownloadResourcesProgressHandler progress,
		OnDownloadResourcesCompleteHandler complete,
		OnDownloadResourcesShouldRetryHandler shouldRetry,
		OnDownloadResourcesHandler done
	)
	{
		int totalCount = downloadStates.Count;
		int processedCount = 0;
		ClientResourceError lastError = null;
		
		ClientResourceRequest.OnDidComplete onDidComplete = null;
		ClientResourceRequest.OnProgress onProgress = null;
		
		System.Action download = () => {
			processedCount = 0;
			foreach (string resourceId in downloadStates.Keys) {
				Dbg.Warning("Downloading missing resource: " + resourceId);
				ClientResourceRequest request = new ClientResourceRequest(resourceId);
				request.onDidComplete += onDidComplete;
				request.onProgress += onProgress;
				clientResource.GetResource(request);
			}
		};
		// Clearing progress, complete and done makes any later request callback a no-op for
		// reporting, so done is called once.
		System.Action finish = () => {
			progress = null;
			complete = null;
			done(lastError, downloadStates);
			done = null;
		};
		
		onDidComplete = (ClientResourceRequest req, ClientResourceError error, string path) => {
			++processedCount;
			
			ResourceDownloadState downloadState = downloadStates[req.resourceId];
			if (error != null) {
				downloadState.Fail();
				// Only the most recent failure is kept, so with several failures done and
				// shouldRetry see just the last one.
				lastError = error;
			} else {
				downloadState.Complete(path);
			}
			if (complete != null) {
				complete(req.resourceId, downloadStates);
			}
			if (totalCount == processedCount && done != null) {
				if (lastError != null && shouldRetry != null) {
					shouldRetry(lastError, downloadStates, (bool doRetry) => {
						if (!doRetry) {
							finish();
						} else {
							lastError = null;
							download();
						}
					});
				} else {
					finish();
				}
			}
		};
		
		// Stores only the current byte position; the reported length is ignored and totals keep
		// the size found when the map was built.
		onProgress = (ClientResourceRequest req, uint pos, uint length) => {
			ResourceDownloadState downloadState = downloadStates[req.resourceId];
			downloadState.downloadedBytes = pos;
			if (progress != null) {
				progress(req.resourceId, downloadStates);
			}
		};
		
		// Start runs before any request, so a popup it creates exists before the first progress or
		// completion callback.
		if (start != null) {
			start(downloadStates);
		}
		download();
	}
	
	//------------------------------------------------
	// Executing ClientAPIs
	//------------------------------------------------

	public enum APIErrorDialogType
	{
		HIDE,
		HIDE_AND_CLOSE,
		CANCEL_RETRY,
		CANCEL,
		RETRY,
		OK
	}
	
	/// <summary>
	/// Returning true means the caller is done, so the loading popup is closed and forgotten.
	/// Returning false leaves it open for a later continuation call.
	/// </summary>
	public delegate bool OnAPIExecutionFinished(APIError error);
	public delegate APIErrorDialogType APIErrorDialogTypeHandler(APIError error, string context);

	/// <summary>
	/// When a new loading popup is shown, processed starts false and both the popup's OnDidShow and
	/// the API's completion call OnProcessAPI. Whichever comes first only flips processed, and the
	/// second does the real work, so results are never handled before the popup is visible. With a
	/// reused popup or loading disabled, processed starts true and the API completion is handled
	/// directly.
	/// </summary>
	public void ExecuteClientAPI(
		IClientAPI api,
		string context,
		OnAPIExecutionFinished onFinished,
		APIErrorDialogTypeHandler errorDialogTypeHandler = null,
		bool isContinuation = false,
		bool isDisableLoading = false
	)
	{
		bool processed = false;
		APIError apiError = null;
		
		SimplePopup loading = _lastExecuteAPIPopup;
		// A continuation reuses the loading popup left by the previous call. With loading
		// disabled, loading keeps whatever _lastExecuteAPIPopup held, which may be null.
		if (_lastExecuteAPIPopup == null || !isContinuation)
		{
			if (!isDisableLoading)
			{
				loading = CreateCommunicationsLoadingPopup();
				_lastExecuteAPIPopup = loading;
				
				SimpleScreen.OnDidShowHandler del = null;
				del = delegate(SimpleScreen screen) {
					loading.OnDidShow -= del;
					del = null;
					
					OnProcessAPI(ref processed, api, apiError, context, loading, onFinished, errorDialogTypeHandler);
				};
				loading.OnDidShow += del;
				loading.Show();
			}
			else
			{
				processed = true;
			}
		}
		else
		{
			processed = true;
		}

		api.Execute(delegate (APIError error) {
			apiError = error;
			OnProcessAPI(ref processed, api, apiError, context, loading, onFinished, errorDialogTypeHandler);
		});
	}

	/// <summary>
	/// processed is a reference to the local shared by both callbacks in ExecuteClientAPI, so the
	/// first call changes what the second call sees. On success the popup closes only if onFinished
	/// returns true. Errors go to HandleAPIError with a retry action and a resume action.
	/// </summary>
	protected void OnProcessAPI(
		ref bool processed,
		IClientAPI api,
		APIError error,
		string context,
		SimplePopup loading,
		OnAPIExecutionFinished onFinished,
		APIErrorDialogTypeHandler errorDialogTypeHandler
	)
	{
		if (!processed) {
			processed = true;
			return;
		}
		
		if (error == null) {
			if (onFinished(null)) {
				_lastExecuteAPIPopup = null;
				if (loading != null) {
					loading.Close();
				}
			}
			return;
		}

		HandleAPIError(error, delegate {
			// A duplicated_data retry takes the new UDID and runs again as a continuation, keeping
			// the same loading popup and error handler. Any other retry starts fresh with a new
			// loading popup and no custom error dialog handler.
			if (error.Code == "duplicated_data")
			{
				//Duplicated error
				api.UpdateUdid(UdidManager.UDID);
				ExecuteClientAPI(api, context, onFinished, errorDialogTypeHandler, true);
			}
			else
			{
				ExecuteClientAPI(api, context, onFinished);
			}
		}, delegate {
			HandleAPIErrorResume(api, error, context, loading, onFinished, errorDialogTypeHandler);
		});
	}
	
	/// <summary>
	/// Only server-side errors get special handling. Authorization errors force a login and then
	/// retry. update_required shows the update popup and calls neither retry nor resume, so the
	/// call ends there. duplicated_data changes the UDID and retries while the manager allows it.
	/// Everything else, including all client-side errors, goes to resume.
	/// </summary>
	protected void HandleAPIError(APIError error, System.Action retry, System.Action resume)
	{
		if (error != null && error.IsServerSide) {
			switch (error.Code) {
				case "authorization":
				case "user_auth_required":
					ForceRequiredUserLogin(() => {
						retry();
					});
					return;
				case "update_required":
					ForceRequiredClientUpdate();
					return;
				default:
					break;
			}
			
			if (error.Code == "duplicated_data")
			{
				//Increment the number of error retry count by 1.
				UdidManager.UpdateRetryCount();
				UdidManager.ModifyUdid();
				
				if (UdidManager.IsEnableRetryIssueUdid()) {
					retry();
					return;
				}
			}
		}
		
		resume();
	}
	
	/// <summary>
	/// Keeps calling ForceUserLogin until it reports success, with no limit on attempts; callback
	/// runs only after a success.
	/// </summary>
	protected void ForceRequiredUserLogin(System.Action callback)
	{
		ForceUserLogin(false, true, (bool success) => {
			if (!success) {
				ForceRequiredUserLogin(callback);
			} else {
				callback();
			}
		});
	}
	
	protected void ForceRequiredClientUpdate()
	{
		SimpleMessagePopup popup = CreateSimpleMessageWithDetailPopup(
			"client_update_required",
			"client_update_required"
		);
		popup.showBackground = true;
		
		// The handler neither checks isDown nor closes the popup, so the update popup stays up
		// while the beta check runs and the app page is opened.
		popup.SetupMiddleButton("ok",delegate(bool isDown, SimpleButton button) {
			this.OnClientUpdatePressed();
		});
		
		popup.Show();
	}

	public void ShowSupportConfirmPopup(string context)
	{
		SimpleMessagePopup popup = CreateSimpleMessageWithDetailPopup("support_confirm", "support_confirm");
		popup.showBackground = false;
		// The "no_" button closes the popup and sends a support mail with the given context;
		// "yes_" only closes it.
		popup.SetupLeftButton("no_", delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled) {
				popup.Close();
				Support.SendMail( context );
			}
		});
		popup.SetupRightButton("yes_", delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled) {
				popup.Close();
			}
		});
		
		popup.Show();
	}
	
	/// <summary>
	/// Takes the text before the first dot and multiplies it by 100. Example: "9.3.2" gives "9" and
	/// then 900. A version with no dot makes IndexOf return -1, Substring throws, and the result is
	/// -1; any parse failure also gives -1.
	/// </summary>
	protected static int GetOSVersion()
	{
		try {
			int dot = DeviceInfo.OSVersion.IndexOf( "." );
			string majorVersion = DeviceInfo.OSVersion.Substring( 0, dot );
			return (int)(float.Parse( majorVersion )*100);
			
		} catch {
		}
		return -1;
	}
			
	protected void OnClientUpdatePressed()
	{
		// The app page opens after the beta check whatever its outcome, since
		// CheckBetaTestOnForceUpdate always calls its callback.
		StartCoroutine(CheckBetaTestOnForceUpdate(AppMarketUtils.OpenAppTopURL));
	}
	
	/// <summary>
	/// Maintenance opens the maintenance popup and udid_mismatch opens a dialog that returns to the
	/// entrance scene; neither calls onFinished. Other errors use the handler's dialog type,
	/// defaulting to CANCEL_RETRY. The HIDE types call onFinished(error) with no dialog. Otherwise
	/// ShowErrorPopup replaces the current popup, such as the loading one, and the buttons are
	/// wired as below.
	/// </summary>
	protected void HandleAPIErrorResume(IClientAPI api, APIError error, string context, SimplePopup loading, OnAPIExecutionFinished onFinished,
	                                    APIErrorDialogTypeHandler errorDialogTypeHandler)
	{

		if( error.Code == "server_maintenance")
		{
			WebViewHelper.OpenMaintenancePopup( null );
		}
		else if( error.Code == "udid_mismatch" )
		{
			ShowUDIDMismatchDialog( error, context, errorDialogTypeHandler );
		}
		else
		{

			APIErrorDialogType type = APIErrorDialogType.CANCEL_RETRY;
			if (errorDialogTypeHandler != null) {
				type = errorDialogTypeHandler(error, context);
			}
			if (type == APIErrorDialogType.HIDE || type == APIErrorDialogType.HIDE_AND_CLOSE)
			{
				if (type == APIErrorDialogType.HIDE_AND_CLOSE && loading != null) {
					loading.Close();
				}
				
				if (onFinished(error)) {
					_lastExecuteAPIPopup = null;
				}
			}
			else
			{
				SimpleMessagePopup popup = ShowErrorPopup(error, context);
				
				// Despite the names, leftDel is the retry action, which runs the API again with a
				// new loading popup. rightDel gives up by passing the error to onFinished, and it
				// closes the dialog only when onFinished returns true.
				SimpleButton.OnPressHandler leftDel = delegate(bool isDown, SimpleButton button) {
					if (!isDown && popup.enabled) {
						popup.Close();
						ExecuteClientAPI(api, context, onFinished, errorDialogTypeHandler);
					}
				};
				SimpleButton.OnPressHandler rightDel = delegate(bool isDown, SimpleButton button) {
					if (!isDown && popup.enabled) {
						if (onFinished(error)) {
							_lastExecuteAPIPopup = null;
							if (popup != null) {
								popup.Close();
							}
						}
					}
				};
				SimpleButton.OnPressHandler middleDel = rightDel;
				
				// For CANCEL_RETRY the cancel label on the left button gives up and the retry
				// label on the right button retries, which is why the delegates look crossed here.
				if (type == APIErrorDialogType.CANCEL_RETRY) {
					popup.SetupLeftButton("cancel", rightDel);
					popup.SetupRightButton("retry", leftDel);
				} else if (type == APIErrorDialogType.OK) {
					popup.SetupMiddleButton("ok", middleDel);
				} else if (type == APIErrorDialogType.CANCEL) {
					popup.SetupMiddleButton("cancel", middleDel);
				} else if (type == APIErrorDialogType.RETRY) {
					popup.SetupMiddleButton("retry", leftDel);
				}
				
				popup.Show();
			}
		}
	}
	
	protected void ShowUDIDMismatchDialog(APIError error, string context, APIErrorDialogTypeHandler errorDialogTypeHandler)
	{
		SimpleMessagePopup popup = ShowErrorPopup(error, context);

		// Clears the remembered loading popup before leaving, since returning to the entrance
		// scene abandons the current API flow without calling onFinished.
		SimpleButton.OnPressHandler calllback = delegate(bool isDown, SimpleButton button) {
				if (!isDown && popup.enabled) {

					UnityEngine.Debug.Log("ShowUDIDMismatchDialog Press [OK] Button");

							_lastExecuteAPIPopup = null;
					
							if( popup != null )
							{
								popup.Close();
							}

							ReturnEntranceScene();
				}
		};

		popup.SetupMiddleButton("ok", calllback );
		popup.Show();

	}

	/// <summary>
	/// The AGP instance, when present, is destroyed before the "Entrance" scene loads.
	/// </summary>
	private void ReturnEntranceScene()
	{
		if (AGPManager.Instance != null) 
		{
			AGPManager.Instance.DestroyAGP ();
		}

		Application.LoadLevel ("Entrance");
	}
	
	//------------------------------------------------
	// Errors
	//------------------------------------------------

	public delegate void OnDidPressHandler();

	/// <summary>
	/// Key lookup under "popup.detail.". It tries the context key first, for example
	/// "server_error_context.users_status.not_found", then "server_error.not_found"; each time the
	/// platform-specific variant wins when it has a translation. With no translated key, server
	/// errors fall back to "generic_server_error" and client errors get a message with no detail.
	/// The detail parameter is Extra, a dash, then the first five characters of the MD5 hash of the
	/// code.
	/// </summary>
	public SimpleMessagePopup ShowErrorPopup(APIError error, string context)
	{
		string parentKey = "popup.detail.";
		string key = null;
		string type = error.IsServerSide ? "server" : "client";
		if (!string.IsNullOrEmpty(context)) {
			key = type + "_error_context." + context + "." + error.Code;
			string localized = I18nInstance.LocalizeI18nKeyForPlatform(key);
			if (I18nInstance.HasTranslation(parentKey + localized)) {
				key = localized;
			}
		}
		if (string.IsNullOrEmpty(key) || !I18nInstance.HasTranslation(parentKey + key)) {
			key = type + "_error." + error.Code;
			
			UnityEngine.Debug.Log("---------------------------- key:" + key);
			string localized = I18nInstance.LocalizeI18nKeyForPlatform(key);
			if (I18nInstance.HasTranslation(parentKey + localized)) {
				key = localized;
			}
		}
		string[] parameters = new string[]{ error.Extra + "-" + MD5.Hash( error.Code ).Substring( 0, 5 )};

		
		if (I18nInstance.HasTranslation(parentKey + key)) {
			return CreateSimpleMessageWithDetailPopup("communications_failed", key, null, parameters);
		} else if (error.IsServerSide) {
			key = "generic_server_error";
			return CreateSimpleMessageWithDetailPopup("communications_failed", key, null, parameters);
		} else {
			return CreateSimpleMessagePopup("communications_failed");
		}
	}
	
	/// <summary>
	/// A translated specific key gets just Extra as its parameter, while the generic fallback adds
	/// a dash and the first five characters of the code's MD5 hash. The popup is returned unshown.
	/// </summary>
	protected SimpleMessagePopup ShowDownloadErrorPopup(ClientResourceError error)
	{
		string parentKey = "popup.detail.";
		string key = "download_error." + error.Code;
				string[] parameters =  new string[]{ error.Extra + "-" + MD5.Hash( error.Code ).Substring( 0, 5 ) };
		if (I18nInstance.HasTranslation(parentKey + key)) {
				parameters = new string[]{ error.Extra.ToString() };
			return CreateSimpleMessageWithDetailPopup("download_failed", key, null, parameters);
		} else {
				key = "generic_download_error";
			return CreateSimpleMessageWithDetailPopup("download_failed", key, null, parameters);
		}
	}
	
	/// <summary>
	/// A "user_not_match" server error is shown through ShowErrorPopup as a client error with code
	/// "user_change_check" and no context, so its key is looked up as
	/// "client_error.user_change_check". Other errors, including null, show the plain login failed
	/// message.
	/// </summary>
	public void ShowLoginFailedPopup(CRA.CallError error, OnDidPressHandler ok)
	{
		SimpleMessagePopup popup;
		if (error != null && error.serverError == "user_not_match") {
			APIError user_not_match_error = new APIClientError("user_change_check", 4);//テンプレートの関係で今はといるをdurationとして使ってる
			popup = ShowErrorPopup(user_not_match_error, null);
		} else {
			popup = CreateSimpleMessagePopup("login_failed");
		}

		popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled) {
				popup.Close();
				ok();
			}
		});
		popup.Show();
	}

	public void ShowLoginSwitchUserErrorPopup(OnDidPressHandler ok)
	{
		APIError user_not_match_error = new APIClientError("user_switch_check", 4);//テンプレートの関係で今はといるをdurationとして使ってる
		SimpleMessagePopup popup = ShowErrorPopup(user_not_match_error, null);

		popup.SetupMiddleButton("ok", delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled) {
				popup.Close();
				ok();
			}
		});
		popup.Show();
	}

	//------------------------------------------------
	// Alerts and Dialogues
	//------------------------------------------------
	
	public enum ShowLoginReason
	{
		TutorialOver,
		Continue,
		LoginRequired,
		Direct
	}

	protected delegate void OnDidPressOrCancelHandler(bool cancelled);
	public delegate void OnDidPressOKOrCancelHandler(bool cancelled);

	/// <summary>
	/// Direct skips the popup and reports not cancelled at once, and LoginRequired uses the default
	/// popup. The right (sign-up) button reports false and the left (later) button reports true,
	/// meaning cancelled.
	/// </summary>
	protected void ShowLoginPopup(ShowLoginReason reason, OnDidPressOrCancelHandler ok)
	{
		LoginUserPopup popup = null;
		string leftKey = string.Empty;
		string rightKey = string.Empty;
		switch (reason) {
		case ShowLoginReason.Direct:
			ok(false);
			return;
		case ShowLoginReason.TutorialOver:
			popup = (LoginUserPopup)CreateTopPopup(loginUserTutorialPrefab, true);
			popup.LoadTutorial();
			leftKey = "login_user_tutorial_later";
			rightKey = "login_user_tutorial_signup";
			break;
		case ShowLoginReason.Continue:
			popup = (LoginUserPopup)CreateTopPopup(loginUserContinuePrefab, true);
			popup.LoadContinue();
			leftKey = "later";
			rightKey = "signup";
			break;
		default:
			popup = (LoginUserPopup)CreateTopPopup(loginUserPrefab, true);
			popup.LoadOther();
			leftKey = "later";
			rightKey = "signup";
			break;
		}

		popup.SetupRightButton(rightKey, delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled) {
				popup.Close();
				ok(false);
			}
		});
		popup.SetupLeftButton(leftKey, delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled) {
				popup.Close();
				ok(true);
			}
		});
		popup.Show();
	}
	
	public void ShowAlertPopup(string url, string titleKey, string context, System.Action callback)
	{
		Dbg.Warning("Creating URL popup: " + url);
		
		AlertPopup popup = CreateAlertPopup(null);
		
		popup.SetupMiddleButton("close", delegate(bool isDownNo, SimpleButton buttonNo) {
			if (!isDownNo && popup.enabled) {
				popup.Close();
				callback();
			}
		});
		popup.SetupURL(url, titleKey, context);
		popup.Show();
	}
	
	/// <summary>
	/// The prefab is chosen by situation: extend-characters and stamina have their own, and all
	/// other situations share the generic one. Button labels come from the popup after Setup, so
	/// Setup must run first. Right reports false and left reports true, meaning cancelled.
	/// </summary>
	public SpendPopup CreateSpendPopup(
		SpendPopup.SpendSituation situation,
		SpendPopup.SpendType type,
		uint cost,
		uint have,
		bool isHunt,
		OnDidPressOKOrCancelHandler ok
	)
	{
		SpendPopup popup = null;
		
		GameObject inPopupPrefab = null;
		if (situation == SpendPopup.SpendSituation.ExtendCharacters) {
			inPopupPrefab = extendCharacterPopupPrefab;
		} else if (situation == SpendPopup.SpendSituation.Stamina) {
			inPopupPrefab = staminaRecoverPopupPrefab;
		} else {
			inPopupPrefab = spendPopupPrefab;
		}
		
		popup = (SpendPopup)CreateTopPopup(inPopupPrefab, true);
		
		popup.Setup(situation, type, cost, have, isHunt);
		popup.SetupRightButton(popup.rightKey, delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled) {
				popup.Close();
				ok(false);
			}
		});
		popup.SetupLeftButton(popup.leftKey, delegate(bool isDown, SimpleButton button) {
			if (!isDown && popup.enabled) {
				popup.Close();
				ok(true);
			}
		});
		
		return popup;
	}
	
	public void ShowSpendPopup(
		SpendPopup.SpendSituation situation,
		SpendPopup.SpendType type,
		uint cost,
		uint have,
		bool isHunt,
		OnDidPressOKOrCancelHandler ok
	)
	{
		SpendPopup popup = CreateSpendPopup(situation, type, cost, have, isHunt, ok);
		popup.Show();
	}
	
	public void ShowInformationAlertPopup(string url, string titleKey, string context, System.Action callback)
	{
		Dbg.Warning("Creating URL popup: " + url);
		
		InformationAlertPopup popup = CreateInformationAlertPopup(null);
		
		popup.SetupMiddleButton("close", delegate(bool isDownNo, SimpleButton buttonNo) {
			if (!isDownNo && popup.enabled) {
				popup.Close();
				callback();
			}
		});
		popup.SetupURL(url, titleKey, context);
		popup.Show();
	}
	
	public void ShowSupportFAQPopup(string url, string titleKey, string context, System.Action callback)
	{
		Dbg.Warning("Creating URL popup: " + url);
		
		SupportFAQPopup popup = CreateSupportFAQPopup(null);
		
		popup.SetupMiddleButton("close", delegate(bool isDownNo, SimpleButton buttonNo) {
			if (!isDownNo && popup.enabled) {
				popup.Close();
				callback();
			}
		});
		popup.SetupURL(url, titleKey, context);
		popup.Show();
	}

	public delegate void OnDidContinueLoginUser(bool success);
	public void ContinueLoginUser(
		OnDidContinueLoginUser callback, ShowLoginReason reason = ShowLoginReason.LoginRequired
	)
	{
		ContinueLoginUser(reason, callback);
	}

	/// <summary>
	/// Calls callback with true straight away; reason and retry are not read.
	/// </summary>
	public void ContinueLoginUser(ShowLoginReason reason, OnDidContinueLoginUser callback, bool retry = true)
	{
		callback(true);
	}

	/// <summary>
	/// Builds the login data from the current auth token, plus the current registry when allowState
	/// is set, and shows a loading popup. A separate account manager then deletes its user,
	/// installs that data, logs in and updates. The login callback's own result is ignored; success
	/// is decided in UserUpdateDataAfterLogin.
	/// </summary>
	public void ForceUserLogin(
		bool allowState,
		bool requireFullyRegistered,
		OnDidContinueLoginUser callback
	)
	{
		UserData data = new UserData();
		data.authToken = SG2Instance.UserAccount.AuthToken;
		if (allowState && SG2Instance.User.Data != null) {
			data.registry = SG2Instance.User.Data.registry;
		}
		
		// Mock it out, because login will require a DeleteUser, as well, which we don't want to occur before that.
		UserDataManagerMock userDataManager = new UserDataManagerMock();
		KeyChainValueManagerMock keyChainValueManager = new KeyChainValueManagerMock();
		
		//  Tie Cryptographer provide a value.
		KeyChainValueManagerMock cryptographerValueProvider = new KeyChainValueManagerMock();
		UserAccountManager userAccountManager = new UserAccountManager(userDataManager, keyChainValueManager, cryptographerValueProvider);
		
		ShowCommunicationsLoadingPopup();
		userAccountManager.DeleteUser(true, delegate() {
			userDataManager.Data = data;
			userAccountManager.Login(allowState, delegate(bool success, CallError error) {
				UserUpdateDataAfterLogin(userAccountManager, requireFullyRegistered, callback);
			});
		});
	}
	
	/// <summary>
	/// Reports failure, after the login failed popup's ok button, when the update fails,
	/// registration is required but missing, logout is not possible, or no login auth token is
	/// available. Otherwise it reports success at once.
	/// </summary>
	protected void UserUpdateDataAfterLogin(
		UserAccountManager userAccountManager,
		bool requireFullyRegistered,
		OnDidContinueLoginUser callback
	)
	{
		userAccountManager.UpdateData(delegate(bool success, bool shouldRetry) {
			string authToken = null;
			if (!success ||
			    (requireFullyRegistered && !userAccountManager.IsRegistered) ||
			    !userAccountManager.CanLogout ||
			    ((authToken = userAccountManager.LoginAuthToken) == null)) {
				ShowLoginFailedPopup(null, delegate() {
					callback(false);
				});
				return true;
			}
			callback(true);
			return true;
		}, false);
	}
	
	//------------------------------------------------
	// Background textures
	//------------------------------------------------
	
	protected virtual string GetBackgroundResourceId(int backgroundId)
	{
		return null;
	}
	
	/// <summary>
	/// Walks background ids from 1 while they are valid and downloaded. Example: 1 and 2 are
	/// downloaded and 3 is valid but missing, so latestAvailable is 3 and latestDownloaded is 2; id
	/// 3 is requested in the background and a random id from 1 to 2 is returned. The walk stops at
	/// the first missing id, so later ids are neither checked nor fetched. The base
	/// GetBackgroundResourceId returns null, giving a null result.
	/// </summary>
	protected string GetCurrentBackgroundResourceId()
	{
		ClientResourceManager xClientResource = SG2Instance.ClientResource;
		if (xClientResource == null) {
			return null;
		}
		
		int backgroundId = 1;
		int latestAvailable = 0;
		int latestDownloaded = 0;
		
		string ResourceId;
		do {
			ResourceId = GetBackgroundResourceId(backgroundId);
			if (ResourceId == null) {
				break;
			}
			
			if (!xClientResource.IsValidResourceId(ResourceId)) {
				break;
			}
			latestAvailable = backgroundId;
			
			if (!xClientResource.HasResource(ResourceId)) {
				break;
			}
			latestDownloaded = backgroundId;
			
			++backgroundId;
		} while (true);
		
		if (latestAvailable > 0 && latestDownloaded < latestAvailable) {
			ResourceId = GetBackgroundResourceId(latestAvailable);
			xClientResource.GetResource(ResourceId, null);
		}

		if (latestDownloaded > 0) {
			// Random.Range with int arguments excludes the upper bound, hence the +1 to include
			// latestDownloaded.
			backgroundId = UnityEngine.Random.Range(1, latestDownloaded + 1);
			ResourceId = GetBackgroundResourceId(backgroundId);
		} else {
			ResourceId = null;
		}
		
		return ResourceId;
	}
	
	public delegate void OnDidLoadBackgroundTextureHandler(bool success);
	/// <summary>
	/// A downloaded background is loaded with Load, while the default id is loaded with
	/// LoadFromResources. When neither id exists, the handler gets false without any load.
	/// </summary>
	public void LoadBackgroundTexture(
		ResourceUITexture texture,
		string defaultResourceId,
		bool colored,
		OnDidLoadBackgroundTextureHandler handler
	)
	{
		string resourceId = GetCurrentBackgroundResourceId();
		bool wasInResource = false;
		if (resourceId != null) {
			wasInResource = true;
		} else {
			resourceId = defaultResourceId;
		}
		if (resourceId == null) {
			handler(false);
		} else if (wasInResource) {
			texture.Load(resourceId, colored, false, delegate(ResourceUITexture texture2, bool success) {
				handler(success);
			});
		} else {
			texture.LoadFromResources(resourceId, colored, delegate(ResourceUITexture texture2, bool success) {
				handler(success);
			});
		}
	}

	//------------------------------------------------
	// BGM/BGS
	//------------------------------------------------

	public IEnumerator DelayedPlayBGM(string clipName, System.Action callback = null)
	{	
		yield return new WaitForSeconds( 0.1f );
		
		double delay = PlayBGM( clipName );
		yield return new WaitForSeconds ((float)delay);
		
		if (callback != null) {
			callback();
		}
	}

	/// <summary>
	/// Identical, except nothing is started when any BGM is already playing, in which case the
	/// callback runs after the 0.1-second wait.
	/// </summary>
	public IEnumerator DelayedPlayBgmOnBgmNone(string clipName, System.Action callback = null) //BGMがなにも鳴っていない時
	{	
		yield return new WaitForSeconds( 0.1f );

		double delay = 0;

		if( !SoundManager.Instance.IsPlayingAnyBgm() )
		{
			delay = PlayBGM( clipName );
		}


		yield return new WaitForSeconds ((float)delay);
		
		if (callback != null) {
			callback();
		}
	}

	/// <summary>
	/// Skips everything when either the intro or its "_loop" clip is already playing. Otherwise
	/// both sounds are built at volume 0.7; the intro starts now and the loop is scheduled 0.04
	/// seconds before the intro ends. Example: a 12.5-second intro schedules the loop at 12.46
	/// seconds and returns 12.5.
	/// </summary>
	protected double PlayBGM( string clipName )
	{
	
		string loopClipName = clipName + "_loop";
		double delay = 0.0;
		
		//音が再生されてないというよりかは、曲自体がなっているかで判断
		if (!SoundManager.Instance.IsPlayingBGM(clipName) && !SoundManager.Instance.IsPlayingBGM(loopClipName)) {
			SoundManager snd = SoundManager.Instance;
			float volume = 0.7f;
			string resourceId;
			AudioClip audioClip;
			
			resourceId = SoundManager.GetResourceId(clipName, true);
			audioClip = snd.LoadResource(resourceId);
			_bgm = new AudioSound(resourceId, audioClip, true, volume);
			
			resourceId = SoundManager.GetResourceId(loopClipName, true);
			audioClip = snd.LoadResource(resourceId);
			_bgmLoop = new AudioSound(resourceId, audioClip, true, volume, 1, -1);
			
			// 短い待ち時間を追加であっちとこっちの重複を防ぐ
			double xBetweenLoopWhiteTime = 0.04;

			Bgm.PlayDelayed(delay);
			delay += Bgm.Length;
			BgmLoop.PlayDelayed(delay - xBetweenLoopWhiteTime);
		}
		
		return delay;
	}
	
	public AudioSound Bgm { get { return _bgm; } }
	public AudioSound BgmLoop { get { return _bgmLoop; } }

	//------------------------------------------------
	// Users status
	//------------------------------------------------

	public delegate void OnDidContinueUpdateStonesHandler(bool success);
	/// <summary>
	/// Refreshes only stones and tickets. It runs as a continuation so an open loading popup is
	/// reused, and onFinished always returns true, closing that popup whatever the result.
	/// </summary>
	public void ContinueUpdateStones(OnDidContinueUpdateStonesHandler callback)
	{
		UserStatusUpdateRequest request = new UserStatusUpdateRequest();
		request.stones = true;
		request.tickets = true;
		
		UserStatusAPI api = new UserStatusAPI();
		api.Request = request;
		ExecuteClientAPI(api, "users_status", (APIError error) => {
			if (error != null) {
				callback(false);
				return true;
			} else {
				callback(true);
				return true;
			}
		}, UsersStatusUpdateErrorHandler, true);
	}

	public delegate void OnDidContinueUpdateMasterDataHandler(bool success);
	/// <summary>
	/// When both data sets have versions, they are sent only if masterUpdateSeconds is 0 or either
	/// set is out of date for that interval. Missing data sends empty versions instead. If the
	/// request is not valid, the callback gets true with no network call.
	/// </summary>
	public void ContinueUpdateMasterData(OnDidContinueUpdateMasterDataHandler callback, uint masterUpdateSeconds)
	{
		uint currentUnixTimeSeconds = TimeUtils.SecondsSinceEpoch();

		UserStatusUpdateRequest request = new UserStatusUpdateRequest();

        MasterData xMasterData = SG2Instance.Master.Data;
        MasterAssetData xMasterAssetData = SG2Instance.MasterAsset.Data;
		
		if (xMasterData != null && !string.IsNullOrEmpty(xMasterData.version) && 
		    xMasterAssetData != null && !string.IsNullOrEmpty(xMasterAssetData.version)) {
			if (masterUpdateSeconds <= 0 ||
				!xMasterData.IsValueUpToDate("master", masterUpdateSeconds, currentUnixTimeSeconds) ||
                !xMasterAssetData.IsValueUpToDate("assets", masterUpdateSeconds, currentUnixTimeSeconds)) {
				request.master = xMasterData.version;
				request.assets = xMasterAssetData.version;
			}
		} else {
			// Invalid ones to force a force update
			request.master = string.Empty;
			request.assets = string.Empty;
		}
		
		if (!request.IsValid) {
			callback(true);
			return;
		}
		
		UserStatusAPI api = new UserStatusAPI();
		api.Request = request;
		ExecuteClientAPI(api, "users_status", (APIError error) => {
			if (error != null) {
				callback(false);
				return true;
			} else {
				callback(true);
				return true;
			}
		}, UsersStatusUpdateErrorHandler, true);
	}
	
	/// <summary>
	/// Codes not listed keep the CANCEL_RETRY default. Network-level failures map to retry-only,
	/// and invalid or not-found states map to a plain ok.
	/// </summary>
	public APIErrorDialogType UsersStatusUpdateErrorHandler(APIError error, string context)
	{
		APIErrorDialogType type = APIErrorDialogType.CANCEL_RETRY;
		switch (error.Code) {
		case "unspecified":
			type = APIErrorDialogType.CANCEL_RETRY;
			break;
		case "status_invalid":
		case "account_invalid":
		case "not_found":
		case "syntax_invalid":
			type = APIErrorDialogType.OK;
			break;
		case "internet_unreachable":
		case "connection":
		case "response_read":
		case "response_parse":
			type = APIErrorDialogType.RETRY;
			break;
		case "duplicated_data":
			//The default behavior of the duplicated error is to OK type, but it will be overridden of the new one follows.
			type = APIErrorDialogType.OK;
			break;
		}
		return type;
	}

	/// <summary>
	/// stones_not_confirmed maps to HIDE_AND_CLOSE, so the loading popup closes and onFinished
	/// receives the error with no dialog shown.
	/// </summary>
	public APIErrorDialogType ShopStaminaErrorHandler(
		APIError error,
		string context
	)
	{
		APIErrorDialogType type = APIErrorDialogType.CANCEL_RETRY;
		switch (error.Code) {
		case "system_timeout":
		case "system_failure":
		case "unspecified":
			type = APIErrorDialogType.CANCEL_RETRY;
			break;
		case "master_invalid": 
		case "status_invalid":
		case "authorization":
		case "stamina_limit":
		case "tickets_insufficient":
		case "syntax_invalid":
		case "account_invalid":
		case "deka_coins_insufficient":
		case "stones_insufficient":
			type = APIErrorDialogType.OK;
			break;
		case "stones_not_confirmed":
			type = APIErrorDialogType.HIDE_AND_CLOSE;
			break;
		case "internet_unreachable":
		case "connection":
		case "response_read":
		case "response_parse":
			type = APIErrorDialogType.RETRY;
			break;
		}
		return type;
	}

	//------------------------------------------------
	// Analytics
	//------------------------------------------------
	
	public void LoginAccountAnalytics( string context )
	{

		Dictionary<string, string> segmentation = new Dictionary<string, string>(4);
		SG2Instance.AddUserSegmentation(segmentation);
		if (!string.IsNullOrEmpty(context)) {
			segmentation["context"] = context;
		}
		CountlyManager.Emit("account.login", 1, segmentation);
	}

	/// <summary>
	/// Emits two events: the stamina spend with context, payment and quest, then a spend event
	/// named after the payment method that carries the master-data price. Exceptions from the
	/// FiveRocks call are logged rather than thrown.
	/// </summary>
	public void RecoverStaminaAnalytics(ShopStaminaRequest request, string context, string questId)
	{
		string payment;
		uint price;
		if (request.useTickets) {
			payment = "tickets";
			price = SG2Instance.Master.Data.commonDefinitions.recoverStaminaTickets;
		} else {
			payment = "coins";
			price = SG2Instance.Master.Data.commonDefinitions.recoverStaminaPrice;
		}
		
		Dictionary<string, string> segmentation;
		
		segmentation = new Dictionary<string, string>(6);
		SG2Instance.AddUserSegmentation(segmentation);
		if (!string.IsNullOrEmpty(context)) {
			segmentation["context"] = context;
		}
		segmentation["payment"] = payment;
		if (!string.IsNullOrEmpty(questId)) {
			segmentation["quest_id"] = questId;
		}
		CountlyManager.Emit("spend.stamina", 1, segmentation);
		
		segmentation = new Dictionary<string, string>(5);
		SG2Instance.AddUserSegmentation(segmentation);
		segmentation["type"] = "stamina";
		if (!string.IsNullOrEmpty(questId)) {
			segmentation["target"] = "quest_" + questId;
		}
		CountlyManager.Emit("spend." + payment, 1, price, segmentation);

		try {
			switch (payment) {
			case "coins":
			case "cosmos":
				FiveRocks.TrackEvent("SpentSoul", "Stamina", context, string.Empty, "Spent", (long)price, null, 0, null, 0);
				break;
			}
		} catch (Exception ex) {
			Dbg.Error(ex.Message);
		}
	}
	
	/// <summary>
	/// Same two-event pattern as RecoverStaminaAnalytics, with the new maximum character count as
	/// target and the request's box price as value.
	/// </summary>
	public void ExpandBoxAnalytics(ShopExpandBoxRequest request, string context)
	{
		string payment;
		if (request.useTickets) {
			payment = "tickets";
		} else {
			payment = "coins";
		}
		
		Dictionary<string, string> segmentation;

		segmentation = new Dictionary<string, string>(6);
		SG2Instance.AddUserSegmentation(segmentation);
		if (!string.IsNullOrEmpty(context)) {
			segmentation["context"] = context;
		}
		segmentation["payment"] = payment;
		segmentation["max_characters"] = request.maxCharacters.ToString();
		CountlyManager.Emit("spend.expand_char_box", 1, segmentation);
		
		segmentation = new Dictionary<string, string>(5);
		SG2Instance.AddUserSegmentation(segmentation);
		segmentation["type"] = "expand_char_box";
		segmentation["target"] = "max_" + request.maxCharacters;
		CountlyManager.Emit("spend." + payment, 1, request.boxExpandPrice, segmentation);

		try {
			switch (payment) {
			case "cosmos":
			case "coins":
				FiveRocks.TrackEvent("SpentSoul", "ExpandBox", context, string.Empty, "Spent", (long)request.boxExpandPrice, null, 0, null, 0);
				break;
			}
		} catch (Exception ex) {
			Dbg.Error(ex.Message);
		}
	}
	
	/// <summary>
	/// Prefab used by MatchingDownloadResourcesWithPopup for its download progress popup.
	/// </summary>
	public GameObject matchingDownLoadPrefab;	//マッチング画面ダウンロード進捗表示
}
