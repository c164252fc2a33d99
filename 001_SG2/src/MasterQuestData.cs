/*
 * Master definition of one quest, read through protobuf-net. It holds the quest's costs, rewards,
 * audio and scenario ids as plain uint fields and links the nested master types: battle dialog per
 * key, entry restriction, story, NPC helpers, and the completion and conditional achievements.
 * Every member is optional, so any reference-typed member may be null after deserialization and
 * needs a check before use. The tag numbers are the wire identifiers; changing one would misread
 * data already serialized. ToLogString gives a short summary for logs.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterQuestData : ILoggableObject, IMasterQuestData
	{
		[ProtoMember(1, IsRequired = false)] public TranslatedString name { get; set; }
		[ProtoMember(2, IsRequired = false)] public uint number { get; set; }
		[ProtoMember(3, IsRequired = false)] public uint stonesReceived { get; set; }
		[ProtoMember(4, IsRequired = false)] public uint staminaRequired { get; set; }
		[ProtoMember(5, IsRequired = false)] public uint experiencePointsReceived { get; set; }
		[ProtoMember(6, IsRequired = false)] public bool isBoss { get; set; }
		[ProtoMember(7, IsRequired = false)] public MasterQuestBattleDialogDataMap dialog { get; set; }
		[ProtoMember(8, IsRequired = false)] public uint ticketsReceived { get; set; }
		[ProtoMember(9, IsRequired = false)] public uint scenarioId { get; set; }
		[ProtoMember(10, IsRequired = false)] public uint mainBgmId { get; set; }
		[ProtoMember(11, IsRequired = false)] public uint bossBgmId { get; set; }
		[ProtoMember(12, IsRequired = false)] public uint recommendedWeaponType { get; set; }
		[ProtoMember(13, IsRequired = false)] public MasterQuestRestrictionData restriction { get; set; }
		[ProtoMember(14, IsRequired = false)] public MasterQuestStoryData story { get; set; }
		[ProtoMember(15, IsRequired = false)] public MasterQuestNpcHelperDataMap npcHelpers { get; set; }
		[ProtoMember(16, IsRequired = false)] public MasterQuestCompleteAchievementData completeAchievement { get; set; }
		[ProtoMember(17, IsRequired = false)] public List<MasterQuestConditionalAchievementData> conditionalAchievements { get; set; }
		
		/// <summary>
		/// Logs name and recommended weapon type directly and passes the three nested objects to
		/// LoggingUtils.ObjectToString; the other fields are left out of the string.
		/// </summary>
		public string ToLogString()
		{
			return string.Format("name={0}, recommendedWeaponType={1},restriction=<{2}>,story=<{3}>,npcHelpers=<{4}>",
				name, 
				recommendedWeaponType, 
				LoggingUtils.ObjectToString(restriction), 
				LoggingUtils.ObjectToString(story), 
				LoggingUtils.ObjectToString(npcHelpers));
		}
	}
}
