/*
 * Lets the player pick characters from the deck box to sell, up to maxSellCharacters from master
 * data, then confirms and calls the sell API. _materialCharacters maps user character id to proxy
 * for the current selection. _materialCharacterIds keeps the order of picks, which Undo and the
 * material box overlays use. _deckCharacters holds only the thumbs currently added to the box.
 * Overlays carry the state: a background dims thumbs that can't be picked (party members,
 * favorites, or any unpicked thumb once the limit is reached), and a frame marks picked ones.
 * Confirming runs the favorite check, then the price popup, then Sell, analytics and a success
 * popup that reopens the screen.
 */
using System.Collections.Generic;
using SG2;

public class PartySellScreen : PartyMaterialBaseScreen
{
	protected Dictionary<string, CharacterThumb> _deckCharacters;
	[UnityEngine.SerializeField] private SimpleSE sellSe;

	protected int _maxSellCharacters;

	protected override void Initialize()
	{
		base.Initialize();

		// The master value is cast to int here. It serves both as the initial capacity of every
		// selection container and as the selection limit.
		_maxSellCharacters = (int)SG2Instance.Master.Data.commonDefinitions.maxSellCharacters;

		// マテリアルキャラクター周りのコンテナ
		_materialCharacters = new Dictionary<string, UserCharacterProxy>(_maxSellCharacters);
		_materialCharacterIds = new List<string>(_maxSellCharacters);
		_materialBoxCharacters = new List<BoxCharacterThumbContainer>(_maxSellCharacters);
		_materialOverlays = new List<CharacterThumbOverlay>(_maxSellCharacters);

		// デッキ単位のキャラクターをまとめておくコンテナ
		var deckCharacterNum = _userDeck.All.Count;
		_deckCharacters = new Dictionary<string, CharacterThumb>(deckCharacterNum);

		UpdateParameters();

		Guide2Enable();

		// Returning false stops the confirmation from going ahead. The hook refuses whenever any
		// selected character is a favorite, and the popup's OK re-enables this screen.
		OnWillConfirmExecute = () =>
		{
			var isFavoriteCharacterExists = false;
			foreach (var character in this._materialCharacters.Values)
			{
				if (this.IsFavoriteCharacter(character))
				{
					isFavoriteCharacterExists = true;
					break;
				}
			}

			if (isFavoriteCharacterExists)
			{
				var popup = ScreenController.Instance.CreateSimpleMessagePopup("party_sell_exists_favorite");
				popup.SetupMiddleButton("ok", (isDown, button) =>
				{
					if (!isDown && popup.enabled)
					{
						popup.Close();
						this.enabled = true;
					}
				});
				popup.Show();

				return false;
			}

			return true;
		};
	}

	protected override void OnDidAddBoxCharacter(CharacterThumb thumb)
	{
		thumb.LockEnabled = lockEnabled;

		thumb.OnWillOpenCharacterDetailInfo = OnWillOpenCharacterDetailInfo;
		thumb.OnWillChangeIsFavorite = OnWillChangeIsFavorite;
		thumb.OnDidChangeIsFavorite = OnDidChangeIsFavorite;

		thumb.RefreshUserDeck();
		thumb.OnPressDelegate = OnBoxCharacterPressed;

		// Dictionary.Add throws if the same user character id is added again before
		// OnDidRemoveBoxCharacter removes it.
		_deckCharacters.Add(thumb.Proxy.userCharacterId, thumb);

		var isDirty = false;
		var overlay = GetOrCreateOverlay(thumb);
		if (IsPartyCharacterThumb(thumb))
		{
			overlay.ShowParty(true);
			isDirty = true;
		}
		if (IsFavoriteCharacterThumb(thumb))
		{
			overlay.ShowFavoriteIcon();

			isDirty = true;
		}

		// The same dimming rule as WithBaseSetOverlayForCharacter. Example: with a limit of 10 and
		// 10 picked, a thumb scrolled into view that is not picked gets a background.
		if (!isDirty && _materialCharacters.Count >= _maxSellCharacters
		&& !_materialCharacters.ContainsKey(thumb.Id))
		{
			isDirty = true;
		}

		if (isDirty)
		{
			overlay.ShowBackground();
		}

		// Re-applies the frame for thumbs already picked, so a thumb re-added to the box keeps its
		// selected look.
		if (_materialCharacters.ContainsKey(thumb.Id))
		{
			overlay.ShowFrame();
		}

		thumb.RefreshLabel(_deckBox.Sorter.GetParameterType());
	}

	protected override void OnDidRemoveBoxCharacter(CharacterThumb thumb)
	{
		var overlay = GetOverlay(thumb);
		if (overlay != null)
		{
			overlay.DisableAll();
			overlay.HideFavoriteIcon();
			overlay.HideSkillLevelIcon();
		}

		// Keeps _deckCharacters limited to thumbs present in the box, which the overlay loops rely
		// on.
		_deckCharacters.Remove(thumb.Proxy.userCharacterId);
	}

	protected override void UpdateActions()
	{
		// Undo and execute are usable only while at least one character is picked.
		this._undoButton.enabled = this._materialCharacters.Count > 0;
		executeButton.enabled = this._materialCharacters.Count > 0;
	}

	protected void SelectCharacter(CharacterThumb thumb)
	{
		// Add throws on a duplicate id; OnBoxCharacterPressed checks ContainsKey before calling
		// this.
		_materialCharacters.Add(thumb.Proxy.userCharacterId, thumb.Proxy);
		_materialCharacterIds.Add(thumb.Proxy.userCharacterId);

		UpdateParameters();

		var overlay = GetOrCreateOverlay(thumb);
		overlay.ShowFrame();

		PushBoxCharacter(thumb);
		// Runs after the new pick is stored, so reaching the limit with this pick dims every
		// unpicked thumb.
		NonMaterialCharactersShowFrame();
	}

	protected void NonMaterialCharactersShowFrame()
	{
		// Below the limit there is nothing to dim, so the loop is skipped.
		if (_materialCharacters.Count < _maxSellCharacters)
		{
			return;
		}

		foreach (var pair in _deckCharacters)
		{
			if (!_materialCharacterIds.Contains(pair.Key))
			{
				var overlay = GetOrCreateOverlay(pair.Value);
				overlay.ShowBackground();
			}
		}
	}

	protected void DeSelectCharacter(CharacterThumb thumb)
	{
		var overlay = GetOrCreateOverlay(thumb);
		DeselectCharacter(overlay);

		// The count is read before PopBoxCharacterFromThumbnail. Equal to the limit means the
		// selection was full, so limit-based dimming was in force and every overlay is recomputed.
		var materialCharactersNum = _materialCharacters.Count;
		PopBoxCharacterFromThumbnail(thumb);
		if (materialCharactersNum == _maxSellCharacters)
		{
			WithBaseSetOverlayForAllCharacters();
		}

		UpdateParameters();
	}

	protected void OnBoxCharacterPressed(CharacterThumb thumb, bool isDown)
	{
		// Acts on release only, and never while the screen is disabled or for party members or
		// favorites.
		if (!enabled || isDown || IsPartyCharacterThumb(thumb))
		{
			return;
		}

		if (IsFavoriteCharacterThumb(thumb))
		{
			return;
		}

		// An unpicked thumb is picked only below the limit, and a picked thumb is unpicked. An
		// unpicked thumb pressed at the limit does nothing.
		if (_materialCharacters.Count < _maxSellCharacters
		&& !_materialCharacters.ContainsKey(thumb.Proxy.userCharacterId))
		{
			SoundManager.Instance.PlaySE("1", 1f, 1f, 0);
			SelectCharacter(thumb);
			DisableGuide();
		}
		else if (_materialCharacters.Count <= _maxSellCharacters
			&& _materialCharacters.ContainsKey(thumb.Proxy.userCharacterId))
		{
			SoundManager.Instance.PlaySE("2", 1f, 1f, 0);
			DeSelectCharacter(thumb);

			// With the last pick removed, the guide is shown again.
			if (_materialCharacters.Count == 0)
			{
				Guide2Enable();
			}
		}
	}

	protected void WithBaseSetOverlayForAllCharacters()
	{
		foreach (var character in _deckCharacters.Values)
		{
			WithBaseSetOverlayForCharacter(character);
		}
	}

	protected void WithBaseSetOverlayForCharacter(CharacterThumb thumb)
	{
		var overlay = GetOrCreateOverlay(thumb);
		// A thumb is dimmed if it is a party member or a favorite, or if the limit is reached and
		// it is not picked. Otherwise its background is hidden.
		if (IsPartyCharacterThumb(thumb) || IsFavoriteCharacterThumb(thumb)
		|| (_materialCharacters.Count >= _maxSellCharacters
		&& !_materialCharacterIds.Contains(thumb.Id)))
		{
			overlay.ShowBackground();
		}
		else
		{
			overlay.HideBackground();
		}
	}

	protected override void ConfirmExecute()
	{
		var messageId = "party_sell_confirmation";

		foreach (var character in this._materialCharacters.Values)
		{
			// One character of rarity 3 or higher switches the text to the rare variant. Example:
			// rarities 1, 2 and 4 give "party_sell_confirmation_rare".
			if (character.rarityLevel >= 3u)
			{
				messageId = "party_sell_confirmation_rare";
				break;
			}
		}

		// The title key stays "party_sell_confirmation" in both cases. The arguments are the
		// picked count and the total price from GetPrice.
		var popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup(
			"party_sell_confirmation",
			messageId,
			null,
			new[] {
			(object)_materialCharacters.Count,
			GetPrice()
		});
		popup.SetupLeftButton("no_", (isDown, button) =>
		{
			if (!isDown && popup.enabled)
			{
				popup.Close();
				this.enabled = true;
			}
		});
		popup.SetupRightButton("yes_", (isDown, button) =>
		{
			if (!isDown && popup.enabled)
			{
				// The popup is disabled rather than closed, so further taps on yes fail the
				// popup.enabled check while Sell runs.
				popup.enabled = false;

				Sell();
			}
		});
		popup.Show();
	}

	protected override uint GetPrice()
	{
		// A uint sum of each picked character's sellPrice, which wraps on overflow. An empty
		// selection gives 0.
		var total = 0u;
		foreach (UserCharacterProxy c in _materialCharacters.Values)
		{
			total += c.sellPrice;
		}

		return total;
	}

	protected override void UpdateParameters()
	{
		base.UpdateParameters();
		UpdatePriceParameters();
	}

	protected override void Undo()
	{
		var materialCharactersNum = _materialCharacters.Count;
		if (materialCharactersNum <= 0)
		{
			return;
		}

		// Undo removes the most recent pick, the last entry in _materialCharacterIds. The deck
		// lookup is needed because that character's thumb may not be in the box. Removal itself
		// goes by index.
		var targetIndex = materialCharactersNum - 1;
		if (_deckCharacters.ContainsKey(_materialCharacterIds[targetIndex]))
		{
			var overlay = GetOrCreateOverlay(_deckCharacters[_materialCharacterIds[targetIndex]]);
			DeselectCharacter(overlay);
		}

		PopBoxCharacterFromIndex(targetIndex);

		// Compares the count from before removal, as in DeSelectCharacter, so dimming is
		// recomputed only when the selection had been full.
		if (materialCharactersNum == _maxSellCharacters)
		{
			WithBaseSetOverlayForAllCharacters();
		}

		materialCharactersNum = _materialCharacters.Count;
		// Index 0 means the only pick was just removed, so the guide is shown again.
		if (targetIndex == 0)
		{
			Guide2Enable();
		}

		UpdateParameters();
	}

	protected void Sell()
	{
		var request = new UserCharactersSellRequest();
		request.materialUserCharacterIds = GetCharacterIds();
		// The material counts are built from the user deck before the API call, so they describe
		// the characters as they were when the sale was sent.
		var materials = CharacterSellAnalyticsCreateMaterialList(request);
		var api = new UserCharactersSellAPI(request);
		ScreenController.Instance.ExecuteClientAPI(api, "characters_sell", (error) =>
			{
				// On error the screen is re-enabled so the player can retry or change the
				// selection. Analytics and the success popup run only on success.
				if (error != null)
				{
					this.enabled = true;
					return true;
				}

				this.CharacterSellAnalytics(request, materials);

				this.OnDidSellSuccessfully();
				return true;
			}, (error, context) =>
			{
				// Unlisted codes and "unspecified" offer cancel or retry. Request and state errors
				// get only OK. Network and response errors get retry.
				var result = ScreenController.APIErrorDialogType.CANCEL_RETRY;

				switch (error.Code)
				{
					case "unspecified":
						result = ScreenController.APIErrorDialogType.CANCEL_RETRY;
						break;
					case "status_invalid":
					case "material_invalid":
					case "coins_limit":
					case "character_protected":
					case "not_found":
					case "syntax_invalid":
						result = ScreenController.APIErrorDialogType.OK;
						break;
					case "internet_unreachable":
					case "connection":
					case "response_read":
					case "response_parse":
						result = ScreenController.APIErrorDialogType.RETRY;
						break;
				}
				return result;
			}, true, false);
	}

	protected void OnDidSellSuccessfully()
	{
		// Count and price are read from the current selection. ReOpen runs only after the player
		// presses OK.
		var popup = ScreenController.Instance.CreateSimpleMessageWithDetailPopup(
			"party_sell",
			"party_sell",
			null,
			new object[] {
			_materialCharacters.Count,
			GetPrice()
		});
		popup.SetupMiddleButton("ok", (isDown, button) =>
		{
			if (!isDown && popup.enabled)
			{
				popup.Close();
				ReOpen();
			}
		});
		this.sellSe.Play(string.Empty);
		popup.Show();
	}

	protected override bool OnWillChangeIsFavorite(UserCharacterProxy character, bool state)
	{
		foreach (UserCharacterProxy c in this._materialCharacters.Values)
		{
			// Blocks only turning favorite on for a picked character whose flag is currently
			// different. Turning favorite off is always allowed.
			if (c != null && (c.userCharacterId == character.userCharacterId && c.isFavorite != state && state))
			{
				this.ShowProhibitionTheChangePopup();
				return false;
			}
		}
		return true;
	}

	protected void ShowProhibitionTheChangePopup(System.Action callback = null)
	{
		var popup = ScreenController.Instance.CreateSimpleMessagePopup("party_sell_prohibition_the_change");
		popup.SetupMiddleButton("ok", (isDown, button) =>
		{
			if (!isDown && popup.enabled)
			{
				if (callback != null)
				{
					callback();
				}
				popup.Close();
			}
		});
		popup.Show();

	}

	protected override void OnDidChangeIsFavorite(CharacterThumb thumb, bool state)
	{
		// Every position in _materialCharacterIds is checked, and the position doubles as the
		// material box overlay index.
		for (var i = 0; i < this._materialCharacterIds.Count; i++)
		{
			if (this._materialCharacterIds[i] == thumb.Proxy.userCharacterId)
			{
				if (state)
				{
					var materialBoxOverlay = GetMaterialBoxOverlay(i);
					materialBoxOverlay.ShowFavoriteIcon();
				}
				else
				{
					var materialBoxOverlay = GetMaterialBoxOverlay(i);
					materialBoxOverlay.HideFavoriteIcon();
				}
			}
		}

		// The box thumb is updated only when it is currently in the box. A non-party thumb's
		// background follows the new favorite state.
		if (this._deckCharacters.ContainsKey(thumb.Proxy.userCharacterId))
		{
			var userCharacterId = thumb.Proxy.userCharacterId;
			if (state)
			{
				var overlay = GetOrCreateOverlay(this._deckCharacters[userCharacterId]);
				overlay.ShowFavoriteIcon();
				if (!IsPartyCharacterThumb(this._deckCharacters[userCharacterId]))
				{
					overlay.ShowBackground();
				}
			}
			else
			{
				var overlay = GetOrCreateOverlay(this._deckCharacters[userCharacterId]);
				overlay.HideFavoriteIcon();
				if (!IsPartyCharacterThumb(this._deckCharacters[userCharacterId]))
				{
					overlay.HideBackground();
				}
			}

			// A thumb that is picked keeps its background whatever the favorite branch above did.
			if (this._deckCharacters[userCharacterId] != null
			&& this._deckCharacters[userCharacterId].Proxy != null
			&& GetMaterialIndexByUserCharacterId(this._deckCharacters[userCharacterId].Proxy.userCharacterId) >= 0)
			{
				var overlay = GetOrCreateOverlay(this._deckCharacters[userCharacterId]);
				overlay.ShowBackground();
			}
		}
	}

	protected Dictionary<uint, uint> CharacterSellAnalyticsCreateMaterialList(UserCharactersSellRequest request)
	{
		var deck = SG2Instance.User.Data.deck;
		var materialCount = 0;
		if (request.materialUserCharacterIds != null)
		{
			materialCount = request.materialUserCharacterIds.Count;
		}
		if (deck == null || materialCount <= 0)
		{
			return null;
		}

		// Maps master characterId to how many of the sold characters share it. Example: ids
		// resolving to characters 7, 7 and 9 give {7: 2, 9: 1}. Returns null when the deck is null
		// or no ids were sent, and ids missing from the deck are skipped.
		var materials = new Dictionary<uint, uint>(materialCount);
		foreach (var materialUserCharacterId in request.materialUserCharacterIds)
		{
			if (deck.ContainsKey(materialUserCharacterId))
			{
				var materialUserCharacter = deck[materialUserCharacterId];
				if (materialUserCharacter != null)
				{
					if (materials.ContainsKey(materialUserCharacter.characterId))
					{
						materials[materialUserCharacter.characterId]++;
					}
					else
					{
						materials[materialUserCharacter.characterId] = 1;
					}
				}
			}
		}

		return materials;
	}

	protected void CharacterSellAnalytics(UserCharactersSellRequest request, Dictionary<uint, uint> materials)
	{
		// Emits one "party.sell.material" event per master character with its count, then a single
		// "party.sell" event with the total. When materials is null the total event is still sent
		// with 0.
		uint materialNum = 0;
		if (materials != null)
		{
			foreach (var material in materials)
			{
				var analyticsData = new Dictionary<string, string>(4);
				SG2Instance.AddUserSegmentation(analyticsData);
				analyticsData["char_id"] = material.Key.ToString();
				CountlyManager.Emit("party.sell.material", material.Value, analyticsData);
				materialNum += material.Value;
			}
		}
		var _analyticsData = new Dictionary<string, string>(4);
		SG2Instance.AddUserSegmentation(_analyticsData);
		_analyticsData["material_count"] = materialNum.ToString();
		CountlyManager.Emit("party.sell", 1, materialNum, _analyticsData);
	}
}
