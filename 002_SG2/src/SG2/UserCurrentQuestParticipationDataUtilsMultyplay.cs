/*
 * Builds the battle state for a multiplayer quest. The containers match the solo builder, but the
 * party comes from the room's "partyInfo" custom property. Its deck entries are made from those
 * room entries instead of being read from the user's deck, and no helper is added.
 * InstantiateBattleState keeps the same order: party and deck, character master copy, enemy master
 * copy from the quest start response, the requested dungeon, then one ally record per party
 * member.
 */
using System.Collections.Generic;
using static SG2Instance;

namespace SG2
{
    public class UserCurrentQuestParticipationDataUtilsMultyplay : UserCurrentQuestParticipationDataUtilsBase
    {

        public UserCurrentQuestParticipationDataUtilsMultyplay( UserCurrentQuestParticipationData participation ) : base( participation )
        {
        }

        public void InstantiateBattleState( MatchingManager matchingManager )
        {
            UserCurrentQuestBattleStateData battleStateData = new UserCurrentQuestBattleStateData();
            // Marked as multiplay and attached before filling, because the helper methods read the
            // battle state through _participation.
            _participation.playMode = QuestPlayMode.Multiplay;
            _participation.battleStateData = battleStateData;
            battleStateData.version = UserCurrentQuestBattleStateData.VERSION;
            battleStateData.tutorialData = CreateTutorialData();
            battleStateData.puzzleData = new UserQuestPuzzleData();
            battleStateData.progressData = new UserQuestProgressData();
            battleStateData.alliesData = new UserQuestAlliesData();
            battleStateData.alliesData.alliesBuff = new List<UserQuestBuffState>();
            battleStateData.alliesData.alliesStateData = new UserQuestAlliesStateData();
            battleStateData.enemiesData = new UserQuestEnemiesData();
            battleStateData.enemiesData.enemiesBuff = new List<UserQuestBuffState>();
            battleStateData.allyData = new List<UserQuestAllyData>( 5 );
            battleStateData.enemyData = new List<UserQuestEnemyData>( 5 );
            battleStateData.podData = new List<UserQuestPodData>( 5 );

            MasterData masterData = new MasterData();
            battleStateData.masterData = masterData;
            masterData.enemies = new MasterEnemyDataMap();
            masterData.enemyParamLevelTypes = new MasterEnemyParamLevelTypeDataMap();
            masterData.characters = new MasterCharacterDataMap();
            masterData.characterParamTypes = new MasterCharacterParamTypeDataMap();
            masterData.characterGrowthTypes = new MasterCharacterGrowthTypeDataMap();
            masterData.characterSkills = new MasterCharacterSkillDataMap();
            masterData.characterLeaderSkills = new MasterCharacterLeaderSkillDataMap();
            masterData.dungeons = new MasterDungeonDataMap();
            // マスターに載っているものをそのままつかう
            masterData.commonDefinitions = Master.Data.commonDefinitions;
            // The room property is cast to string, so a non-string value throws
            // InvalidCastException.
            string srcData = ( string )matchingManager.GetRoomCustomProperty( "partyInfo" );
            RoomParty[] roomParties = matchingManager.DeserializeRoomParty( srcData );
            int partyNum = roomParties.Length;
            UserPartyProxy party = new UserPartyProxy( 5 );
            // The whole room forms one party, so the party index is always zero.
            battleStateData.partyIndex = 0;
            List<string> userCharacterIds = new List<string>( partyNum );
            // Entries are added in room order, including ones without a uid, so party positions
            // follow the room list.
            foreach( RoomParty roomParty in roomParties )
                userCharacterIds.Add( roomParty.ucid );
            battleStateData.party = new UserPartyData( userCharacterIds );
            // Starts empty; CopyCharactersMaster adds one entry for each room member with a uid.
            battleStateData.deck = new UserDeckData();

            CopyCharactersMaster( roomParties );
            CopyEnemiesMaster();

            uint dungeonId = _participation.request.dungeonId;
            battleStateData.masterData.dungeons[dungeonId] = Master.Data.dungeons[dungeonId];

            InitializePartyParameter();
        }


        /// <summary>
        /// Creates a battle deck entry for each room member from the room's character id and
        /// levels, then copies each member's master entries the same way the solo builder does.
        /// </summary>
        private void CopyCharactersMaster( RoomParty[] roomParties )
        {
            UserCurrentQuestBattleStateData battleStateData = _participation.battleStateData;
            MasterData masterData = Master.Data;
            MasterData stateMasterData = battleStateData.masterData;
            MasterCharacterDataMap characterDataMap = masterData.characters;
            UserPartyData party = battleStateData.party;
            UserDeckData deck = User.Data.deck;

            int allyCount = 0;
            // 対象者の人数を取得する
            foreach( RoomParty roomParty in roomParties )
            {
                // Members without a uid are skipped by the same test in both passes, so k never
                // goes past allyCount.
                if( string.IsNullOrEmpty( roomParty.uid ) )
                    continue;

                allyCount++;
            }

            // 味方のデータ
            uint[] allyCharacterIds = new uint[allyCount];
            int k = 0;

            foreach( RoomParty roomParty in roomParties )
            {
                if( string.IsNullOrEmpty( roomParty.uid ) )
                    continue;

                // Only character id, level and skill level come from the room; luck is fixed at 1
                // and favorite is cleared.
                UserCharacterData userCharacterData = new UserCharacterData();
                userCharacterData.characterId = (uint)roomParty.cid;
                userCharacterData.level = (uint)roomParty.plv;
                userCharacterData.skillLevel = (uint)roomParty.slv;
                userCharacterData.extendedParameter = new UserCharacterDataExtendedParameter();
                userCharacterData.extendedParameter.luck = 1;
                userCharacterData.isFavorite = false;
                // Keyed by ucid, the same value placed in the party list, so each party slot finds
                // its deck entry.
                battleStateData.deck.Add( roomParty.ucid, userCharacterData );
                allyCharacterIds[ k++ ] = (uint)roomParty.cid;
            }

            MasterCharacterData characterData;
            uint characterParamTypeId, characterGrowthTypeId;
            MasterCharacterLeaderSkillData leaderSkill;

            for( int l = 0; l < allyCharacterIds.Length; l++ )
            {
                uint characterId = allyCharacterIds[ l ];

                // ここに乗っていれば、シーン跨ぎがない限り、MasterCharacterDataにもMasterCharacterSkillDataにも乗っている
                if( !characterDataMap.ContainsKey( characterId ) )
                {
                    Dbg.Error( "MasterCharacterDataMap missing:" + characterId );
                    // Stops at the first unknown character after logging, leaving later members
                    // without master entries.
                    return;
                }
                characterData = characterDataMap[characterId];
                characterParamTypeId = characterData.characterParamTypeId;
                characterGrowthTypeId = characterData.characterGrowthTypeId;

                // Entries are written by indexer, so two members with the same character share one
                // entry.
                stateMasterData.characters[ characterId ] = characterData;
                stateMasterData.characterParamTypes[ characterParamTypeId ] = masterData.characterParamTypes[ characterParamTypeId ];
                stateMasterData.characterGrowthTypes[ characterGrowthTypeId ] = masterData.characterGrowthTypes[ characterGrowthTypeId ];
                stateMasterData.characterSkills[ characterData.characterSkillId ] = masterData.characterSkills[ characterData.characterSkillId ];
                // A null skill is still stored; the warning only logs it.
                if( masterData.characterSkills[ characterData.characterSkillId ] == null ) { Dbg.Warning( "CopyCharactersMaster characterSkill is null. characterId:" + characterId + " characterSkillId:" + characterData.characterSkillId ); }

                if( masterData.characterLeaderSkills != null )
                {
                    leaderSkill = masterData.characterLeaderSkills[ characterData.characterLeaderSkillId ];
                    if( leaderSkill != null )
                        stateMasterData.characterLeaderSkills[ characterData.characterLeaderSkillId ] = leaderSkill;
                }

                // Assigns the whole ability table, the same value for every member.
                if( masterData.characterAbility != null )
                    stateMasterData.characterAbility = masterData.characterAbility;

            } // END for( allyCharacterIds )
        }

        /// <summary>
        /// Makes one ally record per filled party slot; unlike the solo builder, no helper is
        /// added.
        /// </summary>
        private void InitializePartyParameter()
        {
            UserCurrentQuestBattleStateData battleStateData = _participation.battleStateData;
            // The proxy reads the battle's own party, deck and trimmed master data at party index
            // zero.
            UserPartyProxy party = new UserPartyProxy( battleStateData.party, battleStateData.deck, battleStateData.partyIndex, 5, battleStateData.masterData );
            IList<UserCharacterProxy> characters = party.CurrentParty;

            // battleStateData.allyDataを初期化
            for( int i = 0; i < characters.Count; i++ )
            {
                UserCharacterProxy character = characters[ i ];
                // Null slots get no ally record, so allyData may be shorter than the party.
                if( character == null )
                    continue;

                UserQuestAllyData data = new UserQuestAllyData();
                data.allyBuff = new List<UserQuestBuffState>();
                data.allyStateData = new UserQuestAllyStateData();
                data.position = new SerializedVector2( 1000f, 0f );
                battleStateData.allyData.Add( data );
            }
        }
    }
}
