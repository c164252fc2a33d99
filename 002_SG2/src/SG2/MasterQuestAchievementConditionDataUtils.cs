/*
 * Turns a battle achievement condition record into localized text, with a handler chosen per
 * condition type. GetById builds a dictionary on its first call and caches it in a static field;
 * it maps each type's numeric value to a Data entry holding the type and a TranslationHandler.
 * Types registered without a handler use DefaultTranslate. Each handler picks a key suffix from
 * the record's effect values: a panel-set class from PanelAssignmentStatusUtils, a zero/normal
 * count, a raw number or a duration. It then passes the suffix and up to three parameters to the
 * private Translate, which builds the i18n key, falls back to ".fallback" and fills any parameter
 * left null from the matching effect value.
 */
using UnityEngine;

namespace SG2
{
  public class MasterQuestAchievementConditionDataUtils
  {
    /// <summary>
    /// Stays null until the first GetById call fills it from CreateDataMap; after that the same map
    /// is reused and never rebuilt.
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.DataMap _dataMap;

    /// <summary>
    /// One map entry: the condition type it was registered under and the handler that renders text
    /// for records of that type.
    /// </summary>
    public class Data
    {
      public BattleAchievementConditionType type;
      public MasterQuestAchievementConditionDataUtils.TranslationHandler Translate;
    }

    /// <summary>
    /// Keyed by the uint value of BattleAchievementConditionType, which is how AssignToDataMap
    /// stores entries and GetById looks them up.
    /// </summary>
    public class DataMap : System.Collections.Generic.Dictionary<uint, MasterQuestAchievementConditionDataUtils.Data>
    {
      public DataMap(int capacity)
        : base(capacity)
      {
      }
    }

    /// <summary>
    /// Receives the whole condition record and returns display text; an empty string means nothing
    /// could be rendered.
    /// </summary>
    public delegate string TranslationHandler(IMasterQuestAchievementConditionData battleAchievement);
    
    /// <summary>
    /// Reads effectValue2 as a set of panel digits and picks "all", "single", "multi" or "any". For
    /// example, 31 normalizes to {1,3}, classifies as "multi" and sets p2 to the two panel names
    /// joined in written order. 12345 gives "all", and 0 gives "any".
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.TranslationHandler translateKill = new MasterQuestAchievementConditionDataUtils.TranslationHandler((IMasterQuestAchievementConditionData condition) =>
    {
      System.Collections.Generic.Dictionary<int, int> normalizedWeaponTypes = (System.Collections.Generic.Dictionary<int, int>) null;
      // A digit outside 1 to 5 or a repeated digit makes normalization fail, and the handler then
      // returns an empty string instead of text.
      if (!PanelAssignmentStatusUtils.TryNormalizeWeaponTypes((int) condition.effectValue2, out normalizedWeaponTypes))
        return string.Empty;
      string suffix = string.Empty;
      string p2 = (string) null;
      // The order of the checks matters: five distinct panels match "all" first, so the later
      // "multi" check only ever sees two to four panels.
      if (PanelAssignmentStatusUtils.IsAssignedAllPanel(normalizedWeaponTypes))
      {
        suffix = "all";
      }
      else
      {
        if (PanelAssignmentStatusUtils.IsAssignedOnePanel(normalizedWeaponTypes))
        {
          suffix = "single";
          // Panel names are built from the raw effectValue2 digits, not from the normalized
          // dictionary, so they keep the order in which the digits were written.
          p2 = PanelAssignmentStatusUtils.MakeJoinPanelNames((int) condition.effectValue2);
        }
        else
        {
          if (PanelAssignmentStatusUtils.IsAssignedMultiPanel(normalizedWeaponTypes))
          {
            suffix = "multi";
            p2 = PanelAssignmentStatusUtils.MakeJoinPanelNames((int) condition.effectValue2);
          }
          else
          {
            // Reached when effectValue2 is 0 (the self case) or a negative int, which normalizes
            // to an empty set.
            suffix = "any";
          }
        }
      }
      // For "all" and "any", p2 stays null, so Translate substitutes effectValue2's number instead
      // of panel names.
      return Translate(condition, suffix, condition.effectValue1.ToString(), p2, condition.effectValue3.ToString());
    });

    /// <summary>
    /// Renders the same way as translateKill: effectValue2 is classified as a panel set, and
    /// effectValue1 and effectValue3 become p1 and p3.
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.TranslationHandler translateKillSpecialEnemy = new MasterQuestAchievementConditionDataUtils.TranslationHandler((IMasterQuestAchievementConditionData condition) =>
    {
      System.Collections.Generic.Dictionary<int, int> normalizedWeaponTypes = (System.Collections.Generic.Dictionary<int, int>) null;
      if (!PanelAssignmentStatusUtils.TryNormalizeWeaponTypes((int) condition.effectValue2, out normalizedWeaponTypes))
        return string.Empty;
      string suffix = string.Empty;
      string p2 = (string) null;
      if (PanelAssignmentStatusUtils.IsAssignedAllPanel(normalizedWeaponTypes))
      {
        suffix = "all";
      }
      else
      {
        if (PanelAssignmentStatusUtils.IsAssignedOnePanel(normalizedWeaponTypes))
        {
          suffix = "single";
          p2 = PanelAssignmentStatusUtils.MakeJoinPanelNames((int) condition.effectValue2);
        }
        else
        {
          if (PanelAssignmentStatusUtils.IsAssignedMultiPanel(normalizedWeaponTypes))
          {
            suffix = "multi";
            p2 = PanelAssignmentStatusUtils.MakeJoinPanelNames((int) condition.effectValue2);
          }
          else
          {
            suffix = "any";
          }
        }
      }
      return Translate(condition, suffix, condition.effectValue1.ToString(), p2, condition.effectValue3.ToString());
    });
    
    /// <summary>
    /// Same panel-set classification and parameters as translateKill; only the type it is
    /// registered under differs.
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.TranslationHandler translateScorePerBattle = new MasterQuestAchievementConditionDataUtils.TranslationHandler((IMasterQuestAchievementConditionData condition) =>
    {
      System.Collections.Generic.Dictionary<int, int> normalizedWeaponTypes = (System.Collections.Generic.Dictionary<int, int>) null;
      if (!PanelAssignmentStatusUtils.TryNormalizeWeaponTypes((int) condition.effectValue2, out normalizedWeaponTypes))
        return string.Empty;
      string suffix = string.Empty;
      string p2 = (string) null;
      if (PanelAssignmentStatusUtils.IsAssignedAllPanel(normalizedWeaponTypes))
      {
        suffix = "all";
      }
      else
      {
        if (PanelAssignmentStatusUtils.IsAssignedOnePanel(normalizedWeaponTypes))
        {
          suffix = "single";
          p2 = PanelAssignmentStatusUtils.MakeJoinPanelNames((int) condition.effectValue2);
        }
        else
        {
          if (PanelAssignmentStatusUtils.IsAssignedMultiPanel(normalizedWeaponTypes))
          {
            suffix = "multi";
            p2 = PanelAssignmentStatusUtils.MakeJoinPanelNames((int) condition.effectValue2);
          }
          else
          {
            suffix = "any";
          }
        }
      }
      return Translate(condition, suffix, condition.effectValue1.ToString(), p2, condition.effectValue3.ToString());
    });

    /// <summary>
    /// Follows the translateKill pattern; an invalid effectValue2 yields an empty string.
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.TranslationHandler translateSkillPerBattle = new MasterQuestAchievementConditionDataUtils.TranslationHandler((IMasterQuestAchievementConditionData condition) =>
    {
      System.Collections.Generic.Dictionary<int, int> normalizedWeaponTypes = (System.Collections.Generic.Dictionary<int, int>) null;
      if (!PanelAssignmentStatusUtils.TryNormalizeWeaponTypes((int) condition.effectValue2, out normalizedWeaponTypes))
        return string.Empty;
      string suffix = string.Empty;
      string p2 = (string) null;
      if (PanelAssignmentStatusUtils.IsAssignedAllPanel(normalizedWeaponTypes))
      {
        suffix = "all";
      }
      else
      {
        if (PanelAssignmentStatusUtils.IsAssignedOnePanel(normalizedWeaponTypes))
        {
          suffix = "single";
          p2 = PanelAssignmentStatusUtils.MakeJoinPanelNames((int) condition.effectValue2);
        }
        else
        {
          if (PanelAssignmentStatusUtils.IsAssignedMultiPanel(normalizedWeaponTypes))
          {
            suffix = "multi";
            p2 = PanelAssignmentStatusUtils.MakeJoinPanelNames((int) condition.effectValue2);
          }
          else
          {
            suffix = "any";
          }
        }
      }
      return Translate(condition, suffix, condition.effectValue1.ToString(), p2, condition.effectValue3.ToString());
    });
    
    /// <summary>
    /// Same all/single/multi/any suffix choice, with panel names in p2 only for single and multi.
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.TranslationHandler translateChainPerBattle = new MasterQuestAchievementConditionDataUtils.TranslationHandler((IMasterQuestAchievementConditionData condition) =>
    {
      System.Collections.Generic.Dictionary<int, int> normalizedWeaponTypes = (System.Collections.Generic.Dictionary<int, int>) null;
      if (!PanelAssignmentStatusUtils.TryNormalizeWeaponTypes((int) condition.effectValue2, out normalizedWeaponTypes))
        return string.Empty;
      string suffix = string.Empty;
      string p2 = (string) null;
      if (PanelAssignmentStatusUtils.IsAssignedAllPanel(normalizedWeaponTypes))
      {
        suffix = "all";
      }
      else
      {
        if (PanelAssignmentStatusUtils.IsAssignedOnePanel(normalizedWeaponTypes))
        {
          suffix = "single";
          p2 = PanelAssignmentStatusUtils.MakeJoinPanelNames((int) condition.effectValue2);
        }
        else
        {
          if (PanelAssignmentStatusUtils.IsAssignedMultiPanel(normalizedWeaponTypes))
          {
            suffix = "multi";
            p2 = PanelAssignmentStatusUtils.MakeJoinPanelNames((int) condition.effectValue2);
          }
          else
          {
            suffix = "any";
          }
        }
      }
      return Translate(condition, suffix, condition.effectValue1.ToString(), p2, condition.effectValue3.ToString());
    });
    
    /// <summary>
    /// Panel-set suffix as in translateKill; effectValue1 and effectValue3 are passed through as
    /// text.
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.TranslationHandler translateScorePerTurn = new MasterQuestAchievementConditionDataUtils.TranslationHandler((IMasterQuestAchievementConditionData condition) =>
    {
      System.Collections.Generic.Dictionary<int, int> normalizedWeaponTypes = (System.Collections.Generic.Dictionary<int, int>) null;
      if (!PanelAssignmentStatusUtils.TryNormalizeWeaponTypes((int) condition.effectValue2, out normalizedWeaponTypes))
        return string.Empty;
      string suffix = string.Empty;
      string p2 = (string) null;
      if (PanelAssignmentStatusUtils.IsAssignedAllPanel(normalizedWeaponTypes))
      {
        suffix = "all";
      }
      else
      {
        if (PanelAssignmentStatusUtils.IsAssignedOnePanel(normalizedWeaponTypes))
        {
          suffix = "single";
          p2 = PanelAssignmentStatusUtils.MakeJoinPanelNames((int) condition.effectValue2);
        }
        else
        {
          if (PanelAssignmentStatusUtils.IsAssignedMultiPanel(normalizedWeaponTypes))
          {
            suffix = "multi";
            p2 = PanelAssignmentStatusUtils.MakeJoinPanelNames((int) condition.effectValue2);
          }
          else
          {
            suffix = "any";
          }
        }
      }
      return Translate(condition, suffix, condition.effectValue1.ToString(), p2, condition.effectValue3.ToString());
    });
    
    /// <summary>
    /// Same logic as translateKill, applied under a different condition type.
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.TranslationHandler translateChainPerTurn = new MasterQuestAchievementConditionDataUtils.TranslationHandler((IMasterQuestAchievementConditionData condition) =>
    {
      System.Collections.Generic.Dictionary<int, int> normalizedWeaponTypes = (System.Collections.Generic.Dictionary<int, int>) null;
      if (!PanelAssignmentStatusUtils.TryNormalizeWeaponTypes((int) condition.effectValue2, out normalizedWeaponTypes))
        return string.Empty;
      string suffix = string.Empty;
      string p2 = (string) null;
      if (PanelAssignmentStatusUtils.IsAssignedAllPanel(normalizedWeaponTypes))
      {
        suffix = "all";
      }
      else
      {
        if (PanelAssignmentStatusUtils.IsAssignedOnePanel(normalizedWeaponTypes))
        {
          suffix = "single";
          p2 = PanelAssignmentStatusUtils.MakeJoinPanelNames((int) condition.effectValue2);
        }
        else
        {
          if (PanelAssignmentStatusUtils.IsAssignedMultiPanel(normalizedWeaponTypes))
          {
            suffix = "multi";
            p2 = PanelAssignmentStatusUtils.MakeJoinPanelNames((int) condition.effectValue2);
          }
          else
          {
            suffix = "any";
          }
        }
      }
      return Translate(condition, suffix, condition.effectValue1.ToString(), p2, condition.effectValue3.ToString());
    });
    
    /// <summary>
    /// Chooses "zero" when effectValue1 is 0 and "normal" otherwise. Only p1 is passed, so p2 and
    /// p3 fall back to effectValue2 and effectValue3 as numbers.
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.TranslationHandler translateMultiKill = new MasterQuestAchievementConditionDataUtils.TranslationHandler((IMasterQuestAchievementConditionData condition) =>
    {
      string suffix = string.Empty;
      if ((int) condition.effectValue1 == 0)
        suffix = "zero";
      else
        suffix = "normal";
      return Translate(condition, suffix, condition.effectValue1.ToString());
    });
    
    /// <summary>
    /// Panel-set classification identical to translateKill.
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.TranslationHandler translateContinueKillCount = new MasterQuestAchievementConditionDataUtils.TranslationHandler((IMasterQuestAchievementConditionData condition) =>
    {
      System.Collections.Generic.Dictionary<int, int> normalizedWeaponTypes = (System.Collections.Generic.Dictionary<int, int>) null;
      if (!PanelAssignmentStatusUtils.TryNormalizeWeaponTypes((int) condition.effectValue2, out normalizedWeaponTypes))
        return string.Empty;
      string suffix = string.Empty;
      string p2 = (string) null;
      if (PanelAssignmentStatusUtils.IsAssignedAllPanel(normalizedWeaponTypes))
      {
        suffix = "all";
      }
      else
      {
        if (PanelAssignmentStatusUtils.IsAssignedOnePanel(normalizedWeaponTypes))
        {
          suffix = "single";
          p2 = PanelAssignmentStatusUtils.MakeJoinPanelNames((int) condition.effectValue2);
        }
        else
        {
          if (PanelAssignmentStatusUtils.IsAssignedMultiPanel(normalizedWeaponTypes))
          {
            suffix = "multi";
            p2 = PanelAssignmentStatusUtils.MakeJoinPanelNames((int) condition.effectValue2);
          }
          else
          {
            suffix = "any";
          }
        }
      }
      return Translate(condition, suffix, condition.effectValue1.ToString(), p2, condition.effectValue3.ToString());
    });
    
    /// <summary>
    /// Same zero/normal split on effectValue1 as translateMultiKill.
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.TranslationHandler translateBadDamageCountPerBattle = new MasterQuestAchievementConditionDataUtils.TranslationHandler((IMasterQuestAchievementConditionData condition) =>
    {
      string suffix = string.Empty;
      if ((int) condition.effectValue1 == 0)
        suffix = "zero";
      else
        suffix = "normal";
      return Translate(condition, suffix, condition.effectValue1.ToString());
    });
    
    /// <summary>
    /// Zero/normal on effectValue1; for example, 0 looks up the ".zero" key and 7 looks up
    /// ".normal".
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.TranslationHandler translateComboCountByCharacter = new MasterQuestAchievementConditionDataUtils.TranslationHandler((IMasterQuestAchievementConditionData condition) =>
    {
      string suffix = string.Empty;
      if ((int) condition.effectValue1 == 0)
        suffix = "zero";
      else
        suffix = "normal";
      return Translate(condition, suffix, condition.effectValue1.ToString());
    });
    
    /// <summary>
    /// Zero/normal split; the remaining parameters come from Translate's defaults.
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.TranslationHandler translateSpecialComboCountByCharacter = new MasterQuestAchievementConditionDataUtils.TranslationHandler((IMasterQuestAchievementConditionData condition) =>
    {
      string suffix = string.Empty;
      if ((int) condition.effectValue1 == 0)
        suffix = "zero";
      else
        suffix = "normal";
      return Translate(condition, suffix, condition.effectValue1.ToString());
    });
    
    /// <summary>
    /// Same zero/normal choice as the other count handlers.
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.TranslationHandler translateDamageCriticalOfDefNormal = new MasterQuestAchievementConditionDataUtils.TranslationHandler((IMasterQuestAchievementConditionData condition) =>
    {
      string suffix = string.Empty;
      if ((int) condition.effectValue1 == 0)
        suffix = "zero";
      else
        suffix = "normal";
      return Translate(condition, suffix, condition.effectValue1.ToString());
    });
    
    /// <summary>
    /// Uses effectValue2's number itself as the suffix; for example, 2 looks up
    /// "battle_achievement.&lt;type&gt;.2" and falls back to ".fallback" when that key is missing.
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.TranslationHandler translateDamageFinal = new MasterQuestAchievementConditionDataUtils.TranslationHandler((IMasterQuestAchievementConditionData condition) =>
    {
      string suffix = string.Empty;
      suffix = condition.effectValue2.ToString();
      return Translate(condition, suffix, condition.effectValue1.ToString());
    });
    
    /// <summary>
    /// Builds a two-part suffix from effectValue2 and the zero/normal test on effectValue1. For
    /// example, effectValue2 = 3 and effectValue1 = 0 give the suffix "3.zero".
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.TranslationHandler translateAdvAtk = new MasterQuestAchievementConditionDataUtils.TranslationHandler((IMasterQuestAchievementConditionData condition) =>
    {
      string suffix1 = string.Empty;
      string suffix2 = string.Empty;
      suffix1 = condition.effectValue2.ToString();
      if ((int) condition.effectValue1 == 0)
        suffix2 = "zero";
      else
        suffix2 = "normal";
      return Translate(condition, suffix1 + "." + suffix2, condition.effectValue1.ToString());
    });
    
    /// <summary>
    /// An invalid effectValue2 still returns an empty string. Otherwise the suffix depends only on
    /// effectValue1: 0 gives "all" and 2 or more gives "normal". A value of exactly 1 leaves the
    /// suffix empty, so the lookup tries the key with a trailing dot and otherwise uses
    /// ".fallback".
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.TranslationHandler translateDamageByAtkNormalPanelAssignment = new MasterQuestAchievementConditionDataUtils.TranslationHandler((IMasterQuestAchievementConditionData condition) =>
    {
      System.Collections.Generic.Dictionary<int, int> normalizedWeaponTypes = (System.Collections.Generic.Dictionary<int, int>) null;
      if (!PanelAssignmentStatusUtils.TryNormalizeWeaponTypes((int) condition.effectValue2, out normalizedWeaponTypes))
        return string.Empty;
      string suffix = string.Empty;
      string p2 = (string) null;

      if (condition.effectValue1 == 0U)
      {
        suffix = "all";
      }
      else if (condition.effectValue1 > 1U)
      {
        suffix = "normal";
      }
      // Panel names are filled in only when effectValue2 lists at least one real panel; for 0
      // (self), p2 stays null and shows as the number.
      if (PanelAssignmentStatusUtils.IsAssignedOneAndMultiPanel(normalizedWeaponTypes))
      {
        p2 = PanelAssignmentStatusUtils.MakeJoinPanelNames((int) condition.effectValue2);
      }

      return Translate(condition, suffix, condition.effectValue1.ToString(), p2);
    });
    
    /// <summary>
    /// Same effectValue1 suffix rule as the normal-panel variant, without any panel names or
    /// validation of effectValue2.
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.TranslationHandler translateDamageByAtkBurstPanelAssignment = new MasterQuestAchievementConditionDataUtils.TranslationHandler((IMasterQuestAchievementConditionData condition) =>
    {
      string suffix = string.Empty;
      if (condition.effectValue1 == 0U)
      {
        suffix = "all";
      }
      else if (condition.effectValue1 > 1U)
      {
        suffix = "normal";
      }
      return Translate(condition, suffix, condition.effectValue1.ToString());
    });
    
    /// <summary>
    /// Looks up effectValue2 as a character id and shows its name as p2. The suffix is null, so the
    /// base key is used without any fallback step.
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.TranslationHandler translateDamageByAtkNormalPanelCharacter = new MasterQuestAchievementConditionDataUtils.TranslationHandler((IMasterQuestAchievementConditionData condition) =>
    {
      string p2 = string.Empty;
      // Each link of the master data chain is checked before indexing, so missing data leaves p2
      // empty instead of throwing.
      if (SG2Instance.Master != null && SG2Instance.Master.Data != null && SG2Instance.Master.Data.characters != null && SG2Instance.Master.Data.characters.ContainsKey(condition.effectValue2))
      {
        MasterCharacterData character = SG2Instance.Master.Data.characters[condition.effectValue2];
        p2 = (string) character.name;
      }
      // p2 is an empty string rather than null when the lookup fails, so Translate does not
      // substitute effectValue2 there.
      return Translate(condition, (string) null, condition.effectValue1.ToString(), p2);
    });

    /// <summary>
    /// effectValue1 of 1 gives "single" and greater than 1 gives "multi". A value of 0 leaves the
    /// suffix empty, which resolves through the trailing-dot or ".fallback" key. effectValue2 is
    /// looked up as an enemy id for p2.
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.TranslationHandler translateDamageByAtkNormalPanelEnemy = new MasterQuestAchievementConditionDataUtils.TranslationHandler((IMasterQuestAchievementConditionData condition) =>
    {
      string suffix = string.Empty;
      if (condition.effectValue1 == 1U)
      {
        suffix = "single";
      }
      else if (condition.effectValue1 > 1U)
      {
        suffix = "multi";
      }
      string p2 = string.Empty;
      if (SG2Instance.Master != null && SG2Instance.Master.Data != null && SG2Instance.Master.Data.enemies != null && SG2Instance.Master.Data.enemies.ContainsKey(condition.effectValue2))
      {
        MasterEnemyData enemy = SG2Instance.Master.Data.enemies[condition.effectValue2];
        p2 = (string) enemy.name;
      }
      return Translate(condition, suffix, condition.effectValue1.ToString(), p2);
    });

    /// <summary>
    /// Only a value of exactly 100 selects "full"; any other value, including values above 100,
    /// selects "normal".
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.TranslationHandler translateDamageByCriticalOfDefNormalPanelAssignment = new MasterQuestAchievementConditionDataUtils.TranslationHandler((IMasterQuestAchievementConditionData condition) =>
    {
      string suffix = string.Empty;
      if (condition.effectValue1 == 100U)
      {
        suffix = "full";
      }
      else
      {
        suffix = "normal";
      }
      return Translate(condition, suffix, condition.effectValue1.ToString());
    });
    
    /// <summary>
    /// Treats effectValue1 as a number of seconds and renders it with MakeTimeString as p1, with no
    /// suffix.
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.TranslationHandler translateAdvNotHpRecoveryCount = new MasterQuestAchievementConditionDataUtils.TranslationHandler((IMasterQuestAchievementConditionData condition) =>
    {
      string p1 = MakeTimeString(condition.effectValue1);
      return Translate(condition, (string) null, p1);
    });

    /// <summary>
    /// A null handler is replaced by DefaultTranslate, so every entry has a callable Translate. The
    /// indexer overwrites any earlier entry for the same type.
    /// </summary>
    private static void AssignToDataMap(MasterQuestAchievementConditionDataUtils.DataMap dataMap, BattleAchievementConditionType type, MasterQuestAchievementConditionDataUtils.TranslationHandler translate = null)
    {
      MasterQuestAchievementConditionDataUtils.Data data = new MasterQuestAchievementConditionDataUtils.Data();
      data.type = type;
      if (translate == null)
        translate = new MasterQuestAchievementConditionDataUtils.TranslationHandler(DefaultTranslate);
      
      data.Translate = translate;
      dataMap[(uint) type] = data;
    }

    /// <summary>
    /// Registers each condition type with its handler; types registered with null render through
    /// the base key only. The capacity passed in is just the initial size, and the dictionary grows
    /// as needed.
    /// </summary>
    private static MasterQuestAchievementConditionDataUtils.DataMap CreateDataMap()
    {
      MasterQuestAchievementConditionDataUtils.DataMap dataMap = new MasterQuestAchievementConditionDataUtils.DataMap(40);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyEraseCount, translateKill);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyErasePanelCount, translateKillSpecialEnemy);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyConnectPanelCount, translateScorePerBattle);
      AssignToDataMap(dataMap, BattleAchievementConditionType.FewEraseCount, translateSkillPerBattle);
      AssignToDataMap(dataMap, BattleAchievementConditionType.FewErasePanelCount, translateChainPerBattle);
      AssignToDataMap(dataMap, BattleAchievementConditionType.FewConnectPanelCount, translateScorePerTurn);
      AssignToDataMap(dataMap, BattleAchievementConditionType.SpecifiedConnectPanelCount, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyFieldPanelCount, translateChainPerTurn);
      AssignToDataMap(dataMap, BattleAchievementConditionType.FewUsesSuperChain, translateMultiKill);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyErasePanelCountOnSuperChain, translateContinueKillCount);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyChainsOnSuperChain, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyDamagesOnSuperChain, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyHealsOnSuperChain, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.FewUsesAllySkill, translateBadDamageCountPerBattle);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyAllyDamages, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyAllyTotalDamages, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.FewAllyTotalDamages, translateComboCountByCharacter);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyAllyHeals, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyAllyTotalHeals, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.FewAllyTotalHeals, translateSpecialComboCountByCharacter);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyEnemyDamages, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyEnemyTotalDamages, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyBossEnemyDamages, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyBossEnemyTotalDamages, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyEnemyDefeatCriticalCount, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyEnemyDefeatSkillAttackCount, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.LastAttackCritical, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.LastAttackSkillAttack, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyCriticalCount, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.FewCriticalCount, translateDamageCriticalOfDefNormal);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyWeaponAffinityCount, translateDamageFinal);
      AssignToDataMap(dataMap, BattleAchievementConditionType.FewWeaponAffinityCount, translateAdvAtk);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyTurnTotalDamages, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyTurnContinuousCriticalCount, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.FewTurnCount, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.FewBossTurnCount, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.FewPartyMemberCount, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyPartyMemberWeaponTypeCount, translateDamageByAtkNormalPanelAssignment);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyPartyMemberRarityLevelCount, translateDamageByAtkBurstPanelAssignment);
      AssignToDataMap(dataMap, BattleAchievementConditionType.UseSpecifiedAlly, translateDamageByAtkNormalPanelCharacter);
      AssignToDataMap(dataMap, BattleAchievementConditionType.DefeatSpecifiedEnemy, translateDamageByAtkNormalPanelEnemy);
      AssignToDataMap(dataMap, BattleAchievementConditionType.ManyRemainingHitPoints, translateDamageByCriticalOfDefNormalPanelAssignment);
      AssignToDataMap(dataMap, BattleAchievementConditionType.FewRemainingHitPoints, null);
      AssignToDataMap(dataMap, BattleAchievementConditionType.FewRealtimeCount, translateAdvNotHpRecoveryCount);
      
      return dataMap;
    }

    /// <summary>
    /// Builds the map lazily on the first call. An id with no registered type returns null, so
    /// callers must check the result before using Translate.
    /// </summary>
    public static MasterQuestAchievementConditionDataUtils.Data GetById(uint id)
    {
      if (MasterQuestAchievementConditionDataUtils._dataMap == null)
        MasterQuestAchievementConditionDataUtils._dataMap = MasterQuestAchievementConditionDataUtils.CreateDataMap();
      if (!MasterQuestAchievementConditionDataUtils._dataMap.ContainsKey(id))
        return (MasterQuestAchievementConditionDataUtils.Data) null;
      else
        return MasterQuestAchievementConditionDataUtils._dataMap[id];
    }

    /// <summary>
    /// Handler for types without a custom one: no suffix, with the three effect values as
    /// parameters.
    /// </summary>
    private static string DefaultTranslate(IMasterQuestAchievementConditionData condition)
    {
      return MasterQuestAchievementConditionDataUtils.Translate(condition);
    }

    /// <summary>
    /// Builds the key from the condition's type name. A non-null suffix is kept only if that exact
    /// key has a translation; otherwise ".fallback" is appended without checking that it exists.
    /// </summary>
    private static string Translate(IMasterQuestAchievementConditionData condition, string suffix = null, string p1 = null, string p2 = null, string p3 = null)
    {
      string key = "battle_achievement." + condition.type;
      if (suffix != null)
      {
        suffix = "." + suffix;
        if (I18nInstance.HasTranslation(key + suffix))
          key += suffix;
        else
          key += ".fallback";
      }

      // Any parameter left null is filled with the corresponding effect value's decimal text, so
      // the string always receives three arguments.
      return I18nInstance.Translate(key, p1 ?? condition.effectValue1.ToString(), p2 ?? condition.effectValue2.ToString(), p3 ?? condition.effectValue3.ToString());
    }

    /// <summary>
    /// Splits the seconds into hours, minutes and seconds and appends each nonzero part with its
    /// localized unit. For example, 3725 gives 1 hour, 2 minutes (125 / 60) and 5 seconds, while
    /// 3600 shows only the hour part. An input of 0 returns an empty string.
    /// </summary>
    private static string MakeTimeString(uint seconds)
    {
      uint hours = seconds / 60 / 60;
      uint minutes = (seconds % 3600) / 60;
      uint seconds2 = (seconds % 3600) % 60;
      System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
      if (hours > 0)
      {
        stringBuilder.Append(hours).Append(I18nInstance.Translate("time_unit.hour"));
      }
      if (minutes > 0)
      {
        stringBuilder.Append(minutes).Append(I18nInstance.Translate("time_unit.minute"));
      }
      if (seconds2 > 0)
      {
        stringBuilder.Append(seconds2).Append(I18nInstance.Translate("time_unit.second"));
      }
      return stringBuilder.ToString();
    }
  }
}
