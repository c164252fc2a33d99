/*
 * Abstract base screen that lists the user's characters in a DeckBox with sort, undo and back
 * buttons. Instantiate creates the user, deck and party proxies and runs Initialize, which loads
 * preferences, builds the box and its sorters, and wires the buttons. LoadCharacters then fills
 * the box and enables sorting. Close and ReOpen write the sorter index and scroll position into
 * the cached deck settings before persisting preferences. PopContext compares the deck against one
 * taken before character details opened, and reopens the screen if character ids changed.
 * Subclasses supply the box load and unload handlers and UpdateActions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public abstract class PartyBaseScreen : SimpleScreen {

  /// <summary>
  /// CalcDeckSizeHeight forces this sprite's anchor and stretch components to update before it
  /// measures the box.
  /// </summary>
  public UISprite backgroundSprite;

  public GameObject thumbPrefab;
  /// <summary>
  /// Cached transform of thumbPrefab. It is set lazily on the first thumb and then passed to every
  /// NGUIUtils.Instantiate call.
  /// </summary>
  protected Transform _thumbTrans;

  public GameObject overlayPrefab;
  protected Transform _overlayTrans;

  public GameObject sortMenuPopupPrefab;

  public GameObject deckBoxPrefab;
  public Transform deckBoxContainer;
  protected DeckBox _deckBox;
  public DeckBox DeckBox {
    get { return _deckBox; }
  }

  public GameObject infoPrefab;

  public bool lockEnabled = true;

  public SimpleButton backButton;

  /// <summary>
  /// Passed unchanged to every sorter that InitializeBox builds; it defaults to -1.
  /// </summary>
  protected int _priorityPartyIndex = -1;

  protected SimpleButton _sortButton;
  protected I18n.LocalizableBase _localizedSortButton;
  /// <summary>
  /// The sorter index is appended to this prefix to build the label key; for example, index 3 gives
  /// "menu.party.action.sort_method.3". The sort popup receives the same prefix.
  /// </summary>
  protected string _i18nSortKeyPrefix = "menu.party.action.sort_method.";
  /// <summary>
  /// Changing the prefix does not relabel the button until SetSortingMethod runs again, so a
  /// subclass must set it before InitializeActions.
  /// </summary>
  protected string I18nSortKey {
    set { _i18nSortKeyPrefix = value; }
  }

  protected I18n.LocalizableBase _localizedUndoButton;

  /// <summary>
  /// Read from preferences in LoadPreferences and wrapped to the sorter count by SetSortingMethod.
  /// </summary>
  protected int _sorterIndex = 0;
  protected CharacterSorter[] _sorters;

  protected SimpleButton _undoButton;

  /// <summary>
  /// Every OnWill handler can cancel its action by returning false; a null handler lets the action
  /// proceed.
  /// </summary>
  public delegate bool OnWillShowInfoHandler();
  public OnWillShowInfoHandler OnWillShowInfo;

  public delegate bool OnWillUndoHandler();
  public OnWillUndoHandler OnWillUndo;

  public delegate bool OnWillSortHandler();
  public OnWillSortHandler OnWillSort;

  public delegate bool OnWillReturnBackHandler();
  public OnWillReturnBackHandler OnWillReturnBack;

  public delegate void OnDidSortHandler();
  public OnDidSortHandler OnDidSort;

  // protected
  protected SG2.UserProxy _userProxy;
  protected SG2.UserDeckProxy _userDeck;

  protected SG2.UserPartyProxy _userParty;

  protected SG2.UserDeckPrefData _userDeckSettings = null;
  /// <summary>
  /// ReadPreferences is called only on first access. Later changes go into this cached object, and
  /// SavePreferences writes them out.
  /// </summary>
  protected SG2.UserDeckPrefData UserDeckSettings {
    get {
      if (_userDeckSettings == null) {
        _userDeckSettings = UserDeckSettingsManager.ReadPreferences();
      }
      return _userDeckSettings;
    }
  }

  /// <summary>
  /// Set when detail info opens, compared in NeedsReload during PopContext, and cleared afterwards.
  /// </summary>
  protected SG2.UserDeckProxy _needsReloadCheckDeckProxy;

  protected abstract void OnDidAddBoxCharacter(CharacterThumb thumb);
  protected abstract void OnDidRemoveBoxCharacter(CharacterThumb thumb);
  protected abstract void UpdateActions();

  /// <summary>
  /// Sorted copy of the deck, built once by IsLastDeckCharacterThumb and not rebuilt when the
  /// sorter changes.
  /// </summary>
  protected List<SG2.UserCharacterProxy> _tutorialProxies;

  /////////////////////////////////////////

  public override void Show() {
    base.Show();
    OnShown();
  }

  public override void Close() {
    // Saving the index and scroll position first ensures that SavePreferences writes them.
    SaveSorterIndexAndScrollPos();
    SavePreferences();
    base.Close();
  }

  protected virtual void SaveSorterIndexAndScrollPos() {
    UserDeckSettings.sorterIndex = _sorterIndex;
    UserDeckSettingsManager manager = UserDeckSettingsManager.Instance;
    // The scroll position is stored only when the manager exists, the setting enables it and the
    // box has been built.
    if (manager != null && UserDeckSettings.isSaveDeckPosition && _deckBox != null) {
      manager.DeckPosition = _deckBox.GetVerticalScrollValue();
    }
  }

  protected void TerminateClose() {
    float duration = 0.2f;
    base.AnimateClose(true, duration);
  }

  public override void PushContext() {
    // Button handlers check base.enabled, so input is ignored while the screen animates out.
    base.enabled = false;
    StartCoroutine(AnimateOut());
  }

  protected IEnumerator AnimateOut() {
    const bool isAscending = false;
    const float duration = 0.2f;
    // The hierarchy is deactivated and base.PushContext is called only after the out animation
    // finishes.
    yield return StartCoroutine(base.AnimateInOut(isAscending, duration));
    NGUIUtils.SetActiveDownwards(base.gameObject, false);
    base.PushContext();
  }

  public override void PopContext() {
    NGUIUtils.SetActiveDownwards(base.gameObject, true);
    StartCoroutine(AnimateIn());
    // If the deck's character ids changed while another screen was on top, the screen is replaced
    // by a fresh instance instead of reusing stale thumbs.
    if (NeedsReload()) {
      base.enabled = false;
      this.PushAndReplaceWithSelf();
    }
    _needsReloadCheckDeckProxy = null;
  }

  protected IEnumerator AnimateIn() {
    // AnimationReset runs, then the code waits one frame before the in animation starts.
    AnimationReset(false);
    yield return new WaitForEndOfFrame();
    const bool isAscending = true;
    const float duration = 0.2f;
    yield return StartCoroutine(base.AnimateInOut(isAscending, duration));
    base.enabled = true;
    base.PopContext();
    // This loads only if the sort button is still disabled, so a box that already loaded is not
    // loaded again.
    yield return StartCoroutine(LoadCharacters());
  }

  protected void ReOpen() {
    UserDeckSettings.sorterIndex = _sorterIndex;
    UserDeckSettingsManager manager = UserDeckSettingsManager.Instance;
    // Unlike SaveSorterIndexAndScrollPos, this does not check _deckBox, so it must already exist.
    if (manager != null && UserDeckSettings.isSaveDeckPosition) {
      manager.DeckPosition = _deckBox.GetVerticalScrollValue();
    }
    SavePreferences();

    // Runs on the new instance after the push, so it can restore the visible line at the saved
    // scroll position.
    ScreenController.OnDidPush callback = delegate(SimpleScreen screen) {
      var screenInstance = screen as PartyBaseScreen;
      screenInstance.AdjustScrollPosition();
    };
    ScreenController.Instance.PushAndReplaceScreenWithSelf(this, callback);
  }

  /////////////////////////////////////////

  public override void Instantiate() {
    // These must exist before Initialize, because the sorters take _userParty and the box reads
    // _userDeck.
    _userProxy = new SG2.UserProxy();
    _userDeck = new SG2.UserDeckProxy();
    _userParty = new SG2.UserPartyProxy();

    Initialize();
    StartCoroutine(LoadCharacters());

    base.Instantiate();
  }

  /// <summary>
  /// Order matters: preferences supply _sorterIndex before InitializeBox applies it, and the box
  /// and sorters must exist before InitializeActions calls SetSortingMethod. The saved scroll value
  /// is restored only after the box has reset its scroll position.
  /// </summary>
  protected virtual void Initialize() {
    LoadPreferences();
    InitializeBox();
    InitializeActions();
    UpdateCharacterCounter();
    UserDeckSettingsManager manager = UserDeckSettingsManager.Instance;
    if (manager != null && UserDeckSettings.isSaveDeckPosition && _deckBox != null) {
      float value = manager.DeckPosition;
      _deckBox.SetVerticalScrollValue(value);
    }
  }

  /// <summary>
  /// Preloaded slots get no character, and any overlay on them is cleared and has its icons hidden.
  /// </summary>
  protected virtual void OnDidAddEmptyBoxCharacter(int key, CharacterThumb thumb) {
    thumb.LoadCharacter(null, null);
    CharacterThumbOverlay overlay = GetOverlay(thumb);
    if (overlay != null) {
      overlay.DisableAll();
      overlay.HideFavoriteIcon();
      overlay.HideSkillLevelIcon();
    }
  }

  protected virtual void InitializeBox() {
    // The position of each sorter here is the index that is saved in preferences and appended to
    // the label key. All are built with isCatalog false; the last sorter orders by formation and
    // then newest first.
    _sorters = new CharacterSorter[] {
      new CompareCharactersByLevelAndExperienceSorter(_userParty, _priorityPartyIndex, false),
      new CompareCharactersByHitPointsSorter(_userParty, _priorityPartyIndex, false),
      new CompareCharactersByAttackPointsSorter(_userParty, _priorityPartyIndex, false),
      new CompareCharactersByRecoveryPointsSorter(_userParty, _priorityPartyIndex, false),
      new CompareCharactersByLuckSorter(_userParty, _priorityPartyIndex, false),
      new CompareCharactersByRaritySorter(_userParty, _priorityPartyIndex, false),
      new CompareCharactersByWeaponTypeSorter(_userParty, _priorityPartyIndex, false),
      new CompareCharactersByCharacterCreatedAtSorter(_userParty, _priorityPartyIndex, false)
    };

    GameObject boxGameObject = (GameObject)NGUIUtils.Instantiate(deckBoxPrefab, deckBoxContainer);
    _deckBox = boxGameObject.GetComponent<DeckBox>();
    // The handlers are subscribed before Setup and Load, so they receive every thumb event.
    _deckBox.OnDidPreloadCharacter += this.OnDidAddEmptyBoxCharacter;
    _deckBox.OnDidLoadCharacter += this.OnDidAddBoxCharacter;
    _deckBox.OnDidUnloadCharacter += this.OnDidRemoveBoxCharacter;

    // _deckBox.Sorter is assigned before Setup receives the proxies.
    SetSortingMethod(_sorterIndex);

    _deckBox.Setup(CreateProxies());
    CalcDeckSizeHeight();
    // Initialize may override this reset with the saved scroll position.
    _deckBox.ResetScrollPosition();
  }

  /// <summary>
  /// Subclasses can override this to list other characters; by default it lists the whole deck.
  /// </summary>
  protected virtual IList<SG2.UserCharacterProxy> CreateProxies() {
    return _userDeck.All;
  }
  
  public void AdjustScrollPosition() {
    if (_deckBox != null) {
      _deckBox.AdjustVisibleLine();
    }
  }

  protected IEnumerator LoadCharacters() {
    // The sort button's enabled flag doubles as the loaded marker: InitializeActions disables it
    // and this method enables it after the first load.
    if (!_sortButton.enabled) {
      yield return StartCoroutine(_deckBox.Load());
      _sortButton.enabled = true;
    }
  }

  protected virtual void InitializeActions() {
    // Assigned rather than added, so any earlier handler is replaced.
    this.OnDidSort = this.OnDidSortRefreshLabel;

    this.backButton.OnPressDelegate = this.OnBackPressed;
    backButton.enabled = true;
    backButton.ForceUpdate();

    if (_sortButton != null) {
      // The label is a sibling named "Label" under the button's parent.
      Transform label = _sortButton.transform.parent.Find("Label");
      _localizedSortButton = label.GetComponent<I18n.LocalizableBase>();
      // Called again now that the label exists, so it shows the key for the current index.
      SetSortingMethod(_sorterIndex);
      _sortButton.OnPressDelegate = this.OnSortPressed;
      _sortButton.enabled = false;
      _sortButton.ForceUpdate();
    }

    if (_undoButton != null) {
      _undoButton.OnPressDelegate = this.OnUndoPressed;
      _undoButton.enabled = false;
      _undoButton.ForceUpdate();
    }
  }

  /////////////////////////////////////////

  protected CharacterThumb InstantiateEmptyThumb(Transform parent) {
    if (_thumbTrans == null) {
      _thumbTrans = thumbPrefab.transform;
    }
    var thumbObj = NGUIUtils.Instantiate(thumbPrefab, parent, _thumbTrans);
    var thumb = thumbObj.GetComponent<CharacterThumb>();
    // Each thumb gets the lock flag and callbacks into this screen, so subclasses can react
    // through the virtual handlers.
    thumb.LockEnabled = lockEnabled;
    thumb.OnWillOpenCharacterDetailInfo = this.OnWillOpenCharacterDetailInfo;
    thumb.OnWillChangeIsFavorite = this.OnWillChangeIsFavorite;
    thumb.OnDidChangeIsFavorite = this.OnDidChangeIsFavorite;
    thumb.RefreshUserDeck();
    thumb.gameObject.name = "Character";
    return thumb;
  }

  protected CharacterThumb InstantiateThumb(Transform parent,  SG2.UserCharacterProxy proxy, object data = null, CharacterThumb.ParameterType paramType = CharacterThumb.ParameterType.Level) {
    CharacterThumb thumb = InstantiateEmptyThumb(parent);
    thumb.LoadCharacter(proxy, data, true, paramType);
    return thumb;
  }

  protected CharacterThumbOverlay InstantiateThumbOverlay(Transform parent) {
    if (_overlayTrans == null) {
      _overlayTrans = overlayPrefab.transform;
    }
    var overlayObj = NGUIUtils.Instantiate(overlayPrefab, parent, _overlayTrans);
    var overlay = overlayObj.GetComponent<CharacterThumbOverlay>();
    overlayObj.gameObject.name = "Overlay";

    Transform t = overlayObj.transform;
    // Only z changes, to -3; x and y stay as instantiated.
    Vector3 v = t.localPosition;
    v.z = -3;
    t.localPosition = v;

    return overlay;
  }

  public int GetPartyCharacterIndex(SG2.UserCharacterProxy proxy) {
    return _userParty.GetIndexByUserCharacterIdFromAll(proxy.userCharacterId);
  }

  public virtual bool IsPartyCharacterThumb(CharacterThumb thumb) {
    return _userParty.GetByUserCharacterIdFromAll(thumb.Proxy.userCharacterId) != null;
  }

  public bool IsFavoriteCharacter(SG2.UserCharacterProxy userCharacterProxy) {
    const bool t = true;
    // The comparison with true equals isFavorite itself; a null proxy returns false.
    return (userCharacterProxy != null && userCharacterProxy.isFavorite == t);
  }

  public bool IsFavoriteCharacterThumb(CharacterThumb thumb) {
    const bool t = true;
    return (thumb != null && IsFavoriteCharacter(thumb.Proxy) == t);
  }

  /// <summary>
  /// Returns true when the thumb's character is last in the deck sorted by the current sorter. For
  /// example, if the deck sorts to [A, B, C], only C's thumb returns true.
  /// </summary>
  public bool IsLastDeckCharacterThumb(CharacterThumb thumb) {
    bool rv = false;
    if (thumb != null) {
      if (_tutorialProxies == null) {
        _tutorialProxies = new List<SG2.UserCharacterProxy>(_userDeck.All);
        // An out-of-range index leaves the list in deck order instead of throwing.
        if (_sorters != null && _sorters.Length - 1 >= _sorterIndex) {
          _tutorialProxies.Sort(_sorters[_sorterIndex]);
        }
      }
      // A thumb with no proxy, an empty id or an empty deck returns false.
      if (thumb != null && thumb.Proxy != null && !string.IsNullOrEmpty(thumb.Proxy.userCharacterId) && _tutorialProxies.Count > 0) {
        SG2.UserCharacterProxy lastCharacter = _tutorialProxies[_tutorialProxies.Count - 1];
        if (thumb.Proxy.userCharacterId == lastCharacter.userCharacterId) {
          rv = true;
        }
      }
    }
    return rv;
  }

  protected CharacterThumbOverlay GetOverlay(Transform t, string name) {
    t = t.Find(name);
    if (t == null) return null;
    return t.GetComponent<CharacterThumbOverlay>();
  }

  protected void DeselectCharacter(CharacterThumbOverlay overlay) {
    if (overlay == null) 
      return;

    overlay.DisableAll();
  }

  /////////////////////////////////////////

  protected static Vector3 TweenMoveReset(Transform target, Transform from, Transform to) {

    // Unity keeps world position when the parent changes. Copying from's local position under
    // from's parent and then reparenting to `to` gives the start position in `to`'s space.
    target.parent = from.parent;
    target.localPosition = from.localPosition;
    target.parent = to;
    // This position is returned before z is zeroed, so callers get the original z.
    Vector3 tweenOrigPosition = target.localPosition;
    Vector3 v = target.localPosition;
    v.z = 0;
    target.localPosition = v;

    if (!target.gameObject.activeSelf) {
      NGUIUtils.SetActiveDownwards(target.gameObject, true);
    }
    return tweenOrigPosition;
  }

  protected static Tweener TweenMoveCharacter(Transform target, Transform from, Transform to, float duration, Holoville.HOTween.Core.TweenDelegate.TweenCallback callback) {

    TweenMoveReset(target, from, to);

    TweenParms parms = new TweenParms()
      .Prop("localPosition", Vector3.zero)
      .Ease(EaseType.EaseOutExpo)
      .OnComplete(callback);
    // The character moves from the reset position to the origin of `to` with EaseOutExpo, and the
    // callback runs when the move completes.
    return HOTween.To(target, duration, parms);
  }

  /////////////////////////////////////////

  protected virtual void Undo() {
  }

  protected void OnUndoPressed(bool isDown, SimpleButton button) {
    // UpdateActions runs on every press event, including press down, before any check.
    UpdateActions();
    // Undo runs only on release, with the screen and button enabled, and only if OnWillUndo does
    // not cancel it.
    if (base.enabled && button.enabled && !isDown) {
      if ((OnWillUndo != null) && (!OnWillUndo())) {
        return;
      }
      Undo();
    }
  }

  protected void SetSortingMethod(int sorterIndex) {
    // The index wraps modulo the sorter count; a saved 9 with eight sorters becomes 1.
    _sorterIndex = sorterIndex % _sorters.Length;
    _deckBox.Sorter = _sorters[_sorterIndex];
    if (_localizedSortButton != null) {
      _localizedSortButton.I18nKey = _i18nSortKeyPrefix + _sorterIndex;
      _localizedSortButton.UpdateTranslation();
    }
  }

  protected virtual void UpdateSortCharacters() {
    _deckBox.Unload();
    _deckBox.SortCharacters();
    _deckBox.ForceUpdate();
  }

  protected void OnSortPressed(bool isDown, SimpleButton button) {
    // Unlike the back and undo buttons, this opens the popup on press down.
    if (isDown) {
      SimplePopup popup = ScreenController.Instance.CreateTopPopup(this.sortMenuPopupPrefab, true) as SimplePopup;
      popup.Show();

      var sortMenuPopup = popup as SortMenuPopup;
      sortMenuPopup.Initialize(_sorterIndex, _sorters.Length, _i18nSortKeyPrefix, delegate(bool isDone) {
        // Runs only for a confirmed choice while the popup is still enabled. It closes the popup,
        // lets OnWillSort cancel, then applies the selected sorter, re-sorts and fires OnDidSort.
        if (popup.enabled && isDone) {
          popup.Close();
          UpdateActions();
          if (OnWillSort != null && !OnWillSort()) {
            return;
          }
          SetSortingMethod(sortMenuPopup.SelectedIndex);
          UpdateSortCharacters();
          if (OnDidSort != null) {
            OnDidSort();
          }
        }
      });
    }
  }

  protected void OnBackPressed(bool isDown, SimpleButton button) {
    // Acts only on release, then disables the screen so repeated presses cannot pop twice.
    if (base.enabled && !isDown) {
      if ((OnWillReturnBack != null) && (!OnWillReturnBack())) {
        return;
      }
      base.enabled = false;
      ScreenController.Instance.PopScreen();
    }
  }

  protected virtual void OnDidSortRefreshLabel() {
    // Every thumb under the box switches its label to the value the sorter reports, such as
    // CreatedAt.
    CharacterThumb.ParameterType paramType = _deckBox.Sorter.GetParameterType();
    CharacterThumb[] thumbs = _deckBox.GetComponentsInChildren<CharacterThumb>();
    foreach (CharacterThumb thumb in thumbs) {
      thumb.RefreshLabel(paramType);
    }
  }

  /////////////////////////////////////////

  protected void CalcDeckSizeHeight() {
    float height = Screen.height;
    // The screen pixel height is scaled into UI units so it matches the anchor positions.
    height *= UIRootHelper.Instance.GetPixelSizeAdjustmentScale(height);

    UIAnchorEx backgroundSpriteAnchor = backgroundSprite.GetComponent<UIAnchorEx>();
    UIStretchEx backgroundSpriteStretch = backgroundSprite.GetComponent<UIStretchEx>();
    // Each anchor is forced to update so the positions read below are current.
    backgroundSpriteAnchor.ForceUpdate();
    backgroundSpriteStretch.ForceUpdate();

    Transform t = deckBoxContainer.Find("Top");
    UIAnchorEx topAnchor = t.GetComponent<UIAnchorEx>();
    topAnchor.ForceUpdate();

    t = deckBoxContainer.Find("Bottom");
    UIAnchorEx bottomAnchor = t.GetComponent<UIAnchorEx>();
    bottomAnchor.ForceUpdate();

    Vector3 vt = topAnchor.transform.localPosition;
    Vector3 vb = bottomAnchor.transform.localPosition;
    Vector3 deckPos = deckBoxContainer.localPosition;
    // The container is centred between the Top and Bottom anchors and rounded to whole units. For
    // example, top y 300 and bottom y -200 give y 50.
    deckPos = (vb + vt) * 0.5f;
    deckPos.x = Mathf.RoundToInt(deckPos.x);
    deckPos.y = Mathf.RoundToInt(deckPos.y);
    deckBoxContainer.localPosition = deckPos;

    float size = Mathf.Abs(vb.y - vt.y);
    // The box height is a fraction of screen height; a span of 500 with a height of 1000 gives
    // 0.5.
    size /= height;
    _deckBox.DeckBoxResizeHeight(size);
  }

  protected virtual void UpdateCharacterCounter() {
    string currentCount = _userDeck.All.Count.ToString();
    string maxCount = _userProxy.maxCharacters.ToString();
    if (_deckBox != null) {
      // The parameter array is allocated once with two slots; only slot 0, the maximum, is filled
      // here.
      if (_deckBox.characterMaxCounter.I18nParameters == null) {
        _deckBox.characterMaxCounter.I18nParameters = new string[2];
      }
      _deckBox.characterMaxCounter.I18nParameters[0] = maxCount;
      _deckBox.characterMaxCounter.UpdateTranslation();
      if (_userDeck.All.Count > _userProxy.maxCharacters) {
        // The current count turns red when the deck holds more characters than maxCharacters
        // allows.
        _deckBox.characterCurrentCounter.Label.color = Color.red;
      }
      _deckBox.characterCurrentCounter.SetTranslated(currentCount);
    }
  }

  protected virtual void OnWillOpenCharacterDetailInfo() {
    // A deck proxy is stored before details open, so PopContext can tell whether character ids
    // changed.
    SetNeedsReloadCheckDeckProxy();
  }

  protected virtual bool OnWillChangeIsFavorite(SG2.UserCharacterProxy character, bool state) {
    // By default every favorite change is allowed; subclasses can return false to block it.
    return true;
  }

  protected virtual void OnDidChangeIsFavorite(CharacterThumb thumb, bool state) {
  }

  protected void SetNeedsReloadCheckDeckProxy() {
    // NeedsReload compares this proxy with one created later.
    _needsReloadCheckDeckProxy = new SG2.UserDeckProxy();
  }

  protected bool NeedsReload() {
    bool rv;
    // This second proxy is created when the screen returns to the top.
    SG2.UserDeckProxy newDeckProxy = new SG2.UserDeckProxy();
    // Result comes straight from IsChangedUserCharacterId on the snapshot and the current deck.
    rv = DeckUtils.IsChangedUserCharacterId(_needsReloadCheckDeckProxy, newDeckProxy);
    return rv;
  }

  protected CharacterThumbOverlay GetOverlay(CharacterThumb thumb) {
    CharacterThumbOverlay rv = null;
    // Looks for the child named "Overlay", the name InstantiateThumbOverlay gives.
    Transform child = thumb.transform.Find("Overlay");
    if (child != null) {
      rv = child.GetComponent<CharacterThumbOverlay>();
    }
    return rv;
  }

  protected CharacterThumbOverlay GetOrCreateOverlay(CharacterThumb thumb) {
    CharacterThumbOverlay rv = GetOverlay(thumb);
    if (rv == null) {
      // A missing overlay is created as a child of the thumb.
      rv = InstantiateThumbOverlay(thumb.transform);
    }
    return rv;
  }

  protected virtual void LoadPreferences() {
    SG2.GeneralPrefManager pref = SG2Instance.GeneralPref;
    // If the manager or any nested preference is null, the current _sorterIndex is kept.
    if (pref == null || pref.Data == null || pref.Data.userDeck == null)
      return;
    _sorterIndex = pref.Data.userDeck.sorterIndex;
  }

  protected void SavePreferences() {
    SG2.GeneralPrefManager pref = SG2Instance.GeneralPref;
    if (pref == null)
      return;
    SG2.GeneralPrefData oldData = pref.Data;
    // A new GeneralPrefData built from the old one gets the cached deck settings. It is then
    // assigned, saved and applied; nothing happens if there is no manager.
    SG2.GeneralPrefData newData = new SG2.GeneralPrefData(oldData);
    newData.userDeck = UserDeckSettings;
    pref.Data = newData;
    pref.Save(true);
    pref.ApplyPreferences();
  }

}
