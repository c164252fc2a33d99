/*
 * Validation results for user data, one error per checked section, counting up from NoError = 1.
 */
namespace SG2
{
    public enum UserDataValidationError
    {
        /// <summary>
        /// Starting at 1 leaves 0 unnamed, so default(UserDataValidationError) matches no member.
        /// </summary>
        NoError = 1,
        InvalidAuthToken,
        InvalidRegistry,
        InvalidProfile,
        InvalidEnvironment,
        InvalidStamina,
        InvalidScore,
        InvalidStones,
        InvalidParty,
        InvalidDeck,
        InvalidQuestParticipations,
        InvalidHelpers,
        InvalidFriends,
        InvalidFriendRequests,
        InvalidFriendMails,
        InvalidContLoginRewards,
        InvalidGachaHistory,
        InvalidHelperReward,
        InvalidTickets,
        InvalidDekaCoins,
        InvalidHuntScore,
        InvalidHuntTrophyExchangeHistory,
        InvalidAchievements,
        /// <summary>
        /// Value 24, counting on from NoError.
        /// </summary>
        InvalidHuntDungeonId,
    }
}
