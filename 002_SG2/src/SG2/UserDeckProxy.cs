/*
 * Builds cached lists of character proxies for the global user deck captured at construction. All
 * creates one UserCharacterProxy per deck key on first access. Formation and Evolution filter that
 * same list by character type, so all three lists share the same proxy objects. Each list is built
 * once and never refreshed, so deck changes made later need a new UserDeckProxy.
 */
using System.Collections.Generic;

namespace SG2
{
	public class UserDeckProxy
	{		
		protected IUserDeckData _data;
		private List<UserCharacterProxy> _proxies;
		private List<UserCharacterProxy> _formationProxies;
		private List<UserCharacterProxy> _evolutionProxies;

		public UserDeckProxy()
		{
			this._data = SG2Instance.User.Data.deck;
		}

		public IList<UserCharacterProxy> All
		{
			get
			{
				if(this._proxies == null)
				{
					// A null deck gives an empty list, which is cached like a full one.
					int num = 0;
					if(this._data != null)
					{
						num = this._data.Count;
					}
					this._proxies = new List<UserCharacterProxy>(num);
					if(this._data != null)
					{
						foreach(string id in this._data.Keys)
						{
							this._proxies.Add(new UserCharacterProxy(id, null, null));
						}
					}
				}
				return this._proxies;
			}
		}

		public IList<UserCharacterProxy> Formation
		{
			get
			{
				if(this._formationProxies == null)
				{
					int num = 0;
					if(this._data != null)
					{
						num = this._data.Count;
					}
					
					this._formationProxies = new List<UserCharacterProxy>(num);
					if(this._data != null)
					{
						// The proxies are All's own, so a proxy of one list is found in the other.
						foreach(UserCharacterProxy proxy in this.All)
						{
							// Formation keeps only non-material kinds. The empty
							// evolution-material branch falls through without adding, and fortify
							// and sell materials are skipped.
							if(proxy.characterTypeEnum == UserCharacterProxy.CharacterTypeKind.EvolutionMaterial)
							{
								// 進化素材なので何もしない
							}
							else if(proxy.characterTypeEnum == UserCharacterProxy.CharacterTypeKind.FortifyMaterial)
							{
								continue;
							}
							else if(proxy.characterTypeEnum == UserCharacterProxy.CharacterTypeKind.SellMaterial)
							{
								continue;
							}
							else
							{
								this._formationProxies.Add(proxy);
							}
						}
					}
				}
				return this._formationProxies;
			}
		}
		
		public IList<UserCharacterProxy> Evolution
		{
			get
			{
				if(this._evolutionProxies == null)
				{
					int num = 0;
					if(this._data != null)
					{
						num = this._data.Count;
					}
					
					this._evolutionProxies = new List<UserCharacterProxy>(num);
					if(this._data != null)
					{
						// The proxies are All's own, so a proxy of one list is found in the other.
						foreach(UserCharacterProxy proxy in this.All)
						{
							// Unlike Formation, this list keeps evolution materials and drops only
							// fortify and sell materials. A type string missing from the type map
							// throws from characterTypeEnum.
							if(proxy.characterTypeEnum == UserCharacterProxy.CharacterTypeKind.FortifyMaterial)
							{
								continue;
							}
							else if(proxy.characterTypeEnum == UserCharacterProxy.CharacterTypeKind.SellMaterial)
							{
								continue;
							}
							else
							{
								this._evolutionProxies.Add(proxy);
							}
						}
					}
				}
				return this._evolutionProxies;
			}
		}
	}
}
