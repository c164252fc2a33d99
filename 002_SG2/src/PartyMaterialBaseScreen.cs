/*
 * Base screen for picking material characters: each pick becomes a thumbnail container in the
 * material box, and the screen shows the running price and the user's coins. The picks live in
 * four collections that share one order: the id list, a dictionary from id to proxy, the
 * containers and the overlays. Push adds only a container and an overlay, so subclasses must keep
 * the id list and dictionary at the same index. Pop removes an entry from all four collections at
 * once. Pressing execute runs the optional confirm hook and then the subclass's ConfirmExecute.
 */
using System.Collections.Generic;
using I18n;
using SG2;
using UnityEngine;

public abstract class PartyMaterialBaseScreen : PartyBaseScreen
{
    protected const uint MIN_RARITY_LEVEL_WARNING = 3;

    public GameObject boxCharacters;

    public GameObject parameterBox;

    public GameObject materialBox;

    public UIWidget materialBoxFrame;

    public GameObject thumbContainerPrefab;

    public SimpleButton executeButton;

    public SimpleButton undoButton;

    public GameObject guide1;

    public GameObject guide2;

    /// <summary>
    /// Selected proxies keyed by user character id; looked up through the ids in
    /// _materialCharacterIds.
    /// </summary>
    protected Dictionary<string, UserCharacterProxy> _materialCharacters;

    /// <summary>
    /// Selection order; index i here matches index i in _materialBoxCharacters and
    /// _materialOverlays.
    /// </summary>
    protected List<string> _materialCharacterIds;

    protected List<BoxCharacterThumbContainer> _materialBoxCharacters;

    protected List<CharacterThumbOverlay> _materialOverlays;

    public LocalizableBase localizedPrice;

    public LocalizableBase localizedTotal;

    public OnWillSelectBaseCharacterHandler OnWillSelectBaseCharacter;

    public OnWillDeSelectBaseCharacterHandler OnWillDeSelectBaseCharacter;

    public OnWillDeSelectMaterialCharacterHandler OnWillSelectMaterialCharacter;

    public OnWillDeSelectMaterialCharacterHandler OnWillDeSelectMaterialCharacter;

    public OnWillConfirmExecuteHandler OnWillConfirmExecute;

    public OnDidExecuteHandler OnDidExecute;

    public delegate bool OnWillDeSelectBaseCharacterHandler(CharacterThumb thumb);

    public delegate bool OnWillDeSelectMaterialCharacterHandler(CharacterThumb thumb);

    public delegate bool OnWillSelectBaseCharacterHandler(CharacterThumb thumb);

    public delegate bool OnWillSelectMaterialCharacterHandler(CharacterThumb thumb);

    public delegate bool OnWillConfirmExecuteHandler();

    public delegate void OnDidExecuteHandler(bool success);

    /// <summary>
    /// Passed to each container's Setup together with materialBoxFrame.
    /// </summary>
    public float materialBoxFrameLeftMargin = 11f;
    public float materialBoxFrameRightMargin = 11f;

    public override void Close()
    {
        base.Close();
        TerminateClose();
    }

    protected override void Initialize()
    {
        base.Initialize();
        // The total label needs one parameter slot, created if missing, to hold the coin count.
        if (localizedTotal.I18nParameters == null)
        {
            localizedTotal.I18nParameters = new object[1];
        }
        localizedTotal.I18nParameters[0] = (int)GetCurrentCoins();
        localizedTotal.UpdateTranslation();
        // The frame's stretch component is optional; if present it is refreshed at once.
        var stretch = materialBoxFrame.GetComponent<UIStretchEx>();
        if (stretch != null)
        {
            stretch.ForceUpdate();
        }
    }

    protected override void InitializeActions()
    {
        // These are assigned before base.InitializeActions so the base already sees them when it
        // runs.
        _sortButton = _deckBox.sortButton;
        _undoButton = undoButton;

        executeButton.OnPressDelegate = OnExecutePressed;
        // Execute starts disabled, and ForceUpdate applies that state to the button right away.
        executeButton.enabled = false;
        executeButton.ForceUpdate();
        base.InitializeActions();
    }

    protected virtual void UpdateParameters()
    {
        UpdateActions();
    }

    protected void OnExecutePressed(bool isDown, SimpleButton button)
    {
        // Refreshes the action state first, so the enabled check below sees the current selection.
        UpdateActions();
        // Acts only on release, and only while both the screen and the button are enabled.
        if (enabled && executeButton.enabled && !isDown) {
            // A hook that returns false cancels the execute and leaves the screen enabled.
            if (OnWillConfirmExecute != null && !OnWillConfirmExecute.Invoke()) {
                return;
            }
            
            // Disabling the screen blocks further presses until something enables it again.
            enabled = false;
            ConfirmExecute();
        }
    }

    protected abstract void ConfirmExecute();

    protected void RepositionBoxCharacters()
    {
        var count = _materialBoxCharacters.Count;
        for (var index = 0; index < count; index++) {
            _materialBoxCharacters[index].AnimateIn(index, count);
            var t = _materialBoxCharacters[index].transform;
            var localPosition = t.localPosition;
            // Later entries get more negative z; for example index 2 gets -6 and index 3 gets -9.
            localPosition.z = -index * 3f;
            t.localPosition = localPosition;
        }
    }

    protected CharacterThumb PushBoxCharacter(UserCharacterProxy proxy, object data)
    {
        var gb = NGUIUtils.Instantiate(thumbContainerPrefab, materialBox.transform);
        var t = gb.transform;
        var localPosition = t.localPosition;
        // This z is temporary, since RepositionBoxCharacters below sets z again from the final
        // index.
        localPosition.z = -_materialBoxCharacters.Count * 0.5f;
        t.localPosition = localPosition;

        var thumb = InstantiateThumb(gb.transform, proxy, data, CharacterThumb.ParameterType.Level);
        var container = gb.GetComponent<BoxCharacterThumbContainer>();
        container.Setup(materialBoxFrame, materialBoxFrameLeftMargin, materialBoxFrameRightMargin);

        // 以下はAnimateIn終了時にactiveの計算が行われてしまうため、reflowする前に設定する必要がある
        _materialBoxCharacters.Add(container);
        // Each new overlay shows the favorite icon only for favorite thumbs, and its background is
        // always hidden.
        var overlay = InstantiateThumbOverlay(container.transform);
        if (IsFavoriteCharacterThumb(thumb)) {
            overlay.ShowFavoriteIcon();
        } else {
            overlay.HideFavoriteIcon();
        }
        overlay.HideBackground();
        _materialOverlays.Add(overlay);

        RepositionBoxCharacters();
        return thumb;
    }

    protected CharacterThumb PushBoxCharacter(CharacterThumb thumb)
    {
        return PushBoxCharacter(thumb.Proxy, thumb.Data);
    }

    /// <summary>
    /// index must be valid in all four collections; the entry is removed from each of them before
    /// the container animates out.
    /// </summary>
    protected void PopBoxCharacterFromIndex(int index)
    {
        var container = _materialBoxCharacters[index];
        _materialCharacters.Remove(_materialCharacterIds[index]);
        _materialCharacterIds.RemoveAt(index);
        _materialBoxCharacters.RemoveAt(index);
        _materialOverlays.RemoveAt(index);
        container.AnimateOut();

        // The remaining entries are renumbered, so their z values and AnimateIn positions close
        // the gap.
        RepositionBoxCharacters();
    }

    protected void PopBoxCharacterFromProxy(UserCharacterProxy proxy)
    {
        // The proxy's id must be in the list, because IndexOf returns -1 otherwise and the removal
        // would throw ArgumentOutOfRangeException.
        var index = _materialCharacterIds.IndexOf(proxy.userCharacterId);
        PopBoxCharacterFromIndex(index);
    }

    protected void PopBoxCharacterFromThumbnail(CharacterThumb thumb)
    {
        var index = _materialCharacterIds.IndexOf(thumb.Proxy.userCharacterId);
        PopBoxCharacterFromIndex(index);
    }

    /// <summary>
    /// Linear search by id in selection order; returns -1 when the id is absent.
    /// </summary>
    protected int GetMaterialIndexByUserCharacterId(string id)
    {
        var count = _materialCharacterIds.Count;
        for (var index = 0; index < count; index++) {
            if (_materialCharacterIds[index] == id) {
                return index;
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns a new copy in selection order, so changing the result leaves the selection
    /// unchanged.
    /// </summary>
    protected List<string> GetCharacterIds()
    {
        var ids = new List<string>(_materialCharacters.Count);
        foreach (var characterId in _materialCharacterIds) {
            ids.Add(characterId);
        }
        return ids;
    }

    protected void AppendInfoMaterialCharacters(List<UserCharacterProxy> characters)
    {
        var count = _materialCharacterIds.Count;
        for (var index = 0; index < count; index++) {
            // Every id must be a key in _materialCharacters, or the dictionary indexer throws
            // KeyNotFoundException.
            characters.Add(_materialCharacters[_materialCharacterIds[index]]);
        }
    }

    protected void AppendInfoMaterialCharactersReverse(List<UserCharacterProxy> characters)
    {
        var count = _materialCharacterIds.Count;
        // For ids [a, b, c] this appends c, b, a to the list.
        for (var index = count-1; index >= 0 ; index--) {
            characters.Add(_materialCharacters[_materialCharacterIds[index]]);
        }
    }

    protected CharacterThumbOverlay GetMaterialOverlay(int index)
    {
        return _materialOverlays[index];
    }

    protected uint GetCurrentCoins()
    {
        return _userProxy.coins;
    }

    protected void UpdatePriceParameters()
    {
        // With no materials the label only re-translates and gets no formatted price.
        if (_materialCharacters.Count == 0) {
            localizedPrice.UpdateTranslation();
            return;
        }

        // 強化料を代入
        var price = GetPrice();
        // The format adds group separators, so 12345 is shown as "12,345".
        localizedPrice.SetTranslated(string.Format("{0:#,0}", price));
    }

    protected abstract uint GetPrice();

    protected void Guide1Enable()
    {
        // The other guide is hidden first, so at most one guide is active afterwards; either guide
        // may be null.
        if (guide2 != null) {
            NGUIUtils.SetActiveDownwards(guide2, false);
        }
        if (guide1 != null) {
            NGUIUtils.SetActiveDownwards(guide1, true);
        }
    }

    protected void Guide2Enable()
    {
        if (guide1 != null) {
            NGUIUtils.SetActiveDownwards(guide1, false);
        }
        if (guide2 != null) {
            NGUIUtils.SetActiveDownwards(guide2, true);
        }
    }

    protected void DisableGuide()
    {
        if (guide1 != null) {
            NGUIUtils.SetActiveDownwards(guide1, false);
        }
        if (guide2 != null) {
            NGUIUtils.SetActiveDownwards(guide2, false);
        }
    }

    protected CharacterThumbOverlay GetMaterialBoxOverlay(int index)
    {
        return _materialOverlays[index];
    }

    protected CharacterThumbOverlay GetOrCreateMaterialBoxOverlay(int index)
    {
        // If the slot at index holds null, a new overlay is created on that container and stored
        // back into the slot.
        var overlay = GetMaterialBoxOverlay(index);
        if (overlay == null) {
            _materialOverlays[index] = InstantiateThumbOverlay(_materialBoxCharacters[index].transform);
            overlay = _materialOverlays[index];
        }
        return overlay;
    }
}
