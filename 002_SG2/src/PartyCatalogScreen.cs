/*
 * Shows the character catalog: one thumbnail for every character in the master data, owned or not.
 * Entries are sorted by sorters built with the catalog flag set. Initialize reads the saved sorter
 * index, builds the sorters, proxies and deck box, then wires actions and the owned/total counter.
 * When deck-position saving is on, it also restores the saved scroll position, and
 * SaveSorterIndexAndScrollPos writes both back. Unowned entries get an uncataloged look when
 * preloaded, and a press opens the detail screen once, guarded by enabled.
 */
using UnityEngine;
using SG2;
using System.Collections;
using System.Collections.Generic;

public class PartyCatalogScreen : PartyBaseScreen
{
    protected Dictionary<string, CharacterThumb> _deckCharacters;
    protected IList<UserCharacterProxy> _proxies;
    public override void Close()
    {
        base.Close();
        TerminateClose();
    }

    /// <summary>
    /// The sorter index is always stored; the scroll position only when a settings manager exists
    /// and position saving is on.
    /// </summary>
    protected override void SaveSorterIndexAndScrollPos()
    {
        UserDeckSettings.collectionSorterIndex = _sorterIndex;
        var udsm = UserDeckSettingsManager.Instance;
        if (udsm != null && UserDeckSettings.isSaveDeckPosition)
        {
            udsm.CollectionDeckPosition = _deckBox.GetVerticalScrollValue();
        }
    }

    /// <summary>
    /// Order matters: LoadPreferences sets _sorterIndex before InitializeBox applies it.
    /// InitializeBox also creates _deckBox and _proxies, which InitializeActions and
    /// UpdateCharacterCounter read.
    /// </summary>
    protected override void Initialize()
    {
        LoadPreferences();
        I18nSortKey = "menu.party.action.sort_method_catalog.";
        InitializeBox();
        InitializeActions();
        UpdateCharacterCounter();
        var udsm = UserDeckSettingsManager.Instance;
        if (udsm != null && UserDeckSettings.isSaveDeckPosition)
        {
            _deckBox.SetVerticalScrollValue(udsm.CollectionDeckPosition);
        }
    }
    /// <summary>
    /// Each proxy wraps a fresh UserCharacterData carrying only the characterId, plus a null first
    /// argument and the user's collection. A catalog entry therefore exists whether or not the user
    /// owns that character.
    /// </summary>
    protected override IList<UserCharacterProxy> CreateProxies()
    {
        var numCatalogCharacters = SG2Instance.Master.Data.characters.Count;
        var characterCollection = SG2Instance.User.Data.characterCollection;

        var proxies
            = new List<UserCharacterProxy>(numCatalogCharacters);

        foreach (var characterId in SG2Instance.Master.Data.characters.Keys)
        {
            var userCharacterData = new UserCharacterData();
            userCharacterData.characterId = characterId;
            var userCharacterProxy = new UserCharacterProxy(null, userCharacterData, characterCollection);
            proxies.Add(userCharacterProxy);
        }

        return proxies;
    }

    protected override void OnDidAddBoxCharacter(CharacterThumb thumb)
    {
        thumb.RefreshLabel(_deckBox.Sorter.GetParameterType());
        thumb.OnPressDelegate = OnBoxCharacterPressed;
    }

    /// <summary>
    /// Acts on release only; enabled is cleared so a second press cannot open another detail
    /// screen.
    /// </summary>
    protected void OnBoxCharacterPressed(CharacterThumb thumb, bool isDown)
    {
        if (!isDown && enabled)
        {
            enabled = false;
            thumb.ShowCharacterDetailScreen();
        }
    }

    protected override void OnDidRemoveBoxCharacter(CharacterThumb thumb)
    {
    }

    protected override void InitializeActions()
    {
        _sortButton = _deckBox.sortButton;
        base.InitializeActions();
    }

    protected override void UpdateActions()
    {
    }

    /// <summary>
    /// Counts entries whose IsInCollection is true and shows that count against the master total.
    /// Owning 120 of 300 characters displays 120 and passes "300" as the single translation
    /// parameter.
    /// </summary>
    protected override void UpdateCharacterCounter()
    {
        int ownNum = 0;

        foreach (UserCharacterProxy proxy in _proxies)
        {
            if (proxy.IsInCollection)
            {
                ownNum++;
            }
        }

        var allCharacterNum = SG2Instance.Master.Data.characters.Count.ToString();
        // The parameter array is created on first use, with room for one value.
        if (_deckBox.characterMaxCounter.I18nParameters == null)
        {
            _deckBox.characterMaxCounter.I18nParameters = new string[1];
        }
        _deckBox.characterMaxCounter.I18nParameters[0] = allCharacterNum;
        _deckBox.characterMaxCounter.UpdateTranslation();
        _deckBox.characterCurrentCounter.SetTranslated(ownNum.ToString());
    }

    public override void PopContext()
    {
        NGUIUtils.SetActiveDownwards(gameObject, true);
        StartCoroutine(AnimateIn());
    }

    protected void OnDidPreloadCharacter(int key, CharacterThumb thumb)
    {
        thumb.IsCatalog = true;
        var proxy = _deckBox.CharacterProxies[key];
        if (!proxy.IsInCollection)
        {
            thumb.ShowUncatalogedCharacter();
        }
    }

    /// <summary>
    /// Leaves _sorterIndex unchanged when any level of the preference data is missing.
    /// </summary>
    protected override void LoadPreferences()
    {
        var generalPrefRootData = SG2Instance.GeneralPref;
        if (generalPrefRootData == null ||
            generalPrefRootData.Data == null ||
            generalPrefRootData.Data.userDeck == null)
        {
            return;
        }

        _sorterIndex = generalPrefRootData.Data.userDeck.collectionSorterIndex;
    }

    protected override void InitializeBox()
    {
        // Array position is the value saved as the sorter index, so reordering entries changes
        // what saved indexes select.
        _sorters = new CharacterSorter[]
        {
            new CompareCharactersByCharacterNumberSorter(_userParty, _priorityPartyIndex, true),
            new CompareCharactersByHitPointsSorter(_userParty, _priorityPartyIndex, true),
            new CompareCharactersByAttackPointsSorter(_userParty, _priorityPartyIndex, true),
            new CompareCharactersByRecoveryPointsSorter(_userParty, _priorityPartyIndex, true),
            new CompareCharactersByLuckSorter(_userParty, _priorityPartyIndex, true),
            new CompareCharactersByRaritySorterForCollection(_userParty, _priorityPartyIndex, true),
            new CompareCharactersByWeaponTypeForCollectionSorter(_userParty, _priorityPartyIndex, true),
            new CompareCharactersByCharacterCreatedAtSorterForCollection(_userParty, _priorityPartyIndex, true)
        };


        _proxies = CreateProxies();
        var go = NGUIUtils.Instantiate(deckBoxPrefab, deckBoxContainer, null);
        _deckBox = go.GetComponent<DeckBox>();

        // Handlers are attached before Setup so they are in place for the thumbs it loads.
        _deckBox.OnDidLoadCharacter += OnDidAddBoxCharacter;
        _deckBox.OnDidUnloadCharacter += OnDidRemoveBoxCharacter;
        _deckBox.OnDidPreloadCharacter += OnDidPreloadCharacter;

        // The sorter is chosen before Setup receives the proxies.
        SetSortingMethod(_sorterIndex);

        _deckBox.Setup(_proxies);
        CalcDeckSizeHeight();
        _deckBox.ResetScrollPosition();
    }
}
