/*
 * Response giving a character's id, level, skill level and luck, plus the response block tagged
 * 240 to 244, logged through LoggingUtils.ResponseToString.
 */
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public sealed class MultiPlayCharacterResponse : ITokenizedResponse
    {
        /// <summary>
        /// IsRequired makes protobuf-net write fields 1 to 4 even when they hold 0, a value it
        /// would otherwise omit.
        /// </summary>
        [ProtoMember(1, IsRequired = true)]
        public uint characterId { get; set; }

        [ProtoMember(2, IsRequired = true)]
        public uint level { get; set; }

        [ProtoMember(3, IsRequired = true)]
        public uint skillLevel { get; set; }

        [ProtoMember(4, IsRequired = true)]
        public uint luck { get; set; }

        [ProtoMember(240)]
        public uint time { get; set; }

        [ProtoMember(241)]
        public string ctoken { get; set; }

        [ProtoMember(242)]
        public string stoken { get; set; }

        /// <summary>
        /// Tag 243 holds a string error here, while requests use the same number for a uint
        /// platform.
        /// </summary>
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
