/*
 * Runs the character evolution screen. The player picks a base character from the deck box, and
 * its evolution materials are then picked automatically from the player's other copies. Any
 * material that can't be filled gets a virtual placeholder proxy, and the execute button stays off
 * until the base is at max level, passes the precheck, the coins cover the price, and no
 * placeholder was needed. Confirming calls the evolve API and then replaces this screen with the
 * animation screen. The lookup tables built in InitializeEvolutions (by character id and by user
 * id) are shared by the selection, overlay and favorite callbacks, and the overlays of each thumb
 * depend on whether a base is currently selected.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using SG2;

public class PartyEvolutionScreen : PartyMaterialBaseScreen
{
	/// <summary>
	/// Key prefix for placeholder materials in _materialCharacters: the key is the prefix plus the
	/// current count, so a placeholder added when two materials are already selected gets
	/// "VirtualKey2".
	/// </summary>
	protected const string _virtualKeyPrefix = "VirtualKey";

	/// <summary>
	/// Deck box thumbs keyed by userCharacterId; entries are added in OnDidAddBoxCharacter and
	/// removed in OnDidRemoveBoxCharacter.
	/// </summary>
	protected Dictionary<string, CharacterThumb> _deckCharacters;

	/// <summary>
	/// Every deck character grouped by master characterId; a group with more than one entry is
	/// sorted by level and experience in InitializeEvolutions.
	/// </summary>
	protected Dictionary<uint, List<UserCharacterProxy>> _characterIdProxies;
	/// <summary>
	/// Box thumbs grouped by master characterId; GetCharacterIdThumb searches these lists to find
	/// the thumb of a proxy.
	/// </summary>
	protected Dictionary<uint, List<CharacterThumb>> _characterIdThumbs;

	protected UserCharacterProxy _baseCharacter;
	/// <summary>
	/// Copy of the base taken just before the evolve request, so the animation screen receives the
	/// pre-evolution state; it is cleared after being handed over.
	/// </summary>
	protected UserCharacterProxy _previousBaseCharacterProxy;
	public Transform baseCharacterAnimContainer;
	protected CharacterThumb _baseCharacterAnim;
	protected CharacterThumbOverlay _baseCharacterAnimOverlay;
	protected Tweener _baseCharacterAnimTween;
	protected CharacterThumbOverlay _baseCharacterDupOverlay;

	/// <summary>
	/// Virtual proxy of the evolved character, built from the base in SelectBaseCharacter; it is
	/// sent as the evolve target and used for the party cost check.
	/// </summary>
	protected UserCharacterProxy _evolutionCharacter;
	protected MasterCharacterEvolutionData _evolution;
	/// <summary>
	/// Deck proxies that passed InitializePossibleEvolutions; only true is stored, so ContainsKey
	/// is the test used everywhere.
	/// </summary>
	private Dictionary<UserCharacterProxy, bool> _evolutionPossible;
	/// <summary>
	/// True when any material had to be filled with a placeholder; it starts true so execution is
	/// blocked before a base is chosen.
	/// </summary>
	protected bool _evolutionCharacterMissing = true;
	public Transform evolutionCharacterAnimContainer;
	public Transform evolutionCharacterAnimFrontBackContainer;
	public Transform evolutionCharacterAnimFrontContainer;
	public Transform evolutionCharacterAnimBackContainer;
	protected CharacterThumb _evolutionCharacterAnimFront;
	protected CharacterThumb _evolutionCharacterAnimBack;
	protected Sequence _evolutionCharacterAnimSeq;
	/// <summary>
	/// Number of full turns in the flip animation; each turn adds -360 degrees to the target Y
	/// angle.
	/// </summary>
	public int evolutionThumbSpinCount = 3;
	public GameObject animPrefab;

	protected override void OnDestroy()
	{
		// Tweens are killed before base teardown so their callbacks don't run against a destroyed
		// screen.
		HOTweenUtils.Kill(ref _baseCharacterAnimTween);
		HOTweenUtils.Kill(ref _evolutionCharacterAnimSeq);
		base.OnDestroy();
	}

	public override void Close()
	{
		// Same kill as OnDestroy, so a closed screen has no running base or flip animation.
		HOTweenUtils.Kill(ref _baseCharacterAnimTween);
		HOTweenUtils.Kill(ref _evolutionCharacterAnimSeq);
		base.Close();
	}

	protected override void Initialize()
	{
		base.Initialize();

		_baseCharacter = null;

		// The deck size is used only as the initial capacity of the user-id lookup.
		int characterCount = _userDeck.All.Count;
		_deckCharacters = new Dictionary<string, CharacterThumb>(characterCount);

		InitializeEvolutions();
		UpdateParameters();
		Guide1Enable();

		// Extra gate before confirmation: if any selected material is a favorite, a popup is shown
		// and false is returned to stop execution; the popup's OK re-enables the screen.
		OnWillConfirmExecute = () => {
			bool isExistsFavorite = false;
			foreach( UserCharacterProxy evolutionCharacter in _materialCharacters.Values) {
				if ( IsFavoriteCharacter(evolutionCharacter)) {
					isExistsFavorite = true;
					break;
				}
			}
			if ( isExistsFavorite ) {
				var popup = ScreenController.Instance.CreateSimpleMessagePopup("party_evolution_exists_favorite");
				popup.SetupMiddleButton(
					"ok" ,
					(isDown, button) => {
						if ( ! isDown && popup.enabled ) {
							popup.Close();
							enabled = true;
						}
					}
				);
				popup.Show();
				return false;
			}
			return true;
		};
	}

	protected override IList<UserCharacterProxy> CreateProxies()
	{
		var proxies = new List<UserCharacterProxy>();
		// Only characters from the deck's Evolution list appear in the box, while the lookups
		// below are built from the whole deck.
		proxies.AddRange( _userDeck.Evolution );

		return proxies;
	}

	protected void InitializeEvolutions()
	{
		var characters = _userDeck.All;
		var characterCount = characters.Count;

		// Character data
		_characterIdProxies = new Dictionary<uint, List<UserCharacterProxy>>(characterCount / 2);
		foreach ( var proxy in characters ) {
			var characterId = proxy.characterId;
			if ( ! _characterIdProxies.ContainsKey(characterId) ) {
				_characterIdProxies[characterId] = new List<UserCharacterProxy>();
			}
			_characterIdProxies[characterId].Add(proxy);
		}

		// Character data sorting
		List<UserCharacterProxy> proxies;

		// Ends as the largest group size and sizes the material collections, e.g. groups of 1, 3
		// and 2 copies give 3.
		int maxThumbCount = 1;
		var sorter = new CompareCharactersByLevelAndExperienceSorter(_userParty, -1, false);
		foreach ( var characterId in _characterIdProxies.Keys ) {
			proxies = _characterIdProxies[characterId];
			if ( proxies.Count > 1 ) {
				if ( maxThumbCount < proxies.Count ) {
					maxThumbCount = proxies.Count;
				}

				proxies.Sort(sorter);
			}
		}

		_materialCharacters = new Dictionary<string, UserCharacterProxy>(maxThumbCount);
		_materialCharacterIds = new List<string>(maxThumbCount);
		_materialBoxCharacters = new List<BoxCharacterThumbContainer>(maxThumbCount);
		_materialOverlays = new List<CharacterThumbOverlay>(maxThumbCount);

		// Character thumbs
		maxThumbCount = _characterIdProxies.Count;
		_characterIdThumbs = new Dictionary<uint, List<CharacterThumb>>(maxThumbCount);

		InitializePossibleEvolutions();
	}

	/// <summary>
	/// Precomputes which deck characters could evolve from ownership alone. A character qualifies
	/// when it is at max level, has a next form, and has a non-empty material list whose ids are
	/// all owned in enough copies. Party and favorite status are not checked here;
	/// SelectMaterialCharacters handles those.
	/// </summary>
	protected void InitializePossibleEvolutions()
	{
		var characters = _userDeck.All;

		_evolutionPossible = new Dictionary<UserCharacterProxy, bool>(8);
		int fulfilledCount, useCount;
		foreach ( var proxy in characters ) {
			// Level
			if ( !proxy.IsLevelMax || proxy.FirstEvolutionCharacterId == uint.MaxValue ) {
				continue;
			}

			var evolution = proxy.FirstEvolution;
			if ( evolution == null || evolution.materials == null || evolution.materials.Count <= 0 ) {
				continue;
			}

			// Evolved character existence
			fulfilledCount = 0;
			// Stops at the first material id with no owned copy, so fulfilledCount equals the list
			// length only when every id is owned.
			foreach ( var characterId in evolution.materials ) {
				if ( ! _characterIdProxies.ContainsKey(characterId) ) {
					break;
				}

				++fulfilledCount;
			}
			if ( fulfilledCount != evolution.materials.Count ) {
				continue;
			}

			// Evolved character usage
			fulfilledCount = 0;
			// For each material id, count how often it is needed and add one if the base itself
			// has that id, since the base can't be its own material. Example: materials [A, A],
			// base is A, and two copies of A are owned; useCount is 3, which exceeds 2, so the
			// character fails.
			foreach (var characterId in evolution.materials) {
				fulfilledCount = 0;
				foreach (var characterId2 in evolution.materials) {
					if (characterId == characterId2) {
						++fulfilledCount;
					}
				}

				useCount = fulfilledCount;
				if ( proxy.characterId == characterId ) {
					++useCount;
				}

				if ( useCount > _characterIdProxies[characterId].Count ) {
					fulfilledCount = 0;
					break;
				}
			}

			// fulfilledCount is at least 1 after a full pass, because each id matches itself; it
			// is 0 only after the failing break.
			if ( fulfilledCount == 0 ) {
				continue;
			}

			_evolutionPossible[proxy] = true;
		}
	}

	/// <summary>
	/// Called for each thumb placed in the box. It wires the thumb's callbacks, registers the thumb
	/// in both lookups, and applies the party, favorite and base-dependent overlays. Dictionary.Add
	/// throws if the same userCharacterId is added twice without being removed first.
	/// </summary>
	protected override void OnDidAddBoxCharacter(CharacterThumb thumb)
	{
		thumb.LockEnabled = lockEnabled;
		thumb.OnWillOpenCharacterDetailInfo = OnWillOpenCharacterDetailInfo;
		thumb.OnWillChangeIsFavorite = this.OnWillChangeIsFavorite;
		thumb.OnDidChangeIsFavorite = this.OnDidChangeIsFavorite;
		thumb.RefreshUserDeck();
		thumb.OnPressDelegate = OnBoxCharacterPressed;

		_deckCharacters.Add(thumb.Proxy.userCharacterId, thumb);

		uint characterId = thumb.Proxy.characterId;
		if ( ! _characterIdThumbs.ContainsKey(characterId) ) {
			_characterIdThumbs[characterId] = new List<CharacterThumb>();
		}
		_characterIdThumbs[characterId].Add(thumb);

		if ( IsPartyCharacterThumb(thumb) ) {
			var overlay = GetOrCreateOverlay(thumb);
			overlay.ShowParty(false);
		}

		if ( IsFavoriteCharacterThumb(thumb) ) {
			CharacterThumbOverlay overlay = GetOrCreateOverlay(thumb);
			overlay.ShowFavoriteIcon();
		}

		if ( _baseCharacter == null ) {
			WithoutBaseSetOverlayForCharacter(thumb);
		} else {
			WithBaseSetOverlayForCharacter(thumb);
		}

		thumb.RefreshLabel(_deckBox.Sorter.GetParameterType());
	}

	protected override void OnDidRemoveBoxCharacter(CharacterThumb thumb)
	{
		var overlay = GetOverlay(thumb);
		if ( overlay != null ) {
			overlay.DisableAll();
			overlay.HideFavoriteIcon();
			overlay.HideSkillLevelIcon();
		}

		_deckCharacters.Remove(thumb.Proxy.userCharacterId);
	}

	protected override void UpdateActions()
	{
		// Comparing against this true value is the same as requiring that no material is missing.
		bool boolean = true;

		_undoButton.enabled =
			(_baseCharacter != null)
		;

		// These are the same conditions that CanExecuteShowPopup and ConfirmExecute check, so the
		// button state and the popups agree.
		executeButton.enabled =
			(_baseCharacter != null
			&& _baseCharacter.IsLevelMax
			&& _evolutionPossible.ContainsKey(_baseCharacter)
			&& GetCurrentCoins() >= GetPrice()
			&& _evolutionCharacterMissing != boolean
			)
		;

		executeButton.ForceUpdate();
	}

	protected CharacterThumb SelectCharacter(UserCharacterProxy proxy, CharacterThumb thumb)
	{
		// Real owned characters are keyed by their user id; placeholders have no user id and get a
		// prefixed counter key instead.
		if ( ! string.IsNullOrEmpty(proxy.userCharacterId) ) {
			_materialCharacters.Add(proxy.userCharacterId, proxy);
			_materialCharacterIds.Add(proxy.userCharacterId);
		} else {
			string key = _virtualKeyPrefix + _materialCharacters.Count;
			_materialCharacters.Add(key, proxy);
			_materialCharacterIds.Add(key);
		}

		return PushBoxCharacter(proxy, null);
	}

	protected void OnBoxCharacterPressed(CharacterThumb thumb, bool isDown)
	{
		// Acts only on release and only while the screen is enabled; popups disable the screen
		// until they are closed.
		if ( ! enabled || isDown ) {
			return;
		}

		if ( _baseCharacter != null ) {
			// With a base selected, only pressing the base's own thumb does anything, and it
			// undoes the whole selection, including the materials.
			if ( _baseCharacter.userCharacterId == thumb.Proxy.userCharacterId ) {
				if ( OnWillDeSelectBaseCharacter != null && ! OnWillDeSelectBaseCharacter(thumb) ) {
					return;
				}

				SoundManager.Instance.PlaySE("2");
				Undo();
			}
		} else {
			if (_baseCharacter == null) {
				SoundManager.Instance.PlaySE("1");
				// Set base character when it is not final evolution.
				if ( thumb.Proxy.FirstEvolutionCharacterId != uint.MaxValue ) {
					SelectBaseCharacter(thumb);
					DisableGuide();
				}
				CanExecuteShowPopup(thumb);
			}
		}
	}

	/// <summary>
	/// Fills each material slot of _evolution in list order. It requires _baseCharacter and
	/// _evolution to be set first. Repeated ids pick different copies, because a copy already in
	/// the material list is skipped.
	/// </summary>
	protected void SelectMaterialCharacters()
	{
		this._evolutionCharacterMissing = false;
		List<UserCharacterProxy> proxies;
		int i;
		UserCharacterProxy proxy, usableProxy;
		bool isVirtualCharacter;
		foreach ( uint characterId in _evolution.materials) {
			// Instantiate materials
			usableProxy = null;
			if ( _characterIdProxies.ContainsKey(characterId) ) {
				proxies = _characterIdProxies[characterId];
				// Scans the sorted group from its last entry and takes the first copy that is not
				// the base, not already a material, not in a party and not a favorite.
				for ( i = proxies.Count - 1; i >= 0; --i ) {
					proxy = proxies[i];
					if ( proxy.userCharacterId == _baseCharacter.userCharacterId ) {
						continue;
					}
					if ( GetMaterialIndexByUserCharacterId(proxy.userCharacterId) >= 0 ) {
						continue;
					}
					if ( GetPartyCharacterIndex(proxy) >= 0 ) {
						continue;
					}
					if (IsFavoriteCharacter(proxy)) {
						continue;
					}

					usableProxy = proxy;
					break;
				}
			}

			CharacterThumb prevThumb = null;
			if (usableProxy != null) {
				prevThumb = GetCharacterIdThumb(usableProxy);
			}
			if ( usableProxy == null ) {
				this._evolutionCharacterMissing = true;
			}

			// Virtual character
			isVirtualCharacter = false;
			// A placeholder keeps the slot visible with a background overlay and hidden level,
			// while _evolutionCharacterMissing blocks execution.
			if ( usableProxy == null ) {
				isVirtualCharacter = true;
				usableProxy = CreateVirtualUserCharacterProxy(characterId);
			}

			// Selection
			var thumb = SelectCharacter(usableProxy, prevThumb);
			if ( isVirtualCharacter ) {
				thumb.LevelVisible = false;

				var overlay = InstantiateThumbOverlay(thumb.transform);
				overlay.ShowBackground();
			}
		}
	}

	protected void SelectBaseCharacter(CharacterThumb thumb)
	{
		// The base, the target proxy and _evolution must be set before SelectMaterialCharacters,
		// which reads them; overlays are refreshed afterwards so the chosen materials show frames.
		_baseCharacter = thumb.Proxy;
		uint characterId = thumb.Proxy.FirstEvolutionCharacterId;
		_evolutionCharacter = CreateVirtualUserCharacterProxy(characterId, thumb.Proxy);
		_evolution = thumb.Proxy.FirstEvolution;

		SelectMaterialCharacters();
		WithBaseSetOverlayForAllCharacters();

		SetBaseCharacter();

		UpdateParameters();
	}

	protected void CanExecuteShowPopup(CharacterThumb thumb)
	{
		// The first failing check decides the message, in the same order as the execute
		// conditions; if every check passes, no popup is shown.
		string message = null;
		if ( thumb.Proxy.FirstEvolutionCharacterId == uint.MaxValue ) {
			message = "party_evolution_final_evolution";
		} else if ( ! thumb.Proxy.IsLevelMax ) {
			message = "party_evolution_level_insufficient";
		} else if ( ! _evolutionPossible.ContainsKey(thumb.Proxy) ) {
			message = "party_evolution_material_characters_insufficient";
		} else if ( GetCurrentCoins() < GetPrice() ) {
			message = "party_evolution_coins_insufficient";
		} else if ( _evolutionCharacterMissing ) {
			message = "party_evolution_material_characters_insufficient";
		}

		if ( message != null ) {
			var popup = ScreenController.Instance.CreateSimpleMessagePopup(message);
			popup.SetupMiddleButton(
				"ok",
				(isDown, button) => {
					if ( ! isDown && popup.enabled ) {
						popup.Close();
						enabled = true;
					}
				}
			);
			popup.Show();
		}
	}

	protected override void ConfirmExecute()
	{
		// Re-checks the execute conditions, since the state may have changed after the button was
		// enabled.
		if ( !_baseCharacter.IsLevelMax
		  || !_evolutionPossible.ContainsKey(_baseCharacter)
		  || GetCurrentCoins() < GetPrice()
		  || _evolutionCharacterMissing
		) {
			return;
		}

		// Party cost check
		if (!CheckCalculatePartyCost()) {
			var popup = ScreenController.Instance.CreateSimpleMessagePopup("party_evolutioned_partycost_insufficient");
			popup.SetupMiddleButton(
				"yes_",
				(isDown, button) => {
					if ( ! isDown && popup.enabled ) {
						popup.Close();
						enabled = true;
					}
				}
			);
			popup.Show();
		} else {
			string message = "party_evolution_confirmation";
			foreach ( var proxy in _materialCharacters.Values ) {
				// Any selected material with rarity level 3 or higher switches the popup text to
				// the rare warning.
				if ( proxy.rarityLevel >= 3 ) {
					message = "party_evolution_confirmation_rare";
					break;
				}
			}

			var popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup(
				"party_evolution_confirmation",
				message,
				null,
				new object[] { _materialCharacters.Count, GetPrice() }
			);
			popup.SetupLeftButton(
				"no_",
				(isDown, button) => {
					if ( ! isDown && popup.enabled ) {
						popup.Close();
						enabled = true;
					}
				}
			);
			popup.SetupRightButton(
				"yes_",
				(isDown, button) => {
					if ( ! isDown && popup.enabled ) {
						// The popup is disabled rather than closed, so a second tap can't start
						// another request while Evolution runs.
						popup.enabled = false;
						Evolution();
					}
				}
			);
			popup.Show();
		}
	}

	/// <summary>
	/// Builds an unowned level 1 proxy with zero experience. When a source proxy is given, it keeps
	/// the source's skill level only if the target's master skill id is non-zero and equal to the
	/// source's; otherwise the skill level is 1.
	/// </summary>
	protected static UserCharacterProxy CreateVirtualUserCharacterProxy(uint characterId, UserCharacterProxy proxy = null)
	{
		var data = new UserCharacterData();
		data.characterId = characterId;
		data.level = 1;
		data.experiencePoints = 0;

		uint skillLevel = 1;
		if ( proxy != null ) {
			var masterData = SG2Instance.Master.Data.characters[characterId];
			uint characterSkillId = masterData.characterSkillId;
			if ( proxy.characterId != 0 && characterSkillId != 0 && characterSkillId == proxy.characterSkillId ) {
				skillLevel = proxy.skillLevel;
			}
		}
		data.skillLevel = skillLevel;

		return new UserCharacterProxy(null, data);
	}

	/// <summary>
	/// Linear search in the character id group for the thumb whose proxy has the same user id;
	/// returns null if there is no group or no match.
	/// </summary>
	protected CharacterThumb GetCharacterIdThumb(UserCharacterProxy proxy)
	{
		uint characterId = proxy.characterId;
		if ( ! _characterIdThumbs.ContainsKey(characterId) ) {
			return null;
		}

		string targetUserCharacterId = proxy.userCharacterId;
		foreach ( var item in _characterIdThumbs[characterId] ) {
			if ( item.Proxy.userCharacterId == targetUserCharacterId ) {
				return item;
			}
		}

		return null;
	}

	protected void WithBaseSetOverlayForAllCharacters()
	{
		foreach ( var item in _deckCharacters.Values ) {
			WithBaseSetOverlayForCharacter(item);
		}
	}

	/// <summary>
	/// Overlay state while a base is selected: the base gets a background with the base mark,
	/// selected materials get a frame, every other thumb gets a background, and party members
	/// additionally show the party mark.
	/// </summary>
	protected void WithBaseSetOverlayForCharacter(CharacterThumb thumb)
	{
		CharacterThumbOverlay overlay = GetOrCreateOverlay(thumb);
		if ( thumb.Proxy.userCharacterId != _baseCharacter.userCharacterId ) {
			int materialIndex = GetMaterialIndexByUserCharacterId(thumb.Proxy.userCharacterId);
			if ( materialIndex < 0 ) {
				overlay.HideForeground();
				overlay.ShowBackground();
			} else {
				overlay.HideForeground();
				overlay.ShowFrame();
			}
		} else {
			overlay = GetOrCreateOverlay(thumb);
			overlay.HideForeground();
			overlay.ShowBackground();
			overlay.ShowBase(true);
		}

		if ( IsPartyCharacterThumb(thumb) ) {
			overlay.ShowParty(true);
		}
	}

	/// <summary>
	/// Overlay state with no base selected: final evolutions get a background, characters that
	/// passed the precheck get the foreground, and others have both hidden if an overlay already
	/// exists.
	/// </summary>
	protected void WithoutBaseSetOverlayForCharacter(CharacterThumb thumb) 
	{
		CharacterThumbOverlay overlay;
		if (thumb.Proxy.FirstEvolutionCharacterId == uint.MaxValue) {
			// Final evolution
			overlay = GetOrCreateOverlay(thumb);
			overlay.HideForeground();
			overlay.ShowBackground();
		} else {
			if (this._evolutionPossible.ContainsKey(thumb.Proxy)) {
				// Base character possible
				overlay = GetOrCreateOverlay(thumb);
				overlay.HideBackground();
				overlay.ShowForeground();
			} else {
				// Others
				overlay = GetOverlay(thumb);
				if (overlay != null) {
					overlay.HideForeground();
					overlay.HideBackground();
				}
			}
		}
	}

	protected void WithoutBaseSetOverlayForCharacters()
	{
		foreach ( var item in _deckCharacters.Values )
		{
			WithoutBaseSetOverlayForCharacter(item);
		}
	}

	protected override uint GetPrice()
	{
		// Returns zero until a base is chosen; after that it is the coins required by the chosen
		// evolution.
		if ( _baseCharacter == null ) {
			return 0;
		}

		return _evolution.coinsRequired;
	}

	/// <summary>
	/// Plays four tweens together. The target moves along the path for 0.5 s with an expo ease, and
	/// turns to an absolute Y angle of -360 times spinCount (3 gives -1080) over the same time. Its
	/// scale grows to (2, 2, 1) in the first 0.25 s and shrinks back to one by 0.5 s. begin fires
	/// at time 0 and end on completion.
	/// </summary>
	protected static Sequence TweenMovePathCharacter(Transform target, Vector3[] path, int spinCount, TweenDelegate.TweenCallback begin, TweenDelegate.TweenCallback end)
	{
		Sequence seq = new Sequence(new SequenceParms().OnComplete(end));
		seq.InsertCallback(0, begin);
		seq.Insert(0, HOTween.To(
			target,
			0.5f,
			new TweenParms()
				.Prop(
					"localPosition",
					new PlugVector3Path(path, EaseType.Linear, false, PathType.Linear)
						.LockPosition(Axis.Z)
				)
				.Ease(EaseType.EaseOutExpo)
		));
		seq.Insert(0, HOTween.To(
			target,
			0.5f,
			new TweenParms()
				.Prop(
					"localEulerAngles",
					new PlugVector3Y(-360 * spinCount),
					false
				)
				.Ease(EaseType.Linear)
		));
		seq.Insert(0, HOTween.To(
			target,
			0.25f,
			new TweenParms()
				.Prop(
					"localScale",
					new Vector3(2, 2, 1),
					false
				)
				.Ease(EaseType.Linear)
		));
		seq.Insert(0.25f, HOTween.To(
			target,
			0.25f,
			new TweenParms()
				.Prop(
					"localScale",
					Vector3.one,
					false
				)
				.Ease(EaseType.Linear)
		));
		return seq;
	}

	protected override void UpdateParameters()
	{
		base.UpdateParameters();
		UpdatePriceParameters();
	}

	protected void SetBaseCharacter()
	{
		// The base thumb is created once with its press handler and reloaded on later selections.
		if ( _baseCharacterAnim == null ) {
			_baseCharacterAnim = InstantiateThumb(
				baseCharacterAnimContainer, _baseCharacter, null,
				CharacterThumb.ParameterType.Level
			);
			_baseCharacterAnimOverlay = InstantiateThumbOverlay(_baseCharacterAnim.transform);
			_baseCharacterAnim.OnPressDelegate = (thumb, isDown) => {
				if ( ! isDown ) {
					SoundManager.Instance.PlaySE("2");
					if ( OnWillDeSelectBaseCharacter != null && ! OnWillDeSelectBaseCharacter(thumb) ) {
						return;
					}
					Undo();
				}
			};
		} else {
			_baseCharacterAnim.LoadCharacter(
				_baseCharacter, 
				data: null, 
				isDetail: true,
				defaultParameter: CharacterThumb.ParameterType.Level,
				noUnload: false
			);
		}

		if ( IsFavoriteCharacterThumb( _baseCharacterAnim ) ) {
			_baseCharacterAnimOverlay.ShowFavoriteIcon();
		} else {
			_baseCharacterAnimOverlay.HideFavoriteIcon();
		}

		HOTweenUtils.Kill(ref _baseCharacterAnimTween);
		// Moves the base thumb from its deck box thumb into the base container; the base must
		// still be in _deckCharacters, or the indexer throws.
		_baseCharacterAnimTween = TweenMoveCharacter(
			_baseCharacterAnim.transform,
			_deckCharacters[_baseCharacter.userCharacterId].transform,
			baseCharacterAnimContainer, 0.4f,
			OnDidTweenBaseCharacter
		);
	}

	protected void OnDidTweenBaseCharacter()
	{
		HOTweenUtils.Kill(ref _baseCharacterAnimTween);
		// UnsetBaseCharacter calls this directly with the base already cleared, so the flip
		// animation is started only while a base exists.
		if ( _baseCharacter != null ) {
			SetEvolutionCharacter();
		}
		UpdateParameters();
	}

	protected void SetEvolutionCharacter()
	{
		// The front face shows the base and the back face shows the evolved proxy; both thumbs are
		// created once and reloaded on later selections.
		if ( _evolutionCharacterAnimFront == null ) {
			_evolutionCharacterAnimFront = InstantiateThumb(
				evolutionCharacterAnimFrontContainer, _baseCharacter, null,
				CharacterThumb.ParameterType.Level
			);
		} else {
			_evolutionCharacterAnimFront.LoadCharacter(
				_baseCharacter, 
				data: null, 
				isDetail: true,
				defaultParameter: CharacterThumb.ParameterType.Level,
				noUnload: false
			);
		}
		if ( _evolutionCharacterAnimBack == null ) {
			_evolutionCharacterAnimBack = InstantiateEmptyThumb(evolutionCharacterAnimBackContainer);
		}
		// The evolved preview takes the base's luck value.
		_evolutionCharacter.luck = _baseCharacter.luck;
		_evolutionCharacterAnimBack.LoadCharacter(
			_evolutionCharacter, 
			data: null, 
			isDetail: true,
			defaultParameter: CharacterThumb.ParameterType.Level,
			noUnload: false
		);

		Vector3 pos = TweenMoveReset(evolutionCharacterAnimFrontBackContainer, baseCharacterAnimContainer, evolutionCharacterAnimContainer);

		Transform mask = _evolutionCharacterAnimFront.CharacterSprite.transform;
		// The flip starts half the container offset to the side and half the sprite's scale up,
		// then moves to the local origin.
		Vector3 posLocal = new Vector3(pos.x/2, mask.localScale.y/2, 0);
		Vector3[] positions = new Vector3[] {
			posLocal, Vector3.zero
		};
		HOTweenUtils.Kill(ref _evolutionCharacterAnimSeq);
		_evolutionCharacterAnimSeq = TweenMovePathCharacter(
			evolutionCharacterAnimFrontBackContainer,
			positions,
			evolutionThumbSpinCount,
			OnWillTweenEvolutionCharacter,
			OnDidTweenEvolutionCharacter
		);
		// The container is reset and hidden until the sequence's begin callback shows it at time
		// 0.
		evolutionCharacterAnimFrontBackContainer.localEulerAngles = Vector3.zero;
		NGUIUtils.SetActiveDownwards(evolutionCharacterAnimFrontBackContainer, false);
		_evolutionCharacterAnimSeq.Play();
	}

	protected void OnWillTweenEvolutionCharacter()
	{
		evolutionCharacterAnimFrontBackContainer.localEulerAngles = Vector3.zero;
		NGUIUtils.SetActiveDownwards(evolutionCharacterAnimFrontBackContainer, true);
	}

	protected void OnDidTweenEvolutionCharacter()
	{
		HOTweenUtils.Kill(ref _evolutionCharacterAnimSeq);

		UpdateParameters();
	}

	/// <summary>
	/// Clears the base, hides both animation containers, and resets every deck overlay to the
	/// no-base state. The two tween-finished handlers are then called directly to kill any running
	/// tweens and refresh the parameters.
	/// </summary>
	protected void UnsetBaseCharacter()
	{
		if ( _baseCharacter == null ) {
			return;
		}

		if ( _deckCharacters.ContainsKey(_baseCharacter.userCharacterId) ) {
			CharacterThumbOverlay overlay = GetOverlay(_deckCharacters[_baseCharacter.userCharacterId]);
			if ( overlay != null ) {
				overlay.HideBase();
			}
		}
		_baseCharacter = null;

		if ( _baseCharacterAnim != null && _baseCharacterAnim.gameObject.activeSelf ) {
			NGUIUtils.SetActiveDownwards(_baseCharacterAnim.gameObject, false);
		}
		if ( evolutionCharacterAnimFrontBackContainer.gameObject.activeSelf ) {
			NGUIUtils.SetActiveDownwards(evolutionCharacterAnimFrontBackContainer, false);
		}

		WithoutBaseSetOverlayForCharacters();

		OnDidTweenBaseCharacter();
		OnDidTweenEvolutionCharacter();
	}

	protected override void Undo()
	{
		// Nothing to undo when there is neither a base nor any material.
		if ( _baseCharacter == null && _materialCharacterIds.Count <= 0 ) {
			return;
		}

		SoundManager.Instance.PlaySE("2");

		int i;
		if ( _materialCharacters.Count > 0 ) {
			// Materials are popped from the last index down, so the remaining indices stay valid;
			// placeholder keys are not in the deck lookup, so only real copies are deselected.
			for ( i = _materialCharacters.Count - 1; i >= 0; --i ) {
				if ( _deckCharacters.ContainsKey(_materialCharacterIds[i]) ) {
					CharacterThumbOverlay overlay = GetOverlay(_deckCharacters[_materialCharacterIds[i]]);
					DeselectCharacter(overlay);
				}
				PopBoxCharacterFromIndex(i);
			}
		}
		if ( _baseCharacter != null ) {
			UnsetBaseCharacter();
		}

		Guide1Enable();
		UpdateParameters();
	}

	protected void Evolution()
	{
		// Sends the base's user id, the target character id and the material user ids.
		var request = new UserCharactersEvolveRequest();
		request.sourceUserCharacterId = _baseCharacter.userCharacterId;
		if ( _evolutionCharacter != null ) {
			request.targetCharacterId = _evolutionCharacter.characterId;
		} else {
			request.targetCharacterId = 0;
		}
		request.materialUserCharacterIds = GetCharacterIds();

		_previousBaseCharacterProxy = new UserCharacterProxy(_baseCharacter);

		var api = new UserCharactersEvolveAPI(request);
		ScreenController.Instance.ExecuteClientAPI(
			api,
			"characters_evolution",
			error => {
				// On an error the screen is only re-enabled; the analytics event and the screen
				// change happen only on success.
				if ( error != null ) {
					enabled = true;
					return true;
				}

				CharacterEvolveAnalytics(request);

				// Animation screen
				OnDidEvolveSuccessfully();

				return true;
			},
			(error, context) => {
				ScreenController.APIErrorDialogType type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
				// Maps error codes to dialogs: request and validation errors get OK only, network
				// and response errors get retry, and unspecified or unlisted codes get cancel or
				// retry.
				switch ( error.Code ) {
				case "unspecified":
					type = ScreenController.APIErrorDialogType.CANCEL_RETRY;
					break;
				case "status_invalid":
				case "target_invalid":
				case "material_invalid":
				case "level_insufficient":
				case "coins_insufficient":
				case "party_cost_limit":
				case "character_protected":
				case "not_found":
				case "syntax_invalid":
					type = ScreenController.APIErrorDialogType.OK;
					break;
				case "internet_unreachable":
				case "connection":
				case "response_read":
				case "response_parse":
					type = ScreenController.APIErrorDialogType.RETRY;
					break;
				}
				return type;
			}
		);
	}

	protected void OnDidEvolveSuccessfully()
	{
		// Saves the sort index and, if enabled, the deck scroll position before this screen is
		// replaced.
		UserDeckSettings.sorterIndex = _sorterIndex;
		var settings = UserDeckSettingsManager.Instance;
		if ( settings != null && UserDeckSettings.isSaveDeckPosition ) {
			settings.DeckPosition = _deckBox.GetVerticalScrollValue();
		}

		SavePreferences();

		ScreenController.Instance.PushAndReplaceScreen(
			animPrefab,
			(screen) => {
				// The materials are passed in selection order, including any placeholders,
				// together with the saved pre-evolution base.
				var materialCharacters = new List<UserCharacterProxy>(_materialCharacterIds.Count);
				foreach ( string materialCharacterId in _materialCharacterIds) {
					materialCharacters.Add(_materialCharacters[materialCharacterId]);
				}
				var evolveScreen = (PartyFortifyAnimationScreen)screen;
				evolveScreen.LoadCharacters(_previousBaseCharacterProxy, materialCharacters, Prefab, true);
				_previousBaseCharacterProxy = null;
			}
		);
	}

	/**
	 * <summary>合成可能かのパーティコスト判定</summary>
	 */
	protected bool CheckCalculatePartyCost(){
		// A base that is not in any party can't affect party cost.
		UserCharacterProxy userProxy = _userParty.GetByUserCharacterIdFromAll(_baseCharacter.userCharacterId);
		if (userProxy == null) {
			return true;
		}

		uint partyCost;
		// Sums each party's cost with the evolved form's cost in place of the base's. Example:
		// members costing 10, 12 and 8 with the base at 12 and the evolved form at 15 give 33;
		// against a max of 32, this returns false.
		foreach(List<UserCharacterProxy> party in _userParty.Parties) {
			partyCost = 0;
			foreach(UserCharacterProxy proxy in party) {
				if (proxy != null) {
					if (userProxy.userCharacterId == proxy.userCharacterId) {
						partyCost += _evolutionCharacter.partyCost;
					} else {
						partyCost += proxy.partyCost;
					}
				}
			}
			
			if (partyCost > this._userProxy.maxPartyCost ) {
				return false;
			}			
		}
		return true;
	}
	/// <summary>
	/// お気に入り変更可否
	/// </summary>
	/// <returns><c>true</c>, 変更可能な場合, <c>false</c> otherwise.</returns>
	/// <param name="character">お気に入り対象キャラクター.</param>
	/// <param name="state">お気に入り状態フラグ.</param>
	protected override bool OnWillChangeIsFavorite( UserCharacterProxy character, bool state) {
		// Blocks only turning the favorite on for a character that is currently a selected
		// material; turning it off is always allowed.
		foreach ( var materialCharacter in _materialCharacters.Values) {
			if ( materialCharacter != null 
			  && materialCharacter.userCharacterId == character.userCharacterId 
			  && materialCharacter.isFavorite != state 
			  && state == true ) {
				ShowProhibitionTheChangePopup( null );
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// 変更禁止ポップアップを表示
	/// </summary>
	/// <param name="callback">ポップアップを閉じた際のコールバックメソッド</param>
	protected void ShowProhibitionTheChangePopup( System.Action callback = null) {
		// The optional callback runs before the popup closes.
		var popup = ScreenController.Instance.CreateSimpleMessagePopup("party_evolution_prohibition_the_change");
		popup.SetupMiddleButton(
					"ok" ,
					(isDown, button) => {
						if ( ! isDown && popup.enabled ) {
							if ( callback != null ) {
								callback.Invoke();
							}
							popup.Close();
						}
					}
				);
		popup.Show();
	}

	/// <summary>
	/// Keeps favorite icons in sync on the base animation thumb, the material box slots and the
	/// deck thumb. It then reapplies the deck thumb's base-dependent overlay, and the base thumb
	/// gets its background again.
	/// </summary>
	protected override void OnDidChangeIsFavorite(CharacterThumb thumb, bool state) {
		if ( _baseCharacterAnim != null && _baseCharacterAnim.Proxy != null 
		  && _baseCharacterAnim.Proxy.userCharacterId == thumb.Proxy.userCharacterId ) {
			if ( state == true ) {
				if ( _baseCharacterAnimOverlay != null ) {
					_baseCharacterAnimOverlay.ShowFavoriteIcon();
				}
			} else {
				if ( _baseCharacterAnimOverlay != null ) {
					_baseCharacterAnimOverlay.HideFavoriteIcon();
				}
			}
		}

		for ( int i = 0; i < _materialCharacterIds.Count; ++i ) {
			if ( _materialCharacterIds[i] == thumb.Proxy.userCharacterId ) {
				if ( state == true ) {
					CharacterThumbOverlay materialBoxOverlay = GetMaterialBoxOverlay(i);
					materialBoxOverlay.ShowFavoriteIcon();
				} else {
					CharacterThumbOverlay materialOverlay = GetMaterialBoxOverlay(i);
					materialOverlay.HideFavoriteIcon();
				}
			}
		}
		if ( _deckCharacters.ContainsKey(thumb.Proxy.userCharacterId) ) {
			string userCharacterId = thumb.Proxy.userCharacterId;
			if ( state == true ) {
				CharacterThumbOverlay overlay = GetOrCreateOverlay(_deckCharacters[userCharacterId]);
				overlay.ShowFavoriteIcon();
			} else {
				CharacterThumbOverlay overlay = GetOrCreateOverlay(_deckCharacters[userCharacterId]);
				overlay.HideFavoriteIcon();
			}

			if ( _baseCharacter == null ) {
				WithoutBaseSetOverlayForCharacter(_deckCharacters[userCharacterId]);
			} else {
				WithBaseSetOverlayForCharacter(_deckCharacters[userCharacterId]);
			}
			if ( _baseCharacter != null && _deckCharacters[userCharacterId] != null 
			  && _deckCharacters[userCharacterId].Proxy != null && !string.IsNullOrEmpty(_deckCharacters[userCharacterId].Proxy.userCharacterId)
			  && _baseCharacter.userCharacterId == _deckCharacters[userCharacterId].Proxy.userCharacterId ) {
				CharacterThumbOverlay overlay = GetOrCreateOverlay(_deckCharacters[userCharacterId]);
				overlay.ShowBackground();
			}
		}
	}

	protected void CharacterEvolveAnalytics(UserCharactersEvolveRequest request) {
		// Sends one party.evolve event with the user segmentation fields and the base's character
		// id.
		Dictionary<string, string> eventObj = new Dictionary<string, string>(4);
		SG2Instance.AddUserSegmentation(eventObj);
		eventObj["char_id"] = this._baseCharacter.characterId.ToString();
		CountlyManager.Emit("party.evolve", 1, eventObj);
	}
}
