/*
 * Builds the battle state for a solo quest inside the participation record: empty battle
 * containers, a snapshot of the current party, and a trimmed MasterData that holds only the
 * entries this quest uses. InstantiateBattleState keeps a fixed order. CopyCharactersMaster reads
 * the party slots and deck set just before it, and InitializePartyParameter reads the party, deck
 * and master data built by every earlier step. Character entries come from the user's deck and the
 * optional helper; enemy entries come from the quest start response through the base class.
 */
using System;
using System.Collections.Generic;
using static SG2Instance;

namespace SG2
{
    public class UserCurrentQuestParticipationDataUtils : UserCurrentQuestParticipationDataUtilsBase
    {

        public UserCurrentQuestParticipationDataUtils( UserCurrentQuestParticipationData participation ) : base( participation )
        {
        }

        public void InstantiateBattleState()
        {
            UserCurrentQuestBattleStateData battleStateData = new UserCurrentQuestBattleStateData();
            // The battle state is attached before it is filled because the helper methods read it
            // back through _participation instead of taking it as an argument.
            _participation.playMode = QuestPlayMode.Solo;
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
            // An initial capacity of five covers four party slots plus the helper that
            // InitializePartyParameter may add.
            battleStateData.allyData = new List<UserQuestAllyData>( 5 );
            battleStateData.enemyData = new List<UserQuestEnemyData>( 5 );
            battleStateData.podData = new List<UserQuestPodData>( 5 );

            // Each map starts empty so the copy methods can fill it by indexer assignment with
            // just the entries this battle needs.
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

            UserPartyProxy party = new UserPartyProxy();
            battleStateData.partyIndex = party.CurrentPartyIndex;
            List<string> userCharacterIds = new List<string>( party.All.Count );
            // The outer loop adds the current party once for each party in Parties, so the list is
            // Parties.Count blocks of that same party. With four slots per party, the block at 4 *
            // partyIndex that CopyCharactersMaster reads is the current party. Example: three
            // parties and partyIndex 1 give twelve entries, and entries 4 to 7 are the ones read.
            for( int i = 0; i < party.Parties.Count; i++ )
                foreach( UserCharacterProxy character in party.Parties[ ( int )battleStateData.partyIndex ] )
                {
                    // Empty slots still add an empty string so positions stay aligned, and later
                    // readers skip empty entries.
                    string userCharacterId = string.Empty;
                    if( character != null )
                        userCharacterId = character.userCharacterId;
                    userCharacterIds.Add( userCharacterId );
                }
            battleStateData.party = new UserPartyData( userCharacterIds );
            // The battle deck starts empty; CopyCharactersMaster adds entries only for the active
            // party members.
            battleStateData.deck = new UserDeckData();

            // Characters are copied before enemies, so a boss grant character already present as
            // an ally is not copied again by CopyEnemiesMaster.
            CopyCharactersMaster();
            CopyEnemiesMaster();

            uint dungeonId = _participation.request.dungeonId;
            // Only the requested dungeon is copied. GetResourceIds later finds the dungeon and its
            // quest here and returns null if they are absent.
            battleStateData.masterData.dungeons[dungeonId] = Master.Data.dungeons[dungeonId];

            // Runs last because its proxy reads the battle party, the deck and the trimmed master
            // data filled above.
            InitializePartyParameter();
        }

        /// <summary>
        /// For each active party member and the helper leader, copies the character entry and its
        /// parameter type, growth type, skill and leader skill from the global master into the
        /// battle's master data.
        /// </summary>
        private void CopyCharactersMaster()
        {
            UserCurrentQuestBattleStateData battleStateData = _participation.battleStateData;
            MasterData masterData = Master.Data;
            MasterData stateMasterData = battleStateData.masterData;
            MasterCharacterDataMap characterDataMap = masterData.characters;
            UserPartyData party = battleStateData.party;
            UserDeckData deck = User.Data.deck;

            int allyCount = 0;
            // ヘルパーと自身のパーティーの4名
            int activePartyIndex = 4 * ( int )battleStateData.partyIndex;
            // Example: partyIndex 2 covers slots 8 to 11, with end exclusive.
            int end = activePartyIndex + 4;
            // 対象者の人数を取得する
            for( int i = activePartyIndex; i < end; i++ )
                if( !String.IsNullOrEmpty( party[i] ) )
                    allyCount++;
            if( _participation.helper != null )
                allyCount++;
            // 味方のデータ
            uint[] allyCharacterIds = new uint[allyCount];
            // k advances only for filled slots, so the last array slot stays free for the helper.
            // Example: three filled slots and a helper give an array of four, with party ids at 0
            // to 2 and the helper at 3.
            int j = activePartyIndex;
            int k = 0;

            for( ; j < end; j++ )
            {
                // 無い場合もある
                if( !String.IsNullOrEmpty( party[j] ) )
                {
                    // Battle deck entries are keyed by user character id, the same key the party
                    // slot holds.
                    battleStateData.deck[ party[ j ] ] = User.Data.deck[ party[ j ] ];
                    allyCharacterIds[ k++ ] = deck[ party[ j ] ].characterId;
                }
            }
            // ヘルパーのデータ
            if( _participation.helper != null )
                allyCharacterIds[allyCount - 1] = _participation.helper.leader.characterId;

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
                    // Stops at the first unknown character after logging, so allies after it get
                    // no master entries.
                    return;
                }
                characterData = characterDataMap[characterId];
                characterParamTypeId = characterData.characterParamTypeId;
                characterGrowthTypeId = characterData.characterGrowthTypeId;

                // Indexer assignment means a character that appears twice simply overwrites its
                // own entry.
                stateMasterData.characters[ characterId ] = characterData;
                stateMasterData.characterParamTypes[ characterParamTypeId ] = masterData.characterParamTypes[ characterParamTypeId ];
                stateMasterData.characterGrowthTypes[ characterGrowthTypeId ] = masterData.characterGrowthTypes[ characterGrowthTypeId ];
                stateMasterData.characterSkills[ characterData.characterSkillId ] = masterData.characterSkills[ characterData.characterSkillId ];
                // The skill entry is stored even when it is null; the warning only logs it.
                if( masterData.characterSkills[ characterData.characterSkillId ] == null )
                    Dbg.Warning( "CopyCharactersMaster characterSkill is null. characterId:" + characterId + " characterSkillId:" + characterData.characterSkillId );

                if( masterData.characterLeaderSkills != null )
                {
                    leaderSkill = masterData.characterLeaderSkills[ characterData.characterLeaderSkillId ];
                    if( leaderSkill != null )
                        stateMasterData.characterLeaderSkills[ characterData.characterLeaderSkillId ] = leaderSkill;
                }

                // Assigns the whole ability table rather than a per-character entry, so repeating
                // it for each ally sets the same value.
                if( masterData.characterAbility != null )
                    stateMasterData.characterAbility = masterData.characterAbility;

            }
        }

        private void InitializePartyParameter()
        {
            UserCurrentQuestBattleStateData battleStateData = _participation.battleStateData;
            // The proxy is built over the battle's own party, deck and trimmed master data, not
            // the global user data.
            UserPartyProxy party = new UserPartyProxy( battleStateData.party, battleStateData.deck, battleStateData.partyIndex, battleStateData.masterData );
            IList<UserCharacterProxy> characters = party.CurrentParty;
            if( _participation.helper != null )
            {
                UserCharacterProxy character = new UserCharacterProxy( _participation.helper.leader, battleStateData.masterData );
                characters.Add( character );
            }

            // battleStateData.allyDataを初期化
            for( int i = 0; i < characters.Count; i++ )
            {
                UserCharacterProxy character = characters[ i ];
                // Empty slots get no ally record, so allyData holds one record per filled slot
                // plus the helper.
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
