/*
 * Numbers the kinds of condition a battle achievement can test. Each member has an explicit value
 * from 0 to 44, so a stored or serialized number always maps back to the same name.
 */
namespace SG2
{
    /// <summary>
    /// Many and Few members often pair over the same count name, as ManyCriticalCount (29) and
    /// FewCriticalCount (30) do, but pairs do not always sit next to each other.
    /// </summary>
    public enum BattleAchievementConditionType
    {
        /// <summary>
        /// Invalid is 0, so a default-initialized field of this type reads as Invalid.
        /// </summary>
        Invalid = 0,
        ManyEraseCount = 1,
        ManyErasePanelCount = 2,
        ManyConnectPanelCount = 3,
        FewEraseCount = 4,
        FewErasePanelCount = 5,
        FewConnectPanelCount = 6,
        SpecifiedConnectPanelCount = 7,
        ManyFieldPanelCount = 8,
        FewUsesSuperChain = 9,
        ManyErasePanelCountOnSuperChain = 10,
        ManyChainsOnSuperChain = 11,
        ManyDamagesOnSuperChain = 12,
        ManyHealsOnSuperChain = 13,
        FewUsesAllySkill = 14,
        ManyAllyDamages = 15,
        ManyAllyTotalDamages = 16,
        FewAllyTotalDamages = 17,
        ManyAllyHeals = 18,
        ManyAllyTotalHeals = 19,
        FewAllyTotalHeals = 20,
        ManyEnemyDamages = 21,
        ManyEnemyTotalDamages = 22,
        ManyBossEnemyDamages = 23,
        ManyBossEnemyTotalDamages = 24,
        ManyEnemyDefeatCriticalCount = 25,
        ManyEnemyDefeatSkillAttackCount = 26,
        LastAttackCritical = 27,
        LastAttackSkillAttack = 28,
        ManyCriticalCount = 29,
        FewCriticalCount = 30,
        ManyWeaponAffinityCount = 31,
        FewWeaponAffinityCount = 32,
        ManyTurnTotalDamages = 33,
        ManyTurnContinuousCriticalCount = 34,
        FewTurnCount = 35,
        FewBossTurnCount = 36,
        FewPartyMemberCount = 37,
        ManyPartyMemberWeaponTypeCount = 38,
        ManyPartyMemberRarityLevelCount = 39,
        UseSpecifiedAlly = 40,
        DefeatSpecifiedEnemy = 41,
        ManyRemainingHitPoints = 42,
        FewRemainingHitPoints = 43,
        /// <summary>
        /// A new condition needs a fresh value after 44, because renumbering changes what every
        /// stored number means.
        /// </summary>
        FewRealtimeCount = 44,
    }
}
