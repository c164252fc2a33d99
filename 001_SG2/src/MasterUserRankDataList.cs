/*
 * A plain list of rank entries serialized through protobuf-net; it adds no members.
 */
namespace SG2
{
    using System.Collections.Generic;

    using ProtoBuf;

    [ProtoContract]
    public sealed class MasterUserRankDataList : List<MasterUserRankData>, IMasterUserRankDataList
    {
    }
}
