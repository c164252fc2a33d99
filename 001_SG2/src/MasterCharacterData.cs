using System;

using ProtoBuf;

namespace SG2 {
	// Master character data.
	[ProtoContract]
	public sealed class MasterCharacterData : IMasterCharacterData {
		// Constructor.
		public MasterCharacterData() {
		}

		// Params, 1~
		// Character Number.
		[ProtoMember(1, IsRequired = false)]
		public uint number { get; set; }
		// Name.
		[ProtoMember(2, IsRequired = false)]
		public TranslatedString name { get; set; }
		// WeaponType.
		[ProtoMember(3, IsRequired = false)]
		public uint weaponType { get; set; }
		// RarityLevel.
		[ProtoMember(4, IsRequired = false)]
		public uint rarityLevel { get; set; }
		// Max Level.
		[ProtoMember(5, IsRequired = false)]
		public uint maxLevel { get; set; }
		// Character Param Type Id.
		[ProtoMember(6, IsRequired = false)]
		public uint characterParamTypeId { get; set; }
		// Character Growth Type Id.
		[ProtoMember(7, IsRequired = false)]
		public uint characterGrowthTypeId { get; set; }
		// Character Skill Id.
		[ProtoMember(8, IsRequired = false)]
		public uint characterSkillId { get; set; }
		// Character Leader Skill Id.
		[ProtoMember(9, IsRequired = false)]
		public uint characterLeaderSkillId { get; set; }
		// Character Evolutions.
		[ProtoMember(10, IsRequired = false)]
		public MasterCharacterEvolutionDataMap evolutions { get; set; }
		// Party Cost.
		[ProtoMember(11, IsRequired = false)]
		public uint partyCost { get; set; }
		// Min Hit Points.
		[ProtoMember(12, IsRequired = false)]
		public uint minHitPoints { get; set; }
		// Max Hit Points.
		[ProtoMember(13, IsRequired = false)]
		public uint maxHitPoints { get; set; }
		// Min Attack Points.
		[ProtoMember(14, IsRequired = false)]
		public uint minAttackPoints { get; set; }
		// Max Attack Points.
		[ProtoMember(15, IsRequired = false)]
		public uint maxAttackPoints { get; set; }
		// Min Recovery Points.
		[ProtoMember(16, IsRequired = false)]
		public uint minRecoveryPoints { get; set; }
		// Max Recovery Points.
		[ProtoMember(17, IsRequired = false)]
		public uint maxRecoveryPoints { get; set; }
		// Min Sell Price.
		[ProtoMember(18, IsRequired = false)]
		public uint minSellPrice { get; set; }
		// Max Sell Price.
		[ProtoMember(19, IsRequired = false)]
		public uint maxSellPrice { get; set; }
		// Min Fortify Experience Points.
		[ProtoMember(20, IsRequired = false)]
		public uint minFortifyExperiencePoints { get; set; }
		// Max Fortify Experience Points.
		[ProtoMember(21, IsRequired = false)]
		public uint maxFortifyExperiencePoints { get; set; }
		// Min Fortify Coins Required.
		[ProtoMember(22, IsRequired = false)]
		public uint minFortifyCoinsRequired { get; set; }
		// Max Fortify Coins Required.
		[ProtoMember(23, IsRequired = false)]
		public uint maxFortifyCoinsRequired { get; set; }
		// Skill Name.
		[ProtoMember(24, IsRequired = false)]
		public TranslatedString skillName { get; set; }
		// LeaderSkill Name.
		[ProtoMember(25, IsRequired = false)]
		public TranslatedString leaderSkillName { get; set; }
		// Effects.
		[ProtoMember(26, IsRequired = false)]
		public string[] effects { get; set; }
		// Fortify Gun Skill.
		[ProtoMember(27, IsRequired = false)]
		public bool fortifyGunSkill { get; set; }
		// Fortify Bit Skill.
		[ProtoMember(28, IsRequired = false)]
		public bool fortifyBitSkill { get; set; }
		// Fortify Sword Skill.
		[ProtoMember(29, IsRequired = false)]
		public bool fortifySwordSkill { get; set; }
		// Fortify Shield Skill.
		[ProtoMember(30, IsRequired = false)]
		public bool fortifyShieldSkill { get; set; }
		// Fortify Material.
		[ProtoMember(31, IsRequired = false)]
		public bool isFortifyMaterial { get; set; }
		// Sell Material.
		[ProtoMember(32, IsRequired = false)]
		public bool isSellMaterial { get; set; }
		// Evolution Material.
		[ProtoMember(33, IsRequired = false)]
		public bool isEvolutionMaterial { get; set; }
		// Min Luck.
		[ProtoMember(34, IsRequired = false)]
		public uint minLuck { get; set; }
		// Max Luck.
		[ProtoMember(35, IsRequired = false)]
		public uint maxLuck { get; set; }
		// Critical Damage Multiplier.
		[ProtoMember(36, IsRequired = false)]
		public uint criticalDamageMultiplier { get; set; }
		// Limit Break Phase Ids.
		[ProtoMember(37, IsRequired = false)]
		public uint limitBreakPhaseIds { get; set; }
		// Character description text.
		[ProtoMember(38, IsRequired = false)]
		public string description { get; set; }
		// Ruby.
		[ProtoMember(39, IsRequired = false)]
		public string ruby { get; set; }
		// Character type.
		[ProtoMember(40, IsRequired = false)]
		public string characterType { get; set; }
		// Abilities for character
		[ProtoMember(41, IsRequired = false)]
		public string[] abilities { get; set; }
	}
}
