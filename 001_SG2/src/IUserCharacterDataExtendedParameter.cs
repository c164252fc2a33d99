/*
 * Protobuf-contract interface exposing only a uint luck value.
 */
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public partial interface IUserCharacterDataExtendedParameter
    {
        uint luck { get; }
    }
}
