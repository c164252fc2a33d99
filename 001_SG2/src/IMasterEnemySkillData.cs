namespace SG2
{
	public partial interface IMasterEnemySkillData
	{
        /// <summary>
        /// 敵スキルメタID
        /// </summary>
        uint enemySkillMetaId { get; }

        // 敵スキル名
        TranslatedString name { get; }
    }
}
