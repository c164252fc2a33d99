namespace SG2
{
    /// <summary>
    /// Master/Characterの一つのデータのインターフェース。
    /// </summary>
    public interface IMasterCharacterData
    {
        /// <summary>
        /// No.
        /// </summary>
        uint number { get; }

        /// <summary>
        /// 名称
        /// </summary>
        TranslatedString name { get; }

        /// <summary>
        /// 武器タイプ
        /// </summary>
        uint weaponType { get; }

        /// <summary>
        /// レア度
        /// </summary>
        uint rarityLevel { get; }

        /// <summary>
        /// 最大レベル
        /// </summary>
        uint maxLevel { get; }

        /// <summary>
        /// 上昇度合いType
        /// </summary>
        uint characterParamTypeId { get; }

        /// <summary>
        /// Sits beside characterParamTypeId, the growth rate type, and has a separate ID of its
        /// own.
        /// </summary>
        uint characterGrowthTypeId { get; }

        /// <summary>
        /// スキルID
        /// </summary>
        uint characterSkillId { get; }

        /// <summary>
        /// リーダースキルID
        /// </summary>
        uint characterLeaderSkillId { get; }

        /// <summary>
        /// 次レベル更新時の必要枚数と素材
        /// </summary>
        MasterCharacterEvolutionDataMap evolutions { get; }

        /// <summary>
        /// パーティーのCost
        /// </summary>
        uint partyCost { get; }

        /// <summary>
        /// 最初のHitPoint
        /// </summary>
        uint minHitPoints { get; }

        /// <summary>
        /// 最大HitPoint
        /// </summary>
        uint maxHitPoints { get; }

        /// <summary>
        /// 最小AttackPoint
        /// </summary>
        uint minAttackPoints { get; }

        /// <summary>
        /// 最大AttackPoint
        /// </summary>
        uint maxAttackPoints { get; }

        /// <summary>
        /// 初期値RecoveryPoint
        /// </summary>
        uint minRecoveryPoints { get; }

        /// <summary>
        /// 最大値RecoveryPoint
        /// </summary>
        uint maxRecoveryPoints { get; }

        /// <summary>
        /// 素材として使われた場合に売却できる額。初期コイン枚数
        /// </summary>
        uint minSellPrice { get; }

        /// <summary>
        /// 素材として使われた場合に売却できる額。最大レベル時のコイン枚数
        /// </summary>
        uint maxSellPrice { get; }

        /// <summary>
        /// 強化された場合に増える経験値
        /// </summary>
        uint minFortifyExperiencePoints { get; }

        /// <summary>
        /// 強化された場合に増える経験値
        /// </summary>
        uint maxFortifyExperiencePoints { get; }

        /// <summary>
        /// 強化に必要なコイン
        /// </summary>
        uint minFortifyCoinsRequired { get; }

        /// <summary>
        /// 強化に必要なコイン
        /// </summary>
        uint maxFortifyCoinsRequired { get; }

        /// <summary>
        /// スキル名称
        /// </summary>
        TranslatedString skillName { get; }

        /// <summary>
        /// リーダースキル名称
        /// </summary>
        TranslatedString leaderSkillName { get; }

        /// <summary>
        /// 効果のID
        /// </summary>
        string[] effects { get; }

        /// <summary>
        /// ガン強化で使われるかどうか
        /// </summary>
        bool fortifyGunSkill { get; }

        /// <summary>
        /// ビット強化で使われるかどうか
        /// </summary>
        bool fortifyBitSkill { get; }

        /// <summary>
        /// 剣で使われるかどうか
        /// </summary>
        bool fortifySwordSkill { get; }

        /// <summary>
        /// シールドで使われるかどうか
        /// </summary>
        bool fortifyShieldSkill { get; }

        /// <summary>
        /// 強化素材として使用できるかどうか
        /// </summary>
        bool isFortifyMaterial { get; }

        /// <summary>
        /// 売却素材として使用できるかどうか
        /// </summary>
        bool isSellMaterial { get; }

        /// <summary>
        /// 進化素材として使用できるかどうか
        /// </summary>
        bool isEvolutionMaterial { get; }

        /// <summary>
        /// LUCKステータスの初期値
        /// </summary>
        uint minLuck { get; }

        /// <summary>
        /// 最大LUCKステータス
        /// </summary>
        uint maxLuck { get; }

        /// <summary>
        /// 相手に対するクリティカルダメージ倍率
        /// </summary>
        uint criticalDamageMultiplier { get; }

        /// <summary>
        /// Declared as a single uint even though the name is plural.
        /// </summary>
        uint limitBreakPhaseIds { get; }

        /// <summary>
        /// 説明文
        /// </summary>
        string description { get; }

        /// <summary>
        /// カタカナ名
        /// </summary>
        string ruby { get; }

        /// <summary>
        /// キャラクターのタイプ
        /// </summary>
        string characterType { get; }

        /// <summary>
        /// 特性
        /// </summary>
        string[] abilities { get; }
    }
}
