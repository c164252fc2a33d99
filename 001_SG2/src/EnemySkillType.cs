/*
 * Enumerates enemy skill kinds with fixed values 0 to 11. Invalid is 0, so an unset value maps to
 * it.
 */
namespace SG2
{
    /// <summary>
    /// 敵キャラ(ボス/ザコ)のスキルの種類
    /// </summary>
    public enum EnemySkillType
    {
        Invalid = 0,
        SkillClear = 1,
        SkillGaugeDecrement = 2,
        ReductionDamage = 3,
        AbsoluteDamageAttack = 4,
        ReductionDamageCancel = 5,
        ReductionSkillEffect = 6,
        Invincible = 7,
        InvincibleCancel = 8,
        Heal = 9,
        Resurrection = 10,
        Mine = 11
      }
}
