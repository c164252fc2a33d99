namespace SG2
{
    public partial interface IMasterEnemySkillConditionData
    {
        /// <summary>
        /// エネミースキル条件タイプ
        /// </summary>
        uint conditionType { get; }

        /// <summary>
        /// 効果値1
        /// </summary>
        int effectValue1 { get; }

        /// <summary>
        /// 効果値2
        /// </summary>
        int effectValue2 { get; }

        /// <summary>
        /// 効果値3
        /// </summary>
        int effectValue3 { get; }
    }
}
