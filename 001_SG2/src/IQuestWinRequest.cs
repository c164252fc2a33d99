/*
 * Protobuf-contract request that names the won quest by questId.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public partial interface IQuestWinRequest
    {
        /// <summary>
        /// The same uint questId is used as the key in the response's questParticipations.
        /// </summary>
        uint questId { get; }

        /// <summary>
        /// バトルチャレンジクリア条件の達成状態通知
        /// </summary>
        List<uint> achievements { get; }
    }
}
