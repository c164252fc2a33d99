namespace SG2
{
	/// <summary>
	/// クエスト開始時に出現させるAllyとEnemyの行動、ステータスを予め用意したデータ
	/// </summary>
	public partial interface IUserBattleData
	{
        /// <summary>
        /// 敵
        /// </summary>
        UserBattleEnemyData[] enemies { get; }
	}
}
