/*
 * Session state for an accepted quest battle: allies, enemies, pods, puzzle, progress, tutorial,
 * master data, party, deck, party index, version and achievement data. Allies and enemies each
 * appear twice: once as one aggregate object and once as a list of per-unit entries. Every member
 * has only a getter.
 */
using System.Collections.Generic;

namespace SG2
{
    /// <summary>
    /// サーバー受諾が確定している（予定の）クエストのステートを保持しておくデータ
    /// </summary>
    public partial interface IUserCurrentQuestBattleStateData
    {
        // Allyの情報
        UserQuestAlliesData alliesData { get; }

        // 複数味方
        List< UserQuestAllyData > allyData { get; }

        // Enemyの情報
        UserQuestEnemiesData enemiesData { get; }

        // 複数敵
        List< UserQuestEnemyData > enemyData { get; }

        // 星情報(Pod)
        List< UserQuestPodData > podData { get; }

        // パズル情報
        UserQuestPuzzleData puzzleData { get; }

        // プログレス情報
        UserQuestProgressData progressData{ get; }

        // チュートリアル情報
        UserQuestTutorialData tutorialData { get; }

        // マスターデータもセッションステートに含んでおきたい
        MasterData masterData { get; }

        // 挑戦するクエスト用編成
        UserPartyData party { get; }

        // 参加選択したデッキ
        UserDeckData deck { get; }

        // 参加選択したパーティインデックス
        uint partyIndex { get; }

        // セッションステートバージョン
        uint version { get; }

        /// <summary>
        /// The participation record also keeps a separate clearedAchievements list of uint ids.
        /// </summary>
        UserBattleAchievementData battleAchievementData { get; }
    }
}
