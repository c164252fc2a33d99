namespace SG2
{
    public partial interface IMasterEnemySkillMetaData
    {
        /// <summary>
        /// エネミースキルタイプ
        /// </summary>
        uint skillType { get; }

        /// <summary>
        /// 条件ID
        /// </summary>
        uint conditionId { get; }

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

        /// <summary>
        /// 効果値4
        /// </summary>
        int effectValue4 { get; }

        /// <summary>
        /// 効果値5
        /// </summary>
        int effectValue5 { get; }

        /// <summary>
        /// 発動回数制限
        /// </summary>
        uint useCountLimit { get; }
    }
}
