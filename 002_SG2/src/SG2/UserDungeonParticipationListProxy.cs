/*
 * Builds, for one dungeon type, the list of dungeons the user can enter now. Each entry holds the
 * quests unlocked so far and a New, Tried or Cleared state taken from the user's quest
 * participation records. The constructor reads master and user data from SG2Instance and runs the
 * build once, and the properties only read the stored result. Dungeons and quests are ordered by
 * their number fields. A shrinking set of records that have not yet been counted decides when the
 * list stops, and for type 0 the build also decides whether the tutorial counts as cleared.
 */
using System;
using System.Collections.Generic;

namespace SG2
{
	public class UserDungeonParticipationListProxy
	{
		public enum ClearState
		{
			New = 0,
			Tried,
			Cleared,
		}

		public class QuestParticipation
		{
			public uint				questId;
			public ClearState		clearState;
			public bool				canParticipate;
		}
		
		/// <summary>
		/// questParticipations holds only the unlocked quests in number order, and clearState sums
		/// them up.
		/// </summary>
		public class DungeonParticipation
		{
			public MasterDungeonProxy				proxy;
			public IList<QuestParticipation>		questParticipations;
			public ClearState						clearState;
		}
		
		/// <summary>
		/// Only set when _type is 0; for any other type it stays false.
		/// </summary>
		protected bool									_isTutorialCleared;
		protected uint									_type;
		protected IMasterDungeonDataMap					_dungeons;
		protected UserQuestParticipationDataMap			_participations;
		/// <summary>
		/// Stays null when master dungeon data was missing at construction, and Participations then
		/// returns null.
		/// </summary>
		protected List<DungeonParticipation>			_dungeonParticipations;
		
		/// <summary>
		/// tutorialCheckOnly lets the build stop as soon as the tutorial is found cleared, so the
		/// list can be cut short. A missing record map is replaced by an empty one so every quest
		/// reads as New.
		/// </summary>
		public UserDungeonParticipationListProxy( uint type, bool tutorialCheckOnly = false )
		{
			_type = type;
			if( SG2Instance.Master.Data != null )
			{
				_dungeons = SG2Instance.Master.Data.dungeons;
			}
			if( SG2Instance.User.Data != null )
			{
				_participations = SG2Instance.User.Data.questParticipations;
			}
			
			if( _dungeons != null )
			{
				if( _participations == null )
				{
					_participations = new UserQuestParticipationDataMap();
				}
				
				BuildDungeonParticipationList( tutorialCheckOnly );
			}
		}
		
		public bool IsTutorialCleared
		{
			get { return _isTutorialCleared; }
		}
		
		/// <summary>
		/// Counts Cleared entries only in the first listed dungeon, and only among its unlocked
		/// quests.
		/// </summary>
		public int TutorialQuestClearCount
		{
			get
			{
				if( _dungeonParticipations == null || 0 >= _dungeonParticipations.Count)
				{
					return 0;
				}
				
				int clearCount = 0;
				var questParticipations = _dungeonParticipations[0].questParticipations;
				foreach( var participation in questParticipations )
				{
					if( participation.clearState == ClearState.Cleared )
					{
						clearCount++;
					}
				}
				
				return clearCount;
			}
		}
		
		public IList<DungeonParticipation> Participations
		{
			get { return _dungeonParticipations; }
		}
		
		/// <summary>
		/// Appends an entry for each dungeon, in number order, that is active, has quests and
		/// admits the user's rank. Each listed quest is removed from remaining, which lets the loop
		/// stop at the user's frontier.
		/// </summary>
		protected void BuildDungeonParticipationList( bool tutorialCheckOnly )  // クエストスケジュールを作る
		{
			List<uint>								sortedDungeons;
			Dictionary<uint,UserQuestParticipationData>	remaining;
			MasterDungeonProxy						currentDungeon;
			ClearState								currentState;
			DungeonParticipation					dungeon;
			IList<QuestParticipation>				quests;
			
			sortedDungeons = GetSortedDungeons( _dungeons, _type );
			remaining = BuildRemainingQuestParticipationList( _participations, _dungeons, _type, sortedDungeons );
			_dungeonParticipations = new List<DungeonParticipation>(8);
			// The judge time is a static field, so every MasterDungeonProxy shares it, and it is
			// set here before any proxy in the loop is made.
			MasterDungeonProxy.DungeonJudgeDate = new JstDateTime( TimeUtils.FromUnixTime( SG2Instance.Client.CurrentRemoteTime ) );
			
			UserProxy	user = new UserProxy();
			
			foreach( var id in sortedDungeons )
			{
				currentDungeon			= new MasterDungeonProxy( id );
				currentDungeon.ValidEventId	= uint.MaxValue;
				if( !IsDungeonActive(currentDungeon) )
				{
					continue;
				}
				if( null == currentDungeon.quests || 0 >= currentDungeon.quests.Count )
				{
					continue;
				}
				
				if( !IsDungeonParticipationAllowed(currentDungeon,user.rank) )
				{
					continue;// そのダンジョンには挑戦できない
				}
				
				// このダンジョンのクリア状態を判定
				int		newQuestCount = 0;
				int		clearedQuestCount = 0;
				int		triedQuestCount = 0;
				int		participationQuestCount = 0;
				
				quests = BuildQuestParticipationList( _participations, currentDungeon );
				if( quests != null )
				{
					participationQuestCount = quests.Count;
					foreach( var quest in quests )
					{
						if( quest.clearState == ClearState.New )
						{
							newQuestCount++;
						}
						else if( quest.clearState == ClearState.Cleared )
						{
							clearedQuestCount++;
						}
						else
						{
							triedQuestCount++;
						}
						
						// Once no records remain, the dungeons that follow could only hold New
						// quests.
						remaining.Remove( quest.questId ); // このクエスト -> このダンジョンの挑戦回数計算に参加済み
					}
				}
				
				// Example: quest states Cleared, Cleared, New give New; Cleared, Tried give Tried;
				// only all-Cleared gives Cleared.
				if( 0 < newQuestCount )
				{
					currentState = ClearState.New;
				}
				else if( clearedQuestCount == participationQuestCount )
				{
					currentState = ClearState.Cleared;
				}
				else
				{
					currentState = ClearState.Tried;
				}
				
				dungeon = new DungeonParticipation();
				dungeon.proxy = currentDungeon;
				dungeon.clearState = currentState;
				dungeon.questParticipations = quests;
				_dungeonParticipations.Add(dungeon);
				
				// The first listed dungeon counts as the tutorial only if all its listed quests
				// are Cleared. Until that holds, each later dungeon is checked again, and any
				// Cleared or Tried quest there counts as passing it.
				if( _type == 0 ) // バトルの場合は、チュートリアルかどうか
				{
					if( !_isTutorialCleared ) // 未チェックならチュートリアルクリア済みかどうか判定しておく
					{
						if( 1 == _dungeonParticipations.Count ) // 1個目ならクリア必須
						{
							_isTutorialCleared = ( clearedQuestCount >= participationQuestCount ); // クリア済み数が挑戦可能数と同じだったらクリア済み
						}
						else
						{
							_isTutorialCleared = (0 < clearedQuestCount) || (0 < triedQuestCount); // 1つでもクリア済み or 挑戦済みならクリア済み
						}
						
						if( tutorialCheckOnly && _isTutorialCleared )
						{
							break;
						}
					}
					
					// With every record counted, the list ends at the first dungeon that is not
					// cleared, so a fully cleared dungeon lets exactly one fresh dungeon follow.
					if( 0 >= remaining.Count && currentState != ClearState.Cleared )
					{
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// List.Sort is not stable, so dungeons that share a number can come in any order.
		/// </summary>
		protected static List<uint> GetSortedDungeons( IMasterDungeonDataMap dungeons, uint type )
		{
			var dungeonIds = new List<uint>( dungeons.Count );
			MasterDungeonData dungeon;
			
			foreach( var pair in dungeons )
			{
				dungeon = pair.Value;
				
				if( dungeon.type == type && null != dungeon.quests && 0 < dungeon.quests.Count ) // 空クエストのとこは除去
				{
					dungeonIds.Add( pair.Key );
				}
			}
			
			dungeonIds.Sort( (uint id1,uint id2) =>
			{
				if( id1 == id2 )
				{
					return 0;
				}
				
				var data1 = dungeons[id1];
				var data2 = dungeons[id2];
				
				if( data1.number > data2.number )
				{
					return 1;
					
				}
				else if( data1.number < data2.number )
				{
					return -1;
				}
				return 0;
			});
		
			return dungeonIds;
		}
		
		/// <summary>
		/// Each record is matched to the first listed dungeon that contains its quest; records
		/// whose quest is in no listed dungeon are dropped.
		/// </summary>
		protected static Dictionary<uint,UserQuestParticipationData> BuildRemainingQuestParticipationList( UserQuestParticipationDataMap participations, IMasterDungeonDataMap dungeons, uint type, List<uint> dungeonIds )
		{
			var remaining = new Dictionary<uint,UserQuestParticipationData>( participations.Count );
			uint	questId;
			
			foreach( var pair in participations )
			{
				questId = pair.Key;
				
				foreach( var dungeonId in dungeonIds )
				{
					if( dungeons[dungeonId].quests.ContainsKey( questId ) )
					{
						if( dungeons[dungeonId].type == type )
						{
							remaining[questId] = pair.Value;
						}
						break;
					}
				}
				
			}
			
			return remaining;
		}

		/// <summary>
		/// Without ignoreClearOrder, only the prefix of quests up to the user's progress is
		/// returned. Each quest is marked from its record, or New when there is none.
		/// </summary>
		protected static IList<QuestParticipation> BuildQuestParticipationList(  UserQuestParticipationDataMap participations, MasterDungeonProxy dungeon )
		{
			var	quests = dungeon.quests;
			List<uint>	sortedQuests = GetSortedQuests( quests );
			
			UserQuestParticipationData	participation;
			int questCount = sortedQuests.Count;
			int participationQuestCount = 1; // 少なくても1はある
			if( dungeon.ignoreClearOrder ) // クリアオーダー無視のダンジョンならクエスト全部出す
			{
				participationQuestCount = questCount;
				
			}
			else // そうでないならクリア状況見てクエストの検査範囲を絞る
			{
				// 後ろからクエストのクリア状態を見ていく
				uint lastCheckId;
				// Example with five quests, records on the first two, the second Tried: the scan
				// stops at i=1 and the count is 2. If the second were Cleared, i becomes 2 and the
				// count 3. With no records the count stays 1.
				for( int i=questCount-1; i>=0; i-- )
				{
					lastCheckId = sortedQuests[i];
					if( participations.TryGetValue( lastCheckId, out participation ) && null != participation )
					{
						if( participation.isCleared ) // クリアしていたらひとつ先に進んどく
						{
							i++;
						}
						participationQuestCount = i + 1;
						break;
					}
				}
				// A cleared last quest would give questCount + 1, for example 6 for five quests.
				if( questCount < participationQuestCount )
				{
					participationQuestCount = questCount;
				}
			}
			if( 0 >= participationQuestCount )
			{
				return null;
			}

			QuestParticipation			quest;
			var participationQuests = new List<QuestParticipation>(participationQuestCount);
			UserProxy user = new UserProxy();
			bool	canParticipate;
			
			for( int i=0; i<participationQuestCount; i++ )
			{
				quest = new QuestParticipation();
				quest.questId = sortedQuests[i];

				if( participations.TryGetValue( quest.questId, out participation) && null != participation )
				{
					if( participation.isCleared )
					{
						quest.clearState = ClearState.Cleared;
					}
					else
					{
						quest.clearState = ClearState.Tried;
					}
				}
				else
				{
					quest.clearState = ClearState.New;
				}
				
				// Quests without a restriction stay open; otherwise RestrictByUserRank decides for
				// the current rank.
				canParticipate = true; // デフォルトオッケー
				
				if( quests[sortedQuests[i]].restriction != null ) // 制限情報が有ったら
				{
					canParticipate = quests[sortedQuests[i]].restriction.RestrictByUserRank( user.rank );
				}
				
				quest.canParticipate = canParticipate;
				
				participationQuests.Add( quest );
			}
			return participationQuests;
		}
		
		protected static List<uint> GetSortedQuests( IMasterQuestDataMap quests )
		{
			var questIds = new List<uint>(quests.Count);
			foreach( var id in quests.Keys )
			{
				questIds.Add(id);
			}

			questIds.Sort( (uint s1,uint s2) => 
			{
				if( quests[s1].number > quests[s2].number )
				{
					return 1;
				}
				else if( quests[s1].number < quests[s2].number )
				{
					return -1;
				}
				return 0;
			});
		
			return questIds;
		}
		
		/// <summary>
		/// Example: caps 20 and 0 with rank 25 give true through the uncapped quest, while caps 20
		/// and 22 give false.
		/// </summary>
		protected static bool IsDungeonParticipationAllowed( MasterDungeonProxy dungeon, uint userRank )
		{
			bool allowed = false;
			if( dungeon != null && null != dungeon.quests )
			{
				IMasterQuestDataMap quests = dungeon.quests;
				IMasterQuestData quest = null;
				foreach( var pair in quests )
				{
					quest = pair.Value;
					if( null == quest )
					{
						continue;
					}
					if( quest.restriction != null && quest.restriction.maxUserRank != 0 && quest.restriction.maxUserRank < userRank ) // ランク上限を超えている
					{
						continue;
					}
					allowed = true;
					break;
				}
			}
			return allowed;
		}
		
		/// <summary>
		/// Both window ends are inclusive after conversion to uint. The first match in dungeon
		/// number order wins.
		/// </summary>
		public DungeonParticipation GetCurrentPublishHuntEvent()
		{
			if( _type != 3 
				|| 0 >= Participations.Count )
			{
				return null;
			}
			
			uint currentTime = TimeUtils.LongToUint( SG2Instance.Client.CurrentRemoteTime );
			
			uint publishStart = 0;
			uint publishEnd = 0;
			MasterDungeonProxy dungeonProxy = null;
			
			foreach( var dungeonParticipation in Participations )
			{
				dungeonProxy = dungeonParticipation.proxy;
				
				publishStart = TimeUtils.LongToUint( dungeonProxy.publishStart );
				publishEnd = TimeUtils.LongToUint( dungeonProxy.publishEnd );

				if( currentTime >= publishStart &&
				    currentTime <= publishEnd )
				{
					return dungeonParticipation;	
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Type 3 dungeons also count when GetPublishStatus returns anything but 0.
		/// </summary>
		protected bool IsDungeonActive( MasterDungeonProxy proxy )
		{
			if( proxy.type != 3 )
			{
				return proxy.IsActive;
			}
			else
			{	
				return proxy.IsActive || proxy.GetPublishStatus() != 0;
			}
		}
	}
}
