/*
 * Builds the party hub menu as a list of five rows: formation, fortify, evolution, sell and
 * catalog. Show resets the deck position through UserDeckSettingsManager when one exists, then
 * lets the base list menu show. Each row's press handler disables this screen and pushes its
 * prefab through ScreenController. Only the formation row configures the pushed screen, giving it
 * uint.MaxValue as the party index. After the base grid is built, InitializeGrid raises a tutorial
 * event.
 */
using UnityEngine;

public class PartyMainScreen : StandardListMenuScreen
{
	public GameObject formationPrefab;
	public GameObject fortifyPrefab;
	public GameObject evolutionPrefab;
	public GameObject sellPrefab;
	public GameObject catalogPrefab;
	public UIFont rowTitleFont;

	//
	// Methods
	//
	public override void Show()
	{
		UserDeckSettingsManager userDeckSettingsManager = UserDeckSettingsManager.Instance;
		if (userDeckSettingsManager != null)
		{
			// The reset runs before base.Show, so the deck position is already reset when the list
			// appears. A missing manager skips the reset silently.
			userDeckSettingsManager.ResetDeckPosition();
		}
		base.Show();
	}

	protected override void InitializeGrid()
	{
		base.InitializeGrid();
		// Raised after base.InitializeGrid so tutorial listeners receive a screen whose rows
		// already exist.
		MenuController.RaiseTutorialEvent(MenuTutorialEvent.OnPartyMainScreenDidInitialize, this);
	}

	protected override void BuildLocalizedHeader(I18n.LocalizableBase localizedHeader)
	{
		localizedHeader.I18nKey = "menu.screen.header.party.main";
		localizedHeader.UpdateTranslation();
	}

	protected override StandardListMenuScreen.Menu[] BuildMenuListData()
	{
		// Array order is row order. Each entry pairs a press handler with a localization key and
		// an icon name. No row uses a balloon, so both balloon kinds are Invalid.
		return new StandardListMenuScreen.Menu[]
		{
			new StandardListMenuScreen.Menu(new SimpleListMenuScreen.OnPressHandler(this.OnFormationPressed), "party.formation", null, null, null,
				"icon_party", null, null, BalloonManager.BalloonPlaceKind.Invalid, BalloonManager.BalloonIndexKind.Invalid),
			new StandardListMenuScreen.Menu(new SimpleListMenuScreen.OnPressHandler(this.OnFortifyPressed), "party.fortify", null, null, null,
				"icon_enchant", null, null, BalloonManager.BalloonPlaceKind.Invalid, BalloonManager.BalloonIndexKind.Invalid),
			new StandardListMenuScreen.Menu(new SimpleListMenuScreen.OnPressHandler(this.OnEvolutionPressed), "party.evolution", null, null, null,
				"icon_evolve", null, null, BalloonManager.BalloonPlaceKind.Invalid, BalloonManager.BalloonIndexKind.Invalid),
			new StandardListMenuScreen.Menu(new SimpleListMenuScreen.OnPressHandler(this.OnSellPressed), "party.sell", null, null, null,
				"icon_sell", null, null, BalloonManager.BalloonPlaceKind.Invalid, BalloonManager.BalloonIndexKind.Invalid),
			new StandardListMenuScreen.Menu(new SimpleListMenuScreen.OnPressHandler(this.OnCatalogPressed), "party.catalog", null, null, null,
				"icon_catalog", null, null, BalloonManager.BalloonPlaceKind.Invalid, BalloonManager.BalloonIndexKind.Invalid)
		};
	}

	protected override void UpdateTitle(Transform trans, string key, object[] prms)
	{
		var titleLabelHelper = trans.Find("Title").GetComponent<LocalizedUILabelHelper>();
		// Every row needs a child named "Title" with a LocalizedUILabelHelper, or Find or
		// GetComponent yields null and this line throws. The font is set before base.UpdateTitle
		// writes the text.
		titleLabelHelper.Label.font = this.rowTitleFont;

		base.UpdateTitle(trans, key, prms);
	}

	protected void OnFormationPressed(SimpleButton button)
	{
		// Disabling the screen blocks further row presses while the pushed screen is open. Nothing
		// in this class turns it back on.
		base.enabled = false;

		ScreenController
			.Instance
			.PushScreen(
				this.formationPrefab,
				(screen) =>
				{
					var formationScreen = (PartyFormationScreen)screen;
					// The cast assumes formationPrefab produces a PartyFormationScreen; any other
					// screen type throws InvalidCastException here.
					formationScreen.InitializePartyIndex(uint.MaxValue);
				});
	}

	protected void OnFortifyPressed(SimpleButton button)
	{
		base.enabled = false;

		ScreenController
			.Instance
			.PushScreen(this.fortifyPrefab, null);
	}

	protected void OnEvolutionPressed(SimpleButton button)
	{
		base.enabled = false;

		ScreenController
			.Instance
			.PushScreen(this.evolutionPrefab, null);
	}

	protected void OnSellPressed(SimpleButton button)
	{
		base.enabled = false;

		ScreenController
			.Instance
			.PushScreen(this.sellPrefab, null);
	}

	protected void OnCatalogPressed(SimpleButton button)
	{
		base.enabled = false;

		ScreenController
			.Instance
			.PushScreen(this.catalogPrefab, null);
	}
}
