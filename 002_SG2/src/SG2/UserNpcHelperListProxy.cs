/*
 * Turns master NPC helper entries into helper proxies so they can be listed with player helpers.
 * Each BuildProxies call starts a fresh list, converts every entry to profile data, wraps it in a
 * UserNpcHelperProxy and lets OnWillRestriction drop entries. GetNpcHelpersProfileListProxy runs
 * that build and returns the stored list itself.
 */
using System.Collections.Generic;
namespace SG2
{
	public class UserNpcHelperListProxy:UserPublicProfileListProxy
	{
		public delegate bool OnWillRestrictionHandler( UserPublicProfileProxy helper );
		
		public OnWillRestrictionHandler OnWillRestriction;
		
		protected IMasterQuestNpcHelperDataMap _npcDataMap;
		public UserNpcHelperListProxy (  IMasterQuestNpcHelperDataMap dataMap )
		{
			_npcDataMap = dataMap;
			_max = _npcDataMap.Count;

		}
		
		protected override void BuildProxies ()
		{
			_proxies = new List<UserPublicProfileProxy>();
			foreach(var pair in _npcDataMap) {
				var npcHelper = ConvertProfileData(pair.Value);
				//不正チェック：Npcヘルパーの場合常にIsValid()がtrue
				if (npcHelper == null || !npcHelper.IsValid) {
					continue;
				}
				var proxy = new UserNpcHelperProxy(pair.Key, pair.Value, npcHelper);
				

				
				if (OnWillRestriction != null) {
					//リストの除外処理を受けとるメソッド
					if (!OnWillRestriction (proxy)) {
						continue;
					}
				}
				_proxies.Add (proxy);	
			}
		}
		
			
		/// <summary>
		/// Rebuilds on every call, so changes to the filter take effect.
		/// </summary>
		public List<UserPublicProfileProxy> GetNpcHelpersProfileListProxy(){
			this.BuildProxies();
			return this._proxies;
		}
		
		/// <summary>
		/// Copies leader, nickname and rank, and sets experience and last access to 0. It never
		/// returns null.
		/// </summary>
		public UserPublicProfileData ConvertProfileData(MasterQuestNpcHelperData questNpc)
		{
			var profileData = new UserPublicProfileData();
			
			profileData.leader = questNpc.profile.leader;
			profileData.nickName = questNpc.profile.nickName;
			profileData.rank = questNpc.profile.rank;
			profileData.experiencePoints = 0;
			profileData.lastAccessAt = 0;			
			return profileData;
		}
	}
}
