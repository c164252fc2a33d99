namespace SG2
{
	public partial interface IMasterQuestBattleDialogData
	{
        /// <summary>
        /// バトルスタート表示
        /// </summary>
        MasterQuestDialogWillStartBattleEventData onWillStartBattle { get; }

        /// <summary>
        /// 敵キャラクター表示
        /// </summary>
        MasterQuestDialogDidShowEnemyEventData[] onDidShowEnemy { get; }

        /// <summary>
        /// 敵撃破
        /// </summary>
        MasterQuestDialogDidDefeatEnemyEventData[] onDidDefeatEnemy { get; }

	}
}
