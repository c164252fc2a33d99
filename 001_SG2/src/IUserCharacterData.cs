/*
 * Protobuf-contract owned character: id, level, experience, skill level, favorite flag and
 * creation time.
 */
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public partial interface IUserCharacterData
    {
        uint characterId { get; }

        uint level { get; }

        uint experiencePoints { get; }

        uint skillLevel { get; }

        bool isFavorite { get; }

        uint createdAt { get; }
    }
}
