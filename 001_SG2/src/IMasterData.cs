namespace SG2
{
    public partial interface IMasterData
    {
        /// <summary>
        /// マスターバージョン
        /// </summary>
        string version { get; }

        /// <summary>
        /// A001 汎用マスター
        /// </summary>
        MasterCommonDefinitionsData commonDefinitions { get; }

        /// <summary>
        /// A002 ユーザーレベルマスター
        /// </summary>
        MasterUserRankDataList userRanks { get; }

        /// <summary>
        /// A005 初期キャラ付与マスター
        /// </summary>
        MasterInitialCharacterGroupGrantDataMap initialCharacterGroupGrants { get; }

        /// <summary>
        /// A006 キャラクター成長種別マスター
        /// </summary>
        MasterCharacterGrowthTypeDataMap characterGrowthTypes { get; }

        /// <summary>
        /// A007 キャラクター能力タイプマスター
        /// </summary>
        MasterCharacterParamTypeDataMap characterParamTypes { get; }

        /// <summary>
        /// A008 キャラクターマスター
        /// </summary>
        MasterCharacterDataMap characters { get; }

        /// <summary>
        /// A009 スキルマスター
        /// </summary>
        MasterCharacterSkillDataMap characterSkills { get; }

        /// <summary>
        /// A010 リーダースキルマスター
        /// </summary>
        MasterCharacterLeaderSkillDataMap characterLeaderSkills { get; }

        /// <summary>
        /// A012 敵キャラ能力レベルマスター
        /// </summary>
        MasterEnemyParamLevelTypeDataMap enemyParamLevelTypes { get; }

        /// <summary>
        /// A013 敵キャラマスター
        /// </summary>
        MasterEnemyDataMap enemies { get; }

        /// <summary>
        /// A021 ダンジョン・クエストマスター
        /// </summary>
        MasterDungeonDataMap dungeons { get; }

        /// <summary>
        /// A028 ストーン販売マスター
        /// </summary>
        MasterShopStoneDataMap stones { get; }

        /// <summary>
        /// A031 ガチャマスター
        /// </summary>
        MasterGachaDataMap gachas { get; }

        /// <summary>
        /// A033 敵キャラスキル条件マスター
        /// </summary>
        MasterEnemySkillConditionDataMap enemySkillConditions { get; }

        /// <summary>
        /// A034 敵キャラスキルマスター
        /// </summary>
        MasterEnemySkillMetaDataMap enemySkillMetas { get; }

        /// <summary>
        /// A035 敵スキルマスター
        /// </summary>
        MasterEnemySkillDataMap enemySkills { get; }

        /// <summary>
        /// A036 キャラクターアビリティマスター
        /// </summary>
        MasterCharacterAbilityDataMap characterAbility { get; }

        /// <summary>
        /// A037 バルーン配置マスター
        /// </summary>
        MasterBalloonPlaceMap balloons { get; }

        /// <summary>
        /// マスター毎の更新時刻
        /// </summary>
        System.Collections.Generic.Dictionary<string, uint> updateTimes { get; }
    }
}
