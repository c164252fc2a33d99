/*
 * Runs a fortify screen where the player picks one base character from the deck and then up to a
 * configured number of material characters to merge into it. Taps on deck thumbnails go through
 * OnBoxCharacterPressed: the first tap sets the base, and later taps add or remove materials. Each
 * change rebuilds a preview in _targetBaseCharacter and refreshes the level, experience and price
 * labels through UpdateParameters. Overlay dimming on each deck thumb follows one of two rule
 * sets, chosen by whether a base is set. Confirming runs the favorite and coin checks and a
 * confirmation popup, then Fortify sends the request and hands a pre-fortify copy of the base to
 * the animation screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using SG2;

public class PartyFortifyScreen : PartyMaterialBaseScreen
{
	/// <summary>
	/// Returning false from a handler cancels the All Clear press.
	/// </summary>
	public delegate bool OnWillAllClearHandler();

	/// <summary>
	/// Cap from master data, used both as the initial capacity of the selection collections and as
	/// the limit on how many materials may be chosen.
	/// </summary>
	protected int _maxFortifyCharacters;

	/// <summary>
	/// Deck thumbnails keyed by userCharacterId, kept in step with the deck box through
	/// OnDidAddBoxCharacter and OnDidRemoveBoxCharacter, so overlays can be refreshed by id.
	/// </summary>
	protected Dictionary<string, CharacterThumb> _deckCharacters;

	/// <summary>
	/// Null means no base is selected, which decides the tap branch in OnBoxCharacterPressed and
	/// which overlay rules apply.
	/// </summary>
	protected SG2.UserCharacterProxy _baseCharacter;

	/// <summary>
	/// Snapshot of the base taken in Fortify before the request, so the animation screen receives
	/// the state before fortifying; cleared once handed over.
	/// </summary>
	protected SG2.UserCharacterProxy _previousBaseCharacterProxy;

	public Transform baseCharacterAnimContainer;

	/// <summary>
	/// Separate thumbnail shown in baseCharacterAnimContainer, created once in SetBaseCharacter and
	/// reloaded for later bases.
	/// </summary>
	protected CharacterThumb _baseCharacterAnim;
	protected CharacterThumbOverlay _baseCharacterAnimOverlay;

	/// <summary>
	/// Tween that moves the base thumbnail into its container; killed on Close, OnDestroy and when
	/// it completes.
	/// </summary>
	protected Tweener _baseCharacterAnimTween;

	/// <summary>
	/// Preview accumulator: Proxy is the base, and each material's experience is added to it to
	/// predict the resulting level and experience.
	/// </summary>
	protected PartyFortifyCharacter _targetBaseCharacter;

	public PartyFortifyScreen.OnWillAllClearHandler OnWillAllClear;

	public SimpleButton allClearButton;
	public LocalizedUILabelHelper localizedCurLevel;
	public LocalizedUILabelHelper localizedLevel;
	public LocalizedUILabelHelper localizedExp;
	/// <summary>
	/// Tween animating xpBar2's fill toward the preview value.
	/// </summary>
	protected Tweener _tween;
	/// <summary>
	/// xpBar holds the base's current experience fraction, set in SetBaseCharacter, while xpBar2
	/// starts there and animates to the preview.
	/// </summary>
	public UISprite xpBar;
	public UISprite xpBar2;

	public GameObject animPrefab;

	public UISprite maxSprite;

	public override void Close ()
	{
		// Killing the move tween first stops it from running on, and from firing
		// OnDidTweenBaseCharacter, after the screen closes.
		HOTweenUtils.Kill (ref _baseCharacterAnimTween);

		base.Close ();
	}

	protected override void OnDestroy ()
	{
		HOTweenUtils.Kill (ref _baseCharacterAnimTween);

		base.OnDestroy ();
	}

	/// <summary>
	/// The base class is initialized first, so _userDeck is available for sizing _deckCharacters.
	/// </summary>
	protected override void Initialize ()
	{
		base.Initialize ();

		_baseCharacter = null;

		_targetBaseCharacter = new PartyFortifyCharacter ();

		int deckCount = _userDeck.All.Count;

		_deckCharacters = new Dictionary<string, CharacterThumb> (deckCount);

		_maxFortifyCharacters = (int)SG2Instance.Master.Data.commonDefinitions.maxFortifyCharacters;

		_materialCharacters = new Dictionary<string, SG2.UserCharacterProxy> (_maxFortifyCharacters);

		_materialCharacterIds = new List<string> (_maxFortifyCharacters);

		_materialBoxCharacters = new List<BoxCharacterThumbContainer> (_maxFortifyCharacters);

		_materialOverlays = new List<CharacterThumbOverlay> (_maxFortifyCharacters);

		// With no base yet, this takes the EmptyLevelParameters path.
		UpdateParameters ();

		Guide1Enable ();

		MenuController.RaiseTutorialEvent (MenuTutorialEvent.OnPartyFortifyScreenDidInitialize, this);

		// Gate run before confirmation. Any favorite among the materials blocks execution, and
		// otherwise too few coins for GetPrice blocks it. Both popups re-enable the screen on OK,
		// and the gate returns true only when neither case applies.
		OnWillConfirmExecute = () => 
		{
			bool result = false;

			foreach (SG2.UserCharacterProxy proxy in _materialCharacters.Values)
			{
				if (IsFavoriteCharacter (proxy))
				{
					result = true;
					break;
				}
			}

			if (result)
			{
				SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup ("party_fortify_exists_favorite");
				popup.SetupMiddleButton ("ok", (bool isDown, SimpleButton button) => {
					if (!isDown && popup.enabled)
					{
						popup.Close ();
						this.enabled = true;
					}
				});
				popup.Show ();
				return false;
			}
			else if (_userProxy.coins < GetPrice ())
			{
				// GetPrice is the base's fortify cost times the material count, so the check grows
				// with each added material.
				SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup ("party_fortify_coins_insufficient");
				popup.SetupMiddleButton ("ok", (bool isDown, SimpleButton button) => {
					if (!isDown && popup.enabled)
					{
						popup.Close ();
						this.enabled = true;
					}
				});
				popup.Show ();
				return false;
			}

			return true;
		};
	}

	protected override void InitializeActions ()
	{
		base.InitializeActions ();

		if (allClearButton != null)
		{
			// The button starts disabled and UpdateActions enables it once a base exists;
			// ForceUpdate applies the disabled state straight away.
			allClearButton.OnPressDelegate = OnAllClearPressed;

			allClearButton.enabled = false;
			allClearButton.ForceUpdate ();
		}
	}

	/// <summary>
	/// Wires a newly shown deck thumbnail and rebuilds its overlay from the current selection state
	/// (party, favorite, material frame), then applies the base-dependent dimming rules.
	/// </summary>
	protected override void OnDidAddBoxCharacter (CharacterThumb thumb)
	{
		thumb.LockEnabled = lockEnabled;
		thumb.OnWillOpenCharacterDetailInfo = OnWillOpenCharacterDetailInfo;
		thumb.OnWillChangeIsFavorite = OnWillChangeIsFavorite;
		thumb.OnDidChangeIsFavorite = OnDidChangeIsFavorite;

		thumb.RefreshUserDeck ();
		thumb.OnPressDelegate = OnBoxCharacterPressed;
		thumb.OnDetail = !MenuController.Instance.tutorial.IsEnabled;

		// Dictionary.Add throws if the same userCharacterId is added again without first passing
		// through OnDidRemoveBoxCharacter.
		_deckCharacters.Add (thumb.Proxy.userCharacterId, thumb);

		CharacterThumbOverlay overlay = GetOrCreateOverlay (thumb);

		if (IsPartyCharacterThumb (thumb))
		{
			overlay.ShowParty (false);
		}

		if (IsFavoriteCharacterThumb (thumb))
		{
			overlay.ShowFavoriteIcon ();
		}

		if (_materialCharacters.ContainsKey (thumb.Id))
		{
			overlay.ShowFrame ();
		}

		if (_baseCharacter == null)
		{
			WithoutBaseSetOverlayForCharacter (thumb);
		}
		else
		{
			WithBaseSetOverlayForCharacter (thumb);
		}

		thumb.RefreshLabel (_deckBox.Sorter.GetParameterType ());
	}

	protected override void OnDidRemoveBoxCharacter (CharacterThumb thumb)
	{
		// Resets the overlay so a recycled thumbnail does not carry old markers, then unregisters
		// the id.
		CharacterThumbOverlay overlay = GetOverlay (thumb);

		if (overlay != null)
		{
			overlay.DisableAll ();
			overlay.HideFavoriteIcon ();
			overlay.HideSkillLevelIcon ();
		}

		_deckCharacters.Remove (thumb.Proxy.userCharacterId);
	}

	protected override void UpdateActions ()
	{
		// Undo and All Clear need a base, and execute needs at least one material.
		_undoButton.enabled = !(_baseCharacter == null);
		allClearButton.enabled = !(_baseCharacter == null);
		executeButton.enabled = !(_materialCharacters.Count <= 0);
	}

	/// <summary>
	/// Adds a material. The dictionary gives lookup by id, and _materialCharacterIds keeps
	/// selection order for Undo and for the animation screen.
	/// </summary>
	protected void SelectCharacter (CharacterThumb thumb)
	{
		// Add throws on a duplicate id; OnBoxCharacterPressed checks ContainsKey before calling
		// this.
		_materialCharacters.Add (thumb.Proxy.userCharacterId, thumb.Proxy);
		_materialCharacterIds.Add (thumb.Proxy.userCharacterId);

		if (thumb.Proxy != null)
		{
			// The preview gains this material's experience at once, without rebuilding from
			// scratch.
			_targetBaseCharacter.AddExperiencePoints (thumb.Proxy);
		}

		UpdateParameters ();

		CharacterThumbOverlay overlay = GetOrCreateOverlay (thumb);
		overlay.ShowFrame ();

		// Places a copy of the thumbnail in the material box.
		CharacterThumb container = PushBoxCharacter (thumb);
		container.OnDetail = !MenuController.Instance.tutorial.IsEnabled;

		// Runs after the add, so the fill that reaches the cap also dims the rest of the deck.
		NonMaterialCharactersShowFrame ();
	}

	/// <summary>
	/// Below the cap this does nothing. At the cap, every deck thumbnail not selected as a material
	/// gets its background shown; for example, with a cap of 5 the fifth selection dims all other
	/// deck thumbnails.
	/// </summary>
	protected void NonMaterialCharactersShowFrame ()
	{
		if (_materialCharacters.Count < _maxFortifyCharacters)
		{
			return;
		}

		foreach (KeyValuePair<string, CharacterThumb> data in _deckCharacters)
		{
			if (!_materialCharacterIds.Contains (data.Key))
			{
				CharacterThumbOverlay overlay = GetOrCreateOverlay (data.Value);

				overlay.ShowBackground ();
			}
		}
	}

	protected void DeSelectCharacter (CharacterThumb thumb)
	{
		CharacterThumbOverlay overlay = GetOverlay (thumb);
		DeselectCharacter (overlay);

		// The count is read before the pop shrinks it. Only a selection that was full before
		// removal needs the dimming lifted across the deck.
		int beforeCount = _materialCharacters.Count;

		PopBoxCharacterFromThumbnail (thumb);

		if (beforeCount == _maxFortifyCharacters)
		{
			WithBaseSetOverlayForAllCharacters ();
		}

		// The preview is rebuilt from all remaining materials, because experience cannot simply be
		// subtracted back out.
		ReCalculateExperiencePoints ();
		UpdateParameters ();
	}

	/// <summary>
	/// Acts only on release and only while the screen is enabled. The tap picks the base, clears
	/// everything, or toggles a material, depending on the current state.
	/// </summary>
	protected void OnBoxCharacterPressed (CharacterThumb thumb, bool isDown)
	{
		if (!this.enabled || isDown)
		{
			return;
		}

		if (_baseCharacter == null)
		{
			if (OnWillSelectBaseCharacter != null)
			{
				if (!OnWillSelectBaseCharacter (thumb))	
				{
					return;
				}
			}

			SG2.UserCharacterProxy.CharacterTypeKind characterType = thumb.Proxy.characterTypeEnum;

			// Material-type characters cannot become the base.
			if (characterType == SG2.UserCharacterProxy.CharacterTypeKind.SellMaterial || 
				characterType == SG2.UserCharacterProxy.CharacterTypeKind.FortifyMaterial ||
				characterType == SG2.UserCharacterProxy.CharacterTypeKind.EvolutionMaterial)
			{
				return;
			}

			// A character at both max level and max skill level needs confirmation through a popup
			// before it can become the base.
			if (!thumb.Proxy.IsLevelMax || !thumb.Proxy.IsSkillLevelMax)
			{
				ExecuteSelectionCharacter (thumb);
			}
			else
			{
				ShowLevelAndSkillLevelPopup (thumb);
			}
		}
		else if (thumb.Proxy.userCharacterId == _baseCharacter.userCharacterId)
		{
			// Tapping the current base again clears the base and all materials.
			if (OnWillDeSelectBaseCharacter != null)
			{
				if (!OnWillDeSelectBaseCharacter (thumb))	
				{
					return;
				}
			}

			AllClear ();
		}
		else if (thumb.Proxy.userCharacterId != _baseCharacter.userCharacterId && !IsPartyCharacterThumb (thumb))
		{
			// Favorites are never taken as materials. Party thumbs reach none of these branches,
			// so tapping them does nothing.
			if (IsFavoriteCharacterThumb (thumb))
			{
				return;
			}

			if (_materialCharacters.ContainsKey (thumb.Proxy.userCharacterId))
			{
				// Removing a material uses the same veto hook as deselecting the base.
				if (OnWillDeSelectBaseCharacter != null)
				{
					if (!OnWillDeSelectBaseCharacter (thumb))	
					{
						return;
					}
				}

				SoundManager.Instance.PlaySE ("2");
				DeSelectCharacter (thumb);

				// With the last material gone, the guide returns to its material-selection stage.
				if (_materialCharacters.Count == 0)
				{
					Guide2Enable ();
				}
			}
			else if (_materialCharacters.Count < _maxFortifyCharacters)
			{
				// At the cap, taps on unselected thumbnails are ignored.
				if (OnWillSelectMaterialCharacter != null)
				{
					if (!OnWillSelectMaterialCharacter (thumb))	
					{
						return;
					}
				}

				SoundManager.Instance.PlaySE ("1");
				SelectCharacter (thumb);

				DisableGuide ();
			}
		}
	}

	protected void ExecuteSelectionCharacter (CharacterThumb thumb)
	{
		SoundManager.Instance.PlaySE ("1");
		SelectBaseCharacter (thumb);

		Guide2Enable ();
	}

	/// <summary>
	/// Sets the base from outside the screen. A coroutine is used because the matching deck
	/// thumbnail may not be registered yet.
	/// </summary>
	public void SetBaseCharactorForOutOfScreen (string user_character_id)
	{
		StartCoroutine (_SetBaseCharactorForOutOfScreen (user_character_id));
	}
	protected IEnumerator _SetBaseCharactorForOutOfScreen (string user_character_id)
	{
		CharacterThumb thumb = null;

		float t = 0.0f;
		// Polls once per frame until the id appears or about 3 seconds of frame time pass (about
		// 180 frames at 60 fps). If it never appears, nothing is selected.
		while (t < 3.0f)
		{
			foreach (CharacterThumb _thumb in _deckCharacters.Values)
			{
				if (_thumb.Proxy.userCharacterId == user_character_id)
				{
					thumb = _thumb;
					break;
				}
			}
			if (thumb != null)
			{
				break;
			}
			t += Time.deltaTime;
			yield return null;
		}

		if (thumb != null)
		{
			// Selection skips the move animation here, and SetBaseCharacter then does not look up
			// the deck thumbnail's position.
			SelectBaseCharacter(thumb, false);
			Guide2Enable ();
		}
	}

	protected void SelectBaseCharacter (CharacterThumb thumb, bool is_anim = true)
	{
		// _baseCharacter must be set before the overlay pass, because
		// WithBaseSetOverlayForCharacter reads it for skill icons and the base marker.
		_baseCharacter = thumb.Proxy;
		_targetBaseCharacter.Proxy = thumb.Proxy;

		WithBaseSetOverlayForAllCharacters ();

		CharacterThumbOverlay overlay = GetOrCreateOverlay (thumb);
		overlay.ShowBase (true);

		SetBaseCharacter (is_anim);

		UpdateParameters ();
	}

	protected override void ConfirmExecute()
	{
		// 合成
		string messageSubject = "party_fortify_confirmation";
		// Any material with rarityLevel of 3 or more switches the popup to the rare variant.
		foreach (SG2.UserCharacterProxy proxy in _materialCharacters.Values)
		{
			if (proxy.rarityLevel >= 3)
			{
				messageSubject = "party_fortify_confirmation_rare";
				break;
			}
		}

		// The message is given the material count and price as its parameters.
		SimpleMessageWithDetailPopup popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup("party_fortify_confirmation", messageSubject
			, null, new object[] { _materialCharacters.Count, GetPrice() });
		popup.SetupLeftButton("no_", (isDown, button) =>
		{
			if (!isDown && popup.enabled)
			{
				popup.Close();
				this.enabled = true;
				// Cancelling re-enables the screen and reports a failed execution to listeners.
				if (OnDidExecute != null) OnDidExecute(false);
			}
		});
		popup.SetupRightButton("yes_", (isDown, button) =>
		{
			if (!isDown && popup.enabled)
			{
				// Disabling the popup stops a second Yes release from passing the popup.enabled
				// check and calling Fortify again.
				popup.enabled = false;
				Fortify();
			}
		});
		popup.Show();
	}

	protected void OnAllClearPressed (bool isDown, SimpleButton button)
	{
		// Acts only on release while enabled, and gives OnWillAllClear a chance to veto.
		if (this.enabled && !isDown)
		{
			if (OnWillAllClear != null)
			{
				if (!OnWillAllClear ())
				{
					return;
				}
			}

			AllClear ();
		}
	}

	protected void WithBaseSetOverlayForAllCharacters ()
	{
		foreach (CharacterThumb thumb in _deckCharacters.Values)
		{
			WithBaseSetOverlayForCharacter (thumb);
		}
	}

	/// <summary>
	/// Applies the rules used while a base is set. The skill icon shows when this thumbnail would
	/// raise the base's skill. Party members, favorites and, at the cap, unselected characters are
	/// dimmed. The base's own thumbnail keeps its base marker. A null thumbnail is ignored.
	/// </summary>
	protected void WithBaseSetOverlayForCharacter (CharacterThumb thumb)
	{
		if (thumb == null)
		{
			return;
		}

		CharacterThumbOverlay overlay = GetOrCreateOverlay (thumb);

		if (CanLevelUpSkillWithMaterial (_baseCharacter, thumb.Proxy))
		{
			overlay.ShowSkillLevelIcon ();
		}
		else
		{
			overlay.HideSkillLevelIcon ();
		}

		// At the cap, only already-selected materials stay undimmed among the otherwise eligible
		// thumbnails.
		if (IsPartyCharacterThumb (thumb) || IsFavoriteCharacterThumb (thumb) ||
			(_materialCharacters.Count >= _maxFortifyCharacters && 
			(!_materialCharacterIds.Contains (thumb.Id))))
		{
			overlay.ShowBackground ();
		}
		else
		{
			overlay.HideBackground ();
		}

		if (_baseCharacter != null && thumb.Proxy.userCharacterId == _baseCharacter.userCharacterId)
		{
			overlay.ShowBase (true);
		}
	}

	/// <summary>
	/// Applies the rules used while no base is set. Characters not yet maxed in both level and
	/// skill are undimmed, and material types are dimmed. A fully maxed non-material keeps whatever
	/// background it already had.
	/// </summary>
	protected void WithoutBaseSetOverlayForCharacter (CharacterThumb thumb)
	{
		CharacterThumbOverlay overlay = GetOrCreateOverlay (thumb);

		overlay.HideSkillLevelIcon ();

		if (!thumb.Proxy.IsLevelMax || !thumb.Proxy.IsSkillLevelMax)
		{
			overlay.HideBackground ();
		}

		SG2.UserCharacterProxy.CharacterTypeKind characterType = thumb.Proxy.characterTypeEnum;

		if (characterType == SG2.UserCharacterProxy.CharacterTypeKind.SellMaterial || 
			characterType == SG2.UserCharacterProxy.CharacterTypeKind.FortifyMaterial ||
		    characterType == SG2.UserCharacterProxy.CharacterTypeKind.EvolutionMaterial)
		{
			overlay.ShowBackground ();
			return;
		}
	}

	protected void WithoutBaseSetOverlayForCharacters ()
	{
		foreach (CharacterThumb thumb in _deckCharacters.Values)
		{
			WithoutBaseSetOverlayForCharacter (thumb);
		}
	}

	/// <summary>
	/// The price is 0 without a base. Otherwise it is the base's fortifyCoinsRequired times the
	/// material count, computed in long, rounded through float and floored at 1. For example, 300
	/// coins times 4 materials is 1200, and 0 materials gives 1.
	/// </summary>
	protected override uint GetPrice()
	{
		if (_targetBaseCharacter == null || _targetBaseCharacter.Proxy == null)
		{
			return 0;
		}

		uint price = _targetBaseCharacter.Proxy.fortifyCoinsRequired;

		price = (uint)Mathf.Max (Mathf.Round ((float)((long)price * _materialCharacters.Count)), 1f);

		return price;
	}

	/// <summary>
	/// Resets the level panel for the no-base state: it stops the gauge tween, empties both bars,
	/// hides the max sprite, restores the default texts and uses the "none" experience text.
	/// </summary>
	protected void EmptyLevelParameters ()
	{
		HOTweenUtils.Kill (ref _tween);

		xpBar.fillAmount = 0.0f;
		xpBar2.fillAmount = 0.0f;

		maxSprite.enabled = false;

		localizedCurLevel.UpdateTranslation ();
		NGUIUtils.SetActiveDownwards (localizedLevel.gameObject, true);
		localizedLevel.UpdateTranslation ();
		localizedExp.i18nKey = "menu.party.fortify.values.exp.none";
		localizedExp.UpdateTranslation ();
	}

	/// <summary>
	/// Shows the base's current level next to the preview level from _targetBaseCharacter. The
	/// gauge is left alone for a max-level base, whose bars SetBaseCharacter already filled.
	/// </summary>
	protected void UpdateLevelParameters ()
	{
		uint curLevel = _baseCharacter.level;
		localizedCurLevel.SetTranslated (curLevel.ToString ());

		uint maxLevel = _baseCharacter.maxLevel;

		uint level = _targetBaseCharacter.Level;

		UpdateNextLevel (curLevel, level, maxLevel);
		UpdateExperience ();

		if (!_baseCharacter.IsLevelMax)
		{
			UpdateExperienceGauge (curLevel, level);
		}
	}

	protected void UpdateNextLevel (uint curLevel, uint level, uint maxLevel)
	{
		// A preview at or above max level replaces the level label with the max sprite.
		if (level >= maxLevel)
		{
			maxSprite.enabled = true;
			NGUIUtils.SetActiveDownwards (localizedLevel.gameObject, false);
		}
		else
		{
			maxSprite.enabled = false;
			NGUIUtils.SetActiveDownwards (localizedLevel.gameObject, true);

			if (_materialCharacters.Count <= 0)
			{
				localizedLevel.Label.color = Color.white;
				localizedLevel.UpdateTranslation (); // default
			}
			else
			{
				// The preview level turns cyan only when it exceeds the current level; for
				// example, current 10 and preview 12 shows "12" in cyan.
				localizedLevel.Label.color = (level > curLevel) ? Color.cyan : Color.white;
				localizedLevel.SetTranslated (level.ToString ());
			}
		}
	}

	/// <summary>
	/// When the preview reaches a higher level, the bar fills completely. Otherwise it shows the
	/// preview's experience over the requirement, clamped to 0..1; for example, 40 of 100 gives
	/// 0.4. Any running gauge tween is killed before a new 0.5 second one starts, so two tweens
	/// never compete for xpBar2.
	/// </summary>
	protected void UpdateExperienceGauge (uint curLevel, uint level)
	{
		float fillAmount = xpBar2.fillAmount;

		if (curLevel != level)
		{
			fillAmount = 1.0f;
		}
		else
		{
			uint experiencePoints = _targetBaseCharacter.ExperiencePoints;
			uint experiencePointsRequired = _targetBaseCharacter.ExperiencePointsRequired;

			fillAmount = Mathf.Clamp ((float)experiencePoints / (float)experiencePointsRequired, 0.0f, 1.0f);
		}

		HOTweenUtils.Kill (ref _tween);

		TweenParms parms = new TweenParms().
			Prop ("fillAmount", fillAmount);

		_tween = HOTween.To (xpBar2, 0.5f, parms);
	}

	/// <summary>
	/// Shows the preview's total experience against the requirement for the base's current level.
	/// </summary>
	protected void UpdateExperience ()
	{
		uint totalExperiencePoints = _targetBaseCharacter.TotalExperiencePoints;
		uint experiencePointsRequired = _baseCharacter.GetExperiencePointsRequiredForLevel (_baseCharacter.level);

		localizedExp.i18nKey = "menu.party.fortify.values.exp.format";

		// The parameter array is allocated once and reused on later updates.
		if (localizedExp.I18nParameters == null)
		{
			localizedExp.I18nParameters = new object[2];
		}

		localizedExp.I18nParameters [0] = totalExperiencePoints;
		localizedExp.I18nParameters [1] = experiencePointsRequired;

		localizedExp.UpdateTranslation ();
	}

	protected override void UpdateParameters()
	{
		// The base class runs first, then the level panel, then the price labels.
		base.UpdateParameters ();

		if (_baseCharacter != null)
		{
			UpdateLevelParameters ();
		}
		else
		{
			EmptyLevelParameters ();
		}

		UpdatePriceParameters ();
	}

	/// <summary>
	/// Creates the base thumbnail, its overlay and its tap handler on first use, and only reloads
	/// the character afterwards. It then syncs the favorite icon, starts the move tween and sets
	/// both bars to the base's own experience fraction.
	/// </summary>
	protected void SetBaseCharacter (bool is_anim = true)
	{
		if (_baseCharacterAnim == null)
		{
			_baseCharacterAnim = InstantiateThumb(baseCharacterAnimContainer, _baseCharacter
				, null, CharacterThumb.ParameterType.Level);
			_baseCharacterAnimOverlay = InstantiateThumbOverlay (_baseCharacterAnim.transform);

			// Releasing on the base thumbnail clears the whole selection, subject to the same
			// deselect veto.
			_baseCharacterAnim.OnPressDelegate = (thumb, isDown) => {
				if (!isDown)
				{
					if (OnWillDeSelectBaseCharacter != null)
					{
						if (!OnWillDeSelectBaseCharacter (thumb))	
						{
							return;
						}
					}

					AllClear ();
				} 
			};
		}
		else
		{
			_baseCharacterAnim.LoadCharacter (_baseCharacter, null, true, CharacterThumb.ParameterType.Level, false);
		}

		_baseCharacterAnim.OnDetail = !MenuController.Instance.tutorial.IsEnabled;

		if (IsFavoriteCharacterThumb (_baseCharacterAnim))
		{
			_baseCharacterAnimOverlay.ShowFavoriteIcon ();
		}
		else
		{
			_baseCharacterAnimOverlay.HideFavoriteIcon ();
		}

		// Stops any earlier move so only one tween drives the thumbnail.
		HOTweenUtils.Kill (ref _baseCharacterAnimTween);

		if (is_anim)
		{
			// The animated path starts from the base's deck thumbnail, which must be registered in
			// _deckCharacters or the indexer throws.
			_baseCharacterAnimTween = TweenMoveCharacter (_baseCharacterAnim.transform, _deckCharacters [_baseCharacter.userCharacterId].transform, baseCharacterAnimContainer, 0.5f, () => {
					OnDidTweenBaseCharacter ();
			});
		}
		else
		{
			// The container is used as both start and end, with a very short duration, so the
			// thumbnail effectively appears in place but the completion callback still runs.
			_baseCharacterAnimTween = TweenMoveCharacter (_baseCharacterAnim.transform, baseCharacterAnimContainer, baseCharacterAnimContainer, 0.01f, () => {
				OnDidTweenBaseCharacter ();
			});
			
		}

		uint curExp = _baseCharacter.experiencePoints;
		uint curExpRequired = _baseCharacter.GetExperiencePointsRequiredForLevel (_baseCharacter.level);
		// A max-level base shows a full bar; otherwise for example 30 of 120 experience gives
		// 0.25.
		float fillAmount = (_baseCharacter.IsLevelMax) ? 1 : (float)curExp / (float)curExpRequired;
		xpBar.fillAmount = xpBar2.fillAmount = fillAmount;
	}

	protected void OnDidTweenBaseCharacter ()
	{
		HOTweenUtils.Kill (ref _baseCharacterAnimTween);

		// The panel refresh waits for the move to finish; UnsetBaseCharacter also calls this
		// directly just to refresh.
		UpdateParameters ();
	}

	/// <summary>
	/// Does nothing without a base. Otherwise it clears the base marker on the deck thumbnail,
	/// drops the base and preview proxy, hides the base thumbnail and reapplies the no-base overlay
	/// rules.
	/// </summary>
	protected void UnsetBaseCharacter ()
	{
		if (_baseCharacter == null)
		{
			return;
		}

		if (_deckCharacters.ContainsKey (_baseCharacter.userCharacterId))
		{
			CharacterThumbOverlay overlay = GetOverlay (_deckCharacters [_baseCharacter.userCharacterId]);

			if (overlay != null)
			{
				overlay.HideBase ();
			}
		}

		_baseCharacter = null;
		_targetBaseCharacter.Proxy = null;

		if (_baseCharacterAnim != null && _baseCharacterAnim.gameObject.activeSelf)
		{
			NGUIUtils.SetActiveDownwards (_baseCharacterAnim.gameObject, false);
		}

		WithoutBaseSetOverlayForCharacters ();
		OnDidTweenBaseCharacter ();
	}

	/// <summary>
	/// Steps back one action, last in first out. It removes the most recently chosen material or,
	/// when none remain, the base itself. The preview is then rebuilt and the panels refreshed.
	/// </summary>
	protected override void Undo ()
	{
		int index = _materialCharacters.Count;

		if (index <= 0)
		{
			UnsetBaseCharacter ();
			Guide1Enable ();
		}
		else
		{
			int lastIndex = index - 1;

			// The deck overlay is cleared only if that thumbnail is currently registered; the
			// material box entry is removed either way.
			if (_deckCharacters.ContainsKey (_materialCharacterIds [lastIndex]))
			{
				CharacterThumbOverlay overlay = GetOverlay (
					_deckCharacters [_materialCharacterIds [lastIndex]]
				);

				DeselectCharacter (overlay);
			}

			PopBoxCharacterFromIndex (lastIndex);

			// If the selection was full before this removal, the dimming is lifted across the
			// deck.
			if (index == _maxFortifyCharacters)
			{
				WithBaseSetOverlayForAllCharacters ();
			}

			// Removing the first material puts the guide back to its material-selection stage.
			if (lastIndex == 0)
			{
				Guide2Enable ();
			}
		}

		ReCalculateExperiencePoints ();
		UpdateParameters ();
	}

	/// <summary>
	/// Does nothing while the screen is disabled. Otherwise each Undo pass removes one material,
	/// newest first, then the base, until nothing is selected.
	/// </summary>
	protected void AllClear ()
	{
		if (this.enabled)
		{
			SoundManager.Instance.PlaySE ("2");

			while (_baseCharacter != null || _materialCharacters.Count > 0)
			{
				Undo ();
			}
		}
	}

	/// <summary>
	/// Rebuilds the preview from zero by re-adding each selected material's experience; null
	/// entries are skipped.
	/// </summary>
	protected void ReCalculateExperiencePoints ()
	{
		_targetBaseCharacter.Reset ();

		foreach (SG2.UserCharacterProxy proxy in _materialCharacters.Values)
		{
			if (proxy != null)
			{
				_targetBaseCharacter.AddExperiencePoints (proxy);
			}
		}
	}

	/// <summary>
	/// Sends the fortify request with the base id and material ids. The base snapshot and the
	/// analytics material list are built before the call, from the current state.
	/// </summary>
	protected void Fortify ()
	{
		SG2.UserCharactersFortifyRequest request = new SG2.UserCharactersFortifyRequest ();
		request.targetUserCharacterId = _baseCharacter.userCharacterId;
		request.materialUserCharacterIds = GetCharacterIds ();

		_previousBaseCharacterProxy = new UserCharacterProxy (_baseCharacter);

		Dictionary<uint, uint> materials = this.CharacterFortifyAnalyticsCreateMaterialList(request);
		SG2.UserCharactersFortifyAPI api = new SG2.UserCharactersFortifyAPI(request);
		ScreenController.Instance.ExecuteClientAPI(api, "characters_fortify", error =>
		{
			// On error the screen is re-enabled and listeners get a failure; on success, analytics
			// are emitted before moving to the animation screen.
			if (error != null)
			{
				this.enabled = true;
				if (OnDidExecute != null) OnDidExecute(false);
				return true;
			}
			this.CharacterFortifyAnalytics(request, materials);
			OnDidFortifySuccessfully(api.Response.fortifySuccessType);
			return true;
		}, (error2, context2) =>
		{
			// Maps error codes to dialogs. "unspecified" offers cancel or retry.
			// "internet_unreachable" and the connection, read and parse errors offer retry. The
			// listed request and state errors get OK only, and null or unlisted codes fall back to
			// cancel or retry.
			ScreenController.APIErrorDialogType result = ScreenController.APIErrorDialogType.CANCEL_RETRY;
			string code = error2.Code;
			if (code != null)
			{
				if (code == "unspecified")
				{
					result = ScreenController.APIErrorDialogType.CANCEL_RETRY;
					return result;
				}
				if (code != "internet_unreachable")
				{
					switch (code)
					{
					case "status_invalid":
					case "material_invalid":
					case "coins_insufficient":
					case "character_protected":
					case "not_found":
					case "syntax_invalid":
					case "level_limit":
						result = ScreenController.APIErrorDialogType.OK;
						return result;
					case "connection":
					case "response_read":
					case "response_parse":
						result = ScreenController.APIErrorDialogType.RETRY;
						return result;
					}
				}
				else
				{
					result = ScreenController.APIErrorDialogType.RETRY;
					return result;
				}
			}
			return result;
		}, true, false);
	}

	protected void OnDidFortifySuccessfully (FortifySuccessType successType)
	{
		// Reports success, saves the sorter index and, if enabled, the deck scroll position, then
		// replaces this screen with the animation screen.
		if (OnDidExecute != null) OnDidExecute (true);

		UserDeckSettings.sorterIndex = _sorterIndex;

		UserDeckSettingsManager settingsManager = UserDeckSettingsManager.Instance;

		if (settingsManager != null && UserDeckSettings.isSaveDeckPosition)
		{
			settingsManager.DeckPosition = _deckBox.GetVerticalScrollValue ();
		}

		SavePreferences ();

		ScreenController.Instance.PushAndReplaceScreen (animPrefab, screen =>
		{
			// Materials are passed in selection order, taken from _materialCharacterIds.
			List<SG2.UserCharacterProxy> userCharacters = new List<SG2.UserCharacterProxy> (_materialCharacterIds.Count);

			foreach (string user_character_id in _materialCharacterIds)
			{
				userCharacters.Add (_materialCharacters [user_character_id]);
			}

			PartyFortifyAnimationScreen fortifyScreen = (PartyFortifyAnimationScreen)screen;

			fortifyScreen.LoadCharacters (_previousBaseCharacterProxy, userCharacters, this.Prefab, false);
			fortifyScreen.SuccessType = successType;
			// The snapshot is handed over and then dropped from this screen.
			_previousBaseCharacterProxy = null;
		});
	}

	/// <summary>
	/// Blocks switching favorite on for a character currently selected as a material, showing a
	/// popup instead. Switching favorite off, or changing a character that is not a material, is
	/// allowed.
	/// </summary>
	protected override bool OnWillChangeIsFavorite (SG2.UserCharacterProxy character, bool state)
	{
		foreach (SG2.UserCharacterProxy proxy in _materialCharacters.Values)
		{
			if (proxy != null && proxy.userCharacterId == character.userCharacterId &&
			    proxy.isFavorite != state && state)
			{
				ShowProhibitionTheChangePopup ();
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Asks before making a character already maxed in level and skill the base; Yes selects it
	/// anyway and No only re-enables the screen.
	/// </summary>
	protected void ShowLevelAndSkillLevelPopup (CharacterThumb thumb)
	{
		SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup ("party_fortify_max_levels", "party_fortify_max_levels");

		popup.SetupLeftButton ("no_", (isDown, button) =>
		{
			if (!isDown && popup.enabled)
			{
				popup.Close ();
				this.enabled = true;
			}
		});

		popup.SetupRightButton ("yes_", (isDown, button) =>
		{
			if (!isDown && popup.enabled)
			{
				ExecuteSelectionCharacter (thumb);
				popup.Close ();
				this.enabled = true;
			}
		});

		popup.Show();
	}

	/// <summary>
	/// The optional callback runs before the popup closes.
	/// </summary>
	protected void ShowProhibitionTheChangePopup (System.Action callback = null)
	{
		SimpleMessagePopup popup = ScreenController.Instance.CreateSimpleMessagePopup ("party_fortify_prohibition_the_change");

		popup.SetupMiddleButton ("ok", (isDown, button) => {
			if (!isDown && popup.enabled)
			{
				if (callback != null)
				{
					callback.Invoke ();
				}
				popup.Close ();
			}
		});
		popup.Show ();
	}

	/// <summary>
	/// Keeps the favorite icon in step wherever the character appears: the base thumbnail, any
	/// material box slot and its deck thumbnail. The deck overlay rules are then reapplied.
	/// </summary>
	protected override void OnDidChangeIsFavorite (CharacterThumb thumb, bool state)
	{
		if (_baseCharacterAnim != null && _baseCharacterAnim.Proxy != null && 
			_baseCharacterAnim.Proxy.userCharacterId == thumb.Proxy.userCharacterId)
		{
			if (state)
			{
				if (_baseCharacterAnimOverlay != null)
				{
					_baseCharacterAnimOverlay.ShowFavoriteIcon ();
				}
			}
			else
			{
				if (_baseCharacterAnimOverlay != null)
				{
					_baseCharacterAnimOverlay.HideFavoriteIcon ();
				}
			}
		}

		// Material box slots share their index with _materialCharacterIds, so the index finds the
		// slot.
		for (int i = 0; i < _materialCharacterIds.Count; i++)
		{
			if (_materialCharacterIds [i] == thumb.Proxy.userCharacterId)
			{
				if (state)
				{
					CharacterThumbOverlay overlay = GetMaterialBoxOverlay (i);
					overlay.ShowFavoriteIcon ();
				}
				else
				{
					CharacterThumbOverlay overlay = GetMaterialBoxOverlay (i);
					overlay.HideFavoriteIcon ();
				}
			}
		}

		if (_deckCharacters.ContainsKey (thumb.Proxy.userCharacterId))
		{
			string deckCharacterKey = thumb.Proxy.userCharacterId;

			if (state)
			{
				CharacterThumbOverlay overlay = GetOrCreateOverlay (_deckCharacters [deckCharacterKey]);
				overlay.ShowFavoriteIcon ();
			}
			else
			{
				CharacterThumbOverlay overlay = GetOrCreateOverlay (_deckCharacters [deckCharacterKey]);
				overlay.HideFavoriteIcon ();
			}
				
			if (_baseCharacter == null)
			{
				WithoutBaseSetOverlayForCharacter (_deckCharacters [deckCharacterKey]);
			}
			else
			{
				WithBaseSetOverlayForCharacter (_deckCharacters [deckCharacterKey]);
			}

			// The base's own deck thumbnail is dimmed again, since the overlay pass above can hide
			// its background.
			if (_baseCharacter != null 
				&& _deckCharacters [deckCharacterKey] != null 
				&& _deckCharacters [deckCharacterKey].Proxy != null
				&& !string.IsNullOrEmpty (_deckCharacters [deckCharacterKey].Proxy.userCharacterId)
				&& _baseCharacter.userCharacterId == _deckCharacters [deckCharacterKey].Proxy.userCharacterId)
			{
				CharacterThumbOverlay overlay = GetOrCreateOverlay (_deckCharacters [deckCharacterKey]);
				overlay.ShowBackground ();
			}
		}
	}

	/// <summary>
	/// Returns true only when both characters have skills and are different characters. A shared
	/// skill id always qualifies; otherwise the material's flag for the base's weapon type decides,
	/// and any other weapon type number gives false.
	/// </summary>
	protected bool CanLevelUpSkillWithMaterial (SG2.UserCharacterProxy baseProxy, SG2.UserCharacterProxy materialProxy)
	{
		const bool valid = true;

		if (baseProxy != null && baseProxy.HasSkill && 
			materialProxy != null && materialProxy.HasSkill && 
			baseProxy.userCharacterId != materialProxy.userCharacterId)
		{
			if (baseProxy.characterSkillId == materialProxy.characterSkillId)
			{
				return true;
			}

			switch (baseProxy.WeaponTypeNumber)
			{
			case 1:
				// Gun
				return materialProxy.fortifyGunSkill == valid;

			case 2:
				// Bit
				return materialProxy.fortifyBitSkill == valid;

			case 3:
				// Sword
				return materialProxy.fortifySwordSkill == valid;

			case 4:
				// Shield
				return materialProxy.fortifyShieldSkill == valid;
			}
		}

		return false;
	}

	// 合成素材として選択したキャラクターのデータを作成
	protected Dictionary<uint, uint> CharacterFortifyAnalyticsCreateMaterialList(SG2.UserCharactersFortifyRequest request)
	{
		// Counts materials by master characterId, for example three ids where two share
		// characterId 7 give {7: 2, other: 1}. Returns null when there is no deck or no materials,
		// and skips ids not found in the deck.
		UserDeckData userDeck = SG2Instance.User.Data.deck;
		int materialCount = 0;
		if (request.materialUserCharacterIds != null)
		{
			materialCount = request.materialUserCharacterIds.Count;
		}

		if (userDeck == null || materialCount <= 0)
		{
			return null;
		}

		Dictionary<uint, uint> materials = new Dictionary<uint, uint>(materialCount);

		foreach (string id in request.materialUserCharacterIds)
		{
			if (userDeck.ContainsKey(id))
			{
				UserCharacterData userCharacterData = userDeck[id];
				if (userCharacterData != null)
				{
					if (materials.ContainsKey(userCharacterData.characterId))
					{
						// キャラクターデータが存在している場合はカウントアップ
						materials[userCharacterData.characterId]++;
					}
					else
					{
						// 新たに登録する場合は数は１
						materials[userCharacterData.characterId] = 1;
					}
				}
			}
		}

		return materials;
	}

	// Countly計測
	protected void CharacterFortifyAnalytics(SG2.UserCharactersFortifyRequest request, Dictionary<uint, uint> materials)
	{
		// Emits one material event per distinct characterId with its count, then one summary event
		// with the base's characterId and the total. With a null list, only the summary is sent,
		// with a total of 0.
		uint materialTotal = 0;

		// 使用した合成素材
		if (materials != null)
		{
			foreach (KeyValuePair<uint, uint> pair in materials)
			{
				Dictionary<string, string> segmentation = new Dictionary<string, string>(4);
				SG2Instance.AddUserSegmentation(segmentation);
				segmentation["char_id"] = pair.Key.ToString();
				CountlyManager.Emit("party.fortify.material", pair.Value, segmentation);
				materialTotal += pair.Value;
			}
		}

		// 成長
		Dictionary<string, string> segmentation2 = new Dictionary<string, string>(4);
		SG2Instance.AddUserSegmentation(segmentation2);
		segmentation2["target"] = _baseCharacter.characterId.ToString();
		segmentation2["material_count"] = materialTotal.ToString();
		CountlyManager.Emit("party.fortify", 1L, (double)materialTotal, segmentation2);
	}
}
