/*
 * Record of the current quest attempt. It holds the state, the start request and response, the
 * helper profile and the battle state. It also holds cleared achievement ids and solo or multiplay
 * details such as the room id and submit token.
 */
namespace SG2
{
    /// <summary>
    /// 現在のクエスト挑戦の状態を記録するデータ
    /// </summary>
	public partial interface IUserCurrentQuestParticipationData
	{
        UserCurrentQuestParticipationState state { get; }
        UserQuestStartRequest request { get; }
        UserQuestStartResponse response { get; }
        UserPublicProfileData helper { get; }
        UserCurrentQuestBattleStateData battleStateData { get; }

        /// <summary>
        /// Holds uint ids, the same element type as IQuestWinRequest.achievements.
        /// </summary>
        System.Collections.Generic.List<uint> clearedAchievements { get; }

        /// プレイヤーカテゴリー
        string playerCategory { get; }

        /// プレイステートの有効性検査を通過したか
        bool IsValid { get; }

        /// <summary>
        /// クエスト勝利したか
        /// </summary>
        bool IsWon { get; }

        /// <summary>
        /// クエスト開始状態の時真。クエストを敗北で終えたか勝利で終えたかはまだ確定していない状態
        /// </summary>
        bool IsUndecided { get; }

        /// <summary>
        /// クエスト敗北したか。
        /// </summary>
		bool IsLost { get; }

        /// プレイモード（ソロ・マルチプレイ）
        QuestPlayMode playMode { get; }
        /// マルチプレイのルームID
        string roomId { get; }
        /// マルチプレイの場合のサーバーサイド整合性の為の値
        uint multiplaySubmitToken { get; }

        /// マルチプレイマスター限定フラグ
        bool isMultiplayMasterOnly { get; }
    }
}
