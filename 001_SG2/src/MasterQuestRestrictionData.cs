/*
 * Entry limits for a quest: a character rarity range, a user rank range, allow flags per weapon
 * type and a helper flag. Three check methods test one value each against these limits and return
 * true when the value passes. A zero bound on either side of a range means that side is open.
 * ToLogString writes all nine fields.
 */
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterQuestRestrictionData : ILoggableObject, IMasterQuestRestrictionData
	{
		[ProtoMember(1, IsRequired = false)] public uint minCharacterRarity { get; set; }
		[ProtoMember(2, IsRequired = false)] public uint maxCharacterRarity { get; set; }
		[ProtoMember(3, IsRequired = false)] public bool allowGunCharacter { get; set; }
		[ProtoMember(4, IsRequired = false)] public bool allowBitCharacter { get; set; }
		[ProtoMember(5, IsRequired = false)] public bool allowSwordCharacter { get; set; }
		[ProtoMember(6, IsRequired = false)] public bool allowShieldCharacter { get; set; }
		[ProtoMember(7, IsRequired = false)] public uint minUserRank { get; set; }
		[ProtoMember(8, IsRequired = false)] public uint maxUserRank { get; set; }
		[ProtoMember(9, IsRequired = false)] public bool allowHelper { get; set; }

		public string ToLogString()
		{
			return string.Format("minCharacterRarity={0}, maxCharacterRarity={1}, allowGunCharacter={2}, allowBitCharacter={3}, allowSwordCharacter={4}, allowShieldCharacter={5}, minUserRank={6}, maxUserRank={7}, allowHelper={8}", 
				minCharacterRarity, 
				maxCharacterRarity, 
				allowGunCharacter, 
				allowBitCharacter, 
				allowSwordCharacter, 
				allowShieldCharacter, 
				minUserRank, 
				maxUserRank, 
				allowHelper);
		}

		/// <summary>
		/// True when rank lies in the inclusive range from minUserRank to maxUserRank. For example,
		/// with min 10 and max 0, rank 5 gives false and rank 12 gives true; with both bounds at 0,
		/// every rank passes.
		/// </summary>
		public bool RestrictByUserRank(uint rank)
		{
			return ((minUserRank == 0 || minUserRank <= rank) && (maxUserRank == 0 || rank <= maxUserRank));
		}

		/// <summary>
		/// The same inclusive range test for rarity, where zero turns off a bound. With min 3 and
		/// max 5, rarities 3, 4 and 5 pass and 2 or 6 fail.
		/// </summary>
		public bool RestrictByCharacterRarity(uint rarity)
		{
			return ((minCharacterRarity == 0 || minCharacterRarity <= rarity) && (maxCharacterRarity == 0 || rarity <= maxCharacterRarity));
		}

		/// <summary>
		/// Returns the allow flag for the matching weapon type. Any weaponType other than Gun, Bit,
		/// Sword or Shield matches no case and returns the initial false.
		/// </summary>
		public bool RestrictByCharacterWeaponType(uint weaponType)
		{
			bool restricted = false;
			switch (weaponType)
			{
			case (uint)WeaponType.Gun:
				restricted = allowGunCharacter;
				break;
			case (uint)WeaponType.Bit:
				restricted = allowBitCharacter;
				break;
			case (uint)WeaponType.Sword:
				restricted = allowSwordCharacter;
				break;
			case (uint)WeaponType.Shield:
				restricted = allowShieldCharacter;
				break;
			}
			return restricted;
		}
	}
}
