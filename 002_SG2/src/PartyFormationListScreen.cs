/*
 * Shows the deck's characters so one can be picked for a party slot. InitializeBox builds the
 * sorters, instantiates the deck box, hooks its load events and feeds it a list whose first entry
 * is null, followed by the deck formation. Pressing a character stores the choice in static fields
 * of PartyFormationScreen and pops this screen, while the null entry becomes a "chara out" button
 * wired to OnUndoPressed. The static CurrentParty must be set before thumbs load, since
 * OnDidAddBoxCharacter reads it to mark party members.
 */
using System.Collections.Generic;
using SG2;
using UnityEngine;

public class PartyFormationListScreen : PartyBaseScreen {
	protected Dictionary<string, CharacterThumb> _deckCharacters;

	protected CharacterThumb _undoThumb;

	protected IList<UserCharacterProxy> _proxies;

	public static Party CurrentParty;

	public override void Close() {
		base.Close();
		TerminateClose();
	}

	/// <summary>
	/// LoadScrollPosition dereferences _deckBox, so the box must already exist when this step runs.
	/// </summary>
	protected override void Initialize() {
		this.I18nSortKey = "menu.party.action.sort_method_deck.";
		base.Initialize();
		LoadScrollPosition();
	}

	/// <summary>
	/// The leading null becomes the first box entry, which OnDidAddBoxCharacter turns into the
	/// remove-member slot.
	/// </summary>
	protected override IList<UserCharacterProxy> CreateProxies() {
		var proxies = new List<UserCharacterProxy>();
		proxies.Add(null);
		proxies.AddRange(_userDeck.Formation);
		return proxies;
	}

	/// <summary>
	/// Reads from _deckBox, so the box must be created before this runs.
	/// </summary>
	protected override void InitializeActions() {
		this._sortButton = this._deckBox.sortButton;
		base.InitializeActions();
	}

	protected override void InitializeBox() {
		// Eight sorters in a fixed order; _sorterIndex selects one of them through
		// SetSortingMethod.
		this._sorters = new CharacterSorter[] {
			new CompareCharactersByLevelAndExperienceSorter(this._userParty, this._priorityPartyIndex, false),
			new CompareCharactersByHitPointsSorter(this._userParty, this._priorityPartyIndex, false),
			new CompareCharactersByAttackPointsSorter(this._userParty, this._priorityPartyIndex, false),
			new CompareCharactersByRecoveryPointsSorter(this._userParty, this._priorityPartyIndex, false),
			new CompareCharactersByLuckSorter(this._userParty, this._priorityPartyIndex, false),
			new CompareCharactersByRaritySorter(this._userParty, this._priorityPartyIndex, false),
			new CompareCharactersByWeaponTypeSorter(this._userParty, this._priorityPartyIndex, false),
			new CompareCharactersByCharacterCreatedAtSorter(this._userParty, this._priorityPartyIndex, false)
		};
		GameObject boxPrefab = NGUIUtils.Instantiate(this.deckBoxPrefab, this.deckBoxContainer, null);
		this._deckBox = boxPrefab.GetComponent<DeckBox>();
		// Handlers are attached before Setup receives the proxies.
		this._deckBox.OnDidPreloadCharacter += OnDidAddEmptyBoxCharacter;
		this._deckBox.OnDidLoadCharacter += OnDidAddBoxCharacter;
		this._deckBox.OnDidUnloadCharacter += OnDidRemoveBoxCharacter;
		this.SetSortingMethod(this._sorterIndex);
		this._proxies = this.CreateProxies();
		this._deckBox.Setup(this._proxies);
		this.CalcDeckSizeHeight();
		this._deckBox.ResetScrollPosition();
	}

	/// <summary>
	/// A null proxy turns the thumb into the remove slot; any other thumb gets its callbacks, a
	/// favorite icon when marked, and a party marker when its Id is found in CurrentParty.
	/// </summary>
	protected override void OnDidAddBoxCharacter(CharacterThumb thumb) {
		if (thumb.Proxy == null) {
			this.CharaOutThumb(thumb);
		} else {
			thumb.LockEnabled = base.lockEnabled;
			thumb.OnWillOpenCharacterDetailInfo = OnWillOpenCharacterDetailInfo;
			thumb.OnDidChangeIsFavorite = OnDidChangeIsFavorite;
			thumb.RefreshUserDeck();
			thumb.OnPressDelegate = OnBoxCharacterPressed;
			CharacterThumbOverlay overlay = GetOrCreateOverlay(thumb);
			if (IsFavoriteCharacterThumb(thumb))
				overlay.ShowFavoriteIcon();
			int index = PartyFormationListScreen.CurrentParty.GetPartyCharacterIndexById(thumb.Id);
			if (index >= 0)
				overlay.ShowParty(false);
			thumb.RefreshLabel(_deckBox.Sorter.GetParameterType());
		}
	}

	protected override void OnDidRemoveBoxCharacter(CharacterThumb thumb) {
	}

	protected override void OnDidChangeIsFavorite(CharacterThumb thumb, bool state) {
		CharacterThumbOverlay overlay = GetOrCreateOverlay(thumb);
		if (state)
			overlay.ShowFavoriteIcon();
		else
			overlay.HideFavoriteIcon();
	}

	public override void PopContext() {
		NGUIUtils.SetActiveDownwards(base.gameObject, true);
		base.StartCoroutine(AnimateIn());
	}

	/// <summary>
	/// Sets a flag for PartyFormationScreen to read, then returns to it.
	/// </summary>
	protected override void Undo() {
		PartyFormationScreen.UndoRequestFlag = true;
		ScreenController.Instance.PopScreen(null);
	}

	/// <summary>
	/// Acts only on release (isDown false) and only while this screen is enabled.
	/// </summary>
	protected void OnBoxCharacterPressed(CharacterThumb thumb, bool isDown) {
		if (!isDown && base.enabled) {
			PartyFormationScreen.SelectFromBoxFlag = true;
			PartyFormationScreen.SelectedBoxCharacterThumb = thumb;
			PartyFormationScreen.SelectedBoxCharacterProxy = thumb.Proxy;
			ScreenController.Instance.PopScreen(null);
		}
	}

	protected override void UpdateActions() {
	}

	/// <summary>
	/// Keeps the thumb in _undoThumb and replaces its sprite; Sprite is cleared before being
	/// reassigned to emptyThumb.
	/// </summary>
	private void CharaOutThumb(CharacterThumb thumb) {
		this._undoThumb = thumb;
		thumb.button.Sprite = null;
		thumb.emptyThumb.spriteName = "btn_charaOut_default";
		thumb.button.Sprite = thumb.emptyThumb;
		thumb.button.OnPressDelegate = OnUndoPressed;
		thumb.button.ForceUpdate();
		UpdateActions();
	}

	/// <summary>
	/// The position is stored only when a manager exists and deck-position saving is switched on.
	/// </summary>
	private void SaveScrollPosition() {
		UserDeckSettingsManager manager = UserDeckSettingsManager.Instance;
		if (manager != null && UserDeckSettings.isSaveDeckPosition)
			manager.CollectionDeckPosition = _deckBox.GetVerticalScrollValue();
	}

	private void LoadScrollPosition() {
		UserDeckSettingsManager manager = UserDeckSettingsManager.Instance;
		if (manager != null && UserDeckSettings.isSaveDeckPosition)
			this._deckBox.SetVerticalScrollValue(manager.CollectionDeckPosition);
	}

}
