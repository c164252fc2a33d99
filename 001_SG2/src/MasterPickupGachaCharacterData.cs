using ProtoBuf;

namespace SG2
{
	// =======================================
	// Special gacha character data
	// ガチャ キャラクター情報
	// =======================================
	[ProtoContract]
	public sealed class MasterPickupGachaCharacterData : IMasterPickupGachaCharacterData
	{
		// Character data
		[ProtoMember(1, IsRequired = false)] public uint characterId { get; set; }				// Character id
		/// <summary>
		/// Level the pickup character is granted at.
		/// </summary>
		[ProtoMember(2, IsRequired = false)] public uint level { get; set; }					// Character level
		/// <summary>
		/// Skill level and luck are granted along with the character, unlike the plain gacha entry.
		/// </summary>
		[ProtoMember(3, IsRequired = false)] public uint skillLevel { get; set; }				// Skill level
		[ProtoMember(4, IsRequired = false)] public uint luck { get; set; }						// Luck
	}
}
