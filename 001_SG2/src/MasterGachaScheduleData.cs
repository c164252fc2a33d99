using ProtoBuf;

namespace SG2
{
	// ==============================================
	// Gacha schedule data
	// ガチャ スケジュール
	// ==============================================
	[ProtoContract]
	public sealed class MasterGachaScheduleData : IMasterGachaScheduleData
	{
		[ProtoMember(1, IsRequired = false)] public uint gachaId { get; set; }				// Gacha id
		/// <summary>
		/// Dates and times are kept as strings; parsing and their format are left to the reader.
		/// </summary>
		[ProtoMember(2, IsRequired = false)] public string publishAt { get; set; }			// Publish date
		/// <summary>
		/// Start and end of the daily window for this schedule entry.
		/// </summary>
		[ProtoMember(3, IsRequired = false)] public string timeFrom { get; set; }			// Time start
		[ProtoMember(4, IsRequired = false)] public string timeTo { get; set; }				// Time end
	}
}
