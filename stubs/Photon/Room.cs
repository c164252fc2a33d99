// Stand-in for Photon: PhotonPlayer, RoomInfo (a room as the lobby lists it), Room, RoomOptions.
using ExitGames.Client.Photon;
using System.Collections.Generic;

public class PhotonPlayer
{
	readonly Hashtable properties = new Hashtable();

	internal PhotonPlayer() { name = string.Empty; }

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

public class Room : RoomInfo
{
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	internal readonly string[] lobbyKeys;
	internal PhotonPlayer master;

	internal Room(string name, RoomOptions options)
		: base(name, 0, options.maxPlayers, options.customRoomProperties != null ? options.customRoomProperties.Copy() : new Hashtable())
	{
		open = options.isOpen;
		visible = options.isVisible;
		lobbyKeys = options.customRoomPropertiesForLobby ?? new string[0];
	}

	public bool open { get; set; }
	public bool visible { get; set; }
	public override int playerCount { get { return players.Count; } }

	internal bool IsFull { get { return maxPlayers > 0 && players.Count >= maxPlayers; } }

	public void SetCustomProperties(Hashtable propertiesToSet) { PhotonNetwork.SetProperties(this, properties, propertiesToSet); }

	// What the lobby shows of this room: only the properties named for the lobby.
	internal RoomInfo Listing()
	{
		var shown = new Hashtable();
		foreach (string key in lobbyKeys)
			if (properties.ContainsKey(key)) shown[key] = properties[key];
		return new RoomInfo(name, players.Count, maxPlayers, shown);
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
