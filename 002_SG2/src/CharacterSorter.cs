/*
 * Comparers that order a user's character list or the character catalog in a thumbnail grid. Each
 * concrete stat sorter chains the same steps. First, characters standing in a party go ahead of
 * those that don't; this step is skipped in catalog mode by most sorters. Then one stat is
 * compared, and CompareCharactersStable breaks any remaining tie with a fixed order. The catalog
 * flag, party proxy and priority party index are set once by the constructor and read on every
 * comparison. GetParameterType tells a thumbnail which value to display while that sorter is
 * active.
 */
using UnityEngine;
using SG2;
using System.Collections.Generic;

public abstract class CharacterSorter : IComparer<UserCharacterProxy>
{
    /// <summary>
    /// When true the list holds catalog entries ordered by number. The formation step must not run
    /// in this mode, and the rarity and weapon-type sorters here log an error and return 0 for
    /// every pair.
    /// </summary>
    protected bool _isCatalog;
    /// <summary>
    /// Party membership source; only CompareCharactersByFormation reads it, and not in catalog
    /// mode.
    /// </summary>
    protected UserPartyProxy _partyProxy;
    /// <summary>
    /// A value of 0 or above names the one party whose members sort first; a negative value makes
    /// membership in any party count instead.
    /// </summary>
    public int priorityPartyIndex { get; set; }
    public abstract int Compare(UserCharacterProxy p1, UserCharacterProxy p2);
    public abstract CharacterThumb.ParameterType GetParameterType();

    public CharacterSorter(UserPartyProxy partyProxy, int priorityIndex, bool isCatalog)
    {
        _isCatalog = isCatalog;
        _partyProxy = partyProxy;
        priorityPartyIndex = priorityIndex;
    }

    /// <summary>
    /// Orders nulls ahead of real proxies: a null p1 yields -1, otherwise a null p2 yields 1, and 0
    /// tells the caller that neither is null.
    /// </summary>
    protected int PriorityByNonProxy(UserCharacterProxy p1, UserCharacterProxy p2)
    {
        if (p1 == null)
        {
            return -1;
        }
        if (p2 == null)
        {
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Only party membership decides the result, not the slot: a lookup result of 0 or above counts
    /// as a member. Members come first, giving -1 when only p1 is a member and 1 when only p2 is.
    /// Both or neither being members gives 0, so the caller moves on to its stat. Example: with
    /// priorityPartyIndex 1, p1 found at slot 3 of party 1 and p2 not found, the result is -1.
    /// </summary>
    protected virtual int CompareCharactersByFormation(UserCharacterProxy p1, UserCharacterProxy p2)
    {
        if (p1 == null || p2 == null)
        {
            return PriorityByNonProxy(p1, p2);
        }

        if (_isCatalog)
        {
            Dbg.Error("Do not use this function with collection.");
            return 0;
        }

        if (priorityPartyIndex >= 0)
        {
            var index1 = _partyProxy.GetIndexByUserCharacterIdFromPartyIndex(priorityPartyIndex, p1.userCharacterId);
            if (index1 >= 0)
            {
                var index2 = _partyProxy.GetIndexByUserCharacterIdFromPartyIndex(priorityPartyIndex, p2.userCharacterId);
                if (index2 >= 0)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                var index2 = _partyProxy.GetIndexByUserCharacterIdFromPartyIndex(priorityPartyIndex, p2.userCharacterId);
                if (index2 >= 0)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }
        else
        {
            // No priority party, so a character placed in any party counts as a member.
            var index1 = _partyProxy.GetIndexByUserCharacterIdFromAll(p1.userCharacterId);
            if (index1 >= 0)
            {
                var index2 = _partyProxy.GetIndexByUserCharacterIdFromAll(p2.userCharacterId);
                if (index2 >= 0)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                var index2 = _partyProxy.GetIndexByUserCharacterIdFromAll(p2.userCharacterId);
                if (index2 >= 0)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }
    }

    /// <summary>
    /// Final tie-breaker for equal stats. Catalog entries go by ascending number. Owned characters
    /// go by descending characterId, then descending userCharacterId, so of two copies of one
    /// character the larger id comes first. Both arguments are dereferenced, so nulls must be
    /// settled before this runs.
    /// </summary>
    protected virtual int CompareCharactersStable(UserCharacterProxy p1, UserCharacterProxy p2)
    {
        if (_isCatalog)
        {
            return p1.number.CompareTo(p2.number);
        }

        // Arguments are swapped to sort descending: characterIds 7 and 5 give 5.CompareTo(7) = -1,
        // which places the 7 first.
        var tmpCharacterComp = p2.characterId.CompareTo(p1.characterId);
        if (tmpCharacterComp != 0)
        {
            return tmpCharacterComp;
        }
        return p2.userCharacterId.CompareTo(p1.userCharacterId);
    }
}

public class CompareCharactersByLevelAndExperienceSorter : CharacterSorter
{
    public CompareCharactersByLevelAndExperienceSorter(UserPartyProxy partyProxy, int priorityIndex, bool isCatalog)
        : base(partyProxy, priorityIndex, isCatalog)
    {
    }

    public override CharacterThumb.ParameterType GetParameterType()
    {
        return CharacterThumb.ParameterType.Level;
    }

    public override int Compare(UserCharacterProxy p1, UserCharacterProxy p2)
    {
        // Formation is compared in both modes here; in catalog mode that call logs an error and
        // yields 0, leaving the order to level and experience.
        var comp = CompareCharactersByFormation(p1, p2);
        if (comp != 0)
        {
            return comp;
        }

        // Higher level first: levels 30 and 25 give 25.CompareTo(30) = -1, so p1 at 30 sorts
        // ahead. Equal levels fall through to experience points, also descending.
        comp = p2.level.CompareTo(p1.level);
        if (comp != 0)
        {
            return comp;
        }

        comp = p2.experiencePoints.CompareTo(p1.experiencePoints);
        if (comp != 0)
        {
            return comp;
        }

        return CompareCharactersStable(p1, p2);
    }
}

public class CompareCharactersByHitPointsSorter : CharacterSorter
{
    public CompareCharactersByHitPointsSorter(UserPartyProxy partyProxy, int priorityIndex, bool isCatalog)
        : base(partyProxy, priorityIndex, isCatalog)
    {
    }

    public override CharacterThumb.ParameterType GetParameterType()
    {
        return CharacterThumb.ParameterType.HitPoint;
    }

    public override int Compare(UserCharacterProxy p1, UserCharacterProxy p2)
    {
        int comp;
        // Catalog lists skip the party step, since CompareCharactersByFormation refuses catalog
        // mode.
        if (!_isCatalog)
        {
            comp = CompareCharactersByFormation(p1, p2);
            if (comp != 0)
            {
                return comp;
            }
        }

        // Descending, so the largest hit points come first.
        comp = p2.hitPoints.CompareTo(p1.hitPoints);
        if (comp != 0)
        {
            return comp;
        }

        return CompareCharactersStable(p1, p2);
    }
}

public class CompareCharactersByAttackPointsSorter : CharacterSorter
{
    public CompareCharactersByAttackPointsSorter(UserPartyProxy partyProxy, int priorityIndex, bool isCatalog)
        : base(partyProxy, priorityIndex, isCatalog)
    {
    }

    public override CharacterThumb.ParameterType GetParameterType()
    {
        return CharacterThumb.ParameterType.AttackPoint;
    }

    public override int Compare(UserCharacterProxy p1, UserCharacterProxy p2)
    {
        int comp;
        if (!_isCatalog)
        {
            comp = CompareCharactersByFormation(p1, p2);
            if (comp != 0)
            {
                return comp;
            }
        }

        // Descending, largest attack first.
        comp = p2.attackPoints.CompareTo(p1.attackPoints);
        if (comp != 0)
        {
            return comp;
        }

        return CompareCharactersStable(p1, p2);
    }
}

public class CompareCharactersByRecoveryPointsSorter : CharacterSorter
{
    public CompareCharactersByRecoveryPointsSorter(UserPartyProxy partyProxy, int priorityIndex, bool isCatalog)
        : base(partyProxy, priorityIndex, isCatalog)
    {
    }

    public override CharacterThumb.ParameterType GetParameterType()
    {
        return CharacterThumb.ParameterType.RecoveryPoint;
    }

    public override int Compare(UserCharacterProxy p1, UserCharacterProxy p2)
    {
        int comp;
        if (!_isCatalog)
        {
            comp = CompareCharactersByFormation(p1, p2);
            if (comp != 0)
            {
                return comp;
            }
        }

        // Descending, largest recovery first.
        comp = p2.recoveryPoints.CompareTo(p1.recoveryPoints);
        if (comp != 0)
        {
            return comp;
        }

        return CompareCharactersStable(p1, p2);
    }
}

public class CompareCharactersByRaritySorter : CharacterSorter
{
    public CompareCharactersByRaritySorter(UserPartyProxy partyProxy, int priorityIndex, bool isCatalog)
        : base(partyProxy, priorityIndex, isCatalog)
    {
    }

    public override CharacterThumb.ParameterType GetParameterType()
    {
        return CharacterThumb.ParameterType.Level;
    }

    public override int Compare(UserCharacterProxy p1, UserCharacterProxy p2)
    {
        // Serves owned lists only; PartyCatalogScreen uses a separate collection variant. In
        // catalog mode every pair compares equal after the error is logged.
        if (_isCatalog)
        {
            Dbg.Error("use the method for exclusive use of the collection.");
            return 0;
        }
        var comp = CompareCharactersByFormation(p1, p2);
        if (comp != 0)
        {
            return comp;
        }
        // Higher rarityLevel first.
        comp = p2.rarityLevel.CompareTo(p1.rarityLevel);
        if (comp != 0)
        {
            return comp;
        }

        return CompareCharactersStable(p1, p2);
    }
}

public class CompareCharactersByWeaponTypeSorter : CharacterSorter
{
    public CompareCharactersByWeaponTypeSorter(UserPartyProxy partyProxy, int priorityIndex, bool isCatalog)
        : base(partyProxy, priorityIndex, isCatalog)
    {
    }

    public override CharacterThumb.ParameterType GetParameterType()
    {
        return CharacterThumb.ParameterType.Level;
    }

    public override int Compare(UserCharacterProxy p1, UserCharacterProxy p2)
    {
        if (_isCatalog)
        {
            Dbg.Error("use the method for exclusive use of the collection.");
            return 0;
        }
        var comp = CompareCharactersByFormation(p1, p2);
        if (comp != 0)
        {
            return comp;
        }
        // Unlike the stat sorters this is ascending, p1 against p2, so smaller weaponType values
        // come first.
        comp = p1.weaponType.CompareTo(p2.weaponType);
        if (comp != 0)
        {
            return comp;
        }

        return CompareCharactersStable(p1,p2);
    }
}

public class CompareCharactersByCostSorter : CharacterSorter
{
    public CompareCharactersByCostSorter(UserPartyProxy partyProxy, int priorityIndex, bool isCatalog)
        : base(partyProxy, priorityIndex, isCatalog)
    {
    }

    public override CharacterThumb.ParameterType GetParameterType()
    {
        return CharacterThumb.ParameterType.Cost;
    }

    public override int Compare(UserCharacterProxy p1, UserCharacterProxy p2)
    {
        int comp;
        if (!_isCatalog)
        {
            comp = CompareCharactersByFormation(p1, p2);
            if (comp != 0)
            {
                return comp;
            }
        }

        // Descending by partyCost, highest cost first.
        comp = p2.partyCost.CompareTo(p1.partyCost);
        if (comp != 0)
        {
            return comp;
        }

        return CompareCharactersStable(p1, p2);
    }
}

public class CompareCharactersByLuckSorter : CharacterSorter
{
    public CompareCharactersByLuckSorter(UserPartyProxy partyProxy, int priorityIndex, bool isCatalog)
        : base(partyProxy, priorityIndex, isCatalog)
    {
    }

    public override CharacterThumb.ParameterType GetParameterType()
    {
        return CharacterThumb.ParameterType.Luck;
    }

    public override int Compare(UserCharacterProxy p1, UserCharacterProxy p2)
    {
        int comp;
        if (!_isCatalog)
        {
            comp = CompareCharactersByFormation(p1, p2);
            if (comp != 0)
            {
                return comp;
            }
        }

        // Descending by luck.
        comp = p2.luck.CompareTo(p1.luck);
        if (comp != 0)
        {
            return comp;
        }

        return CompareCharactersStable(p1, p2);
    }
}

public class CompareCharactersByCharacterNumberSorter : CharacterSorter
{
    public CompareCharactersByCharacterNumberSorter(UserPartyProxy partyProxy, int priorityIndex, bool isCatalog)
        : base(partyProxy, priorityIndex, isCatalog)
    {
    }

    public override CharacterThumb.ParameterType GetParameterType()
    {
        return CharacterThumb.ParameterType.Number;
    }

    /// <summary>
    /// Ascending number only, with no null handling, party step or tie-breaker; it is the first
    /// entry in the catalog screen's sorter array.
    /// </summary>
    public override int Compare(UserCharacterProxy p1, UserCharacterProxy p2)
    {
        return p1.number.CompareTo(p2.number);
    }
}
