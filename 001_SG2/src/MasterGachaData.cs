using System;
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
	// =======================================
	//  General gacha data
	// 共通用のガチャ情報
	// =======================================
	[ProtoContract]
	public sealed class MasterGachaData : IMasterGachaData
	{
		// The base information
		[ProtoMember(1, IsRequired = false)] public TranslatedString name { get; set; }								// Gacha name
		/// <summary>
		/// Display order number; sorting by it sets the order gachas are listed in.
		/// </summary>
		[ProtoMember(2, IsRequired = false)] public uint number { get; set; }										// Display order number
		[ProtoMember(3, IsRequired = false)] public uint type { get; set; }											// Gacha type
		[ProtoMember(4, IsRequired = false)] public uint price { get; set; }										// Price
		[ProtoMember(5, IsRequired = false)] public bool isFirstFree { get; set; }									// Whether the first lottery is free
		/// <summary>
		/// Start and end are plain unsigned numbers, not parsed date strings as in the schedule
		/// records.
		/// </summary>
		[ProtoMember(6, IsRequired = false)] public uint startDate { get; set; }									// Start date
		[ProtoMember(7, IsRequired = false)] public uint endDate { get; set; }										// End date
		/// <summary>
		/// May be null when the field is absent from the payload, since nothing here initialises
		/// it.
		/// </summary>
		[ProtoMember(8, IsRequired = false)] public List<MasterGachaCharacterData> characters { get; set; }			// Character information to get
		[ProtoMember(9, IsRequired = false)] public uint bannerHeight { get; set; }									// Banner height
		[ProtoMember(10, IsRequired = false)] public uint resourceId { get; set; }									// Resources for display
		[ProtoMember(11, IsRequired = false)] public uint tickets { get; set; }										// Tickets
		[ProtoMember(12, IsRequired = false)] public uint maxSpinTimeFreeBonus { get; set; }						// Free bonus at the maximum number of spins
		[ProtoMember(13, IsRequired = false)] public uint maxSpinTimes { get; set; }								// Maximum number of spins
		/// <summary>
		/// One price per step-up stage, indexed by stage.
		/// </summary>
		[ProtoMember(14, IsRequired = false)] public uint[] stepUpPrices { get; set; }								// Step-up prices
		/// <summary>
		/// Absent arrays deserialize as null, not empty; check before iterating.
		/// </summary>
		[ProtoMember(15, IsRequired = false)] public MasterGachaScheduleData[] scheduleData { get; set; }			// Period information
		[ProtoMember(16, IsRequired = false)] public MasterGachaWeeklyScheduleData[] weeklyScheduleData { get; set; }	// Weekly period information
		/// <summary>
		/// Each entry pairs a key with a character array rather than using a dictionary.
		/// </summary>
		[ProtoMember(17, IsRequired = false)] public MasterPickupGachaCharacterDataMap[] pickupCharacters { get; set; }	// Special character information to get
		/// <summary>
		/// Must hold the exact name of a GachaCategory member; the three properties below parse it
		/// on every read.
		/// </summary>
		[ProtoMember(18, IsRequired = false)] public string gachaCategory { get; set; }								// Gacha category
		[ProtoMember(19, IsRequired = false)] public MasterStepupInfoData stepupInfo { get; set; }					// Step-up information
		
		/// <summary>
		/// Enum.Parse throws on a null or unrecognised string and is case-sensitive, so a bad
		/// gachaCategory makes each of these properties throw instead of returning false.
		/// </summary>
		public bool IsPremiumGacha { get { return (GachaCategory)Enum.Parse(typeof(GachaCategory), gachaCategory) == GachaCategory.rareGacha; } }
		public bool IsFriendGacha { get { return (GachaCategory)Enum.Parse(typeof(GachaCategory), gachaCategory) == GachaCategory.normalGacha; } }
		public bool IsStepUpGacha { get { return (GachaCategory)Enum.Parse(typeof(GachaCategory), gachaCategory) == GachaCategory.stepupGacha; } }
	}
}
