/*
 * Protobuf response to a serial code submission. It returns a string-keyed map of service mail
 * lists and an isDuplicate flag, plus the shared tokenized response fields.
 */
using ProtoBuf;

namespace SG2
{
    [ProtoContract]
    public sealed class UserSerialCodeResponse : ITokenizedResponse
    {
        [ProtoMember(1, IsRequired = false)]
        public UserServiceMailDataMap serviceMails { get; set; }

        /// <summary>
        /// If this tag is absent on the wire, isDuplicate reads as false.
        /// </summary>
        [ProtoMember(2, IsRequired = false)]
        public bool isDuplicate { get; set; }

        //
        // ITokenizedResponse
        //
        [ProtoMember(240, IsRequired = false)]
        public uint time { get; set; }

        [ProtoMember(241, IsRequired = false)]
        public string ctoken { get; set; }

        [ProtoMember(242, IsRequired = false)]
        public string stoken { get; set; }

        [ProtoMember(243, IsRequired = false)]
        public string error { get; set; }

        [ProtoMember(244, IsRequired = false)]
        public uint otime { get; set; }

        //
        // ILoggableObject
        //
        public string ToLogString()
        {
            // serviceMails goes through LoggingUtils.ObjectToString inside angle brackets, and
            // isDuplicate prints as True or False.
            return string.Format("{0},serviceMails=<{1}>,isDuplicate={2}",
                                 LoggingUtils.ResponseToString(this),
                                 LoggingUtils.ObjectToString(serviceMails),
                                 isDuplicate);
        }
    }
}
