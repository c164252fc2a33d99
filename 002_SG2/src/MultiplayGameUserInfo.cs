/*
 * Describes a multiplayer user: identity, rank, online state and the list of their characters.
 */
using System.Collections.Generic;

public class MultiplayGameUserInfo
{
	public enum NetworkState
	{
		ONLINE,
		OFFLINE
	}

	public string userId;

	public string userName;

	public int iconCharacterId;

	public int rank;

	public MultiplayGameUserInfo.NetworkState networkState;

	public List<MultiplayGameCharacterInfo> characters;
}
