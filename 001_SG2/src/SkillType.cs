/*
 * Names each kind of skill as enum values counted up from zero in the order listed.
 */
namespace SG2
{
    public enum SkillType
    {
        /// <summary>
        /// Invalid is 0, the default of any unset SkillType field or array element.
        /// </summary>
        Invalid,
        AttackMono,
        AttackMonoWithHeal,
        AttackAll,
        AttackAllFix,
        AttackCutHitPoints,
        EnemyTurnIncrease,
        PartyHeal,
        PartyHealWithSkillCharge,
        PuzzleCellsChange,
        PartyBoostAttackPoints,
        PartyBoostHitPoints,
        PartyReductionDamage,
        PartyAbsoluteDefense,
        PartyContinuousHeal,
        PuzzleCellsHealLimit,
        SuperChainTimeIncrease,
        AttachAffinity,
        PartyBoostRecoveryPoints,
        NotLessHitPointsAttackScale,
        NotGreaterHitPointsRecoveryScale,
        NotGreaterHitPointsAttackScale,
        ConnectorAttackScale,
        FinalBlow,
        ZeroHitPointsHoldOut,
        SuperChainPartyBoostAtackPoints,
        SuperChainRemovePanelBoostAttackPoints,
        HealByRecoveryPoint,
        CriticalHit,
        /// <summary>
        /// Last member, value 29; inserting members above shifts every later value.
        /// </summary>
        DamageMagnification_Shield,
    }
}
