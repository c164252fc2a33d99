// Stand-in for Photon: PhotonPlayer, RoomInfo (a room as the lobby lists it), Room, RoomOptions.
using ExitGames.Client.Photon;
using System.Collections.Generic;

public class PhotonPlayer
{
	readonly Hashtable properties;
	internal int actor;

	internal PhotonPlayer(int actor, string name, Hashtable properties)
	{
		this.actor = actor;
		this.name = name ?? string.Empty;
		this.properties = properties;
	}

	public string name { get; internal set; }
	public Hashtable customProperties { get { return properties; } }
	public bool isMasterClient { get { return PhotonNetwork.masterClient == this; } }

	public void SetCustomProperties(Hashtable propertiesToSet) { PhotonNetwork.SetProperties(this, properties, propertiesToSet); }
}

public class RoomInfo
{
	internal readonly Hashtable properties;
	readonly int count;

	internal RoomInfo(string name, int playerCount, int maxPlayers, Hashtable properties)
	{
		this.name = name;
		count = playerCount;
		this.maxPlayers = maxPlayers;
		this.properties = properties;
	}

	public string name { get; private set; }
	public int maxPlayers { get; private set; }
	public virtual int playerCount { get { return count; } }
	public Hashtable customProperties { get { return properties; } }
}

// The room this player is in; its open and visible flags go to the server when the game sets them.
public class Room : RoomInfo
{
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	internal PhotonPlayer master;
	bool isOpen, isVisible;

	internal Room(string name, int maxPlayers, bool open, bool visible, Hashtable properties)
		: base(name, 0, maxPlayers, properties != null ? properties.Copy() : new Hashtable())
	{
		Settings(open, visible);
	}

	public bool open
	{
		get { return isOpen; }
		set
		{
			isOpen = value;
			PhotonNetwork.RoomChanged(this);
		}
	}

	public bool visible
	{
		get { return isVisible; }
		set
		{
			isVisible = value;
			PhotonNetwork.RoomChanged(this);
		}
	}

	public override int playerCount { get { return players.Count; } }

	public void SetCustomProperties(Hashtable propertiesToSet) { PhotonNetwork.SetProperties(this, properties, propertiesToSet); }

	/// <summary>
	/// Sets both flags without calling PhotonNetwork.RoomChanged, unlike the open and visible
	/// setters, so nothing goes to the server.
	/// </summary>
	internal void Settings(bool open, bool visible)
	{
		isOpen = open;
		isVisible = visible;
	}
}

public class RoomOptions
{
	public int maxPlayers;
	public bool isOpen = true;
	public bool isVisible = true;
	public Hashtable customRoomProperties;
	public string[] customRoomPropertiesForLobby;
}
