/*
 * Reads an integer whose decimal digits list panel numbers 1 to 5, with 0 alone standing for a
 * separate self case. TryNormalizeWeaponTypes turns the integer into a dictionary keyed by those
 * digits. The IsAssigned predicates classify that set by size, by the presence of key 0 and, in
 * the Attack variants, by the absence of panel 5. MakeJoinPanelNames and MakePanelsNameStrings
 * turn the same integer into localized panel names. Callers normalize first and pass the result
 * on; every predicate returns false for null.
 */
namespace SG2
{
  public class PanelAssignmentStatusUtils
  {
    /// <summary>
    /// Collects each decimal digit as both key and value. For example, 132 yields {2,3,1}. 1203
    /// fails on its 0 digit, and 1123 fails on the repeated 1; both failures return false with a
    /// null dictionary.
    /// </summary>
    public static bool TryNormalizeWeaponTypes(int weaponTypes, out System.Collections.Generic.Dictionary<int, int> normalizedWeaponTypes)
    {
      bool flag = true;
      System.Collections.Generic.Dictionary<int, int> dictionary = new System.Collections.Generic.Dictionary<int, int>();
      // Zero is the only way to get key 0, and it marks the self case rather than a panel.
      if (weaponTypes == 0)
      {
        dictionary.Add(0, 0);
      }
      else
      {
        // A negative input skips the loop and succeeds with an empty dictionary.
        while (weaponTypes > 0)
        {
          int key = weaponTypes % 10;
          weaponTypes /= 10;
          // Digits 0 and 6 to 9 are rejected when they appear inside a nonzero number.
          if (key <= 0 || key > 5)
          {
            flag = false;
            dictionary = (System.Collections.Generic.Dictionary<int, int>) null;
            break;
          }
          if (dictionary.ContainsKey(key))
          {
            flag = false;
            dictionary = (System.Collections.Generic.Dictionary<int, int>) null;
            break;
          }
          else
            dictionary.Add(key, key);
        }
      }
      normalizedWeaponTypes = dictionary;
      return flag;
    }

    /// <summary>
    /// True only for the {0} result produced by an input of 0.
    /// </summary>
    public static bool IsAssignedSelf(System.Collections.Generic.Dictionary<int, int> normalizedWeaponTypes)
    {
      bool flag = false;
      if (normalizedWeaponTypes != null && normalizedWeaponTypes.Count == 1 && normalizedWeaponTypes.ContainsKey(0) == true)
        flag = true;
      return flag;
    }

    /// <summary>
    /// One panel other than 5; for example, 3 matches, but 5 and 0 do not.
    /// </summary>
    public static bool IsAssignedOneAttackPanel(System.Collections.Generic.Dictionary<int, int> normalizedWeaponTypes)
    {
      bool flag = false;
      if (normalizedWeaponTypes != null && normalizedWeaponTypes.Count == 1 && (normalizedWeaponTypes.ContainsKey(0) == false && normalizedWeaponTypes.ContainsKey(5) == false))
        flag = true;
      return flag;
    }

    /// <summary>
    /// Exactly one panel from 1 to 5, with panel 5 allowed.
    /// </summary>
    public static bool IsAssignedOnePanel(System.Collections.Generic.Dictionary<int, int> normalizedWeaponTypes)
    {
      bool flag = false;
      if (normalizedWeaponTypes != null && normalizedWeaponTypes.Count == 1 && normalizedWeaponTypes.ContainsKey(0) == false)
        flag = true;
      return flag;
    }

    /// <summary>
    /// Two or more panels, none of which is 5.
    /// </summary>
    public static bool IsAssignedMultiAttackPanel(System.Collections.Generic.Dictionary<int, int> normalizedWeaponTypes)
    {
      bool flag = false;
      if (normalizedWeaponTypes != null && normalizedWeaponTypes.Count > 1 && (normalizedWeaponTypes.ContainsKey(0) == false && normalizedWeaponTypes.ContainsKey(5) == false))
      {
        flag = true;
      }
      return flag;
    }

    /// <summary>
    /// Two or more panels from 1 to 5.
    /// </summary>
    public static bool IsAssignedMultiPanel(System.Collections.Generic.Dictionary<int, int> normalizedWeaponTypes)
    {
      bool flag = false;
      if (normalizedWeaponTypes != null && normalizedWeaponTypes.Count > 1 && normalizedWeaponTypes.ContainsKey(0) == false)
      {
        flag = true;
      }
      return flag;
    }

    /// <summary>
    /// One or more panels, excluding both the self case and panel 5.
    /// </summary>
    public static bool IsAssignedOneAndMultiAttackPanel(System.Collections.Generic.Dictionary<int, int> normalizedWeaponTypes)
    {
      bool flag = false;
      if (normalizedWeaponTypes != null && normalizedWeaponTypes.Count >= 1 && (normalizedWeaponTypes.ContainsKey(0) == false && normalizedWeaponTypes.ContainsKey(5) == false))
      {
        flag = true;
      }
      return flag;
    }

    /// <summary>
    /// One or more panels, excluding only the self case.
    /// </summary>
    public static bool IsAssignedOneAndMultiPanel(System.Collections.Generic.Dictionary<int, int> normalizedWeaponTypes)
    {
      bool flag = false;
      if (normalizedWeaponTypes != null && normalizedWeaponTypes.Count >= 1 && normalizedWeaponTypes.ContainsKey(0) == false)
      {
        flag = true;
      }
      return flag;
    }

    /// <summary>
    /// Four panels with neither 0 nor 5 can only be exactly {1,2,3,4}.
    /// </summary>
    public static bool IsAssignedAllAttackPanel(System.Collections.Generic.Dictionary<int, int> normalizedWeaponTypes)
    {
      bool flag = false;
      if (normalizedWeaponTypes != null && normalizedWeaponTypes.Count == 4 && (normalizedWeaponTypes.ContainsKey(0) == false && normalizedWeaponTypes.ContainsKey(5) == false))
      {
        flag = true;
      }
      return flag;
    }

    /// <summary>
    /// Since keys come only from digits 1 to 5, five keys without 0 means every panel, as in 12345
    /// or 54321.
    /// </summary>
    public static bool IsAssignedAllPanel(System.Collections.Generic.Dictionary<int, int> normalizedWeaponTypes)
    {
      bool flag = false;
      if (normalizedWeaponTypes != null && normalizedWeaponTypes.Count == 5 && normalizedWeaponTypes.ContainsKey(0) == false)
      {
        flag = true;
      }
      return flag;
    }

    /// <summary>
    /// Joins the localized names with ", "; an input of 0 or a negative value produces an empty
    /// string.
    /// </summary>
    public static string MakeJoinPanelNames(int weaponsValue)
    {
      string[] strArray = PanelAssignmentStatusUtils.MakePanelsNameStrings(weaponsValue);
      System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
      foreach (string str in strArray)
      {
        if (stringBuilder.Length > 0)
          stringBuilder.Append(", ");
        stringBuilder.Append(str);
      }
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Digits are extracted from the lowest place upward and then reversed, so 132 gives names for
    /// panels 1, 3 and 2 in that order. No validation happens here.
    /// </summary>
    public static string[] MakePanelsNameStrings(int weaponsValue)
    {
      System.Collections.Generic.List<string> stringList = new System.Collections.Generic.List<string>();
      while (weaponsValue > 0)
      {
        int weaponNumber = weaponsValue % 10;
        weaponsValue /= 10;
        stringList.Add(PanelAssignmentStatusUtils.TranslatePanel(weaponNumber));
      }
      stringList.Reverse();
      return stringList.ToArray();
    }

    /// <summary>
    /// Returns null for numbers outside 1 to 5; otherwise it translates the "panels." key followed
    /// by the number.
    /// </summary>
    public static string TranslatePanel(int weaponNumber)
    {
      if (weaponNumber <= 0 || weaponNumber > 5)
        return (string) null;
      else
        return I18nInstance.Translate("panels." + (object) weaponNumber);
    }
  }
}
