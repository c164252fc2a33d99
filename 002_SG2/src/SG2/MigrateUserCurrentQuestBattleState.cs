/*
 * Upgrades a saved quest battle state record step by step until its version equals
 * UserCurrentQuestBattleStateData.VERSION. A missing step, an exception, a null result or a step
 * that does not change the version makes it return null, so callers only ever receive a fully
 * migrated record or null.
 */
using System;

namespace SG2
{
  public static class MigrateUserCurrentQuestBattleState
  {
    public static UserCurrentQuestBattleStateData Migrate(UserCurrentQuestBattleStateData battleStateData)
    {
      if (battleStateData == null)
        return null;
      Dbg.Warning("MigrateUserCurrentQuestBattleState Migrate");
      uint num = battleStateData.version;
      // num is re-read from the record after each step, so every pass dispatches on the version
      // the previous step produced.
      for (; num < UserCurrentQuestBattleStateData.VERSION; num = battleStateData.version)
      {
        Dbg.Warning(string.Format("Start MigrateFromVersion{0}", (object) num));
        try
        {
          switch (num)
          {
            case 0U:
              battleStateData = MigrateUserCurrentQuestBattleState.MigrateFromVersion0(battleStateData);
              break;
            default:
              battleStateData = null;
              Dbg.Error(string.Format("not found MigrateFromVersion{0}", (object) num));
              break;
          }
        }
        catch (System.Exception ex)
        {
          battleStateData = null;
          Dbg.Error("Fail migrate " + ex);
        }
        if (battleStateData == null)
        {
          Dbg.Error(string.Format("Fail MigrateFromVersion{0}", (object) num));
          return (UserCurrentQuestBattleStateData) null;
        }
        else
        {
          Dbg.Warning(string.Format("Success MigrateFromVersion{0}", (object) num));
          // Prevents endless looping on a step that does not bump the version. After the break,
          // num is still below VERSION, so the final check returns null.
          if (num == battleStateData.version)
          {
            Dbg.Error(string.Format("Fail battleStateData ver {0} did not change", (object) num));
            break;
          }
        }
      }
      if ((int) num == (int) UserCurrentQuestBattleStateData.VERSION)
        return battleStateData;
      Dbg.Error(string.Format("Fail battleStateData ver {0} unrecognized version", (object) num));
      return (UserCurrentQuestBattleStateData) null;
    }
    /// <summary>
    /// Only stamps version 1; no other field of the record changes.
    /// </summary>
    private static UserCurrentQuestBattleStateData MigrateFromVersion0(UserCurrentQuestBattleStateData battleStateData)
    {
      battleStateData.version = 1U;
      return battleStateData;
    }
  }
}
