namespace SG2
{
	/// <summary>
	/// クエスト開始時に出現させるAllyとEnemyの行動、ステータスを予め準備するためのデータ：敵
	/// </summary>
	public partial interface IUserBattleEnemyData
	{
        /// <summary>
        /// 敵ID
        /// </summary>
        uint enemyId { get; }

        /// <summary>
        /// レベル
        /// </summary>
        uint level { get; }

        /// <summary>
        /// スロット位置
        /// </summary>
        uint position { get; }

        /// <summary>
        /// ドロップするコイン数
        /// </summary>
        uint coins { get; }

        /// <summary>
        /// BE214 ドロップするキャラのデータ
        /// </summary>
        UserBattleCharacterGrantData characterGrant { get; }

        /// <summary>
        /// ドロップするハントポイント数
        /// </summary>
        uint huntPoint { get; }
	}
}
