/*
 * Result of a quest win: the user's updated profile, stamina, currencies, party, deck, grants,
 * achievements and hunt state. Before and middle snapshots come as their own interfaces. score,
 * stones, deck, partyIndex, huntScore and huntPointRewardIds have setters, so they can be replaced
 * on an existing response.
 */
using System.Collections.Generic;

namespace SG2
{
	public partial interface IQuestWinResponse
	{
        UserProfileData profile { get; }
        UserStaminaData stamina { get; }
        UserScoreData score { get; set; }
        UserStoneData stones { get; set; }
        UserQuestParticipationDataMap questParticipations { get; }
        UserPartyData party { get; }
        UserDeckData deck { get; set; }
        UserCharacterGrantDataMap characterGrants { get; }
        string uniqueMailId { get; }
        /// <summary>
        /// before and middle each carry their own score and huntScore, apart from the top-level
        /// ones.
        /// </summary>
        IQuestWinBeforeData before { get; }
        bool isFirstClear { get; }
        UserTicketData tickets { get; }
        uint partyIndex { get; set; }
        UserCharacterCollectionDataMap characterCollection { get; }
        UserHuntScoreData huntScore { get; set; }
        List<uint> huntPointRewardIds { get; set; }
        uint clearHuntTrophies { get; }
        UserAchievementDataMap achievements { get; }
        UserAchievementGrantDataMap achievementGrants { get; }
        IQuestWinMiddleData middle { get; }
        uint huntDungeonId { get; }
	}
}
