/*
 * Assembles the helpers offered for a battle: NPC helpers first, then friends and other players
 * drawn from the user's helper and friend maps. GetSourceData merges and filters those maps, and
 * BuildProxies puts NPC proxies in front and drops player helpers while the tutorial runs.
 * BuildRandomized draws up to maxBattleFriends friends and a computed number of non-friends, then
 * orders them by last access. A friend is eligible only while not timed out and while the help
 * count in SG2Instance.UserHelperHistory stays below maxHelpCount.
 */
using System;
using System.Collections.Generic;

namespace SG2
{
	public class UserHelperListProxy:UserPublicProfileListProxy
	{
		/// <summary>
		/// When left null, no NPC helpers are put in front.
		/// </summary>
		public UserNpcHelperListProxy NpcHelpers{ get => npcHelpers; set => npcHelpers=value; }
		public delegate bool OnWillRestrictionHandler( UserPublicProfileProxy helper );
		/// <summary>
		/// Called for each helper and friend entry before it enters the source data; returning
		/// false leaves it out.
		/// </summary>
		public OnWillRestrictionHandler OnWillRestriction;
		protected UserNpcHelperListProxy npcHelpers;
		
		protected enum RankRange {High, Middle, Low}
		
		/// <summary>
		/// The priority fields are overwritten on every selection round. The same instances are
		/// shared by the source, candidate and priority lists.
		/// </summary>
		protected class CategorizedItem
		{
			public bool			isFriend;
			public RankRange	rankRange;
			public int			remainingTime;
			public bool			isTimeout;
			public string		userId;
			public uint			rank;
			public uint			characterId;
			public uint			selectedPriority;
			public uint			helpCountPriority;
			public uint			rankRangePriority;
			public uint			characterPriority;
			public uint			lastAccessAt;
		}
		
		/// <summary>
		/// Offsets from the user's rank: 10 or more above is High, 5 or more below is Low.
		/// </summary>
		protected int rankRangeBorderHigh = 10;
		protected int rankRangeBorderLow = -5;
		
		
		/// <summary>
		/// History is refreshed first so the help counts used by SelectFriends are up to date.
		/// </summary>
		public UserHelperListProxy (  )
		{
			if (SG2Instance.UserHelperHistory.IsNeedRefresh ()) {
				SG2Instance.UserHelperHistory.RefreshData ();
			}
			
			_max = (int) (SG2Instance.Master.Data.commonDefinitions.maxBattleFriends + SG2Instance.Master.Data.commonDefinitions.maxBattleNotFriends);
			_randomize = true;
		}
		
		protected override void BuildProxies ()
		{
			// A null source becomes an empty map, since BuildRandomized later looks entries up in
			// _data by userId.
			_data = GetSourceData ();
			if (_data == null) {
				_data = new UserPublicProfileDataMap ();
			}
			base.BuildProxies ();
			
			List<UserPublicProfileProxy> npcHelpersProfile = new List<UserPublicProfileProxy>();
			
			if (NpcHelpers != null) {
				//npcヘルパーを先頭に追加する処理
				//NpcHelperに対応したProfileProxyに変換する
				npcHelpersProfile = NpcHelpers.GetNpcHelpersProfileListProxy();
			}
			
			List<UserPublicProfileProxy> newProfilesList = new List<UserPublicProfileProxy>();
			
			foreach (var npcHelper in npcHelpersProfile) {
				newProfilesList.Add(npcHelper);
			}

			// While the tutorial is enabled, only NPC helpers remain.
			if(! MenuController.IsTutorialEnabled)
			{
				foreach (var friendHelperOrNormalHelper in _proxies) {
					newProfilesList.Add(friendHelperOrNormalHelper);
				}
			}
			this._proxies = newProfilesList;
			
			
							
		}

		/// <summary>
		/// Helpers go in before friends, so an id found in both keeps its helper entry. An id that
		/// OnWillRestriction rejects as a helper is tested again from the friends map.
		/// </summary>
		protected UserPublicProfileDataMap GetSourceData ()
		{
			var dataMap = new UserPublicProfileDataMap ();
			UserPublicProfileDataMap helpers = SG2Instance.User.Data.helpers;
			UserPublicProfileDataMap friends = SG2Instance.User.Data.friends;
			
			if (helpers != null) {
				foreach (var pair  in helpers) {
					if (pair.Value == null || !pair.Value.IsValid) {
						continue;
					}
					if (!dataMap.ContainsKey (pair.Key)) {
						if (OnWillRestriction != null) {
							//リストの除外処理を受けとるメソッド
							var proxy = new UserPublicProfileProxy (pair.Key, pair.Value);
							if (!OnWillRestriction (proxy)) {
								continue;
							}
						}
						dataMap.Add (pair.Key, pair.Value);
					}
				}
			}
			
			if (friends != null) {
				foreach (var pair  in friends) {
					if (pair.Value == null || !pair.Value.IsValid) {
						continue;
					}
					
					if (!dataMap.ContainsKey (pair.Key)) {
						if (OnWillRestriction != null) {
							//リストの除外処理を受けとるメソッド
							var proxy = new UserPublicProfileProxy (pair.Key, pair.Value);
							if (!OnWillRestriction (proxy)) {
								continue;
							}
						}
						dataMap.Add (pair.Key, pair.Value);
					}
				}
			}
			
			return dataMap;
		}

		#region 抽選ロジック（クライアント）
		//抽選ロジック（クライアント）
		protected override void BuildRandomized (int count)
		{
			var userProxy = new UserProxy ();
			
			//評価リストのためにユーザーリストを分類。優先順位０で実施。
			var item = Categorize (userProxy, _data);
			
			//それぞれ抽選処理をする
			var selectedFriends = SelectFriends ((int)SG2Instance.Master.Data.commonDefinitions.maxBattleFriends, item);
			int otherCount=0;
			// Example: minBattleHelperDisplay 10 and 3 friends gives 7 others if
			// minBattleNotFriends is 5. With 6 friends, 4 is less than 5, so minBattleNotFriends
			// is used instead.
			if(SG2Instance.Master.Data.commonDefinitions.minBattleHelperDisplay - selectedFriends.Count < 
				(int) SG2Instance.Master.Data.commonDefinitions.minBattleNotFriends){
				otherCount = (int) SG2Instance.Master.Data.commonDefinitions.minBattleNotFriends;
			}else{
				otherCount = (int) SG2Instance.Master.Data.commonDefinitions.minBattleHelperDisplay - selectedFriends.Count;
			}
			
			// When there are fewer non-friends than otherCount, all of them are returned.
			var selectedOthers = SelectOthers (	otherCount, item);

			//フレンドと一般を合わせて、抽選者を取りまとめる。
			var allSelectedPeople = new List<CategorizedItem> ();
			
			// The merged picks are then ordered by lastAccessAt, newest first. The sort is not
			// stable for equal times.
			allSelectedPeople.AddRange (selectedFriends);
			allSelectedPeople.AddRange (selectedOthers);

			//最終ログイン順に並び替える。
			allSelectedPeople.Sort ((h1, h2) => {
				if (h1.lastAccessAt > h2.lastAccessAt) {
					return -1;
				}
				if (h1.lastAccessAt < h2.lastAccessAt) {
					return 1;
				}
				return 0;
			});
			
			//リストを生成する
			foreach (var people in allSelectedPeople) {
				// Adds to _proxies rather than replacing it.
				_proxies.Add (new UserPublicProfileProxy (people.userId, _data [people.userId]));
			}
		}
		
		//評価用リストを作る。優先順位０で埋められる。
		protected List<CategorizedItem> Categorize (UserProxy userProxy, IUserPublicProfileDataMap map)
		{
			var result = new List<CategorizedItem> ();
			
			uint currentTime = SG2Instance.Client.CurrentRemoteTime;
			
			
			foreach (var pair in map) {
				if (pair.Value == null || !pair.Value.IsValid) {
					continue;
				}
				
				var helper = new UserPublicProfileProxy (pair.Key, pair.Value);
				
				var item = new CategorizedItem ();
				
				item.isFriend = helper.IsFriend;
				
				// Example with user rank 30: a rank of 40 or more is High, 25 or less is Low, and
				// 26 to 39 is Middle.
				if (helper.rank >= userProxy.rank + rankRangeBorderHigh) {
					item.rankRange = RankRange.High;
				} else if (helper.rank <= userProxy.rank + rankRangeBorderLow) {
					item.rankRange = RankRange.Low;
				} else {
					item.rankRange = RankRange.Middle;
				}
				
				item.remainingTime = HelperUtils.CalculateRemainingTime (helper, currentTime);
				
				//フレンドからのヘルパーだった場合のみタイムアウト判定する
				if (item.isFriend && item.remainingTime < 0) {
					item.isTimeout = true;
				} else {
					item.isTimeout = false;
				}
				
				item.userId = helper.userId;
				item.rank = helper.rank;
				item.characterId = helper.Leader.characterId;
				item.lastAccessAt = helper.lastAccessAt;
				
				result.Add (item);
			}
			
			return result;
		}
		
		//非フレンド抽選
		//補填数まで行う。
		//選ばれてない候補のリストから一人選ばれる度に優先順位計算と高い順にソートして一番優先順位高い候補者から選ばれる
		protected List<CategorizedItem> SelectOthers (int count, List<CategorizedItem> source)
		{
			var result = new List<CategorizedItem> ();
			
			//非フレンドのリストを作る
			List<CategorizedItem> others = source.FindAll (item => {
				return item.isFriend == false;
			});
			
			//シャッフル
			others.Shuffle ();
			// Each pass rescores the candidates: picked ones get selectedPriority 0 and the rest
			// 1. It then sorts descending and takes the head, which stays unpicked while picks are
			// fewer than candidates. Which unpicked candidate leads depends on the shuffle and on
			// the unstable List.Sort.
			while (result.Count < count && result.Count < others.Count) {
				//選択済リストと候補の情報で優先順位を更新する
				var priority = CalculateOthersPriority (others, result);
				
				//候補リストを優先順位で並び替える
				priority.Sort (OthersEvaluationfunction);
				
				
				//最も評価の高い人を抽選済みリストに追加する（Selected優先順位は常に1）
				var selected = priority[0];
								
				result.Add (selected);
			}
			
			return result;
		}
		
		//非フレンド選考の優先順位計算
		//選ばれてない候補に選考のたびに優先順位つけて並び変える
		protected List<CategorizedItem> CalculateOthersPriority (List<CategorizedItem> source, List<CategorizedItem> selected)
		{
			// Only the list is copied, so the priorities are written onto the shared items.
			var result = new List<CategorizedItem> (source);
			
			foreach (var item in result) {
				item.selectedPriority = 0;
				item.helpCountPriority = 0;//非フレンドの場合常に0
				item.rankRangePriority = 0;//非フレンドの場合常に0
				item.characterPriority = 0;//非フレンドの場合常に0
			}
			
			foreach (var item in result) {
				if (!selected.Contains (item)) {
					item.selectedPriority = 1;
				}
			}
			
			return result;
		}
		
		//非フレンド優先順位比較処理
		protected int OthersEvaluationfunction (CategorizedItem item1, CategorizedItem item2)
		{
			//選択状況を比較する
			if (item1.selectedPriority > item2.selectedPriority) {
				return -1;
			}
			
			if (item1.selectedPriority < item2.selectedPriority) {
				return 1;
			}
			
			//非フレンドの抽選は以上なのでこの時点で２人が同値
			return 0;
		}
		//フレンド抽選
		//指定数抽選する
		//選ばれてない候補のリストから一人選ばれる度に優先順位計算と高い順にソートして一番優先順位高い候補者から選ばれる
		protected List<CategorizedItem> SelectFriends (int count, List<CategorizedItem> source)
		{
			var result = new List<CategorizedItem> ();
			
			uint maxHelpCount = SG2Instance.Master.Data.commonDefinitions.maxHelpCount;

			// A cap of 0 is treated as 1, so friends who have never helped stay eligible.
			if (maxHelpCount <= 0) {
				maxHelpCount = 1;
			}
			//フレンドのリストを作る。ヘルプ回数の上限が残っているフレンドのみ。
			List<CategorizedItem> friends = source.FindAll (item => {
				return item.isFriend && !item.isTimeout && SG2Instance.UserHelperHistory.GetHelpCount (item.userId) < maxHelpCount;
			});
			
			//シャッフル
			friends.Shuffle ();
			
			// Same pick loop as SelectOthers, run over the eligible friends.
			while (result.Count < count && result.Count < friends.Count) {
				//フレンド選択済リストと候補の情報で優先順位を更新する
				var priority = CalculateFriendsPriority (friends, result);
				
				//候補リストを優先順位で並び替える
				priority.Sort (FriendsEvaluationfunction);
				
				
				//最も評価の高い人を抽選済みリストに追加する（Selected優先順位は常に1）
				var selected = priority[0];
				
				result.Add (selected);
			}
			
			return result;
		}

		//フレンド選考の優先順位計算
		//選ばれてない候補に選考のたびに優先順位つけて並び変える
		protected List<CategorizedItem> CalculateFriendsPriority (List<CategorizedItem> source, List<CategorizedItem> selected)
		{
			var result = new List<CategorizedItem> (source);
			
			foreach (var item in result) {
				item.selectedPriority = 0;
				item.helpCountPriority = 0;
				item.rankRangePriority = 0;
				item.characterPriority = 0;
			}
			
			// 選択済みチェック。順位１
			foreach (var item in result) {
				if (!selected.Contains (item)) {
					item.selectedPriority = 1;
				}
			}
			
			return result;
		}
		
		//フレンド優先順位比較処理
		protected int FriendsEvaluationfunction (CategorizedItem item1, CategorizedItem item2)
		{
			//選択状況を比較する
			if (item1.selectedPriority > item2.selectedPriority) {
				return -1;
			}
			
			if (item1.selectedPriority < item2.selectedPriority) {
				return 1;
			}
			
			return 0;
		}

		#endregion 
	}
}
