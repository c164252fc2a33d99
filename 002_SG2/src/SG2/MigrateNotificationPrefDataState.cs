/*
 * Upgrades a saved notification preference record one step at a time until its version equals
 * NotificationPrefData.VERSION. Any missing step, exception, null result or unchanged version ends
 * the process with null instead of a partly migrated record.
 */
using System;

namespace SG2
{
  public static class MigrateNotificationPrefDataState
  {
    public static NotificationPrefData Migrate(NotificationPrefData notification)
    {
      if (notification == null)
        return null;
      Dbg.Warning("MigrateNotificationPrefDataState Migrate");
      // Read once before the loop; it selects the switch case and appears in every log message,
      // while the loop condition reads the record's current version.
      uint version = notification.version;
      while (notification.version < NotificationPrefData.VERSION)
      {
        try
        {
          switch (version)
          {
            case 0:
              notification = MigrateNotificationPrefDataState.MigrateFromVersion0ToVersion1(notification);
              break;
            default:
              notification = null;
              Dbg.Error(string.Format("not found MigrateFromVersion{0}", (object) version));
              break;
          }
        }
        catch (System.Exception ex)
        {
          notification = null;
          Dbg.Error("Fail migrate " + ex);
        }
        // A failed step aborts the whole migration with null.
        if (notification == null)
        {
          Dbg.Error(string.Format("Fail MigrateFromVersion{0}", (object) version));
          return (NotificationPrefData) null;
        }
        else
        {
          Dbg.Warning(string.Format("Success MigrateFromVersion{0}", (object) version));
          // Stops the loop when a step leaves the version as it was; the check after the loop then
          // returns null because the version is still below VERSION.
          if (notification.version == version)
          {
            Dbg.Error(string.Format("Fail battleStateData ver {0} did not change", (object) version));
            break;
          }
        }
      }
      if (notification.version == NotificationPrefData.VERSION)
        return notification;
      Dbg.Error(string.Format("Fail NotificationPrefData ver{0} did not change", (object) version));
      return (NotificationPrefData) null;
    }

    /// <summary>
    /// Moving from version 0 enables isCumulativeLogin and stamps version 1, changing the record in
    /// place.
    /// </summary>
    private static NotificationPrefData MigrateFromVersion0ToVersion1(NotificationPrefData notification)
    {
      notification.version = 1U;
      notification.isCumulativeLogin = true;
      return notification;
    }
  }
}
