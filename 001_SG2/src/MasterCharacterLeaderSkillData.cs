using ProtoBuf;

namespace SG2 {
	// Master character leader skill data.
	[ProtoContract]
	public sealed class MasterCharacterLeaderSkillData : IMasterCharacterLeaderSkillData {
		// Constructor.
		public MasterCharacterLeaderSkillData() {
		}

		// Leader skill ID.
		[ProtoMember(1, IsRequired = false)]
		public uint leaderSkillId { get; set; }
		// Character skill type.
		[ProtoMember(2, IsRequired = false)]
		public uint skillType { get; set; }
		// Effect Value.
		// NOTE: differenced type.
		[ProtoMember(3, IsRequired = false)]
		public int effectValue1 { get; set; }
		// NOTE: differenced type.
		[ProtoMember(4, IsRequired = false)]
		public int effectValue2 { get; set; }
		// NOTE: differenced type.
		[ProtoMember(5, IsRequired = false)]
		public int effectValue3 { get; set; }
	}
}
