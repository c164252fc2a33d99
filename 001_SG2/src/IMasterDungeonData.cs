namespace SG2
{
    public partial interface IMasterDungeonData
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
        /// 具体的な意味は MasterDungeonTypeCode で定義すること
        /// </summary>
        uint type { get; }

        /// <summary>
        /// マスター化クエストのみ 
        /// </summary>
        MasterQuestDataMap quests { get; }

        /// <summary>
        /// マスター化ダンジョンイベント
        /// </summary>
        MasterDungeonEventDataMap events { get; }

        /// <summary>
        /// ダンジョンアイコンID
        /// </summary>
        uint iconId { get; }

        /// <summary>
        /// クリア順序(前提条件クリア)を無視するフラグ
        /// </summary>
        bool ignoreClearOrder { get; }

        /// <summary>
        /// ハントポイント・トロフィーマスター
        /// </summary>
        MasterHuntDungeonData hunt { get; }

        /// <summary>
        /// ダンジョン全クエストクリア報酬
        /// </summary>
        MasterDungeonCompleteAchievementData completeAchievement { get; }

        /// <summary>
        /// 表示開始日時（Unix時間[秒]）
        /// </summary>
        uint publishAt { get; }
    }
}
