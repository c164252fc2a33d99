/*
 * Shows one or more user characters as a horizontally swipeable strip of full-size textures, with
 * a shared info panel that cycles through information, flavor text and illustration-only modes.
 * LoadCharacters builds one grid cell per character in a coroutine, and every LateUpdate derives
 * the centered index from the panel's scroll offset to drive the prev/next buttons, info reloading
 * and texture loading. Only the centered character and its two neighbours keep textures, tracked
 * in a three-slot table; neighbours not yet one cell away wait for a short settle timer. Fortify
 * and evolution entry points also stage banners and stat animations comparing a before and after
 * character, and favorite toggles are batched and sent to the server before the screen pops.
 */
using UnityEngine;
using SG2;
using System;
using System.Collections;
using System.Collections.Generic;

public class CharacterDetailSliderScreen : SimpleScreen
{
	/// <summary>
	/// Seconds the strip must stay still after a texture finishes loading before a distant
	/// neighbour may start loading; Close also passes it to AnimateClose.
	/// </summary>
	protected const float LAZY_LOAD_DELAY = 0.2f;
	
	/// <summary>
	/// Index of the character whose data the info panel last loaded; -1 until the first load.
	/// </summary>
	protected int _infoIndex = -1;
	public enum ScreenStatus
	{
		INFORMATION,
		FLAVOR_TEXT,
		ILLUST,
	}
	public delegate void OnDidLoadCharacterHandler(UserCharacterProxy character, bool success);
	public delegate void OnDidPressActionButtonHandler();
	protected CharacterDetailTexture.VerticalAlignment _textureVAlign = CharacterDetailTexture.VerticalAlignment.Center;
	public GameObject texturePrefab;
	public GameObject infoPrefab;
	public SimpleButton backButton;
	public SimpleButton prevButton;
	public TweenPosition prevButtonTweenPos;
	public SimpleButton nextButton;
	public TweenPosition nextButtonTweenPos;
	public SimpleButton openInfoButton;
	public Transform actionButtonContainer;
	public SimpleButton actionButton;
	public I18n.LocalizableBase localizedActionButton;
	protected UIAnchorExAnimator _backButtonAnimator;
	protected List<UserCharacterProxy> _characters;
	protected UserCharacterProxy _beforeFortifyCharacter;
	protected UserCharacterProxy _afterFortifyCharacter;
	protected List<CharacterDetailTexture> _characterTextures;
	protected bool _isFortify;
	protected bool _isEvolution;
	protected bool _isBack;
	protected bool _isCatalog;
	protected Transform _infoContainer;
	protected CharacterDetailInfo _info;
	protected CharacterLevelUpBanner _levelUpBanner;
	protected CharacterFortifyBonusBanner _fortifyBonusBanner;
	protected CharacterSkillLevelUpBanner _skillLevelUpBanner;
	public FortifySuccessType successType;
	public GameObject levelUpBannerPrefab;
	public GameObject fortifyBonusBannerPrefab;
	public GameObject skillLevelUpBannerPrefab;
	public ScreenStatus screenStatus;
	protected bool _allowBack = true;
	protected bool _allowInfo = true;
	protected bool _showInfoOnLoad = true;
	protected bool _lockEnabled;
	protected Dictionary<string, bool> _edittingIsFavorite;
	protected CharacterDetailInfo.OnWillChangeIsFavoriteHandler _onWillChangeIsFavorite;

	protected UIAnchorExAnimator _animator;
	protected UIDraggablePanel _draggablePanel;
	protected UIGrid _grid;
	protected Transform _gridTrans;
	protected UICenterOnChild _centerOnChild;
	protected UIStretchEx _outline;

	/// <summary>
	/// Lazy-load gate: cleared by ResetLazyLoadCharacterTextureTimer, set again by
	/// UpdateLazyLoadCharacterTexture once _waitUntilLoadTexture runs out.
	/// </summary>
	protected bool _canLoadTexture = true;
	protected float _waitUntilLoadTexture = -1.0f;
	protected int _lastWaitFrameCount;

	/// <summary>
	/// Scroll position in cell units, e.g. 2.4 when the strip sits 40% of the way from cell 2 to
	/// cell 3.
	/// </summary>
	protected float _center;
	protected float _centerCoord;
	/// <summary>
	/// Negative infinity never equals a real coordinate, so the first UpdateVisibility after a
	/// reset always refreshes the buttons.
	/// </summary>
	protected float _lastCenterCoord = float.NegativeInfinity;
	/// <summary>
	/// Up to three character indices whose textures are loaded, i.e. the current one and its two
	/// neighbours; -1 marks a free slot.
	/// </summary>
	protected int[] _usedTextures = new int[] { -1, -1, -1 };

	protected Transform _bannerContainer;
	protected Transform _lowBannerContainer;
	protected MatchingManager _matchingManager;
	public event OnDidLoadCharacterHandler OnDidLoadCharacter;
	
	private bool isInformation(ScreenStatus screenStatus) {
		return screenStatus == ScreenStatus.INFORMATION;
	}
	private bool isFlavorText(ScreenStatus screenStatus) {
		return screenStatus == ScreenStatus.FLAVOR_TEXT;
	}
	private bool isIllust(ScreenStatus screenStatus) {
		return screenStatus == ScreenStatus.ILLUST;
	}
	public bool AllowBack
	{
		get
		{
			return _allowBack;
		}
		set
		{
			_allowBack = value;
		}
	}

	public bool AllowInfo
	{
		get
		{
			return _allowInfo;
		}
		set
		{
			_allowInfo = value;
		}
	}

	public bool ShowInfoOnLoad
	{
		get
		{
			return _showInfoOnLoad;
		}
		set
		{
			_showInfoOnLoad = value;
		}
	}

	public bool LockEnabled
	{
		get
		{
			return _lockEnabled;
		}
		set
		{
			_lockEnabled = value;
		}
	}

	public CharacterDetailInfo.OnWillChangeIsFavoriteHandler OnWillChangeIsFavorite
	{
		get
		{
			return _onWillChangeIsFavorite;
		}
		set
		{
			_onWillChangeIsFavorite = value;
		}
	}

	/// <summary>
	/// Nearest cell to the scroll position, e.g. 2.4 gives 2 and 2.6 gives 3.
	/// </summary>
	protected int CurrentIndex
	{
		get
		{
			return Mathf.RoundToInt(_center);
		}
	}

	public MatchingManager MatchingMngr
	{
		get
		{
			return _matchingManager;
		}
		set
		{
			_matchingManager = value;
		}
	}

	public override void Instantiate()
	{
		base.Instantiate();

		_backButtonAnimator = _transform.Find("TopPanel/BackButton").GetComponent<UIAnchorExAnimator>();
		_animator = _transform.Find("BottomPanel").GetComponent<UIAnchorExAnimator>();
		_draggablePanel = _transform.Find("BottomPanel/DraggablePanel").GetComponent<UIDraggablePanel>();
		_grid = _draggablePanel.GetComponentInChildren<UIGrid>();
		_centerOnChild = _grid.GetComponent<UICenterOnChild>();
		_outline = _transform.Find("BottomPanel/Outline").GetComponent<UIStretchEx>();
		_infoContainer = _transform.Find("MiddlePanel");
		_bannerContainer = _transform.Find("TopPanel/BannerContainer");
		_lowBannerContainer = _transform.Find("TopPanel/LowBannerContainer");
		_edittingIsFavorite = new Dictionary<string, bool>();
		_matchingManager = base.gameObject.GetComponent<MatchingManager>();
	}

	public override void Show()
	{
		base.Show();
		OnShown();
	}

	public override void Close()
	{
		base.Close();
		
		// Closing is also animated with the lazy-load delay constant.
		AnimateClose(true, LAZY_LOAD_DELAY);
	}
	
	/// <summary>
	/// Relabels the action button and rebinds it so the handler runs on release while this screen
	/// is enabled, then activates the button's container.
	/// </summary>
	public void UpdateAction(string key, OnDidPressActionButtonHandler handler)
	{
		localizedActionButton.I18nKey = key;
		localizedActionButton.UpdateTranslation();
		
		actionButton.OnPressDelegate = delegate (bool isDown, SimpleButton button) {
			if (enabled && !isDown)
			{
				handler();
			}
		};
		
		NGUIUtils.SetActiveDownwards(actionButtonContainer, true);
	}

	/// <summary>
	/// Flags are set before LoadCharacter because InitializeActions, run inside it, reads them to
	/// choose what the info button does.
	/// </summary>
	public void LoadCharacterWithFortifyAction(UserCharacterProxy before, UserCharacterProxy after)
	{
		_isEvolution = _isBack = false;
		_isFortify = true;
		_beforeFortifyCharacter = before;
		_afterFortifyCharacter = after;
		LoadCharacter(after);
	}

	public void LoadCharacterWithEvolutionAction(UserCharacterProxy before, UserCharacterProxy after)
	{
		_isFortify = _isBack = false;
		_isEvolution = true;
		_beforeFortifyCharacter = before;
		_afterFortifyCharacter = after;

		LoadCharacter(after);
	}

	/// <summary>
	/// Only the before character is stored here, so the fortify comparison in AddCharacters, which
	/// needs both, is not started by this path.
	/// </summary>
	public void LoadCharacterWithBackScreenAction(UserCharacterProxy before, UserCharacterProxy after)
	{
		_isFortify = _isEvolution = false;
		_isBack = true;
		_beforeFortifyCharacter = before;
		LoadCharacter(after);
	}

	public void LoadCharacter(UserCharacterProxy character, bool isCatalog = false)
	{
		_isCatalog = isCatalog;
		LoadCharacters(new List<UserCharacterProxy>() { character });
	}

	/// <summary>
	/// Replaces the list and its textures, then adds the cells one per step in a coroutine;
	/// repeated presses must not use the list before AddCharacters fills it, since
	/// HasCharacterIndex checks the textures list.
	/// </summary>
	public void LoadCharacters(List<UserCharacterProxy> characters)
	{
		_characters = characters;
		_characterTextures = new List<CharacterDetailTexture>(_characters.Count);

		InitializeList();
		InitializeActions();
		StartCoroutine(AddCharacters());
	}

	/// <summary>
	/// Forces the outline stretch to size itself once and then freezes it, so its scale becomes a
	/// fixed cell size for the grid.
	/// </summary>
	protected void InitializeList()
	{
		_outline.ForceUpdate();
		_outline.enabled = false;

		Vector3 size = _outline.transform.localScale;
		_gridTrans = _grid.transform;
		_grid.cellWidth = size.x;
		_grid.cellHeight = size.y;
		_grid.enabled = true;
		_centerOnChild.enabled = true;
	}

	/// <summary>
	/// The first cell appears, then the panel animation plays and the info opens; later cells
	/// follow after the animation's duration, then at gaps of two frames capped at 0.05 seconds.
	/// </summary>
	protected IEnumerator AddCharacters()
	{
		float waitTime = 0;
		int len = _characters.Count;
		// Dragging is only possible when there is more than one character to swipe between.
		_draggablePanel.enabled = (len > 1);

		for (int i = 0; i < len; i++)
		{
			if (i > 0)
			{
				yield return new WaitForSeconds(waitTime);
				yield return new WaitForEndOfFrame();
			}

			AddCharacter();

			if (i == 0)
			{
				yield return new WaitForEndOfFrame();

				_animator.Play(true);
				if (_showInfoOnLoad) {
					displayInformation(0);
				}
				waitTime = _animator.duration;
			}
			else
			{
				waitTime = Mathf.Min(Time.deltaTime * 2, 0.05f);
			}

			// The fortify comparison reads _info, so it relies on displayInformation having
			// created the panel for the first cell.
			if (_beforeFortifyCharacter != null && _afterFortifyCharacter != null)
			{
				if (_isFortify)
				{
					CompareFortifiedCharacter();
				}
				else if (_isEvolution)
				{
					CompareFortifiedCharacterEvolution();
				}

			}
		}
	}

	/// <summary>
	/// Each new cell repositions the grid and clamps the scroll, then forces a full visibility pass
	/// because the layout changed.
	/// </summary>
	protected void UpdateList()
	{
		_grid.Reposition();
		_draggablePanel.RestrictWithinBounds(true);
		_lastCenterCoord = float.NegativeInfinity;
		UpdateVisibility();
	}

	protected void AddCharacter()
	{
		GameObject obj = NGUIUtils.Instantiate(texturePrefab, _gridTrans, texturePrefab.transform);
		CharacterDetailTexture item = obj.GetComponent<CharacterDetailTexture>();

		_characterTextures.Add(item);
		UpdateList();
	}

	protected bool NeedsCharacterTexture(int index)
	{
		return HasCharacterIndex(index) && !IsCharacterTextureUsed(index);
	}

	/// <summary>
	/// Loads only when the index is valid, not already held and a slot is free; on completion the
	/// texture is realigned, listeners are told and the lazy-load timer restarts, so the next
	/// distant neighbour waits LAZY_LOAD_DELAY.
	/// </summary>
	protected void LoadCharacterTexture(int index)
	{
		if (NeedsCharacterTexture(index) && AllocCharacterTextureIndex(index))
		{
			CharacterDetailTexture texture;
			if ((texture = GetCharacterIndexTexture(index)) != null)
			{
				texture.Load(_characters[index], false, true, delegate(ResourceUITexture tex, bool success) {
					texture.SetVerticalAlignment(_textureVAlign, true);
					if (OnDidLoadCharacter != null)
					{
						OnDidLoadCharacter(_characters[index], success);
					}
					ResetLazyLoadCharacterTextureTimer();
				});
			}
		}
	}

	protected void UnloadCharacterTexture(int index)
	{
		CharacterDetailTexture tex;
		if ((tex = GetCharacterIndexTexture(index)) != null)
		{
			tex.Unload();
		}
	}

	protected void ResetLazyLoadCharacterTextureTimer()
	{
		_canLoadTexture = false;
		_waitUntilLoadTexture = LAZY_LOAD_DELAY;
		_lastWaitFrameCount = Time.frameCount;
	}

	/// <summary>
	/// A neighbour closer than one cell loads at once even while the timer runs, e.g. at center 2.4
	/// index 3 (distance 0.6) loads but index 1 (distance 1.4) waits.
	/// </summary>
	protected void LazyLoadCharacterTexture(int index, float dist)
	{
		if (_canLoadTexture || dist < 1)
		{
			LoadCharacterTexture(index);
		}
	}

	/// <summary>
	/// Counts down at most once per frame and only while the strip is still, since _lastCenterCoord
	/// differs from _centerCoord during a frame in which the position moved.
	/// </summary>
	protected void UpdateLazyLoadCharacterTexture()
	{
		if (_canLoadTexture || _lastWaitFrameCount == Time.frameCount || _lastCenterCoord != _centerCoord)
		{
			return;
		}

		_lastWaitFrameCount = Time.frameCount;
		_waitUntilLoadTexture -= Time.deltaTime;
		// A remaining wait longer than the full delay is cleared to -1, so the check below allows
		// loading at once.
		if (_waitUntilLoadTexture > LAZY_LOAD_DELAY)
		{
			_waitUntilLoadTexture = -1.0f;
		}

		if (_waitUntilLoadTexture <= 0)
		{
			_canLoadTexture = true;
		}
	}

	/// <summary>
	/// Creates the shared info panel on first use and copies the lock and favorite settings to it;
	/// later calls only reload character data.
	/// </summary>
	protected void LoadCharacterInfo(int index)
	{
		if (!HasCharacterIndex(index))
		{
			return;
		}

		if (_info == null)
		{
			_info = getCharacterInfo();
			_info.LockEnabled = _lockEnabled;
			_info.OnWillChangeIsFavorite = _onWillChangeIsFavorite;

			if (_lockEnabled)
			{
				// Removing before adding keeps the handler subscribed once even if this setup runs
				// again.
				_info.OnDidChangeIsFavorite -= OnDidChangeIsFavorite;
				_info.OnDidChangeIsFavorite += OnDidChangeIsFavorite;
			}
		}

		_info.LoadCharacter(_characters[index], GetEdittingIsFavorite(_characters[index]), _isCatalog);
		_infoIndex = index;
	}
	
	/// <summary>
	/// Unlike LoadCharacterInfo, a panel created here gets no lock or favorite-handler setup.
	/// </summary>
	private void loadFlavorText(int index)
	{
		if (!HasCharacterIndex(index))
		{
			return;
		}
		if (_info == null)
		{
			_info = getCharacterInfo();
		}
		
		_info.setFlavorText(_characters[index]);
		_infoIndex = index;
	}
	
	private CharacterDetailInfo getCharacterInfo()
	{
		return NGUIUtils.Instantiate(infoPrefab, _infoContainer, infoPrefab.transform).GetComponent<CharacterDetailInfo>();
	}
	
	/// <summary>
	/// Skips the work when the alignment is unchanged, and stores it even before textures exist so
	/// that texture loads apply it.
	/// </summary>
	protected void SetTextureVerticalAlignment(CharacterDetailTexture.VerticalAlignment align)
	{
		if (align == _textureVAlign)
		{
			return;
		}

		_textureVAlign = align;
		if (_characterTextures == null)
		{
			return;
		}

		foreach (CharacterDetailTexture tex in _characterTextures)
		{
			if (tex != null)
			{
				tex.SetVerticalAlignment(_textureVAlign, !tex.IsLoaded);
			}
		}
	}

	//! visibility update index -> button display
	public void UpdateVisibility()
	{
		if (_draggablePanel == null || _grid == null)
		{
			return;
		}

		// Dragging left makes the panel's x negative, so it is negated; e.g. x = -1536 with
		// 640-wide cells gives coordinate 1536 and center 2.4.
		_centerCoord = -_draggablePanel.panel.cachedTransform.localPosition.x;
		_center = _centerCoord / _grid.cellWidth;

		UpdateLazyLoadCharacterTexture();
		if (_centerCoord != _lastCenterCoord)
		{
			_lastCenterCoord = _centerCoord;
			UpdateActions();
		}

		int cur = CurrentIndex;
		int next = cur + 1;
		int prev = cur - 1;
		float prevDist = Mathf.Abs(_center - prev);
		float nextDist = Mathf.Abs(_center - next);
		// Frees textures outside prev..next before loading, so a slot is free for the new window.
		FreeUnusedCharacterTextures(prev, next);
		LoadCharacterTexture(cur);
		// The nearer neighbour gets the first chance at a slot and the immediate load.
		if (nextDist <= prevDist)
		{
			LazyLoadCharacterTexture(next, nextDist);
			LazyLoadCharacterTexture(prev, prevDist);
		}
		else
		{
			LazyLoadCharacterTexture(prev, prevDist);
			LazyLoadCharacterTexture(next, nextDist);
		}

		// Once all three are loaded or out of range, the timer restarts, so a newly needed
		// neighbour again waits LAZY_LOAD_DELAY unless closer than one cell.
		if (!NeedsCharacterTexture(cur) && !NeedsCharacterTexture(next) && !NeedsCharacterTexture(prev))
		{
			ResetLazyLoadCharacterTextureTimer();
		}
		
		// In illustration mode the hidden panel still follows the swipe, so its data matches the
		// character when information mode returns.
		if (_info != null && isIllust(screenStatus) && cur != _infoIndex) {
			LoadCharacterInfo(cur);
		}
	}
	
	protected void LateUpdate()
	{
		UpdateVisibility();
	}
	
	/// <summary>
	/// Shows the before character first, then the stat animation starts after the bonus banner
	/// closes, or at once if the success type is missing or equal to 1.
	/// </summary>
	protected void CompareFortifiedCharacter()
	{
		if (_beforeFortifyCharacter == null || _afterFortifyCharacter == null)
		{
			return;
		}

		_info.LoadCharacter(_beforeFortifyCharacter, GetEdittingIsFavorite(_beforeFortifyCharacter), false);

		if (successType != null && successType.type != 1u)
		{
			GameObject obj = NGUIUtils.Instantiate(fortifyBonusBannerPrefab, _bannerContainer, null);
			_fortifyBonusBanner = obj.GetComponent< CharacterFortifyBonusBanner >();
			_fortifyBonusBanner.SetFortifySuccessType(successType);
			_fortifyBonusBanner.OnWillCloseDelegate = delegate() {
				ShowBanner();
			};
			_fortifyBonusBanner.Appear();
		}
		else
		{
			ShowBanner();
		}
	}
	
	/// <summary>
	/// Hands the info panel four callbacks for its fortify animation: show the level-up banner,
	/// show the skill level-up banner, stop the level-up banner's particle loop, and nothing.
	/// </summary>
	protected void ShowBanner()
	{
		if (_beforeFortifyCharacter == null || _afterFortifyCharacter == null)
		{
			return;
		}

		_info.FortifySetup(_beforeFortifyCharacter,
				                    delegate()
				                    {
										ShowLevelUpBanner();
				                    },
		                            delegate()
		                            {
										ShowSkillLevelUpBanner();
									},
		                            delegate()
		                            {
                                        if (_levelUpBanner != null)
                                        {
                                            _levelUpBanner.IsPartycleLoop = false;
                                        }
									},
		                            delegate()
		                            {
									});

		// Two different animation paths are taken depending on whether the panel reports max
		// level; the max-level path runs as a coroutine with a delay.
		if (_info.IsLevelMax())
		{
			StartCoroutine(_info.FortifyAnimationDelay(_afterFortifyCharacter));
		}
		else
		{
			_info.FortifyAnimation(_afterFortifyCharacter);
			_info.SkillLevelUp(_afterFortifyCharacter);
		}
	}

	/// <summary>
	/// The first call creates the banner; later calls replay its emphasis on the existing one.
	/// </summary>
	protected void ShowLevelUpBanner()
	{
		if (_levelUpBanner == null)
		{
			GameObject obj = NGUIUtils.Instantiate(levelUpBannerPrefab, _bannerContainer, null);
			_levelUpBanner = obj.GetComponent< CharacterLevelUpBanner >();
			_levelUpBanner.SetLevelUpBanner();
		}
		else
		{
            _levelUpBanner.EnphasizeAppear();
        }
	}
	
	protected void ShowSkillLevelUpBanner()
	{
		if (_skillLevelUpBanner == null)
		{
			GameObject obj = NGUIUtils.Instantiate(skillLevelUpBannerPrefab, _lowBannerContainer, null);
			_skillLevelUpBanner = obj.GetComponent< CharacterSkillLevelUpBanner >();
			_skillLevelUpBanner.Appear();
		}
		else
		{
            _skillLevelUpBanner.EnphasizeAppear();
		}
	}

	/// <summary>
	/// Always creates a new banner, using the limit-break variant.
	/// </summary>
	protected void CompareFortifiedCharacterEvolution()
	{
		GameObject obj = NGUIUtils.Instantiate(levelUpBannerPrefab, _bannerContainer, null);
		_levelUpBanner = obj.GetComponent< CharacterLevelUpBanner >();
		_levelUpBanner.SetLimitBreakBanner();
	}

	protected bool IsCharacterTextureUsed(int index)
	{
		for (int i = 0; i < _usedTextures.Length; i++)
		{
			if (_usedTextures[i] == index)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Takes the first free slot; returns false when all three are taken, and the caller then skips
	/// loading.
	/// </summary>
	protected bool AllocCharacterTextureIndex(int index)
	{
		for (int i = 0; i < _usedTextures.Length; i++)
		{
			if (_usedTextures[i] < 0)
			{
				_usedTextures[i] = index;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Keeps only indices inside previous..next, e.g. after moving from 2 to 3 the window is 2..4,
	/// so a slot holding 1 is unloaded and freed.
	/// </summary>
	protected void FreeUnusedCharacterTextures(int previous, int next)
	{
		for (int i = 0; i < _usedTextures.Length; i++)
		{
			int index = _usedTextures[i];
			if (index >= 0 && (index < previous || index > next))
			{
				UnloadCharacterTexture(index);
				_usedTextures[i] = -1;
			}
		}
	}

	protected CharacterDetailTexture GetCharacterIndexTexture(int index)
	{
		if (!HasCharacterIndex(index))
		{
			return null;
		}

		return _characterTextures[index];
	}

	protected bool HasCharacterIndex(int index)
	{
		return _characterTextures != null && index >= 0 && index < _characterTextures.Count;
	}

	/// <summary>
	/// The info button's role depends on mode: fortify steps through the result, back-screen mode
	/// leaves, otherwise it cycles display modes.
	/// </summary>
	protected void InitializeActions()
	{
		backButton.OnPressDelegate = OnBackPressed;
		backButton.enabled = true;
		nextButton.OnPressDelegate = OnNextButtonPressed;
		prevButton.OnPressDelegate = OnPrevButtonPressed;
		if (_isFortify)
		{
			openInfoButton.OnPressDelegate = OnFortifyPressed;
		}
		else if (_isBack)
		{
			openInfoButton.OnPressDelegate = OnBackPressed;
		}
		else
		{
			openInfoButton.OnPressDelegate = OnOpenInfoButtonPressed;
		}
		UpdateActions();
	}

	/// <summary>
	/// Prev and next are hidden at the ends of the list; with a single character both stay hidden.
	/// </summary>
	protected void UpdateActions()
	{
		bool b;
		int cur = CurrentIndex;
		b = HasCharacterIndex(cur - 1);
		prevButton.enabled = b;
		prevButtonTweenPos.enabled = b;
		NGUIUtils.SetActiveSelf(prevButton, b);

		b = HasCharacterIndex(cur + 1);
		nextButton.enabled = b;
		nextButtonTweenPos.enabled = b;
		NGUIUtils.SetActiveSelf(nextButton, b);

		openInfoButton.enabled = HasCharacterIndex(cur);
	}
	
	/// <summary>
	/// Loads the target texture first, then springs the panel to the negated cell position, which
	/// centers that cell, at the same strength as the centering component.
	/// </summary>
	protected void CenterOnCharacter(int index)
	{
		CharacterDetailTexture t;
		if ((t = GetCharacterIndexTexture(index)) != null)
		{
			LoadCharacterTexture(index);
			Vector3 to = new Vector3(-t.transform.localPosition.x, 0, 0);
			SpringPanel.Begin(_draggablePanel.gameObject, to, _centerOnChild.springStrength);
		}
	}
	
	/// <summary>
	/// Actions are refreshed first so the enabled check below matches the current scroll position.
	/// </summary>
	protected void OnPrevButtonPressed(bool isDown, SimpleButton button)
	{
		UpdateActions();
		if (enabled && prevButton.enabled && !isDown)
		{
			CenterOnCharacter(CurrentIndex - 1);
		}
	}
	
	protected void OnNextButtonPressed(bool isDown, SimpleButton button)
	{
		UpdateActions();
		if (enabled && nextButton.enabled && !isDown)
		{
			CenterOnCharacter(CurrentIndex + 1);
		}
	}

	protected void OnBackPressed(bool isDown, SimpleButton button)
	{
		// _allowBack is cleared just before popping so later presses can't pop again; with pending
		// favorite edits the pop waits for the server's success.
		if (enabled && !isDown && _allowBack)
		{
			if (_lockEnabled && _edittingIsFavorite.Count > 0)
			{
				SendUserCharacterFavoriteSet(delegate() {
					_allowBack = false;
					ScreenController.Instance.PopScreen();
				});
			}
			else
			{
				_allowBack = false;
				ScreenController.Instance.PopScreen();
			}
		}
	}

	protected delegate void UserCharacterFavoriteSetSucceedHandler();
	/// <summary>
	/// Sends every pending favorite edit in one request and runs the callback only on success; on
	/// error the callback is skipped and the screen stays.
	/// </summary>
	protected void SendUserCharacterFavoriteSet(UserCharacterFavoriteSetSucceedHandler callback)
	{
		UserCharactersFavoriteDataMap charactersFavorite = new UserCharactersFavoriteDataMap();
		string debugOutput = string.Empty;
		
		foreach (string characterId in _edittingIsFavorite.Keys)
		{
			charactersFavorite.Add(characterId, _edittingIsFavorite[characterId]);

			if (!string.IsNullOrEmpty(debugOutput))
			{
				debugOutput += ", ";
			}
			debugOutput += "{id:" + characterId + " value:" + _edittingIsFavorite[characterId] + "}";
		}
		
		UserCharactersFavoriteSetRequest request = new UserCharactersFavoriteSetRequest();
		request.userCharactersFavorites = charactersFavorite;
		
		UserCharactersFavoriteSetAPI api = new UserCharactersFavoriteSetAPI(request);
		ScreenController.Instance.ExecuteClientAPI(api, "characters_favorite_set", delegate(APIError error) {
			if (error != null)
			{
				return true;
			}

			if (callback != null)
			{
				callback();
			}

			return true;
		}, UserCharacterFavoriteSetAPIErrorDialogTypeHandler);
	}

	/// <summary>
	/// Chooses the error dialog for a failed favorite-set request, defaulting to one offering both
	/// cancel and retry.
	/// </summary>
	private ScreenController.APIErrorDialogType UserCharacterFavoriteSetAPIErrorDialogTypeHandler(APIError error, string context)
	{
		ScreenController.APIErrorDialogType ret = ScreenController.APIErrorDialogType.CANCEL_RETRY;
		switch (error.Code)
		{
			case "":
				ret = ScreenController.APIErrorDialogType.CANCEL;
				break;
		}

		return ret;
	}

	/// <summary>
	/// Info is shown only when allowed; this mode puts the texture at the top and brings in the
	/// back button.
	/// </summary>
	protected void displayInformation(int index)
	{
		if (_allowInfo && HasCharacterIndex(index)) {
			LoadCharacterInfo(index);
			SetTextureVerticalAlignment(CharacterDetailTexture.VerticalAlignment.Top);
			_backButtonAnimator.Play(true);
			screenStatus = ScreenStatus.INFORMATION;
			_info.informationAnimator();
		}
		
	}
	
	private void displayFlavorText(int index)
	{
		if (_info != null)
		{
			loadFlavorText(index);
			_backButtonAnimator.Play(false);
			screenStatus = ScreenStatus.FLAVOR_TEXT;
			SetTextureVerticalAlignment(CharacterDetailTexture.VerticalAlignment.Center);
			_info.flavorTextAnimator();
		}
	}
	
	protected void displayIllust()
	{
		if (_info != null)
		{
			_backButtonAnimator.Play(false);
			screenStatus = ScreenStatus.ILLUST;
			SetTextureVerticalAlignment(CharacterDetailTexture.VerticalAlignment.Center);
			_info.illustAnimator();
		}
	} 
	
	/// <summary>
	/// Each press advances information, then flavor text, then illustration, then back to
	/// information.
	/// </summary>
	protected void OnOpenInfoButtonPressed(bool isDown, SimpleButton button)
	{
		UpdateActions();
		if (enabled && openInfoButton.enabled && !isDown)
		{
			if (isInformation(screenStatus)) {
				displayFlavorText(CurrentIndex);
			}
			else if (isFlavorText(screenStatus)) {
				displayIllust();
			}
			else if (isIllust(screenStatus)) {
				displayInformation(CurrentIndex);
			}
		}
	}

	/// <summary>
	/// Each press finishes one stage: first closing the bonus banner, which starts the stat
	/// animation, then fixing the fortify result and closing the skill banner; only a press with
	/// nothing left to finish goes back.
	/// </summary>
	protected void OnFortifyPressed(bool isDown, SimpleButton button)
	{
		if (enabled && !isDown)
		{
			if (_fortifyBonusBanner != null && !_fortifyBonusBanner.isClosing)
			{
				_fortifyBonusBanner.Close();
				return;
			}

			bool isBackFlag = true;
			if (!_info.IsFix)
			{
				isBackFlag = false;
				_info.FixFortify(_afterFortifyCharacter);
			}
			if (_skillLevelUpBanner != null && !_skillLevelUpBanner.isClosing)
			{
				isBackFlag = false;
				_skillLevelUpBanner.Close();
			}

			if (isBackFlag)
			{
				OnBackPressed(isDown, button);
			}
		}
	}

	/// <summary>
	/// Records only changes against the character's stored value: e.g. stored false, toggled true
	/// adds true, toggled back to false removes the entry, so nothing unchanged is sent.
	/// </summary>
	protected void OnDidChangeIsFavorite(UserCharacterProxy character, bool isFavorite)
	{
		if (_lockEnabled && character != null && character.userCharacterId != null)
		{
			if (!_edittingIsFavorite.ContainsKey(character.userCharacterId))
			{
				_edittingIsFavorite.Add(character.userCharacterId, isFavorite);
			}
			else if (character.isFavorite != isFavorite)
			{
				_edittingIsFavorite[character.userCharacterId] = isFavorite;
			}
			else
			{
				_edittingIsFavorite.Remove(character.userCharacterId);
			}
		}
	}

	/// <summary>
	/// Pending edits override the stored value; without lock mode this returns false.
	/// </summary>
	protected bool GetEdittingIsFavorite(UserCharacterProxy character)
	{
		bool isFavorite = false;
		if (_lockEnabled && character != null)
		{
			if (character.userCharacterId != null && _edittingIsFavorite.ContainsKey(character.userCharacterId))
			{
				isFavorite = _edittingIsFavorite[character.userCharacterId];
			}
			else
			{
				isFavorite = character.isFavorite;
			}
		}
		
		return isFavorite;
	}

	/// <summary>
	/// Pops the screen when a player's properties change, then unsubscribes so the handler fires
	/// only once.
	/// </summary>
	public void BackToPreviousScreen(PhotonPlayer player)
	{
		ScreenController.Instance.PopScreen();
		_matchingManager.onPhotonPlayerPropertiesChanged -= BackToPreviousScreen;
	}
}
