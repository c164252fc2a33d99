namespace SG2
{
  /// <summary>
  /// Maps each leader skill type that the battle can attach (see BuffSkill.AttachLeaderSkill) to
  /// the handler that turns a skill's effect values into its localized explanation. Other types
  /// get no Data, so UserCharacterProxy treats such a leader skill as absent.
  /// </summary>
  public class MasterCharacterLeaderSkillDataUtils
  {
    private static MasterCharacterLeaderSkillDataUtils.DataMap _dataMap;

    private static readonly uint[] SKILL_TYPES = new uint[] { 10, 11, 12, 14, 16, 18, 19, 20, 21, 22, 23, 24, 25, 26 };

    public class Data
    {
      public uint type;
      public MasterCharacterLeaderSkillDataUtils.TranslationHandler Translate;
    }

    public class DataMap : System.Collections.Generic.Dictionary<uint, MasterCharacterLeaderSkillDataUtils.Data>
    {
      public DataMap(int capacity)
        : base(capacity)
      {
      }
    }

    public delegate string TranslationHandler(IMasterCharacterLeaderSkillData skill);

    private static MasterCharacterLeaderSkillDataUtils.DataMap CreateDataMap()
    {
      MasterCharacterLeaderSkillDataUtils.DataMap dataMap = new MasterCharacterLeaderSkillDataUtils.DataMap(SKILL_TYPES.Length);
      foreach (uint type in SKILL_TYPES)
      {
        MasterCharacterLeaderSkillDataUtils.Data data = new MasterCharacterLeaderSkillDataUtils.Data();
        data.type = type;
        data.Translate = DefaultTranslate;
        dataMap[type] = data;
      }
      return dataMap;
    }

    /// <summary>
    /// Returns null for a type that is not registered.
    /// </summary>
    public static MasterCharacterLeaderSkillDataUtils.Data GetById(uint id)
    {
      if (MasterCharacterLeaderSkillDataUtils._dataMap == null)
        MasterCharacterLeaderSkillDataUtils._dataMap = MasterCharacterLeaderSkillDataUtils.CreateDataMap();
      if (!MasterCharacterLeaderSkillDataUtils._dataMap.ContainsKey(id))
        return (MasterCharacterLeaderSkillDataUtils.Data) null;
      else
        return MasterCharacterLeaderSkillDataUtils._dataMap[id];
    }

    /// <summary>
    /// "character_leader_skill.&lt;type&gt;" with effectValue1, effectValue2 and effectValue3 as the
    /// parameters.
    /// </summary>
    private static string DefaultTranslate(IMasterCharacterLeaderSkillData skill)
    {
      return I18nInstance.Translate("character_leader_skill." + skill.skillType, skill.effectValue1.ToString(), skill.effectValue2.ToString(), skill.effectValue3.ToString());
    }
  }
}
