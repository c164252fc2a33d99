/*
 * Protobuf contract that flattens a character skill or a leader skill into one shape with the same
 * seven members. Each constructor fills every member, writing zero where its source has no such
 * value.
 */
using ProtoBuf;
/*
===============================================================================
  COMBINESKILLMASTER
===============================================================================
*/
namespace SG2
{
	[ProtoContract]
	public sealed class CombineSkillData
	{
		[ProtoMember( 1, IsRequired = false )]
		public uint characterSkillId { get; set; }
		[ProtoMember( 2, IsRequired = false )]
		public uint skillType { get; set; }
		[ProtoMember( 3, IsRequired = false )]
		public int effectValue1 { get; set; }
		[ProtoMember( 4, IsRequired = false )]
		public int effectValue2 { get; set; }
		[ProtoMember( 5, IsRequired = false )]
		public int effectValue3 { get; set; }
		[ProtoMember( 6, IsRequired = false )]
		public uint turnsRequired { get; set; }
		[ProtoMember( 7, IsRequired = false )]
		public uint leaderSkillId { get; set; }
		/// <summary>
		/// Declaring the other constructors removes the compiler's implicit one, so this empty
		/// constructor keeps a parameterless way to create the type.
		/// </summary>
		public CombineSkillData()
		{
		}

		public CombineSkillData( MasterCharacterSkillData skill )
		{
			characterSkillId = skill.characterSkillId;
			skillType = skill.skillType;
			effectValue1 = skill.effectValue1;
			effectValue2 = skill.effectValue2;
			effectValue3 = skill.effectValue3;
			turnsRequired = skill.turnsRequired;
			leaderSkillId = (uint)0;
		}
		/// <summary>
		/// From a leader skill, characterSkillId and turnsRequired are forced to 0: a source with
		/// leaderSkillId 12 yields characterSkillId 0, turnsRequired 0 and leaderSkillId 12.
		/// </summary>
		public CombineSkillData( MasterCharacterLeaderSkillData skill )
		{
			characterSkillId = (uint)0;
			skillType = skill.skillType;
			effectValue1 = skill.effectValue1;
			effectValue2 = skill.effectValue2;
			effectValue3 = skill.effectValue3;
			turnsRequired = (uint)0;
			leaderSkillId = skill.leaderSkillId;
		}
		/// <summary>
		/// Member-by-member copy; a null argument throws NullReferenceException, as it does in the
		/// other two constructors.
		/// </summary>
		public CombineSkillData( CombineSkillData skill )
		{
			characterSkillId	= skill.characterSkillId;
			skillType			= skill.skillType;
			effectValue1		= skill.effectValue1;
			effectValue2		= skill.effectValue2;
			effectValue3		= skill.effectValue3;
			turnsRequired		= skill.turnsRequired;
			leaderSkillId		= skill.leaderSkillId;
		}
	}
}
