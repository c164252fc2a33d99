using System.Collections.Generic;

namespace SG2
{
    /// <summary>
    /// Read side of MasterEnemyParamLevelSkillDataMap, as the game reads it.
    /// </summary>
    public partial interface IMasterEnemyParamLevelSkillDataMap
    {
        int Count { get; }
        Dictionary<uint, MasterEnemyParamLevelSkillData>.KeyCollection Keys { get; }
        MasterEnemyParamLevelSkillData this[uint index] { get; }
    }
}
