/*
 * Shows the characters granted by a gacha pull. ShowResult stores the grants, the deck and a
 * reload callback, downloads the needed resources behind a popup, then builds a GrantCharacterBox,
 * grows the background to fit its rows and slides the box in. Cells are then flipped one at a
 * time. Each new character fades the box out and pushes the grant animation screen; when that
 * screen is destroyed, the box fades back in and the next cell flips. Once every cell has flipped
 * the screen becomes skippable, and a press then fades the box out and leaves. PushContext and
 * PopContext hide and restore this screen around screens pushed on top.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using SG2;

public class GachaResultScreen : SimpleScreen {
	/// <summary>
	/// Returning true makes PopScreen reopen the gacha screen instead of popping.
	/// </summary>
	public delegate bool ShouldReloadGachaSelection();
	
	/// <summary>
	/// Added once to the height computed from the grid rows.
	/// </summary>
	private const float backgroundPaddingTopBottom = 40f;

	public UIWidget background;
	public GameObject resultBoxPrefab;
	protected GrantCharacterBox _grantBox;
	public GameObject animPrefab;
	public SimpleButton outlineButton;
	
	protected IUserCharacterGrantDataMap _characterGrants;
	protected IUserDeckData _deck;
	protected bool _skippableCharacters;
	protected ShouldReloadGachaSelection _shouldReloadGachaSelection;
	public float charactersFadeInDuration = 1f;
	public float charactersFadeOutDuration = 0.5f;
	
	/// <summary>
	/// Looks up each granted user character id in the signed-in user's deck, not the deck given to
	/// ShowResult, and appends that character's animation resources. Ids missing from the deck are
	/// skipped. Nothing is added when grants or the deck is null.
	/// </summary>
	public static void AppendResourceIds (List<string> resourceIds, IUserCharacterGrantDataMap grants)
	{
		UserDeckData deck;
		
		if (grants == null || (deck = SG2Instance.User.Data.deck) == null) {
			return;
		}

		foreach (string userCharacterId in grants.Keys) {
			if (deck.ContainsKey(userCharacterId)) {
				UserCharacterData userCharacterData = deck[userCharacterId];
				if (userCharacterData != null) {
					CharacterGrantAnimationScreen.AppendResourceIds(resourceIds, userCharacterData.characterId);
				}
			}
		}
	}
	
	public override void Close ()
	{
		base.Close ();
		AnimateClose(true, 0.2f);
	}
	
	/// <summary>
	/// Input is disabled, the screen animates out over 0.2 s and is deactivated, and only then does
	/// the base PushContext run.
	/// </summary>
	public override void PushContext ()
	{
		enabled = false;
		StartCoroutine(AnimateOut());
	}
	
	protected IEnumerator AnimateOut ()
	{
		yield return StartCoroutine(AnimateInOut(false, 0.2f));
		
		NGUIUtils.SetActiveDownwards(gameObject, false);
		
		base.PushContext();
	}
	
	public override void PopContext ()
	{
		NGUIUtils.SetActiveDownwards(gameObject, true);
		
		StartCoroutine(AnimateIn());
	}
	
	protected IEnumerator AnimateIn ()
	{
		// Animations are reset and one frame is waited out before animating in. Input is
		// re-enabled before the base PopContext runs.
		AnimationReset(false);
		
		yield return new WaitForEndOfFrame();
		
		yield return StartCoroutine(AnimateInOut(true, 0.2f));
		enabled = true;
		
		base.PopContext();
	}
	
	public void ShowResult(IUserCharacterGrantDataMap grants, IUserDeckData deck, ShouldReloadGachaSelection shouldReloadGachaSelection)
	{
		_shouldReloadGachaSelection = shouldReloadGachaSelection;
		_characterGrants = grants;
		_deck = deck;
		GetResourcesAndInitialize ();
	}

	protected void GetResourcesAndInitialize ()
	{
		// Capacity assumes about three resource ids per grant.
		List<string> resourceIds = new List<string>(_characterGrants.Count * 3);
		AppendResourceIds(resourceIds, _characterGrants);

		// Initialize runs from the download callback whatever resourceError holds, after closing
		// the popup if there is one.
		ScreenController.Instance.DownloadResourcesWithPopup(resourceIds, true, true,
			delegate(ClientResourceError resourceError, ScreenController.ResourceMapDownloadState downloadStates, DownloadPopup popup) {
				if (popup != null) {
					popup.Close();
				}

				Initialize ();
			});
	}
	
	protected void Initialize ()
	{
		GameObject grantBoxPrefab = NGUIUtils.Instantiate (resultBoxPrefab, _transform, resultBoxPrefab.transform);
		_grantBox = grantBoxPrefab.GetComponent<GrantCharacterBox>();
		
		// AdjustBackgroundHeight needs _grantBox, so it must follow the assignment above.
		AdjustBackgroundHeight();
		
		_grantBox.Load(background, _characterGrants, null);
		// SlideIn's completion starts the flip chain with FlipNextCharacter.
		_grantBox.SlideIn(FlipNextCharacter);
		
		InitializeActions ();
	}
	
	protected void AdjustBackgroundHeight ()
	{
		if (background != null && _characterGrants != null && _grantBox != null) {
			float szY = 0f;
			
			GrantCharacterBox grantCharacterBox = _grantBox.GetComponent<GrantCharacterBox>();
			if (grantCharacterBox != null && grantCharacterBox.MaxColumns != 0) {
				// Example: 7 grants, 5 columns and a cell height of 100 give ceil(1.4) = 2 rows,
				// so 200 + 40 = 240. With 0 columns only the padding is used.
				szY = Mathf.CeilToInt((float)_characterGrants.Count / (float)grantCharacterBox.MaxColumns) * grantCharacterBox.cellHeight;
			}
		
			float bgH = szY + backgroundPaddingTopBottom;
			
			Vector3 scale = background.transform.localScale;
			// The background only ever grows, never shrinks.
			if (scale.y < bgH) {
				scale.y = bgH;
				background.transform.localScale = scale;
			}
		}
	}
	
	protected void InitializeActions ()
	{
		outlineButton.OnPressDelegate = new SimpleButton.OnPressHandler(
			delegate (bool isDown, SimpleButton button) {
				// Acts only on press-down while enabled. Input is disabled during the skip so a
				// second press is ignored.
				if (enabled && isDown) {
					enabled = false;
					SkipCurrent();
					enabled = true;
				}
			});
	}
	
	protected void SkipCurrent ()
	{
		// The flag is true only after every cell has flipped. It is cleared so the fade-out and
		// screen exit happen once.
		if (_skippableCharacters) {
			_skippableCharacters = false;
			_grantBox.FadeOut(charactersFadeOutDuration, new TweenDelegate.TweenCallback(PopScreen));
		}
	}
	
	protected void PopScreen ()
	{
		// Reopens the gacha screen when the callback returns true. Otherwise, including when there
		// is no callback, it pops back.
		if (_shouldReloadGachaSelection != null && _shouldReloadGachaSelection()) {
			MenuController.Instance.ShowGachaScreen(false);
		} else {
			ScreenController.Instance.PopScreen(null);
		}
	}
	
	protected void FlipNextCharacter ()
	{
		// Either flips the next cell, which leads to OnDidFlipCharacter, or ends the chain once no
		// cells are left.
		GrantCharacterBoxCell next = _grantBox.GetNextFlipCell();
		if (next != null) {
			_grantBox.FlipNext(OnDidFlipCharacter);
		} else {
			OnDidFlipCharacters ();
		}
	}
	
	protected void OnWillFlipNewCharacter (GrantCharacterBoxCell cell)
	{
		_grantBox.FadeOut(charactersFadeOutDuration,
			delegate() {
				OnWillShowCharacter(cell);
			});
	}
	
	protected void OnWillShowCharacter (GrantCharacterBoxCell cell)
	{
		ScreenController.Instance.PushScreen(animPrefab,
			delegate(SimpleScreen screen) {
				// Declared before it is assigned so the handler can clear itself. That keeps
				// OnDidShowCharacter to one call even if the destroy event fires again.
				SimpleScreen.OnWillDestroyHandler onWillDestroyHandler = null;
				
				CharacterGrantAnimationScreen charaScreen = (CharacterGrantAnimationScreen)screen;
				
				onWillDestroyHandler = new SimpleScreen.OnWillDestroyHandler(
					delegate (SimpleScreen SimpleScreen) {
						if (onWillDestroyHandler != null) {
							onWillDestroyHandler = null;
							OnDidShowCharacter();
						}
					});
				
				screen.OnWillDestroy += onWillDestroyHandler;

				// The animation screen is loaded only after the destroy handler is attached.
				charaScreen.LoadCharacter (cell.Proxy);
			});
	}
	
	protected void OnDidShowCharacter ()
	{
		_grantBox.FadeIn(charactersFadeInDuration,
			delegate() {
				FlipNextCharacter();
			});
	}
	
	protected void OnDidFlipCharacter (GrantCharacterBoxCell cell)
	{
		// For a new character, other new grants with the same characterId have isNew cleared, so
		// duplicates play the animation once. Example: two new grants of the same character play
		// the animation on the first flip; the second then flips straight on.
		if (_characterGrants[cell.Proxy.userCharacterId].isNew) {
			if (_characterGrants != null && _deck != null) {
				foreach (KeyValuePair<string, UserCharacterGrantData> _pair in _characterGrants) {
					if (_pair.Key != cell.Proxy.userCharacterId &&
					 _pair.Value.isNew == true && _deck.ContainsKey(_pair.Key)) {
						 
						UserCharacterData _data = _deck[_pair.Key];
						// Grants of a different character keep their isNew flag.
						if (_data.characterId != cell.Proxy.characterId) {
							continue;
						}

						_pair.Value.isNew = false;
					}
				}
			}
		
			OnWillFlipNewCharacter(cell);
		} else {
			FlipNextCharacter();
		}
	}
	
	/// <summary>
	/// All cells have flipped, so the screen is marked skippable.
	/// </summary>
	protected void OnDidFlipCharacters ()
	{
		OnDidAnimateCharacters ();
	}
	
	protected void OnDidAnimateCharacters ()
	{
		_skippableCharacters = true;
	}
}
