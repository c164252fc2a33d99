using ProtoBuf;

namespace SG2 {
	// Master character ability.
	[ProtoContract]
	public sealed class MasterCharacterAbility : IMasterCharacterAbility {
		// Constructor.
		public MasterCharacterAbility() {
		}

		// Ability ID.
		[ProtoMember(1, IsRequired = false)]
		public string abilityId { get; set; }
		// Sequence.
		[ProtoMember(2, IsRequired = false)]
		public uint seq { get; set; }
		// Caption.
		[ProtoMember(3, IsRequired = false)]
		public string caption { get; set; }
		// Description.
		[ProtoMember(4, IsRequired = false)]
		public string description { get; set; }
	}
}
