/*
 * Response to a quest start: room id, an array of UserBattleData, stamina, coins, experience,
 * score, a friend point grant and a submit token, then the response block tagged 240 to 244.
 */
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public sealed class MultiPlayQuestStartResponse : ITokenizedResponse
    {
        [ProtoMember(1)]
        public string roomId { get; set; }

        /// <summary>
        /// Null when no battles arrive, because nothing sets a default array.
        /// </summary>
        [ProtoMember(2)]
        public UserBattleData[] battles { get; set; }

        [ProtoMember(3)]
        public UserStaminaData stamina { get; set; }

        [ProtoMember(4)]
        public uint coins { get; set; }

        [ProtoMember(5)]
        public uint experiencePoints { get; set; }

        [ProtoMember(6)]
        public UserScoreData score { get; set; }

        [ProtoMember(7)]
        public uint friendPointsGrant { get; set; }

        /// <summary>
        /// Returned as field 8, under the same name the start request sends as field 6.
        /// </summary>
        [ProtoMember(8)]
        public uint submitToken { get; set; }

        [ProtoMember(240)]
        public uint time { get; set; }

        [ProtoMember(241)]
        public string ctoken { get; set; }

        [ProtoMember(242)]
        public string stoken { get; set; }

        [ProtoMember(243)]
        public string error { get; set; }

        [ProtoMember(244)]
        public uint otime { get; set; }
        
        public string ToLogString()
        {
            return LoggingUtils.ResponseToString( this );
        }
    }
}
