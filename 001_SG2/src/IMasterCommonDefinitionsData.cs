/*
 * Read-only set of game-wide settings: caps, starting amounts, prices, ticket costs, durations and
 * ranges used across the game. IMasterData exposes a MasterCommonDefinitionsData through
 * commonDefinitions. Every member here has only a getter, so nothing written against this
 * interface can change these values. All members are uint except zoneMinutesOffset.
 */
namespace SG2
{
    public partial interface IMasterCommonDefinitionsData
    {
        uint secsPerStaminaUp { get; }
        uint maxStones { get; }
        uint maxItems { get; }
        uint maxCoins { get; }
        uint maxFriendPoints { get; }
        uint maxCharacters { get; }
        uint maxCharacterLevel { get; }
        uint maxRarityLevel { get; }
        uint maxEnemyLevel { get; }
        uint maxBattleFriends { get; }
        uint maxBattleNotFriends { get; }
        uint maxBattleHelperSamples { get; }
        uint rangeBattleHelpersLevel { get; }
        uint minDungeonEventDuration { get; }
        uint maxFortifyCharacters { get; }
        uint maxEvolutionBrances { get; }
        uint maxSellCharacters { get; }
        uint maxFriends { get; }
        uint maxFriendRequests { get; }
        uint maxFriendMails { get; }
        uint maxServiceMails { get; }
        uint maxRewards { get; }
        uint maxMergedMails { get; }
        uint initialCoins { get; }
        uint initialFriendPoints { get; }
        /// <summary>
        /// Despite the is- prefix, isFriendPoints and isNotFriendPoints are uint amounts, not bool
        /// flags.
        /// </summary>
        uint isFriendPoints { get; }
        uint isNotFriendPoints { get; }
        uint numPartyCharacters { get; }
        uint recoverStaminaPrice { get; }
        uint initialMaxCharacters { get; }
        uint boxExpandAdditionalSize { get; }
        uint boxExpandPrice { get; }
        uint fortifyWeaponTypeMatchedAmplification { get; }
        uint continuePrice { get; }
        /// <summary>
        /// This is the only signed member, so the offset may be negative; its name and int type
        /// match the zoneMinutesOffset parameter of IMasterDungeonEventData.IsEventDay.
        /// </summary>
        int zoneMinutesOffset { get; }
        uint maxHelpCount { get; }
        uint maxParties { get; }
        uint maxTickets { get; }
        uint recoverStaminaTickets { get; }
        uint boxExpandTickets { get; }
        uint continueTickets { get; }
        uint luckToCriticalMultiplier { get; }
        uint minBattleHelperDisplay { get; }
        uint minBattleNotFriends { get; }
        /// <summary>
        /// The Max and Min values here and in the next three members are separate settings; nothing
        /// in this interface requires Max to be at least Min.
        /// </summary>
        uint remainingTimeRankMarginMax { get; }
        uint remainingTimeRankMarginMin { get; }
        uint remainingTimeMax { get; }
        uint remainingTimeMin { get; }
        uint firstMeetingBonusSoul { get; }
    }
}
