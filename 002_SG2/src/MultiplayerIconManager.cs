/*
 * Creates one player icon per user, spaced across a horizontal row, and tracks whose turn it is
 * with a 15-second turn timer that Update counts down. LoadIcons fills the icons array, and every
 * other member reads that array, so LoadIcons has to run first. SwitchPlayerTurn lights one icon,
 * resets the timer and pauses counting. StartContollCountDown lets Update tick until the timer
 * reaches zero, and onControllTimeUp then fires once. Methods that take a user id act on the first
 * icon whose UserInfo has that id and ignore ids with no match.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MultiplayerIconManager : MonoBehaviour
{
	public GameObject                 playerIconPrefab;
	public UISysFontLabel             lblActivity;
	protected MultiplayerIcon[]       icons;
	protected UIWidget                iconContaier;
	private List<MultiplayGameUserInfo> _userInfos;
	protected MultiplayerIcon           currentIcon;

	public MultiplayerIcon CurrentIcon { get { return currentIcon; } }

	public delegate void ControllTimeUpHandler(MultiplayerIcon timeupIcon);
	public ControllTimeUpHandler onControllTimeUp;

	private float controllTimer = 0f;
	private bool isCountDown = false;

	void Awake()
	{
		iconContaier = transform.FindChild("back").gameObject.GetComponent<UIWidget>();
		lblActivity.enabled = true;
	}

	public void LoadIcons(List<MultiplayGameUserInfo> userInfos)
	{
		// An empty list returns early and leaves icons and _userInfos as they were, which is null
		// if nothing was loaded before.
		if(userInfos.Count <= 0)
			return;

		this._userInfos = userInfos;
		icons = new MultiplayerIcon[userInfos.Count];

		// For 4 users the spacing is 0.25 and the first x is (1 - 0.75) * 0.5 = 0.125. Both are
		// scaled by 0.95 to 0.2375 and 0.11875, so the icons sit at 0.11875, 0.35625, 0.59375 and
		// 0.83125 of the container.
		float		iconSizeOffset = 1.0f / userInfos.Count;
		float		offSetPosX     = (1.0f - (iconSizeOffset * (userInfos.Count - 1))) * 0.5f;

        iconSizeOffset *= 0.95f;
        offSetPosX *= 0.95f;
		int		 idx = 0;
		foreach(MultiplayGameUserInfo info in userInfos)
		{
			GameObject obj = (GameObject)Instantiate(playerIconPrefab, Vector3.zero, Quaternion.identity);
			obj.transform.parent			= this.transform;
			obj.transform.localScale		= Vector3.one;
			obj.transform.localPosition		= new Vector3(0.0f, 0.0f, -1.0f);
			obj.name						= "playerIcon" + idx;

			icons[idx] = obj.GetComponent<MultiplayerIcon>();

			UIAnchorEx anchor           = obj.GetComponent<UIAnchorEx>();
			anchor.widgetContainer      = iconContaier;
			anchor.pixelOffset          = new Vector2(0.0f, 0.0f);
			anchor.relativeOffset       = new Vector2(offSetPosX + (iconSizeOffset * idx), 0.0f);

			// Every icon starts turned off. Users whose state is OFFLINE are also marked offline.
			icons[idx].Load(info);
			icons[idx].SetPlayerNumber(idx);
			icons[idx].TurnOff();

			if(info.networkState == MultiplayGameUserInfo.NetworkState.OFFLINE)
			{
				icons[idx].SetOffline();
			}

			idx ++;
		}
	}

	public void SwitchPlayerTurn(int currentTurnIdx, bool IsMyTurn)
	{
		foreach(MultiplayerIcon icon in icons)
		{
			icon.TurnOff();
		}
					
		icons[currentTurnIdx].TurnOn(IsMyTurn);
		// The timer goes back to 15 seconds on every turn change and stays paused until
		// StartContollCountDown is called. Only the local player's icon shows the timer right
		// away.
		controllTimer = 15.0f;
		currentIcon = icons[currentTurnIdx];

		StopContollCountDown();
		if(IsMyTurn)
		{
			currentIcon.UpdateControllTimer(controllTimer);
		}

		// _userInfos shares the turn index with icons because LoadIcons built both in the same
		// order.
		string commentActivity = string.Format("{0}が操作中" , _userInfos[currentTurnIdx].userName);
		lblActivity.Text = commentActivity;
	}

	public void SetOffline(string userId)
	{
		foreach(MultiplayerIcon icon in icons)
		{
			if(icon.UserInfo.userId == userId)
			{
				icon.TurnOff();
				icon.SetOffline();
				break;
			}
		}
	}

	public UITexture GetIconTexture(int idx)
	{
		return icons[idx].GetIconTexture();
	}

	public bool IsCountDown
	{
		get { return isCountDown; }
	}

	public void StartContollCountDown()
	{
		isCountDown = true;
	}

	public void ResetContollCountDown()
	{
		// Resets only the time. Whether the countdown is running stays as it was.
		controllTimer = 15.0f;
	}

	public void StopContollCountDown()
	{
		isCountDown = false;
	}

	public void FinishContollCountDown()
	{
		isCountDown = false;
		// Clearing currentIcon makes Update return early until the next SwitchPlayerTurn.
		if(currentIcon != null)
		{
			currentIcon.HydeControllTimer();
		}
		currentIcon = null;
	}

	// Update is called once per frame
	void Update ()
	{
		if(!isCountDown)
			return;

		if(currentIcon == null)
			return;

		controllTimer -= Time.deltaTime;
		currentIcon.UpdateControllTimer(controllTimer);

		if(controllTimer <= 0.0f)
		{
			// Stopping before the callback makes the handler fire once per expiry. The handler can
			// restart the countdown if it needs to.
			StopContollCountDown();

			if(onControllTimeUp != null)
			{
				onControllTimeUp(currentIcon);
			}
		}
	}

	public void ShowBloodBurstChain(string userId, int totalChain)
	{
		foreach(MultiplayerIcon icon in icons)
		{
			if(icon.UserInfo.userId == userId)
			{
				icon.ShowBloodBurstChain(totalChain);
				// The chain display replaces burst mode on that user's icon.
				icon.HydeBloodBurstMode();
				break;
			}
		}
	}

	public void HydeBloodBurstChain()
	{
		foreach(MultiplayerIcon icon in icons)
		{
			icon.DestroyBloodBurstChain();
		}
	}

	public void ShowBloodBurstMode()
	{
		foreach(MultiplayerIcon icon in icons)
		{
			if(icon.UserInfo.networkState == MultiplayGameUserInfo.NetworkState.ONLINE)
			{
				icon.ShowBloodBurstMode();
			}
		}
	}

	public void HydeBloodBurstMode(string userId)
	{
		foreach(MultiplayerIcon icon in icons)
		{
			if(icon.UserInfo.userId == userId)
			{
				icon.HydeBloodBurstMode();
				break;
			}
		}
	}

	public void AttachEmoBallonIcon(string userId, GameObject balloon)
	{
		foreach(MultiplayerIcon icon in icons)
		{
			if(icon.UserInfo.userId == userId)
			{
				icon.AttachEmoBalloonIcon(balloon);
				break;
			}
		}
	}
}
