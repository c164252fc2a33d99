using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core.Easing;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;

/// <summary>
/// Ui leader skill banner.
/// </summary>
public class UILeaderSkillBanner : MonoBehaviour
{
	#region Fields
	
	// controlled object
	public UILeaderSkillBannerContent content;
	
	// data
	protected bool _isShow;
	/// <summary>
	/// Banners requested while one is showing wait here in FIFO order.
	/// </summary>
	protected List<TweenDelegate.TweenCallback> _nextAction = new List<TweenDelegate.TweenCallback>();
	
	#endregion
	
	#region MonoBehavior
	
	protected void OnDestroy()
	{
		_nextAction.Clear();
	}
	
	#endregion
	
	#region Public Method
	
	/// <summary>
	/// Leader skill show UI
	/// </summary>
	/// <param name="ally"></param>
	/// <param name="skillName"></param>
	/// <param name="description"></param>
	public void ShowUI(AllyController ally, string skillName, string description)
	{
		if (!_isShow)
		{
			_isShow = true;
			content.ShowUI(ally.Proxy, skillName, description, EndUI);
		}
		else
		{
			// 正在show, 下次做
			_nextAction.Add(()=>{
				_isShow = true;
				content.ShowUI(ally.Proxy, skillName, description, EndUI);
			});
		}
	}
	
	#endregion
	
	#region Privage
	
	/// <summary>
	/// End UI
	/// </summary>
	protected void EndUI()
	{
		_isShow = false;
		
		// 有下一個準備show的
		if ( _nextAction.Count > 0 )
		{
			// The head runs before it is removed; if it queues again synchronously, it is appended
			// behind the rest.
			_nextAction[0]();
			_nextAction.Remove(_nextAction[0]);
		}
	}
	
	#endregion
}
