/*
 * Holds the hunt-score, score and recovery-ticket state that a multiplayer quest win reports as
 * its middle stage. protobuf-net serializes it under tags 1 to 3, and ToLogString flattens all
 * three into one log line.
 */
using ProtoBuf;

namespace SG2
{
	// クエスト勝利後データ
	[ProtoContract()]
	public sealed class MultiPlayQuestWinMiddleData : ILoggableObject, IQuestWinMiddleData
	{
		public MultiPlayQuestWinMiddleData()
        {
        }

		// 回復チケット
		[ProtoMember(1, IsRequired = false)]
		public UserTicketData tickets
        {
            get;
            set;
        }

        // スコア
        [ProtoMember(2, IsRequired = false)]
		public UserScoreData score
		{
			get;
			set;
		}

		// 撃破ポイント
		[ProtoMember(3, IsRequired = false)]
		public UserHuntScoreData huntScore
		{
			get;
			set;
		}

		public string ToLogString()
        {
			return string.Format("tickets=<{0}>,score=<{1}>,huntScore=<{2}>",
				LoggingUtils.ObjectToString(tickets),
				LoggingUtils.ObjectToString(score),
				LoggingUtils.ObjectToString(huntScore));
		}
	}
}
