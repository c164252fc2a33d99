/*
 * Protobuf-contract data for the middle stage of a quest win, carrying tickets, score and a
 * settable huntScore.
 */
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public partial interface IQuestWinMiddleData
    {
        /// <summary>
        /// クエスト完了時にこの処理の後に付与されるチケット情報
        /// ストーリー中に付与される可能性があるのでここの情報も更新させておく必要がある
        /// </summary>
        UserTicketData tickets { get; }

        UserScoreData score { get; }

        UserHuntScoreData huntScore { get; set; }
    }
}
