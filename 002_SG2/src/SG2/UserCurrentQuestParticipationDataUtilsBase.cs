/*
 * Serves as the shared base for the solo and multiplay battle state builders. It keeps the
 * participation record that subclasses fill, supplies the tutorial snapshot and the enemy master
 * copy that both builders call, and lists the asset resource ids to load for the quest.
 * GetResourceIds reads only the battle state's trimmed master data, so it returns null until a
 * battle state has been built.
 */
using System;
using System.Collections.Generic;
using static SG2Instance;

namespace SG2
{
    public class UserCurrentQuestParticipationDataUtilsBase
    {
        /// <summary>
        /// Shared with subclasses, which attach the battle state here; every method reads from it.
        /// </summary>
        protected UserCurrentQuestParticipationData _participation;

        public UserCurrentQuestParticipationDataUtilsBase( UserCurrentQuestParticipationData participation )
        {
            _participation = participation;
        }

        /// <summary>
        /// Returns null if the participation, request, battle state, master data, dungeons,
        /// characters or enemies are missing, or if the requested dungeon or quest yields null.
        /// Otherwise it returns the scenario, BGM, character, cut-in, enemy and effect resource
        /// ids, in that order.
        /// </summary>
        public List<string> GetResourceIds()
        {
            // ロード対象のresouseId一覧
            UserCurrentQuestBattleStateData _battleStateData = null;

            MasterCharacterDataMap characterDataMap = null;     // 味方キャラクター辞書
            MasterEnemyDataMap enemyDataMap = null; // 敵辞書

            if( _participation != null && _participation.request != null )
            {
                UserCurrentQuestBattleStateData battleStateData = _participation.battleStateData;
                _battleStateData = battleStateData;
                // The assignments inside the condition capture the character and enemy maps used
                // later; the empty branch only lets execution continue.
                if( battleStateData != null && _battleStateData.masterData != null
                    && _battleStateData.masterData.dungeons != null
                    && ( characterDataMap = _battleStateData.masterData.characters ) != null
                    && ( enemyDataMap = _battleStateData.masterData.enemies ) != null )
                {
                    // null以外の場合以下の処理をする
                }
                else
                    return null;
            }
            else
                return null;


            uint dungeonId = _participation.request.dungeonId;
            uint questId = _participation.request.questId;

            MasterDungeonData dungeonData = null;
            MasterQuestData questData = null;

            if( ( dungeonData = _battleStateData.masterData.dungeons[dungeonId] ) == null || ( questData = dungeonData.quests[questId] ) == null )
                return null;

            List<string> resourceIds = new List<string>( 32 );
            List<BundledAudioSound.BGMInfo> bgmList = new List<BundledAudioSound.BGMInfo>();

            // ロード対象のresouseIdを作る

            resourceIds.Add( ScenarioController.GetResourceId( questData.scenarioId ) );       // シナリオ
            BundledAudioSound.AddBGMClip( bgmList, questData.mainBgmId, true );

            // The boss BGM is added only for boss quests whose boss track differs from the main
            // one, so the same track is not listed twice.
            if( questData.isBoss && questData.mainBgmId != questData.bossBgmId )
                BundledAudioSound.AddBGMClip( bgmList, questData.bossBgmId, false );

            foreach( var bgmInfo in bgmList )
                if( bgmInfo != null )
                    resourceIds.Add( bgmInfo.resourceId );

            // クエスト内で使われる味方キャラ
            foreach( uint characterId in characterDataMap.Keys )
            {
                resourceIds.Add( AllyController.GetResourceId( characterId ) );
                resourceIds.Add( CharacterCutinTexture.GetResourceId( characterId ) );
                string[] effects = characterDataMap[characterId].effects;
                if( effects != null && effects.Length > 0 )
                {
                    foreach( string effect in effects )
                        resourceIds.Add( AllyController.GetEffectResourceId( effect ) );
                }
            }

            // クエスト内で使われる敵
            foreach( uint enemyId in enemyDataMap.Keys )
            {
                resourceIds.Add( EnemyController.GetResourceId( enemyId ) );
                string[] effects = enemyDataMap[enemyId].effects;
                if( effects != null && effects.Length > 0 )
                {
                    foreach( string effect in effects )
                    {
                        // Unlike ally effects, enemy effects are skipped when null or blank and
                        // are trimmed before use.
                        if( effect == null )
                            continue;

                        string trimmedEffect = effect.Trim();
                        if( string.IsNullOrEmpty( trimmedEffect ) )
                            continue;

                        resourceIds.Add( EnemiesController.GetEffectResourceId( trimmedEffect ) );
                    }
                }
            }

            return resourceIds;
        }

        /// <summary>
        /// 一度でもリトライシーンに行く時は、FailedSafeな靴様に常駐リソースをあらかじめロードしないといけない
        /// </summary>
        public List<string> GetFailedSafeResourceIds()
        {
            // The list holds just the gimmick container's id.
            List<string> failedSafeResourceIds = new List<string>( 32 );
            failedSafeResourceIds.Add( GimmickAssetContainer.GetResourceId() );
            return failedSafeResourceIds;
        }

        /// <summary>
        /// Captures the menu tutorial's current index and step, and starts the battle at sub-step
        /// zero, not complete.
        /// </summary>
        protected UserQuestTutorialData CreateTutorialData()
        {
            UserQuestTutorialData data = new UserQuestTutorialData();
            MenuTutorialController tutorial = MenuController.Instance.tutorial;
            data.index = tutorial.Index;
            data.stepIndex = tutorial.StepIndex;
            data.subStepIndex = 0;
            data.isComplete = false;
            data.goToNextBattle = false;

            return data;
        }

        /// <summary>
        /// For each enemy of each battle in the quest start response, copies the enemy entry and
        /// its parameter level type into the battle's master data. The response and the battle's
        /// master maps must already exist.
        /// </summary>
        protected void CopyEnemiesMaster()
        {
            UserCurrentQuestBattleStateData battleStateData = _participation.battleStateData;
            UserQuestStartResponse response = _participation.response;
            MasterData masterData = Master.Data;
            MasterData stateMasterData = battleStateData.masterData;
            MasterCharacterDataMap characterDataMap = masterData.characters;
            for( int i = 0; i < response.battles.Length; i++ )
            {
                UserBattleEnemyData[] enemyDatas = response.battles[i].enemies;
                for( int j = 0; j < enemyDatas.Length; j++ )
                {
                    MasterEnemyData enemyData = masterData.enemies[ enemyDatas[ j ].enemyId ];
                    // A repeated enemy id just overwrites the same entry.
                    stateMasterData.enemies[ enemyDatas[ j ].enemyId ] = enemyData;

                    uint enemyParamTypeId = enemyData.enemyParamTypeId;
                    stateMasterData.enemyParamLevelTypes[ enemyParamTypeId ] = masterData.enemyParamLevelTypes[ enemyParamTypeId ];

                    // boss限定
                    // nullの可能性もある
                    UserBattleCharacterGrantData characterData = enemyDatas[ j ].characterGrant;
                    // Grant characters already copied as allies are kept. Only the character entry
                    // itself is copied, not its parameter, growth or skill entries.
                    if( characterData != null && !stateMasterData.characters.ContainsKey( characterData.characterId ) )
                        stateMasterData.characters[ characterData.characterId ] = characterDataMap[ characterData.characterId ];
                }
            }
        }

        /// <summary>
        /// 武器を3つ装備した場合に、どの武器も8倍になるのを防ぐため
        /// </summary>
        private bool EffectValueIncludesWeaponNumber( UserCharacterProxy ally, int data )
        {
            // Scans the decimal digits of data from the lowest one. Example: weapon type 3 and
            // data 132 check 2, then 3, and return true; data of 0 or below returns false at once.
            int weaponTypeNumber = ally.WeaponTypeNumber;
            for( ; data > 0; data /= 10 )
            {
                if( weaponTypeNumber == data % 10 ) return true;
            }
            return false;
        }
    }
}
