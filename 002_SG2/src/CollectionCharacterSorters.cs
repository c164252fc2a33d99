/// <summary>
/// Orders characters for the collection listing. Each comparer sorts on one key, then breaks ties
/// by ascending number, without any formation check. GetParameterType reports which value the
/// thumbnails should display for that order.
/// </summary>
public class CompareCharactersByCharacterCreatedAtSorterForCollection : CharacterSorter {

  public CompareCharactersByCharacterCreatedAtSorterForCollection(SG2.UserPartyProxy partyProxy, int priorityIndex, bool isCatalog) : base(partyProxy, priorityIndex, isCatalog) {
  }

  public override CharacterThumb.ParameterType GetParameterType() {
    return CharacterThumb.ParameterType.CreatedAt;
  }

  public override int Compare(SG2.UserCharacterProxy p1, SG2.UserCharacterProxy p2) {
    // Reversed operands make this descending: if p1 has the later CollectionCreatedAt, the result
    // is negative and p1 comes first.
    int r = p2.CollectionCreatedAt.CompareTo(p1.CollectionCreatedAt);
    if (r != 0)
      return r;
    // When the timestamps match, ascending number still gives a fixed order.
    return p1.number.CompareTo(p2.number);
  }

}

public class CompareCharactersByRaritySorterForCollection : CharacterSorter {

  public CompareCharactersByRaritySorterForCollection(SG2.UserPartyProxy partyProxy, int priorityIndex, bool isCatalog) : base(partyProxy, priorityIndex, isCatalog) {
  }

  public override CharacterThumb.ParameterType GetParameterType() {
    return CharacterThumb.ParameterType.Number;
  }

  public override int Compare(SG2.UserCharacterProxy p1, SG2.UserCharacterProxy p2) {
    // Higher rarityLevel comes first; equal rarities fall back to ascending number.
    int r = p2.rarityLevel.CompareTo(p1.rarityLevel);
    if (r != 0)
      return r;
    return p1.number.CompareTo(p2.number);
  }

}

public class CompareCharactersByWeaponTypeForCollectionSorter : CharacterSorter {

  public CompareCharactersByWeaponTypeForCollectionSorter(SG2.UserPartyProxy partyProxy, int priorityIndex, bool isCatalog) : base(partyProxy, priorityIndex, isCatalog) {
  }

  public override CharacterThumb.ParameterType GetParameterType() {
    return CharacterThumb.ParameterType.Number;
  }

  public override int Compare(SG2.UserCharacterProxy p1, SG2.UserCharacterProxy p2) {
    // Unlike the other two keys, weaponType sorts ascending, so the smaller value comes first.
    var r = p1.weaponType.CompareTo(p2.weaponType);
    if (r != 0)
      return r;
    return p1.number.CompareTo(p2.number);
  }

}
