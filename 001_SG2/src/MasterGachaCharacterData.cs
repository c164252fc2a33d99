using ProtoBuf;

namespace SG2
{
	// =======================================
	// Gacha character data
	// ガチャ キャラクター情報
	// =======================================
	[ProtoContract]
	public sealed class MasterGachaCharacterData : IMasterGachaCharacterData
	{
		// Character data
		[ProtoMember(1, IsRequired = false)] public uint characterId { get; set; }				// Character id
		/// <summary>
		/// Level the character is granted at when drawn from this gacha.
		/// </summary>
		[ProtoMember(2, IsRequired = false)] public uint level { get; set; }					// Character level
		/// <summary>
		/// Running total of weights; each entry's value includes all earlier entries, so order in
		/// the list matters. Example: weights 10, 30, 60 are stored as 10, 40, 100.
		/// </summary>
		[ProtoMember(3, IsRequired = false)] public uint cumulativeWeight { get; set; }			// Cumulative weight
		/// <summary>
		/// Count of free bonus items attached to this character entry.
		/// </summary>
		[ProtoMember(4, IsRequired = false)] public uint freeBonusCount { get; set; }			// Free bonus item count
	}
}
