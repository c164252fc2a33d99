/*
 * Combines one owned character record with its master-data definition and exposes the merged view
 * through the master and user character interfaces. A constructor fills the user record, luck and
 * collection entry from its arguments or from the global user and master data. Initialize then
 * uses the ids on that record to look up the master character, parameter and growth tables, skill,
 * leader skill and abilities. Many getters read the master record directly, while level, skill
 * level and the scaled stats (hit points, attack, recovery, sell price, fortify values) are
 * clamped or interpolated from the parameter table. The two type-string maps are built lazily on
 * first use and kept per instance.
 */
using System.Collections.Generic;

namespace SG2
{
	public class UserCharacterProxy :
		IMasterCharacterData
		, IUserCharacterData
		, IMasterCharacterParamTypeData
	{
		// プロパティの文字列とキャラクター表示を対応付けるリスト
		private Dictionary<string, CharacterTypeKind> _characterTypeList;
		/// <summary>
		/// Maps each type kind to its i18n key. It is built on the first GetCharacterTypei18nKey
		/// call and kept for this instance.
		/// </summary>
		private Dictionary<CharacterTypeKind, string> _characterTypeKey;
		/// <summary>
		/// Luck is held here rather than read live from master data. Constructors set it from an
		/// explicit value, deck extended parameters or the master minimum luck, and the public
		/// setter can change it later.
		/// </summary>
		private uint _luck = 0u;
		protected string _userCharacterId;
		protected IUserCharacterData _data;
		protected IMasterCharacterData _base;
		/// <summary>
		/// Per-level parameter rows from the table named by characterParamTypeId. Each row's degree
		/// is divided by 1000 in GetParamValueForLevel, and the row count is one of the bounds on
		/// maxLevel.
		/// </summary>
		protected IMasterCharacterParamTypeData[] _params;
		/// <summary>
		/// Experience needed per level from the growth table, indexed by level minus one. Its
		/// length also bounds maxLevel.
		/// </summary>
		protected uint[] _growth;
		protected IMasterCharacterSkillData _skill;
		protected MasterCharacterSkillDataUtils.Data _skillMetaData;
		protected IMasterCharacterLeaderSkillData _leaderSkill;
		protected MasterCharacterLeaderSkillDataUtils.Data _leaderSkillMetaData;
		protected UserCharacterCollectionData _collection;
		/// <summary>
		/// Parallel to _base.abilities: entry i holds the master ability for name i, or null if
		/// that name is not in master data.
		/// </summary>
		protected IMasterCharacterAbility[] _ability;

		// キャラクター表示について
		public enum CharacterTypeKind
		{
			Attack,
			Balance,
			Vital,
			Recovery,
			King,
			Queen,
			FortifyMaterial,
			SellMaterial,
			EvolutionMaterial,
			Invalid = -1,
		}

		// キャラクター表示のリスト初期化
		public string GetCharacterTypei18nKey()
		{
			// Built once per instance on the first call. GetCharacterTypeKindEnum never yields
			// Invalid, so the lookup below always finds one of the nine listed kinds.
			if (_characterTypeKey == null)
			{
				// StringとListの対応付けを行う
				_characterTypeKey = new Dictionary<CharacterTypeKind, string>();
				_characterTypeKey.Add(CharacterTypeKind.Attack, "character_type.attack");
				_characterTypeKey.Add(CharacterTypeKind.Balance, "character_type.balance");
				_characterTypeKey.Add(CharacterTypeKind.Vital, "character_type.vital");
				_characterTypeKey.Add(CharacterTypeKind.Recovery, "character_type.recovery");
				_characterTypeKey.Add(CharacterTypeKind.King, "character_type.king");
				_characterTypeKey.Add(CharacterTypeKind.Queen, "character_type.queen");
				_characterTypeKey.Add(CharacterTypeKind.FortifyMaterial, "character_type.fortify_material");
				_characterTypeKey.Add(CharacterTypeKind.SellMaterial, "character_type.sell_material");
				_characterTypeKey.Add(CharacterTypeKind.EvolutionMaterial, "character_type.evolution_material");
			}
			return _characterTypeKey[GetCharacterTypeKindEnum()];
		}
		// プロパティをリストに変換する
		public UserCharacterProxy.CharacterTypeKind GetCharacterTypeKindEnum()
		{
			// Keys use the default case-sensitive comparer. The first six are lower case and the
			// three material kinds are PascalCase, so characterType must match that spelling
			// exactly; any other string throws KeyNotFoundException at the indexer.
			if (_characterTypeList == null)
			{
				// StringとListの対応付けを行う
				_characterTypeList = new Dictionary<string, CharacterTypeKind>();
				_characterTypeList.Add("attack", CharacterTypeKind.Attack);
				_characterTypeList.Add("balance", CharacterTypeKind.Balance);
				_characterTypeList.Add("vital", CharacterTypeKind.Vital);
				_characterTypeList.Add("recovery", CharacterTypeKind.Recovery);
				_characterTypeList.Add("king", CharacterTypeKind.King);
				_characterTypeList.Add("queen", CharacterTypeKind.Queen);
				_characterTypeList.Add("FortifyMaterial", CharacterTypeKind.FortifyMaterial);
				_characterTypeList.Add("SellMaterial", CharacterTypeKind.SellMaterial);
				_characterTypeList.Add("EvolutionMaterial", CharacterTypeKind.EvolutionMaterial);
			}
			return _characterTypeList[this.characterType];
		}

		/// <summary>
		/// The lazily built type maps are not copied; they are rebuilt on demand.
		/// </summary>
		public UserCharacterProxy(UserCharacterProxy source)
		{
			Copy(source);
		}

		public UserCharacterProxy(
			  string userCharacterId,
			  IUserCharacterData data,
			  IUserCharacterCollectionDataMap characterCollection = null,
			  IMasterData masterData = null)
		{
			_data = data;
			_userCharacterId = userCharacterId;
			// Must follow the _data assignment, because luck is read from the master entry for
			// _data.characterId.
			InitLuckFromMasterData(masterData);
			
			// A null collection argument falls back to the global user data's collection. If that
			// is also null or lacks this characterId, _collection stays null and IsInCollection is
			// false.
			if (characterCollection == null)
			{
				characterCollection = SG2Instance.User.Data.characterCollection;
			}

			if (characterCollection != null)
			{
				if (characterCollection.ContainsKey(_data.characterId))
				{
					_collection = characterCollection[_data.characterId];
				}
			}
			
			Initialize(masterData);
		}
		
		public UserCharacterProxy(
			string userCharacterId,
			IUserCharacterData data,
			uint luck,
			IUserCharacterCollectionDataMap characterCollection = null,
			IMasterData masterData = null)
		{
			_data = data;
			_userCharacterId = userCharacterId;
			// Unlike the previous constructor, luck comes from the caller and master data is not
			// consulted for it.
			_luck = luck;
			
			if (characterCollection == null)
			{
				characterCollection = SG2Instance.User.Data.characterCollection;
			}

			if (characterCollection != null)
			{
				if (characterCollection.ContainsKey(_data.characterId))
				{
					_collection = characterCollection[_data.characterId];
				}
			}
			
			Initialize(masterData);
		}
		
		public UserCharacterProxy(
			  string userCharacterId,
			  IUserDeckData userDeck = null,
			  IMasterData masterData = null)
		{
			// A null deck means the global user deck. Luck comes from the entry's
			// extendedParameter when it has one, and from the master minimum luck otherwise.
			IUserDeckData deck = userDeck;
			if (deck == null)
			{
				deck = SG2Instance.User.Data.deck;
			}

			this._userCharacterId = userCharacterId;
			this._data = deck[this._userCharacterId];
			if (deck[userCharacterId].extendedParameter != null)
			{
				_luck = deck[this._userCharacterId].extendedParameter.luck;
			}
			else
			{
				InitLuckFromMasterData(masterData);
			}
			Initialize(masterData);
		}
		
		public UserCharacterProxy(
			  IUserPublicLeaderData data,
			  IMasterData masterData = null)
		{
			// Wraps public leader data in a new UserCharacterData with zero experience. No user
			// character id, collection entry or luck is set, so IsSelf and IsInCollection are
			// false and luck stays 0.
			UserCharacterData userCharacterData = new UserCharacterData();
			userCharacterData.characterId = data.characterId;
			userCharacterData.level = data.level;
			userCharacterData.experiencePoints = (uint) 0;
			userCharacterData.skillLevel = data.skillLevel;
			this._data = (IUserCharacterData) userCharacterData;
			this.Initialize(masterData);
		}

		// ユーザーデータ(レベル)
		public uint characterId
		{
			get
			{
				return this._data.characterId;
			}
		}

		public uint level
		{
			get
			{
				// Clamps the stored level into 1..maxLevel: stored 120 with maxLevel 80 gives 80,
				// and stored 0 gives 1. The upper check runs first, so when maxLevel is 1 the
				// result is 1 either way.
				uint maxLevel = this.maxLevel;
				if (this._data.level >= maxLevel)
					return maxLevel;
				if (this._data.level < 1U)
					return 1U;
				return this._data.level;
			}
		}

		public uint experiencePoints
		{
			get
			{
				return this._data.experiencePoints;
			}
		}

		public bool isFavorite
		{
			get
			{
				return this._data.isFavorite;
			}
		}

		public uint createdAt
		{
			get
			{
				return this._data.createdAt;
			}
		}

		public UserCharacterCollectionData CollectionData
		{
			get
			{
				return this._collection;
			}
		}

		public bool IsInCollection
		{
			get
			{
				return this._collection != null;
			}
		}

		public uint CollectionCreatedAt
		{
			get
			{
				if (this._collection == null)
					return 0U;
				return this._collection.createdAt;
			}
		}

		// ユーザーデータ(スキルレベル)
		public uint skillLevel
		{
			get
			{
				// Without a usable skill the level reads as 1. Otherwise the stored skill level is
				// clamped into 1..maxSkillLevel, the same way level is.
				if (!this.HasSkill)
					return 1U;
				uint maxSkillLevel = this.maxSkillLevel;
				if (this._data.skillLevel >= maxSkillLevel)
					return maxSkillLevel;
				if (this._data.skillLevel < 1U)
					return 1U;
				return this._data.skillLevel;
			}
		}
		
		public uint skillTurnsRequired
		{
			get
			{
				// Each skill level above 1 removes one turn: turnsRequired 10 at skill level 4
				// gives 10 - 3 = 7. Once skillLevel reaches turnsRequired the result is 1. This
				// reads _skill directly, so it expects HasSkill to be true.
				if (this.skillLevel <= this._skill.turnsRequired)
					return this._skill.turnsRequired - (this.skillLevel - 1U);
				return 1U;
			}
		}
		
		// ユーザーデータ(進化)
		public uint degree
		{
			get
			{
				// level never exceeds maxLevel, which is at most the _params length, so the row
				// index level - 1 stays in range.
				return this.GetParamDegreeForLevel(this.level);
			}
		}

		// マスターデータ(キャラクター)
		public bool HasCharacter
		{
			get
			{
				return this._base != null;
			}
		}

		public uint number
		{
			get
			{
				return this._base.number;
			}
		}

		public uint limitBreakPhaseIds
		{
			get
			{
				return this._base.limitBreakPhaseIds;
			}
		}

		public string description
		{
			get
			{
				return this._base.description;
			}
		}

		public string ruby
		{
			get
			{
				return this._base.ruby;
			}
		}

		public string characterType
		{
			get
			{
				return this._base.characterType;
			}
		}

		public string[] abilities
		{
			get
			{
				return _base.abilities;
			}
		}

		public IMasterCharacterAbility[] abilityDatas
		{
			get
			{
				return _ability;
			}
		}

		public bool HasAbility
		{
			get
			{
				// True for any non-null ability array, even an empty one.
				if (_base.abilities == null)
				{
					return false;
				}
				return true;
			}
		}

		public UserCharacterProxy.CharacterTypeKind characterTypeEnum
		{
			get
			{
				return this.GetCharacterTypeKindEnum();
			}
		}

		public TranslatedString name
		{
			get
			{
				return this._base.name;
			}
		}

		public uint weaponType
		{
			get
			{
				return this._base.weaponType;
			}
		}

		public uint rarityLevel
		{
			get
			{
				return this._base.rarityLevel;
			}
		}

		public uint maxLevel
		{
			get
			{
				// The usable maximum is the smallest of the growth table length, the param table
				// length and the master maxLevel. For example, 99 growth rows, 50 param rows and
				// master 80 give 50; a missing table gives 1.
				if (this._growth == null || this._params == null)
					return 1U;
				uint num = (uint) this._growth.Length;
				if ((int) num > this._params.Length)
					num = (uint) this._params.Length;
				if (num > this._base.maxLevel)
					num = this._base.maxLevel;
				return num;
			}
		}

		public uint maxSkillLevel
		{
			get
			{
				// A missing skill and a master maximum of 0 both read as 1, so skill levels always
				// have a range of at least one.
				if (!this.HasSkill || this._skill.maxLevel < 1U)
					return 1U;
				return this._skill.maxLevel;
			}
		}

		public uint characterParamTypeId
		{
			get
			{
				return this._base.characterParamTypeId;
			}
		}

		public uint characterGrowthTypeId
		{
			get
			{
				return this._base.characterGrowthTypeId;
			}
		}

		public uint characterSkillId
		{
			get
			{
				return this._base.characterSkillId;
			}
		}

		public uint characterLeaderSkillId
		{
			get
			{
				return this._base.characterLeaderSkillId;
			}
		}

		public MasterCharacterEvolutionDataMap evolutions
		{
			get
			{
				return this._base.evolutions;
			}
		}

		public uint partyCost
		{
			get
			{
				return this._base.partyCost;
			}
		}

		public uint minHitPoints
		{
			get
			{
				return this._base.minHitPoints;
			}
		}

		public uint maxHitPoints
		{
			get
			{
				return this._base.maxHitPoints;
			}
		}

		public uint minAttackPoints
		{
			get
			{
				return this._base.minAttackPoints;
			}
		}

		public uint maxAttackPoints
		{
			get
			{
				return this._base.maxAttackPoints;
			}
		}

		public uint minRecoveryPoints
		{
			get
			{
				return this._base.minRecoveryPoints;
			}
		}

		public uint maxRecoveryPoints
		{
			get
			{
				return this._base.maxRecoveryPoints;
			}
		}

		public uint minSellPrice
		{
			get
			{
				return this._base.minSellPrice;
			}
		}

		public uint maxSellPrice
		{
			get
			{
				return this._base.maxSellPrice;
			}
		}

		public uint minFortifyExperiencePoints
		{
			get
			{
				return this._base.minFortifyExperiencePoints;
			}
		}

		public uint maxFortifyExperiencePoints
		{
			get
			{
				return this._base.maxFortifyExperiencePoints;
			}
		}

		public uint minFortifyCoinsRequired
		{
			get
			{
				return this._base.minFortifyCoinsRequired;
			}
		}

		public uint maxFortifyCoinsRequired
		{
			get
			{
				return this._base.maxFortifyCoinsRequired;
			}
		}

		public TranslatedString skillName
		{
			get
			{
				return this._base.skillName;
			}
		}

		public TranslatedString leaderSkillName
		{
			get
			{
				return this._base.leaderSkillName;
			}
		}

		public string[] effects
		{
			get
			{
				return this._base.effects;
			}
		}

		public bool isFortifyMaterial
		{
			get
			{
				return this._base.isFortifyMaterial;
			}
		}

		public bool isEvolutionMaterial
		{
			get
			{
				return this._base.isEvolutionMaterial;
			}
		}

		public bool isSellMaterial
		{
			get
			{
				return this._base.isSellMaterial;
			}
		}

		public bool fortifyGunSkill
		{
			get
			{
				return this._base.fortifyGunSkill;
			}
		}

		public bool fortifyBitSkill
		{
			get
			{
				return this._base.fortifyBitSkill;
			}
		}

		public bool fortifySwordSkill
		{
			get
			{
				return this._base.fortifySwordSkill;
			}
		}

		public bool fortifyShieldSkill
		{
			get
			{
				return this._base.fortifyShieldSkill;
			}
		}

		public uint minLuck
		{
			get
			{
				return this._base.minLuck;
			}
		}

		public uint maxLuck
		{
			get
			{
				return this._base.maxLuck;
			}
		}
		
		public uint GetParamDegreeForLevel(uint level)
		{
			// Level is 1-based, and level 0 or no param table gives degree 0. Level is not checked
			// against the row count, so it must not exceed it.
			if (this._params == null || level < 1U)
				return 0U;
			return this._params[level - 1U].degree;
		}
		
		protected uint GetParamValue(uint minValue, uint maxValue)
		{
			// Interpolates between the master min and max using the current clamped level.
			return this.GetParamValueForLevel(this.level, minValue, maxValue);
		}
		
		protected uint GetParamConvertedLevel()
		{
			// With zero or one row there is nothing to scale, so row 1 is used. When maxLevel is
			// 1, the last row is returned.
			if (this._params == null || this._params.Length <= 1)
				return 1U;
			uint maxLevel = this.maxLevel;
			uint length = (uint) this._params.Length;
			if (maxLevel <= 1U)
				return length;
			// Scales the level onto the param table. For example, with 50 rows, maxLevel 99 and
			// level 50: 49*49/98 = 24.5. Math.Round rounds half to even, which gives 24, so row 25.
			return UserCharacterProxy.GetParamMin(UserCharacterProxy.GetParamRound((double) ((length - 1U) * (this.level - 1U)) / (double) (maxLevel - 1U)) + 1U, length);
		}

		public uint GetParamValueForLevel(uint level, uint minValue, uint maxValue)
		{
			// The end points skip the table: at or above maxLevel the result is the master
			// maximum, and at level 1 or below it is the minimum.
			if (level >= this.maxLevel)
				return maxValue;
			if (level <= 1U)
				return minValue;
			// The row is chosen by GetParamConvertedLevel from the proxy's current level. Its
			// degree is a per-mille fraction of the min-to-max span.
			uint paramConvertedLevel = this.GetParamConvertedLevel();
			uint paramDegreeForLevel = this.GetParamDegreeForLevel(paramConvertedLevel);
			// GetParamMax makes the span 0 when max is below min, so the result is then just
			// minValue. Example: min 100, max 1100 and degree 500 give 100 + round(1000 * 500 /
			// 1000) = 600.
			uint num = UserCharacterProxy.GetParamMax(minValue, maxValue) - minValue;
			return minValue + UserCharacterProxy.GetParamRound((double) (num * paramDegreeForLevel) / 1000.0);
		}

		protected static uint GetParamMax(uint a, uint b)
		{
			if (a >= b)
				return a;
			return b;
		}

		protected static uint GetParamMin(uint a, uint b)
		{
			if (a <= b)
				return a;
			return b;
		}

		protected static uint GetParamRound(double num)
		{
			// Shared by the level scaling and the stat interpolation, so both round the same way
			// before the cast to uint.
			return (uint) System.Math.Round(num, 0);
		}
		
		// ユーザーデータ(HP)
		public uint hitPoints
		{
			get
			{
				// Like attack, recovery, sell price and the fortify values below, this is scaled
				// from the master range by the current level through GetParamValue.
				return this.GetParamValue(this._base.minHitPoints, this._base.maxHitPoints);
			}
		}
		
		// ユーザーデータ(攻撃力)
		public uint attackPoints
		{
			get
			{
				return this.GetParamValue(this._base.minAttackPoints, this._base.maxAttackPoints);
			}
		}

		// ユーザーデータ(回復力)
		public uint recoveryPoints
		{
			get
			{
				return this.GetParamValue(this._base.minRecoveryPoints, this._base.maxRecoveryPoints);
			}
		}

		public uint luck
		{
			get { return this._luck; }
			// Lets callers override luck after construction. Copy carries it across, but IsEqual
			// does not compare it.
			set { this._luck = value; }
		}

		public uint criticalDamageMultiplier
		{
			get
			{
				return this._base.criticalDamageMultiplier;
			}
		}

		public uint sellPrice
		{
			get
			{
				return this.GetParamValue(this._base.minSellPrice, this._base.maxSellPrice);
			}
		}

		public uint fortifyExperiencePoints
		{
			get
			{
				return this.GetParamValue(this._base.minFortifyExperiencePoints, this._base.maxFortifyExperiencePoints);
			}
		}

		public uint fortifyCoinsRequired
		{
			get
			{
				return this.GetParamValue(this._base.minFortifyCoinsRequired, this._base.maxFortifyCoinsRequired);
			}
		}

		public int WeaponTypeNumber
		{
			get
			{
				int weaponType = (int) this.weaponType;
				// Only 1 to 4 are accepted. Any other value is logged, stored in ErrorManager as a
				// fatal error key with the value as its argument, and returned as 0.
				if (weaponType <= 0 || weaponType >= 5)
				{
					Dbg.Error("UserCharacterProxy:WeaponTypeNumber:get > error. invalid weaponType : " + weaponType, null);
					ErrorManager.FatalErrorKey = "error_weapon_type";
					ErrorManager.ErrorArgument = string.Empty + weaponType;
					weaponType = 0;
				}
				return weaponType;
			}
		}

		public bool IsLevelMax
		{
			get
			{
				// Compares the clamped level, so a stored level above the maximum also counts as
				// max.
				return this.level >= this.maxLevel;
			}
		}

		public bool IsSkillLevelMax
		{
			get
			{
				return this.skillLevel >= this.maxSkillLevel;
			}
		}

		public uint ExperiencePointsRequired
		{
			get
			{
				// Experience for the current level's growth row; this is 0 once the level is at
				// max.
				return this.GetExperiencePointsRequiredForLevel(this.level);
			}
		}

		public uint FirstEvolutionCharacterId
		{
			get
			{
				// Scans evolutions in the dictionary's enumeration order. It returns the first
				// target character id whose entry has at least one material; uint.MaxValue means
				// no such entry exists.
				if (this._base.evolutions != null && this._base.evolutions.Count > 0)
				{
					using (Dictionary<uint, MasterCharacterEvolutionData>.KeyCollection.Enumerator enumerator = this._base.evolutions.Keys.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							uint current = enumerator.Current;
							if (this._base.evolutions[current] != null && this._base.evolutions[current].materials != null && this._base.evolutions[current].materials.Count > 0)
								return current;
						}
					}
				}
				return uint.MaxValue;
			}
		}

		public uint EvolutionRemainingCount
		{
			get
			{
				uint num = 0U;
				// Walks the chain through the global master data, always following the first key
				// of each evolutions map. For example, A evolves to B, B to C, and C has none,
				// giving 2.
				IMasterData masterData = SG2Instance.Master.Data;
				IMasterCharacterData masterCharacterData = this._base;
				while (masterCharacterData != null && masterCharacterData.evolutions != null && masterCharacterData.evolutions.Count != 0)
				{
					foreach (uint evolutionCharacterId in masterCharacterData.evolutions.Keys)
					{
						masterCharacterData = masterData.characters[evolutionCharacterId];
						break;
					}
					++num;
				}
				return num;
			}
		}

		public MasterCharacterEvolutionData FirstEvolution
		{
			get
			{
				// The same sentinel is used here: null means no evolution has materials.
				uint characterId = this.FirstEvolutionCharacterId;
				if (characterId == uint.MaxValue)
					return (MasterCharacterEvolutionData) null;
				return this._base.evolutions[characterId];
			}
		}

		public IMasterCharacterSkillData Skill
		{
			get
			{
				return (IMasterCharacterSkillData) this._skill;
			}
		}

		public bool HasSkill
		{
			get
			{
				// A skill counts only when its master entry, the metadata for its skill type and a
				// non-empty skill name are all present. Initialize clears _skill and
				// _skillMetaData otherwise, so a non-null _skill implies a usable skill.
				if (this._skill == null || this._skillMetaData == null || this._base.skillName == null || string.IsNullOrEmpty((string) this._base.skillName))
					return false;
				return true;
			}
		}

		public string SkillExplanation
		{
			get
			{
				if (!this.HasSkill)
					return (string) null;
				// The metadata chosen by skill type builds the explanation text from the skill
				// entry.
				return this._skillMetaData.Translate(this._skill);
			}
		}

		public IMasterCharacterLeaderSkillData LeaderSkill
		{
			get
			{
				return (IMasterCharacterLeaderSkillData) this._leaderSkill;
			}
		}

		public bool HasLeaderSkill
		{
			get
			{
				// Applies the same rule as HasSkill, for the leader skill and its name.
				if (this._leaderSkill == null || this._leaderSkillMetaData == null || this._base.leaderSkillName == null || string.IsNullOrEmpty((string) this._base.leaderSkillName))
					return false;
				return true;
			}
		}

		public string LeaderSkillExplanation
		{
			get
			{
				if (!this.HasLeaderSkill)
					return (string) null;
				return this._leaderSkillMetaData.Translate(this._leaderSkill);
			}
		}

		public string userCharacterId
		{
			get
			{
				return this._userCharacterId;
			}
		}

		public bool IsSelf
		{
			get
			{
				// Proxies built without a user character id, such as from public leader data or
				// CreateVirtualUserCharacterProxy, report false.
				return !string.IsNullOrEmpty(this._userCharacterId);
			}
		}

		public void Copy(UserCharacterProxy source)
		{
			// Copies field references, so both proxies share the same user record, master entries
			// and arrays. Luck is read through the public getter.
			this._userCharacterId = source._userCharacterId;
			this._data = source._data;
			this._base = source._base;
			this._params = source._params;
			this._growth = source._growth;
			this._skill = source._skill;
			this._skillMetaData = source._skillMetaData;
			this._leaderSkill = source._leaderSkill;
			this._leaderSkillMetaData = source._leaderSkillMetaData;
			this._collection = source._collection;
			this._ability = source._ability;
			this._luck = source.luck;
		}

		protected void Initialize(IMasterData masterData)
		{
			// A null argument means the global master data is used for every lookup below.
			IMasterData masterData1 = masterData;
			if (masterData1 == null)
				masterData1 = SG2Instance.Master.Data;
			MasterCharacterDataMap characters = masterData1.characters;
			// The error log records whether master data was passed (1) or the global data was used
			// (0). All master-derived fields then stay null, so getters that read _base throw
			// NullReferenceException; HasCharacter reports this state.
			if (!characters.ContainsKey(this._data.characterId))
			{
				Dbg.Error("MasterCharacterDataMap missing:" + (object)this._data.characterId + "/" + (object) (masterData != null ? "1" : "0"));
				this._base = (IMasterCharacterData) null;
			}
			else
			{
				this._base = (IMasterCharacterData) masterData1.characters[this._data.characterId];
				// Each table is attached only when its id exists. Otherwise the field keeps its
				// null default, and maxLevel falls back to 1.
				uint paramTypeId = this._base.characterParamTypeId;
				if (masterData1.characterParamTypes.ContainsKey(paramTypeId))
					this._params = masterData1.characterParamTypes[paramTypeId];
				uint growthTypeId = this._base.characterGrowthTypeId;
				if (masterData1.characterGrowthTypes.ContainsKey(growthTypeId))
					this._growth = masterData1.characterGrowthTypes[growthTypeId];
				uint skillId = this._base.characterSkillId;
				if (masterData1.characterSkills.ContainsKey(skillId))
				{
					this._skill = (IMasterCharacterSkillData) masterData1.characterSkills[skillId];
					// _base must already be set here, because HasSkill reads the master skill
					// name.
					this._skillMetaData = MasterCharacterSkillDataUtils.GetById(this._skill.skillType);
					if (!this.HasSkill)
					{
						this._skill = (IMasterCharacterSkillData) null;
						this._skillMetaData = (MasterCharacterSkillDataUtils.Data) null;
					}
				}
				uint leaderSkillId = this._base.characterLeaderSkillId;
				if (masterData1.characterLeaderSkills.ContainsKey(leaderSkillId))
				{
					this._leaderSkill = (IMasterCharacterLeaderSkillData) masterData1.characterLeaderSkills[leaderSkillId];
					this._leaderSkillMetaData = MasterCharacterLeaderSkillDataUtils.GetById(this._leaderSkill.skillType);
					if (!this.HasLeaderSkill)
					{
						this._leaderSkill = (IMasterCharacterLeaderSkillData) null;
						this._leaderSkillMetaData = (MasterCharacterLeaderSkillDataUtils.Data) null;
					}
				}
				if (this._base.abilities != null)
				{
					// Unknown ability names leave null entries so indices stay aligned with
					// _base.abilities. An empty name array leaves _ability null.
					int length = this._base.abilities.Length;
					if (length > 0)
					{
						this._ability = new IMasterCharacterAbility[length];
						for (int i = 0; i < length; ++i)
						{
							if (masterData1.characterAbility.ContainsKey(this._base.abilities[i]))
							{
								this._ability[i] = (IMasterCharacterAbility)masterData1.characterAbility[this._base.abilities[i]];
							}
						}
					}
				}
			}
		}
		
		protected void InitLuckFromMasterData(IMasterData masterData)
		{
			IMasterData md = masterData;
			if (md == null)
			{
				md = SG2Instance.Master.Data;
			}

			// Requires _data to be set; luck starts at the master minimum luck for this character.
			IMasterCharacterData data = md.characters[_data.characterId];
			this._luck = data.minLuck;
		}

		public static bool IsEqual(UserCharacterProxy proxy1, UserCharacterProxy proxy2)
		{
			bool bRet = false;
			
			// Reference-equal proxies, including two nulls, match, and a single null never does.
			// Otherwise the clamped level and skill level are compared rather than the stored
			// ones; luck and the collection entry are ignored.
			if(proxy1 == proxy2)
			{
				bRet = true;
			}
			else if((proxy1 != null) && (proxy2 != null))
			{
				if( 
					(proxy1.userCharacterId == proxy2.userCharacterId) &&
					(proxy1.characterId == proxy2.characterId) &&
					(proxy1.level == proxy2.level) &&
					(proxy1.experiencePoints == proxy2.experiencePoints) && 
					(proxy1.skillLevel == proxy2.skillLevel) &&
					(proxy1.isFavorite == proxy2.isFavorite))
				{
					bRet = true;
				}
			}
			return bRet;
		}

		public uint GetExperiencePointsRequiredForLevel(uint level)
		{
			// The index is level - 1, so level 3 reads _growth[2]. The result is 0 at or above
			// maxLevel, for level 0, and when there is no growth table.
			if (this._growth == null || level < 1U || level >= this.maxLevel)
				return 0U;
			return this._growth[level - 1U];
		}
		
		public static UserCharacterProxy CreateUserCharacterProxy(string userCharacterId, FortifyCharacterData data)
		{
			// The object initializer runs after the constructor, so data.luck replaces whatever
			// luck the constructor set.
			return new UserCharacterProxy(userCharacterId, data)
			{
				_luck = data.luck
			};
		}

		public static UserCharacterProxy CreateVirtualUserCharacterProxy(uint characterId, uint level, uint skillLevel, uint luck)
		{
			UserCharacterData data = new UserCharacterData();
			data.characterId = characterId;
			data.level = level;
			data.skillLevel = skillLevel;
			data.experiencePoints = 0;

			// A null id makes IsSelf false. The given level and skill level are stored as passed
			// and clamped by the getters, and the collection entry still comes from the global
			// collection.
			UserCharacterProxy proxy =  new UserCharacterProxy(null, data, luck);
			return proxy;
		}
	}
}
