/*
 * Root protobuf-net contract bundling every master table: common definitions, ranks, characters,
 * skills, enemies, dungeons, shop stones and gachas, each in its own map type. Beside the decoded
 * tables it keeps updateTimes, a dictionary from table name to timestamp. SetValueUpdateTime
 * writes a timestamp. GetSecondsSinceLastUpdate measures its age against a caller-supplied now.
 * IsValueUpToDate compares that age with a limit.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace SG2
{
	[ProtoContract]
	public sealed class MasterData : ILoggableObject, IMasterData
	{
    [ProtoMember(1, IsRequired=false)]
		public string version{get;set;}/** Indicates whether or not essential data update is required.*/
    
    [ProtoMember(2, IsRequired=false)]
		public MasterCommonDefinitionsData commonDefinitions{get;set;}

    [ProtoMember(3, IsRequired=false)]
		public MasterUserRankDataList userRanks{get;set;}

    [ProtoMember(4, IsRequired=false)]
		public MasterInitialCharacterGroupGrantDataMap initialCharacterGroupGrants{get;set;}

    [ProtoMember(5, IsRequired=false)]
		public MasterCharacterGrowthTypeDataMap characterGrowthTypes{get;set;}

    [ProtoMember(6, IsRequired=false)]
		public MasterCharacterParamTypeDataMap characterParamTypes{get;set;}

    [ProtoMember(7, IsRequired=false)]
		public MasterCharacterDataMap characters{get;set;}

    [ProtoMember(8, IsRequired=false)]
		public MasterCharacterSkillDataMap characterSkills{get;set;}

    [ProtoMember(9, IsRequired=false)]
		public MasterCharacterLeaderSkillDataMap characterLeaderSkills{get;set;}

    [ProtoMember(10, IsRequired=false)]
		public MasterEnemyParamLevelTypeDataMap enemyParamLevelTypes{get;set;}

    [ProtoMember(11, IsRequired=false)]
		public MasterEnemyDataMap enemies{get;set;}
    
    [ProtoMember(12, IsRequired=false)]
		public MasterDungeonDataMap dungeons{get;set;}

    [ProtoMember(13, IsRequired=false)]
		public MasterShopStoneDataMap stones{get;set;}
    
    [ProtoMember(14, IsRequired=false)]
		public MasterGachaDataMap gachas{get;set;}
    
    [ProtoMember(15, IsRequired=false)]
		public MasterEnemySkillConditionDataMap enemySkillConditions{get;set;}
    
    [ProtoMember(16, IsRequired=false)]
		public MasterEnemySkillMetaDataMap enemySkillMetas{get;set;}
    
    [ProtoMember(17, IsRequired=false)]
		public MasterEnemySkillDataMap enemySkills{get;set;}
    
    [ProtoMember(19, IsRequired=false)]
		public MasterCharacterAbilityDataMap characterAbility{get;set;}

    [ProtoMember(20, IsRequired=false)]
		public MasterBalloonPlaceMap balloons{get;set;}

    /// <summary>
    /// Tag 32000 sits far above the table tags, so it cannot collide with them. Being a
    /// ProtoMember, it is serialized with the tables, so stored times survive a save and reload.
    /// </summary>
    [ProtoMember(32000, IsRequired=false)]
		public Dictionary<string, UInt32> updateTimes { get; set; }/** Added locally. Keys are "characters", "dungeons", etc.*/

		public string ToLogString(){
			return string.Format( "version={0}", version );
		}

		/// <summary>
		/// Returns 0 both when no dictionary exists yet and when the name was never set. A missing
		/// entry therefore reads as the oldest possible time.
		/// </summary>
		public UInt32 GetValueUpdateTime( string name ){
			if( updateTimes == null || !updateTimes.ContainsKey( name ) ){
				return 0;
			}
			return updateTimes[ name ];
		}

		/// <summary>
		/// Creates the dictionary on first use, so recording works even after decoding data that
		/// carried no updateTimes. Setting an existing name overwrites its time.
		/// </summary>
		public void SetValueUpdateTime( string name, UInt32 val ){
			if( updateTimes == null ){
				updateTimes = new Dictionary<string, UInt32>( 16 );
			}
			updateTimes[ name ] = val;
		}

		/// <summary>
		/// A stored time later than now returns UInt32.MaxValue instead of letting the unsigned
		/// subtraction wrap. Example: t=100 and now=160 give 60, while t=200 and now=160 give
		/// UInt32.MaxValue.
		/// </summary>
		public UInt32 GetSecondsSinceLastUpdate( string name, UInt32 now ){
			UInt32 t = GetValueUpdateTime( name );
			return t > now ? UInt32.MaxValue : now - t;
		}

		/// <summary>
		/// Uses a strict less-than. With secs=60, an age of 59 is current and 60 is stale. A future
		/// timestamp always counts as stale. A never-set name is current only while now itself is
		/// below secs.
		/// </summary>
		public bool IsValueUpToDate( string name, UInt32 secs, UInt32 now ){
			return GetSecondsSinceLastUpdate( name, now ) < secs;
		}

	}
}
