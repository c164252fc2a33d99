using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// Description of SuperChainLeaderSkillController.
/// </summary>
public class SuperChainLeaderSkillController : MonoBehaviour
{
	
	#region Fields
	
	// controlled object
	protected UILeaderSkillBanner _banner;
	/// <summary>
	/// Each flag allows one banner per side, the leader or the helper, until ResetState is called;
	/// repeat requests are dropped.
	/// </summary>
	protected bool _canShowLeader = true;
	protected bool _canShowHelper = true;
	
	#endregion
	
	#region MonoBehaviour
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		_banner = gameObject.GetComponent<UILeaderSkillBanner>();
	}
	
	#endregion
	
	#region Public Method
	
	/// <summary>
	/// Shows the UI.
	/// </summary>
	/// <param name="skillName">Skill name.</param>
	public void ShowUI(AllyController ally, string skillName, string description)
	{
		if (!ally.IsHelper)
		{
			if (!_canShowLeader)
			{
				return;
			}
			_canShowLeader = false;
		}
		else
		{
			if (!_canShowHelper)
			{
				return;
			}
			_canShowHelper = false;
		}
		
		// Any second request that gets here while a banner is showing is queued by the banner
		// rather than lost.
		_banner.ShowUI(ally, skillName, description);
	}
	
	/// <summary>
	/// Resets the state.
	/// </summary>
	public void ResetState()
	{
		_canShowLeader = true;
		_canShowHelper = true;
	}
	
	#endregion
}
