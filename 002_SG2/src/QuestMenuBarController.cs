/*
 * Drives the quest menu bar: counters for characters, coins, achievements and hunts, a battle
 * count label, a multiplayer panel and a button that opens the main menu. OnConstruct caches the
 * children, and the public counter properties call Construct so they work before Start, which sets
 * the label formats. Pressing the button pauses the quest and pushes the menu screen. When that
 * screen is about to be destroyed the bar unsubscribes, resumes the quest and hides the menu
 * background. Show enables the button, plays the bar animator and fades in the multiplayer panel.
 */
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

public class QuestMenuBarController : MonoConstructable
{
#region member

	public GameObject		menuPrefab;
	public GameObject		menuBackground;
	public GameObject		multiplayRoot;
	protected MultiplayerIconManager		_multiplayIconManager;
	
	protected SimpleScreen			_menuScreen;

	protected UIAnchorExAnimator	_animator;

	protected SimpleButton			_menuButton;

	protected bool					_isTutorial;


	protected Transform				_charactersIcon;
	protected ChangingNumberLabel	_charactersLabel;

	protected ChangingNumberLabel	_coinsLabel;

	protected ChangingNumberLabel	_achievementsLabel;

	protected ChangingNumberLabel	_huntsLabel;

	protected bool					_isEnableOpenMenu;

	protected I18n.LocalizableBase	_battleCountLabel;
	protected int					_battleTotalCount;
	protected int					_battleCount;

#endregion

#region property

	public MultiplayerIconManager MultiplayIconManager
	{
		get { return _multiplayIconManager; }
	}

	public ChangingNumberLabel CharactersLabel
	{
		get { return _charactersLabel; }
	}

	public Transform CharactersIcon
	{
		get { return _charactersIcon; }
	}
	
	public int Characters
	{
		get { Construct(); return _charactersLabel.Amount; }
		set { Construct(); _charactersLabel.Amount = value; }
	}

	public ChangingNumberLabel CoinsLabel
	{
		get { return _coinsLabel; }
	}
	
	public int Coins
	{
		get { Construct(); return _coinsLabel.Amount; }
		set { Construct(); _coinsLabel.Amount = value; }
	}

	public ChangingNumberLabel AchievementsLabel
	{
		get { return _achievementsLabel; }
	}
	
	public int Achievements
	{
		get { Construct(); return _achievementsLabel.Amount; }
		set { Construct(); _achievementsLabel.Amount = value; }
	}

	public ChangingNumberLabel HuntsLabel
	{
		get { return _huntsLabel; }
	}
	
	public int Hunts
	{
		get { Construct(); return _huntsLabel.Amount; }
		set { Construct(); _huntsLabel.Amount = value; }
	}

	public bool IsEnableOpenMenu
	{
		get { return this._isEnableOpenMenu; }
		set { this._isEnableOpenMenu = value; }
	}

	public int BattleTotalCount
	{
		get { return _battleTotalCount; }
		set { _battleTotalCount = value; }
	}

	/// <summary>
	/// Set BattleTotalCount first: only this setter refreshes the label, formatting the current
	/// count and the total into quest.battle_count.format.
	/// </summary>
	public int BattleCount
	{

		get { return _battleCount; }
		set
		{
			Construct();
			_battleCount = value;
			
			//翻訳がめんどいのでここでやる
			_battleCountLabel.I18nKey  = "quest.battle_count.format";
			_battleCountLabel.I18nParameters = new object[]{_battleCount, _battleTotalCount};
			_battleCountLabel.UpdateTranslation();
		}
	}

#endregion

#region method

	protected override bool OnConstruct()
	{
		Transform t;
		
		t = _transform.Find("Background");
		_animator =  t.GetComponent<UIAnchorExAnimator>();

		t = _transform.Find("Button/Background");
		_menuButton =  t.GetComponent<SimpleButton>();
		_menuButton.OnPressDelegate = OnMenuPressed;
		// The button stays disabled until Show is called.
		_menuButton.enabled = false;

		t = _transform.Find("Characters/Label");
		_charactersLabel = t.GetComponent<ChangingNumberLabel>();

		_charactersIcon = _transform.Find("Characters/Icon");
		
		t = _transform.Find("Coins/Label");
		_coinsLabel = t.GetComponent<ChangingNumberLabel>();

		t = _transform.Find("Achievements/Label");
		// The Achievements and Hunts labels are optional children; when they are absent the fields
		// stay null.
		if(t != null){
			_achievementsLabel = t.GetComponent<ChangingNumberLabel>();
		}

		t = _transform.Find("Hunts/Label");
		if(t != null){
			_huntsLabel = t.GetComponent<ChangingNumberLabel>();
		}
		
		t = _transform.Find("BattleCount/Label");
		_battleCountLabel =  t.GetComponent<I18n.LocalizableBase>();

		_multiplayIconManager = multiplayRoot.GetComponent<MultiplayerIconManager>();

		return true;
	}

	public void Initialize(bool isTutorial, bool isHuntEvent, bool isMultiplayer)
	{
		_isTutorial = isTutorial;
		// Tutorial mode blocks opening the menu from the button.
		_isEnableOpenMenu = !isTutorial;

		Characters = 0;
		Coins = 0;
		Achievements = 0;
		Hunts = 0;
		// The multiplayer panel starts transparent and is faded in by Show.
		SetMutiplayRootAlpha(0);

		if(!isHuntEvent){
			NGUIUtils.SetActiveDownwards(HuntsLabel.transform.parent.gameObject, false);
		}

		if(!isMultiplayer)
		{
			this.HydeMultiplayUI();
		}
	}

	public void HydeMultiplayUI()
	{
		NGUIUtils.SetActiveDownwards(this.multiplayRoot, false);
	}

	public void SetMutiplayRootAlpha(float alpha)
	{
		// Sets the alpha on the root panel and on every panel beneath it.
		UIPanel[] panelList = this.multiplayRoot.GetComponentsInChildren<UIPanel>();
		UIPanel panelRoot = multiplayRoot.GetComponent<UIPanel>();
		panelRoot.alpha = alpha;
		
		foreach(UIPanel panel in panelList)
		{
			panel.alpha = alpha;
		}
	}

	// Use this for initialization
	protected void Start()
	{
		Construct();

		_charactersLabel.format = I18nInstance.Translate("quest.characters.format");
		_charactersLabel.Reset();
		
		_coinsLabel.format = I18nInstance.Translate("quest.coins.format");
		_coinsLabel.Reset();

		_achievementsLabel.format = I18nInstance.Translate("quest.achievements.format");
		_achievementsLabel.Reset();

		_huntsLabel.format = I18nInstance.Translate("quest.hunts.format");
		_huntsLabel.Reset();
	}

	protected void OnDestroy()
	{
		// Unsubscribes from any open menu screen as this bar goes away.
		UnloadAll();
	}

	public void UnloadAll()
	{
		ForgetMenu();
	}

	public void Show()
	{
		Construct();

		_menuButton.enabled = true;
		_animator.Play(true);

		if(this.multiplayRoot.activeSelf)
		{
			StartCoroutine(this.multiPlayInfoShow());
		}

	}

	private IEnumerator multiPlayInfoShow()
	{
		float alpha = 0.0f;
		// Adds 0.02 per frame, reaching 1 after about 50 frames; clamping to exactly 1.0 lets the
		// inequality test end the loop despite float rounding.
		while(alpha != 1.0f)
		{
			alpha += 0.02f;
			if(alpha >= 1.0f)
			{
				alpha = 1.0f;
			}

			this.SetMutiplayRootAlpha(alpha);
			yield return null;
		}
	}


	protected void OpenMenu()
	{
		NGUIUtils.SetActiveSelf(menuBackground, true);

		// The menu screen is recorded and subscribed in the push callback, which also loads it
		// with the tutorial flag.
		ScreenController.Instance.PushScreen(menuPrefab, (SimpleScreen screen) =>
		{
			var menuScreen = (QuestMainMenuScreen)screen;
			_menuScreen = menuScreen;
			menuScreen.OnWillDestroy += OnWillDestroyMainMenu;
			menuScreen.Load(_isTutorial);
		});
	}

	/// <summary>
	/// Drops the destroy subscription so a forgotten menu no longer calls back into this bar.
	/// </summary>
	protected void ForgetMenu()
	{
		if(_menuScreen != null)
		{
			_menuScreen.OnWillDestroy -= OnWillDestroyMainMenu;
			_menuScreen = null;
		}
	}

	public void SetBackGroundState(bool isEnable)
	{
		NGUIUtils.SetActiveSelf(menuBackground, isEnable);
	}

#endregion

#region callbacks

	protected void OnMenuPressed(bool isDown, SimpleButton button)
	{
		// Opens only on release, when no menu or background is showing, opening is enabled and the
		// quest isn't already paused; the menu is opened from the pause callback.
		if(isDown == false && !menuBackground.activeSelf && _menuScreen == null && _isEnableOpenMenu && !QuestController.Instance.IsPaused)
		{
			QuestController.Instance.Pause(() =>
			{
				OpenMenu();
			}, false);
		}
	}

	/// <summary>
	/// Runs as the menu screen is about to be destroyed; clearing the reference lets the button
	/// open the menu again.
	/// </summary>
	protected void OnWillDestroyMainMenu(SimpleScreen screen)
	{
		ForgetMenu();
		QuestController.Instance.Resume();
		NGUIUtils.SetActiveSelf(menuBackground, false);
	}

	public void LoadMultiplayerInfo(List<MultiplayGameUserInfo> userInfos)
	{
		this._multiplayIconManager.LoadIcons(userInfos);
	}

#endregion

}
