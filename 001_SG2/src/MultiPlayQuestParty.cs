/*
 * One party member: five unsigned fields on the wire, plus a local dataType tag that protobuf-net
 * never serializes.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MultiPlayQuestParty : ILoggableObject
	{
		/// <summary>
		/// Server is 0, the enum default, so an instance reads Server even if the constructor did
		/// not run.
		/// </summary>
		public enum DataType
		{
			Server,
			Dummy
		}

		public MultiPlayQuestParty()
		{
			dataType = DataType.Server;
		}

		[ProtoMember(1)]
		public uint userId { get; set; }

		[ProtoMember(2)]
		public uint characterId { get; set; }

		[ProtoMember(3)]
		public uint level { get; set; }

		[ProtoMember(4)]
		public uint skillLevel { get; set; }

		[ProtoMember(5)]
		public uint luck { get; set; }

		/// <summary>
		/// Has no ProtoMember attribute, so protobuf-net never writes or reads it; only code that
		/// assigns Dummy changes it.
		/// </summary>
		public DataType dataType { get; set; }

		public string ToLogString()
		{
			return "userId=<" + userId + ">,"
				   + "characterId=<" + characterId + ">,"
				   + "level=<" + level + ">,"
				   + "skillLevel<" + skillLevel + ">,"
				   + "luck<" + luck + ">";
		}
	}
}
