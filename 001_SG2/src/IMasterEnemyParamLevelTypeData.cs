namespace SG2
{
	public partial interface IMasterEnemyParamLevelTypeData
	{
        /// <summary>
        /// HP
        /// </summary>
        uint hitPoints { get; }

        /// <summary>
        /// 攻撃力
        /// </summary>
        uint attackPoints { get; }

        /// <summary>
        /// 配置の優先度
        /// </summary>
        uint weight { get; }

        /// <summary>
        /// ドロップ率
        /// </summary>
        uint dropProbability { get; }

        /// <summary>
        /// エネミースキル抽選ウェイト
        /// </summary>
        MasterEnemyParamLevelSkillDataMap skills { get; }
    }
}
