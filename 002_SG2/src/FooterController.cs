/*
 * Drives the bottom navigation footer: it wires five buttons to screen switches, keeps the stamina
 * labels and gauge current, and shows a sale balloon on the shop button. Show resets the cached
 * stamina values, hooks badge counters and calls Update directly; Update also runs under Unity's
 * per-frame convention. Update rebuilds the user proxy when it is missing or stale and returns
 * early without a registered account. The balloon path runs from CheckSoulSaleBalloon through a
 * resource download to ShowSoulSaleBalloon. Button presses toggle the balloon through
 * SetSaleBalloonDisplayState.
 */
using System.Collections.Generic;
using SG2;
using UnityEngine;

public class FooterController : MonoBehaviourBase
{
	public Transform navigation;

	protected UserProxy _userProxy = null;
	public delegate void OnDidCompleteHandler ();

	/// <summary>
	/// uint.MaxValue acts as a "nothing drawn yet" marker: real values differ from it, so the first
	/// UpdateStamina after Show redraws every label.
	/// </summary>
	protected uint _lastStamina = uint.MaxValue;
	protected uint _lastMaxStamina = uint.MaxValue;
	protected uint _lastStaminaTimeTotalSecs = uint.MaxValue;

	public I18n.LocalizableBase localizedStaminaTime;
	public ChangingFilledSprite staminaGauge;
	public I18n.LocalizableBase localizedStamina;
	public I18n.LocalizableBase localizedStaminaMax;
	protected MenuController menuCtrl;

	protected SimpleButton _questButton;
	protected SimpleButton _partyButton;
	protected SimpleButton _shopButton;
	protected SimpleButton _gachaButton;
	protected SimpleButton _friendsButton;

	public SimpleButton QuestButton{
		get{ return _questButton;}
	}
	public SimpleButton PartyButton{
		get{ return _partyButton;}
	}
	public SimpleButton ShopButton{
		get{ return _shopButton;}
	}
	public SimpleButton GachaButton{
		get{ return _gachaButton;}
	}
	public SimpleButton FriendsButton{
		get{ return _friendsButton;}
	}

	[SerializeField]
	protected Transform shopBtnTransform;

	/// <summary>
	/// Holds null while no balloon is placed; it is only set by CreateSaleBalloon and cleared when
	/// the balloon is released.
	/// </summary>
	protected BalloonManager.Balloon saleBalloon;

	protected UIAnchorExAnimator _animator;
	protected bool _visible = false;


	public MenuController MenuCtrl {
		set {
			this.menuCtrl = value;
		}
		
		get {
			return this.menuCtrl;
		}
	}

	protected override void Awake ()
	{
		base.Awake ();
		_animator = GetComponent<UIAnchorExAnimator> ();

		_questButton = InitializeButton("Quest", OnQuestPressed);
		_partyButton = InitializeButton("Party", OnPartyPressed);
		_shopButton = InitializeButton("Shop", OnShopPressed);
		_gachaButton = InitializeButton("Gacha", OnGachaPressed);
		_friendsButton = InitializeButton("Friends", OnFriendsPressed);

		saleBalloon = null;
	}

	/// <summary>
	/// Expects a child "&lt;name&gt;/Background" under navigation that carries a SimpleButton; the
	/// handler replaces any delegate already set on it.
	/// </summary>
	protected SimpleButton InitializeButton(string name, SimpleButton.OnPressHandler handler)
	{
		Transform btnTransform = navigation.Find(name + "/Background");
		SimpleButton simpleBtn = btnTransform.GetComponent<SimpleButton>();
		simpleBtn.OnPressDelegate = handler;
		return simpleBtn;
	}
	
	/// <summary>
	/// Resetting the caches and badge handlers only happens on a hidden-to-visible change, but the
	/// show animation is replayed on every call.
	/// </summary>
	public void Show (UIAnchorExAnimator.OnCompleteOnceHandler complete = null)
	{
		if (!_visible) {
			_visible = true;

			_lastStamina = uint.MaxValue;
			_lastMaxStamina = uint.MaxValue;
			_lastStaminaTimeTotalSecs = uint.MaxValue;
			// Badges read 0 while the tutorial is enabled. Party and Shop get no badge handler
			// here.
			SetupBadgeController ("Quest", delegate (BadgeCountManager badgeCountManager) {
				return MenuController.IsTutorialEnabled ? 0 : badgeCountManager.MissionCount;
			});
			SetupBadgeController ("Gacha", delegate (BadgeCountManager badgeCountManager) {
				return MenuController.IsTutorialEnabled ? 0 : badgeCountManager.GachaCount;
			});
			SetupBadgeController("Friends", delegate (BadgeCountManager badgeCountManager) {
				return MenuController.IsTutorialEnabled ? 0 : badgeCountManager.FriendCount;
			});
			Update ();
		}
		_animator.HandleCompleteOnce (true, complete);
		_animator.Play (true);
	}

	/// <summary>
	/// While the shop balloon should show, its resources are fetched with a popup and
	/// ShowSoulSaleBalloon runs when that finishes. Otherwise the current balloon is released and
	/// the field is cleared, so a later download creates a new one.
	/// </summary>
	protected void CheckSoulSaleBalloon()
	{
		if (BalloonManager.IsShowBalloon (BalloonManager.BalloonPlaceKind.GlobalNavi, BalloonManager.BalloonIndexKind.Shop)) {
			MasterBalloonData balloonData = BalloonManager.GetBalloonData (BalloonManager.BalloonPlaceKind.GlobalNavi, BalloonManager.BalloonIndexKind.Shop);

			List<string> resourcesIdList = BalloonManager.GetResourcesIdList(balloonData.balloonId);
			MenuCtrl.DownloadResourcesWithPopup(resourcesIdList, true, true, new ScreenController.OnDownloadResourcesWithPopupHandler(this.ShowSoulSaleBalloon));
		}else{
			BalloonManager.ReleaseBalloon(saleBalloon);
			saleBalloon = null;
		}
	}

	/// <summary>
	/// Closes the download popup first. On a failed download the existing balloon is left as it is.
	/// On success, a balloon with the same id is kept, and one with a different id is released and
	/// recreated.
	/// </summary>
	protected void ShowSoulSaleBalloon(ClientResourceError error, ScreenController.ResourceMapDownloadState downloadStates, DownloadPopup popup)
	{
		if(popup != null){
			popup.Close();
		}
		// Download成功
		if(error == null){
			MasterBalloonData balloonData = BalloonManager.GetBalloonData(BalloonManager.BalloonPlaceKind.GlobalNavi, BalloonManager.BalloonIndexKind.Shop);
			
			// 配置済みの吹き出し
			if(saleBalloon != null) {
				// ID違い
				if(saleBalloon.balloonId != balloonData.balloonId) {
					BalloonManager.ReleaseBalloon(saleBalloon);
					saleBalloon = CreateSaleBalloon(balloonData);
				}
			} else {
				saleBalloon = CreateSaleBalloon(balloonData);
			}
		}
	}
	
	/// <summary>
	/// Places the balloon 33 units below the shop button's origin and 5 units lower in z than the
	/// button. It returns null when the master data or the created object is missing.
	/// </summary>
	protected BalloonManager.Balloon CreateSaleBalloon(MasterBalloonData balloonData)
	{
		BalloonManager.Balloon ret = null;
		
		Vector3 offset = new Vector3(0f, -33f, shopBtnTransform.localPosition.z - 5f);
		GameObject balloonObj = UIPartsCreator.Instance.CreateBalloon(BalloonManager.BalloonPlaceKind.GlobalNavi, BalloonManager.BalloonIndexKind.Shop, shopBtnTransform, offset);
		
		if(balloonData != null && balloonObj != null){
			ret = new BalloonManager.Balloon();
			ret.balloonId = balloonData.balloonId;
			ret.balloonObject = balloonObj;
		}
		
		return ret;
	}

	/// <summary>
	/// An inactive footer returns early without changing _visible, so a later Show still sees the
	/// earlier state.
	/// </summary>
	public void Hide (UIAnchorExAnimator.OnCompleteOnceHandler complete = null)
	{
		if (!gameObject.activeSelf) {
			return;
		}
		_visible = false;
		_animator.HandleCompleteOnce(false, complete);
		_animator.Play (false);
	}

	/// <summary>
	/// All five handlers act only on release (isDown false). Leaving for any screen other than the
	/// shop re-shows the sale balloon.
	/// </summary>
	protected void OnQuestPressed (bool isDown, SimpleButton button)
	{
		if (!isDown) {
			SetSaleBalloonDisplayState(true);
			BadgeCountManager.Instance.UpdateBadgeCount ();
			// In the tutorial, Quest opens the quest screen directly and skips the play-mode
			// selection.
			if(MenuController.Instance.tutorial.IsEnabled){
				MenuController.Instance.ShowOrSwitchModeQuestScreen();
			}else{
				MenuController.Instance.ShowPlayModeSelectScreen();
			}
		}
	}

	protected void OnPartyPressed (bool isDown, SimpleButton button)
	{
		if (!isDown) {
			SetSaleBalloonDisplayState(true);
			MenuController.Instance.ShowPartyScreen ();
		}
	}

	protected void OnShopPressed (bool isDown, SimpleButton button)
	{
		// The balloon is hidden on the shop screen itself.
		if (!isDown) {
			SetSaleBalloonDisplayState(false);
			MenuController.Instance.ShowShopScreen ();
		}
	}

	protected void OnGachaPressed (bool isDown, SimpleButton button)
	{
		if (!isDown) {
			SetSaleBalloonDisplayState(true);
			MenuController.Instance.ShowGachaScreen (false);
		}
	}

	protected void OnFriendsPressed (bool isDown, SimpleButton button)
	{
		if (!isDown) {
			SetSaleBalloonDisplayState(true);
			MenuController.Instance.ShowFriendsScreen ();
		}
	}

	protected void SetupBadgeController (string goName, BadgeController.OnDidChangeBadgeCountHandler onChangeBadgeCount)
	{
		// A missing "<goName>/Badge" child is skipped without error.
		Transform questBtnTransform = navigation.Find (goName + "/Badge");
		if (questBtnTransform != null) {
			BadgeController badgeController = questBtnTransform.GetComponent<BadgeController> ();
			badgeController.SetupChangeBadgeCountHandler (onChangeBadgeCount);
		}
	}
	
	/// <summary>
	/// Leaves _userProxy null when there is no account or the account isn't registered. Update
	/// treats that as "nothing to show".
	/// </summary>
	protected void Reload ()
	{
		_userProxy = null;
		if (SG2Instance.UserAccount == null) {
			return;
		}
		if (SG2Instance.UserAccount.IsRegistered) {
			_userProxy = new UserProxy ();
		}
	}

	public void Update ()
	{
		if (_userProxy == null || _userProxy.IsOld) {
			Reload ();
		}
		if (_userProxy == null) {
			return;
		}

		UpdateStamina ();
		CheckSoulSaleBalloon ();
	}

	protected void UpdateStamina ()
	{
		// The time label is redrawn only when the remaining seconds change.
		uint remainingTime = _userProxy.StaminaFullTimeRemaining;
		if (_lastStaminaTimeTotalSecs != remainingTime) {
			_lastStaminaTimeTotalSecs = remainingTime;
			
			uint m, s;
			// Shows the countdown to the next single stamina point rather than to full. For
			// example, 700 s remaining with 300 s per point gives 700 % 300 = 100, shown as m=1,
			// s=40. With a zero interval the modulo is skipped, and 700 s shows as 11:40.
			if (SG2Instance.Master.Data.commonDefinitions.secsPerStaminaUp != 0) {
				uint staminaUpRem = remainingTime % SG2Instance.Master.Data.commonDefinitions.secsPerStaminaUp;
				m = staminaUpRem / 60;
				s = staminaUpRem % 60;
			} else {
				m = remainingTime / 60;
				s = remainingTime % 60;
			}
			
			// Zero remaining seconds means stamina is full, so the "min" key is shown with no
			// parameters.
			if (remainingTime <= 0) {
				localizedStaminaTime.I18nKey = "menu.footer.stamina.time.min";
				localizedStaminaTime.UpdateTranslation ();
			} else {
				if (localizedStaminaTime.I18nParameters == null) {
					localizedStaminaTime.I18nParameters = new object[2];
				}
				localizedStaminaTime.I18nKey = "menu.footer.stamina.time.format";
				localizedStaminaTime.I18nParameters [0] = m;
				localizedStaminaTime.I18nParameters [1] = s;
				localizedStaminaTime.UpdateTranslation ();
			}
		}
		
		uint stamina = _userProxy.Stamina;
		uint maxStamina = _userProxy.maxStamina;
		if (_lastStamina != stamina || _lastMaxStamina != maxStamina) {
			_lastStamina = stamina;
			_lastMaxStamina = maxStamina;
			
			if (localizedStamina.I18nParameters == null) {
				localizedStamina.I18nParameters = new string[1];
			}
			localizedStamina.I18nParameters [0] = stamina.ToString ();
			localizedStamina.UpdateTranslation ();
			
			if (localizedStaminaMax.I18nParameters == null) {
				localizedStaminaMax.I18nParameters = new string[1];
			}
			localizedStaminaMax.I18nParameters [0] = maxStamina.ToString ();
			localizedStaminaMax.UpdateTranslation ();
			// Over-max stamina is clamped. For example, 120/100 gives 1.2, which is set to 1.0.
			staminaGauge.Amount = (float)stamina / (float)maxStamina;
			if(staminaGauge.Amount >= 1.0f){
				staminaGauge.Amount = 1.0f;
			}
		}
	}

	/// <summary>
	/// StartShow runs only when an inactive balloon is being activated, so a visible balloon
	/// doesn't restart its animation. Disabling resets the controller before the object is
	/// deactivated.
	/// </summary>
	public void SetSaleBalloonDisplayState(bool enable)
	{
		if(saleBalloon != null){
			BalloonController controller = saleBalloon.balloonObject.GetComponent<BalloonController>();
			if(enable){
				if(!saleBalloon.balloonObject.activeSelf){
					controller.StartShow();
				}
			}else{
				controller.ResetState();
			}
			saleBalloon.balloonObject.SetActive(enable);
		}
	}
}
