/*
 * Protobuf-contract snapshot of profile, score and hunt score; only huntScore can be set.
 */
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public partial interface IQuestWinBeforeData
    {
        UserProfileData profile { get; }

        UserScoreData score { get; }

        UserHuntScoreData huntScore { get; set; }
    }
}
