namespace SG2
{
  /// <summary>
  /// Maps each character skill type that the battle can execute (see SkillAlliesPlan) to the
  /// handler that turns a skill's effect values into its localized explanation. Other types get
  /// no Data, so UserCharacterProxy treats such a skill as absent.
  /// </summary>
  public class MasterCharacterSkillDataUtils
  {
    private static MasterCharacterSkillDataUtils.DataMap _dataMap;

    private static readonly uint[] SKILL_TYPES = new uint[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 25, 27 };

    public class Data
    {
      public uint type;
      public MasterCharacterSkillDataUtils.TranslationHandler Translate;
    }

    public class DataMap : System.Collections.Generic.Dictionary<uint, MasterCharacterSkillDataUtils.Data>
    {
      public DataMap(int capacity)
        : base(capacity)
      {
      }
    }

    public delegate string TranslationHandler(IMasterCharacterSkillData skill);

    private static MasterCharacterSkillDataUtils.DataMap CreateDataMap()
    {
      MasterCharacterSkillDataUtils.DataMap dataMap = new MasterCharacterSkillDataUtils.DataMap(SKILL_TYPES.Length);
      foreach (uint type in SKILL_TYPES)
      {
        MasterCharacterSkillDataUtils.Data data = new MasterCharacterSkillDataUtils.Data();
        data.type = type;
        data.Translate = DefaultTranslate;
        dataMap[type] = data;
      }
      return dataMap;
    }

    /// <summary>
    /// Returns null for a type that is not registered.
    /// </summary>
    public static MasterCharacterSkillDataUtils.Data GetById(uint id)
    {
      if (MasterCharacterSkillDataUtils._dataMap == null)
        MasterCharacterSkillDataUtils._dataMap = MasterCharacterSkillDataUtils.CreateDataMap();
      if (!MasterCharacterSkillDataUtils._dataMap.ContainsKey(id))
        return (MasterCharacterSkillDataUtils.Data) null;
      else
        return MasterCharacterSkillDataUtils._dataMap[id];
    }

    /// <summary>
    /// "character_skill.&lt;type&gt;" with effectValue1, effectValue2 and effectValue3 as the
    /// parameters.
    /// </summary>
    private static string DefaultTranslate(IMasterCharacterSkillData skill)
    {
      return I18nInstance.Translate("character_skill." + skill.skillType, skill.effectValue1.ToString(), skill.effectValue2.ToString(), skill.effectValue3.ToString());
    }
  }
}
