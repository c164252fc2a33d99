using System.Collections.Generic;
using UnityEngine;

namespace SG2
{
    /// <summary>
    /// クエストマスター
    /// </summary>
    public partial interface IMasterQuestData
	{
        /// <summary>
        /// クエスト名
        /// </summary>
        TranslatedString name { get; }

        /// <summary>
        /// 順序
        /// </summary>
        uint number { get; }

        /// <summary>
        /// 獲得ストーン数
        /// </summary>
        uint stonesReceived { get; }

        /// <summary>
        /// 必要スタミナ
        /// </summary>
        uint staminaRequired { get; }

        /// <summary>
        /// 獲得経験値
        /// </summary>
        uint experiencePointsReceived { get; }

        /// <summary>
        /// ボスかどうか
        /// </summary>
        bool isBoss { get; }

        /// <summary>
        /// バトルダイアログデータ
        /// </summary>
        MasterQuestBattleDialogDataMap dialog { get; }

        /// <summary>
        /// 獲得チケット数
        /// </summary>
        uint ticketsReceived { get; }

        /// <summary>
        /// シナリオID
        /// </summary>
        uint scenarioId { get; set; }

        /// <summary>
        /// クエスト用BGM ID
        /// </summary>
        uint mainBgmId { get; set; }

        /// <summary>
        /// ボス戦用BGM ID
        /// </summary>
        uint bossBgmId { get; set; }

        /// <summary>
        /// 有利武器タイプ
        /// </summary>
        uint recommendedWeaponType { get; }

        /// <summary>
        /// 進行制限のビットフラグ集合
        /// </summary>
        MasterQuestRestrictionData restriction { get; }

        /// <summary>
        /// ストーリー
        /// </summary>
        MasterQuestStoryData story { get; }

        /// <summary>
        /// NPC助っ人
        /// </summary>
        MasterQuestNpcHelperDataMap npcHelpers { get; }

        /// <summary>
        /// クエスト全クリア報酬
        /// </summary>
        MasterQuestCompleteAchievementData completeAchievement { get; }

        /// <summary>
        /// 条件クリア報酬
        /// </summary>
        List<MasterQuestConditionalAchievementData> conditionalAchievements { get; }
	}
}
