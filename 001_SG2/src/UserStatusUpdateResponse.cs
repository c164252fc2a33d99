/*
 * Protobuf response that carries user state sections as typed data objects, maps and lists, next
 * to the shared tokenized response fields at tags 240 to 244. Most sections share a name with a
 * flag in UserStatusUpdateRequest, but the two messages number their tags differently. Some
 * fields, such as contLoginRewards and cumulativeLoginRewards, have no flag of the same name.
 * ToLogString renders most nested objects through LoggingUtils.ObjectToString after the shared
 * response text.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace SG2
{
    [ProtoContract]
    public sealed class UserStatusUpdateResponse : ITokenizedResponse
    {
        /// <summary>
        /// A section whose tag is absent on the wire stays null here, and uint and bool fields stay
        /// 0 and false, so readers must check each section before using it.
        /// </summary>
        [ProtoMember(1, IsRequired = false)]
        public UserRegistryData registry { get; set; }

        [ProtoMember(2, IsRequired = false)]
        public UserProfileData profile { get; set; }

        [ProtoMember(3, IsRequired = false)]
        public UserEnvironmentData environment { get; set; }

        [ProtoMember(4, IsRequired = false)]
        public UserScoreData score { get; set; }

        [ProtoMember(5, IsRequired = false)]
        public UserStaminaData stamina { get; set; }

        [ProtoMember(6, IsRequired = false)]
        public UserStoneData stones { get; set; }

        [ProtoMember(7, IsRequired = false)]
        public UserPartyData party { get; set; }

        [ProtoMember(8, IsRequired = false)]
        public UserDeckData deck { get; set; }

        /// <summary>
        /// Tag 9 is skipped and questParticipations takes 10. The tags are the wire identity and
        /// must keep their numbers.
        /// </summary>
        [ProtoMember(10, IsRequired = false)]
        public UserQuestParticipationDataMap questParticipations { get; set; }

        [ProtoMember(11, IsRequired = false)]
        public UserPublicProfileDataMap helpers { get; set; }

        [ProtoMember(12, IsRequired = false)]
        public UserFriendMailListData friendMails { get; set; }

        [ProtoMember(13, IsRequired = false)]
        public UserServiceMailDataMap serviceMails { get; set; }

        [ProtoMember(14, IsRequired = false)]
        public UserContLoginRewardData contLoginRewards { get; set; }

        [ProtoMember(15, IsRequired = false)]
        public MasterData master { get; set; }

        [ProtoMember(16, IsRequired = false)]
        public MasterAssetData assets { get; set; }

        /// <summary>
        /// gachaHistory is tag 17 here but tag 13 in the request, so fields in the two messages
        /// pair by name, not by tag.
        /// </summary>
        [ProtoMember(17, IsRequired = false)]
        public UserGachaHistoryDataMap gachaHistory { get; set; }

        [ProtoMember(18, IsRequired = false)]
        public UserHelperRewardData helperReward { get; set; }

        /// <summary>
        /// partyIndex holds a uint value here, while the request's partyIndex is a bool flag.
        /// </summary>
        [ProtoMember(19, IsRequired = false)]
        public uint partyIndex { get; set; }

        [ProtoMember(20, IsRequired = false)]
        public UserTicketData tickets { get; set; }

        [ProtoMember(21, IsRequired = false)]
        public bool isInviteInputAvailable { get; set; }

        [ProtoMember(22, IsRequired = false)]
        public UserDekaCoinData dekaCoins { get; set; }

        [ProtoMember(23, IsRequired = false)]
        public UserCharacterCollectionDataMap characterCollection { get; set; }

        [ProtoMember(24, IsRequired = false)]
        public UserCumulativeLoginRewardData cumulativeLoginRewards { get; set; }

        [ProtoMember(25, IsRequired = false)]
        public UserHuntScoreData huntScore { get; set; }

        [ProtoMember(26, IsRequired = false)]
        public UserHuntTrophyExchangeHistoryDataMap huntTrophyExchangeHistory { get; set; }

        [ProtoMember(27, IsRequired = false)]
        public UserAchievementDataMap achievements { get; set; }

        [ProtoMember(28, IsRequired = false)]
        public uint huntDungeonId { get; set; }

        /// <summary>
        /// participationGacha is a plain List rather than one of the map types used by the other
        /// sections.
        /// </summary>
        [ProtoMember(29, IsRequired = false)]
        public List<UserParticipationGacha> participationGacha { get; set; }

        /// <summary>
        /// balloons takes tag 31, and tag 30 stays unused.
        /// </summary>
        [ProtoMember(31, IsRequired = false)]
        public UserBalloonPlaceMap balloons { get; set; }

        //
        // ITokenizedResponse
        //
        [ProtoMember(240, IsRequired = false)]
        public uint time { get; set; }

        [ProtoMember(241, IsRequired = false)]
        public string ctoken { get; set; }

        [ProtoMember(242, IsRequired = false)]
        public string stoken { get; set; }

        [ProtoMember(243, IsRequired = false)]
        public string error { get; set; }

        [ProtoMember(244, IsRequired = false)]
        public uint otime { get; set; }

        public string ToLogString()
        {
            // Arguments fill {0} to {27} by position. Adding a field to the log needs a new
            // placeholder and an argument at the same position, because an index past the last
            // argument makes string.Format throw FormatException.
            return string.Format("{0},registry=<{1}>,profile=<{2}>,environment=<{3}>,score=<{4}>,stamina=<{5}>,stones=<{6}>,party=<{7}>,deck=<{8}>,questParticipations=<{9}>,helpers=<{10}>,friendMails=<{11}>,serviceMails=<{12}>,contLoginRewards=<{13}>,master=<{14}>,assets=<{15}>,gachaHistory=<{16}>,helperReward=<{17}>,partyIndex={18},tickets=<{19}>,isInviteInputAvailable={20},dekaCoins=<{21},characterCollection={22}>,cumulativeLoginRewards={23},huntScore=<{24}>,huntTrophyExchangeHistory={25},achievements=<{26}>,huntDungeonId={27}",
                                 LoggingUtils.ResponseToString(this),
                                 LoggingUtils.ObjectToString(registry),
                                 LoggingUtils.ObjectToString(profile),
                                 LoggingUtils.ObjectToString(environment),
                                 LoggingUtils.ObjectToString(score),
                                 LoggingUtils.ObjectToString(stamina),
                                 LoggingUtils.ObjectToString(stones),
                                 LoggingUtils.ObjectToString(party),
                                 LoggingUtils.ObjectToString(deck),
                                 LoggingUtils.ObjectToString(questParticipations),
                                 LoggingUtils.ObjectToString(helpers),
                                 LoggingUtils.ObjectToString(friendMails),
                                 LoggingUtils.ObjectToString(serviceMails),
                                 LoggingUtils.ObjectToString(contLoginRewards),
                                 LoggingUtils.ObjectToString(master),
                                 LoggingUtils.ObjectToString(assets),
                                 LoggingUtils.ObjectToString(gachaHistory),
                                 LoggingUtils.ObjectToString(helperReward),
                                 partyIndex,
                                 LoggingUtils.ObjectToString(tickets),
                                 isInviteInputAvailable,
                                 LoggingUtils.ObjectToString(dekaCoins),
                                 characterCollection,
                                 cumulativeLoginRewards,
                                 LoggingUtils.ObjectToString(huntScore),
                                 LoggingUtils.ObjectToString(huntTrophyExchangeHistory),
                                 LoggingUtils.ObjectToString(achievements),
                                 huntDungeonId);
        }
    }
}
