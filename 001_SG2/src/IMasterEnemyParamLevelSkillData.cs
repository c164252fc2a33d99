namespace SG2
{
	public partial interface IMasterEnemyParamLevelSkillData
	{
        /// <summary>
        /// スキル配置の優先度
        /// </summary>
        uint weight { get; }
    }
}
