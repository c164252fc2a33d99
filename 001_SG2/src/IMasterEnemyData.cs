namespace SG2
{
	public partial interface IMasterEnemyData
	{
        /// <summary>
        /// 順序（小さいほど順序が若い）
        /// </summary>
        uint number { get; }

        /// <summary>
        /// 表示名
        /// </summary>
        TranslatedString name { get; }

        /// <summary>
        /// 撃破に必要なターン数
        /// </summary>
        uint turnsRequired { get; }

        /// <summary>
        /// 能力レベルタイプID
        /// </summary>
        uint enemyParamTypeId { get; }

        /// <summary>
        /// 具体的な意味は GameCore.WeaponTypeCode で定義すること
        /// </summary>
        uint weaponType { get; }

        /// <summary>
        /// エネミーの盾やバリアの効果
        /// </summary>
        string[] effects { get; }
	}
}
