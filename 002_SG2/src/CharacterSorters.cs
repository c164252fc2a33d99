public class CompareCharactersByCharacterCreatedAtSorter : CharacterSorter {

  public CompareCharactersByCharacterCreatedAtSorter(SG2.UserPartyProxy partyProxy, int priorityIndex, bool isCatalog) : base(partyProxy, priorityIndex, isCatalog) {
  }

  public override CharacterThumb.ParameterType GetParameterType() {
    return CharacterThumb.ParameterType.CreatedAt;
  }

  public override int Compare(SG2.UserCharacterProxy p1, SG2.UserCharacterProxy p2) {
    if (_isCatalog) {
#if SYSLOG_ERROR
      Dbg.Error("use the method for exclusive use of the collection.");
#endif
      return 0;
    }
    int r = CompareCharactersByFormation(p1, p2);
    if (r != 0) 
      return r;

    r = p2.createdAt.CompareTo(p1.createdAt);
    if (r != 0)
      return r;

    return CompareCharactersStable(p1, p2);
  }

}


public class CompareCharactersBySkillTypeSorter : CharacterSorter {

  private const uint TypeNone = 999999;

  public CompareCharactersBySkillTypeSorter(SG2.UserPartyProxy partyProxy, int priorityIndex, bool isCatalog) : base(partyProxy, priorityIndex, isCatalog) {
  }

  public override CharacterThumb.ParameterType GetParameterType() {
    return CharacterThumb.ParameterType.Level;
  }

  public override int Compare(SG2.UserCharacterProxy p1, SG2.UserCharacterProxy p2) {
    if (!_isCatalog) {
      var r = CompareCharactersByFormation(p1, p2);
      if (r != 0) 
        return r;
    }

    var result = SkillType(p2).CompareTo(SkillType(p1));
    if (result != 0)
      return result;

    return CompareCharactersStable(p1, p2);
  }

  private uint SkillType(SG2.UserCharacterProxy proxy) {
    uint rv = TypeNone;
    SG2.IMasterData data = SG2Instance.Master.Data;
    uint id = proxy.characterSkillId;
    if (data.characterSkills.ContainsKey(id)) {
      SG2.IMasterCharacterSkillData skillData = data.characterSkills[id];
      rv = skillData.skillType;
    }
    return rv;
  }

}

public class CompareCharactersByLeaderSkillTypeSorter : CharacterSorter {

  private const uint TypeNone = 999999;

  public CompareCharactersByLeaderSkillTypeSorter(SG2.UserPartyProxy partyProxy, int priorityIndex, bool isCatalog) : base(partyProxy, priorityIndex, isCatalog) {
  }

  public override CharacterThumb.ParameterType GetParameterType() {
    return CharacterThumb.ParameterType.Level;
  }

  public override int Compare(SG2.UserCharacterProxy p1, SG2.UserCharacterProxy p2) {
    if (!_isCatalog) {
      var r = CompareCharactersByFormation(p1, p2);
      if (r != 0) 
        return r;
    }

    var result = LeaderSkillType(p2).CompareTo(LeaderSkillType(p1));
    if (result != 0)
      return result;

    return CompareCharactersStable(p1, p2);
  }

  private uint LeaderSkillType(SG2.UserCharacterProxy proxy) {
    uint rv = TypeNone;
    SG2.IMasterData data = SG2Instance.Master.Data;
    uint id = proxy.characterLeaderSkillId;
    if (data.characterLeaderSkills.ContainsKey(id)) {
      SG2.IMasterCharacterLeaderSkillData skillData = data.characterLeaderSkills[id];
      rv = skillData.skillType;
    }
    return rv;
  }

}


public class CompareCharactersByAbilitySorter : CharacterSorter {

  private const uint AbilityNone = 0;

  public CompareCharactersByAbilitySorter(SG2.UserPartyProxy partyProxy, int priorityIndex, bool isCatalog) : base(partyProxy, priorityIndex, isCatalog) {
  }

  public override CharacterThumb.ParameterType GetParameterType() {
    return CharacterThumb.ParameterType.Level;
  }

  public override int Compare(SG2.UserCharacterProxy p1, SG2.UserCharacterProxy p2) {
    if (!_isCatalog) {
      var r = CompareCharactersByFormation(p1, p2);
      if (r != 0) 
        return r;
    }

    var result = AbilityId(p2).CompareTo(AbilityId(p1));
    if (result != 0)
      return result;

    return CompareCharactersStable(p1, p2);
  }

  private uint AbilityId(SG2.UserCharacterProxy proxy) {
    uint rv = AbilityNone;
    if (proxy.abilities != null) {
      int count = proxy.abilities.Length;
      if (count > 0) {
        SG2.IMasterData data = SG2Instance.Master.Data;
        for (int i = 0; i < count; ++i) {
          if (data.characterAbility.ContainsKey(proxy.abilities[i])) {
            SG2.IMasterCharacterAbility ability = proxy.abilityDatas[i];
            rv = ability.seq;
            break;
          }
        }
      }
    }
    return rv;
  }

}
