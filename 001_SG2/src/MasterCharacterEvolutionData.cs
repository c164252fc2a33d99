using System.Collections.Generic;

using ProtoBuf;

namespace SG2 {
	// Master character evolution data.
	[ProtoContract]
	public sealed class MasterCharacterEvolutionData : IMasterCharacterEvolutionData {
		// Constructor.
		public MasterCharacterEvolutionData() {
		}

		// Params, 1~
		// Coins required.
		[ProtoMember(1, IsRequired = false)]
		public uint coinsRequired { get; set; }
		// Materials.
		[ProtoMember(2, IsRequired = false)]
		public List<uint> materials { get; set; }
	}
}
