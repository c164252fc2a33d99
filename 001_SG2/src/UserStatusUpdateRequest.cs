/*
 * Protobuf request that selects sections of user state. Most sections are bool flags, but master
 * and assets are strings, and a non-null value counts as a selection. IsValid reports whether at
 * least one selection that it checks is made. ToLogString writes the shared token text and then
 * name=value pairs. The shared tokenized fields sit at tags 240 to 247, as in the other requests.
 */
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public sealed class UserStatusUpdateRequest : ITokenizedRequest
    {
        /// <summary>
        /// Each flag reads as false when its tag is absent on the wire.
        /// </summary>
        [ProtoMember(1, IsRequired = false)]
        public bool registry { get; set; }

        [ProtoMember(2, IsRequired = false)]
        public bool profile { get; set; }

        [ProtoMember(3, IsRequired = false)]
        public bool environment { get; set; }

        [ProtoMember(4, IsRequired = false)]
        public bool score { get; set; }

        [ProtoMember(5, IsRequired = false)]
        public bool stamina { get; set; }

        [ProtoMember(6, IsRequired = false)]
        public bool stones { get; set; }

        [ProtoMember(7, IsRequired = false)]
        public bool party { get; set; }

        [ProtoMember(8, IsRequired = false)]
        public bool deck { get; set; }

        [ProtoMember(9, IsRequired = false)]
        public bool questParticipations { get; set; }

        [ProtoMember(10, IsRequired = false)]
        public bool helpers { get; set; }

        [ProtoMember(11, IsRequired = false)]
        public bool friendMails { get; set; }

        [ProtoMember(12, IsRequired = false)]
        public bool serviceMails { get; set; }

        [ProtoMember(13, IsRequired = false)]
        public bool gachaHistory { get; set; }

        /// <summary>
        /// master and assets are strings rather than flags. IsValid counts any non-null value in
        /// either one as a selection.
        /// </summary>
        [ProtoMember(14, IsRequired = false)]
        public string master { get; set; }

        [ProtoMember(15, IsRequired = false)]
        public string assets { get; set; }

        [ProtoMember(16, IsRequired = false)]
        public bool helperReward { get; set; }

        [ProtoMember(17, IsRequired = false)]
        public bool partyIndex { get; set; }

        [ProtoMember(18, IsRequired = false)]
        public bool tickets { get; set; }

        [ProtoMember(19, IsRequired = false)]
        public bool isInviteInputAvailable { get; set; }

        [ProtoMember(20, IsRequired = false)]
        public bool dekaCoins { get; set; }

        [ProtoMember(21, IsRequired = false)]
        public bool characterCollection { get; set; }

        [ProtoMember(22, IsRequired = false)]
        public bool hunt { get; set; }

        [ProtoMember(23, IsRequired = false)]
        public bool achievements { get; set; }

        [ProtoMember(24, IsRequired = false)]
        public bool participationGacha { get; set; }

        /// <summary>
        /// balloons uses tag 26, and tag 25 stays unused. Tags are the wire identity, so no field
        /// may be renumbered.
        /// </summary>
        [ProtoMember(26, IsRequired = false)]
        public bool balloons { get; set; }

        //
        // ITokenizedRequest
        //
        [ProtoMember(240, IsRequired = false)]
        public uint time { get; set; }

        [ProtoMember(241, IsRequired = false)]
        public string ctoken { get; set; }

        [ProtoMember(242, IsRequired = false)]
        public string stoken { get; set; }

        [ProtoMember(243, IsRequired = false)]
        public uint platform { get; set; }

        [ProtoMember(244, IsRequired = false)]
        public uint client { get; set; }

        [ProtoMember(245, IsRequired = false)]
        public ulong rtoken { get; set; }

        [ProtoMember(246, IsRequired = false)]
        public uint rcount { get; set; }

        [ProtoMember(247, IsRequired = false)]
        public uint otime { get; set; }

        /// <summary>
        /// True when at least one flag in the expression is set, or when master or assets is
        /// non-null. With those flags all false and both strings null, it is false. A new section
        /// affects this result only after it is added to the expression.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // b is always true. Because == binds tighter than ||, the last term balloons == b
                // equals balloons alone. For example, with only balloons set, every earlier term
                // is false and the result is true.
                bool b = true;
                return registry
                    || profile
                    || environment
                    || score
                    || stamina
                    || stones
                    || party
                    || deck
                    || questParticipations
                    || helpers
                    || friendMails
                    || serviceMails
                    || gachaHistory
                    || master != null
                    || assets != null
                    || helperReward
                    || partyIndex
                    || tickets
                    || dekaCoins
                    || isInviteInputAvailable
                    || characterCollection
                    || achievements
                    || balloons == b;
            }
        }

        public string ToLogString()
        {
            // Placeholders {1} to {23} follow the argument order below, with {22} for hunt. A
            // field added to the log needs a new placeholder and an argument in the matching
            // position, because string.Format throws FormatException when an index goes past the
            // last argument.
            return string.Format("{0},registry={1},profile={2},environment={3},score={4},stamina={5},stones={6},party={7},deck={8},questParticipations={9},helpers={10},friendMails={11},serviceMails={12},gachaHistory={13},master={14},assets={15},helperReward={16},partyIndex={17},tickets={18},dekaCoins={19},isInviteInputAvailable={20},characterCollection={21},hunt={22},achievements={23}",
                                 LoggingUtils.RequestToString(this),
                                 registry,
                                 profile,
                                 environment,
                                 score,
                                 stamina,
                                 stones,
                                 party,
                                 deck,
                                 questParticipations,
                                 helpers,
                                 friendMails,
                                 serviceMails,
                                 gachaHistory,
                                 master,
                                 assets,
                                 helperReward,
                                 partyIndex,
                                 tickets,
                                 dekaCoins,
                                 isInviteInputAvailable,
                                 characterCollection,
                                 hunt,
                                 achievements);
        }
    }
}
