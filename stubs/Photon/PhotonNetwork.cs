// Stand-in for Photon: PhotonNetwork. The rooms live in the game server stand-in (its Rooms, reached through Link),
// so players in two processes meet. What the server sends back is taken on the engine loop, and each answer is called
// by name on every live MonoBehaviour, as Photon does. Offline mode stays in this process: a room for this player
// alone, answered a frame later, and nothing sent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using ExitGames.Client.Photon;
using UnityEngine;

public class ServerSettings
{
	public string AppID;
}

public class NetworkingPeer
{
	public string ServerAddress { get { return PhotonNetwork.connected && !PhotonNetwork.offlineMode ? Link.Host : string.Empty; } }
}

public static class PhotonNetwork
{
	static readonly List<KeyValuePair<int, Action>> answers = new List<KeyValuePair<int, Action>>();
	static readonly PhotonPlayer local = new PhotonPlayer(0, string.Empty, new Hashtable());
	static readonly ServerSettings settings = new ServerSettings();
	static readonly NetworkingPeer peer = new NetworkingPeer();
	static PeerState state = PeerState.PeerCreated, before;
	static bool offline;
	static Room joined;
	static Link link, closing;
	static RoomInfo[] listing = new RoomInfo[0];
	static PhotonRunner runner;

	/// <summary>
	/// Nothing in this stub reads logLevel or automaticallySyncScene; in Photon the first sets how
	/// much PUN writes to the log, and the second makes clients load the level the master client
	/// loads.
	/// </summary>
	public static PhotonLogLevel logLevel;
	public static bool automaticallySyncScene;

	public static ServerSettings PhotonServerSettings { get { return settings; } }
	public static NetworkingPeer networkingPeer { get { return peer; } }
	public static PhotonPlayer player { get { return local; } }
	public static Room room { get { return joined; } }
	public static PhotonPlayer masterClient { get { return offline ? local : joined != null ? joined.master : null; } }
	public static bool isMasterClient { get { return masterClient == local; } }
	public static PhotonPlayer[] playerList { get { return joined != null ? joined.players.ToArray() : new PhotonPlayer[] { local }; } }

	public static string playerName
	{
		get { return local.name; }
		set { local.name = value ?? string.Empty; }
	}

	public static bool connected
	{
		get { return offline || (state != PeerState.PeerCreated && state != PeerState.Connecting && state != PeerState.Disconnecting); }
	}

	public static PeerState connectionStateDetailed
	{
		get
		{
			if (link != null || closing != null) Runner();
			return offline ? (joined != null ? PeerState.Joined : PeerState.ConnectedToMaster) : state;
		}
	}

	// Offline, rooms are made for this player alone and nothing is sent.
	public static bool offlineMode
	{
		get { return offline; }
		set
		{
			if (value == offline) return;
			if (value && state != PeerState.PeerCreated)
			{
				Debug.LogError("Can't start offline mode while connected.");
				return;
			}
			offline = value;
			joined = null;
			if (value) Later(() => Send("OnConnectedToMaster", null));
		}
	}

	/// <summary>
	/// gameVersion is ignored in this stub, so clients of any game version meet in the same rooms;
	/// Photon keeps players of different game versions apart.
	/// </summary>
	public static bool ConnectUsingSettings(string gameVersion)
	{
		if (offline || state != PeerState.PeerCreated)
		{
			Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while disconnected. Current state: " + connectionStateDetailed);
			return false;
		}
		state = PeerState.Connecting;
		link = new Link();
		Runner();
		return true;
	}

	public static void Disconnect()
	{
		if (!offline && (state == PeerState.PeerCreated || state == PeerState.Disconnecting)) return;
		answers.Clear();
		state = PeerState.Disconnecting;
		if (offline)
		{
			offline = false;
			Later(() =>
			{
				joined = null;
				state = PeerState.PeerCreated;
				Send("OnDisconnectedFromPhoton", null);
			});
			return;
		}
		closing = link;
		link = null;
		closing.Close();
		Runner();
	}

	public static bool LeaveLobby()
	{
		if (offline || state != PeerState.JoinedLobby) return false;
		link.Post("leave-lobby", new JsonObject());
		return true;
	}

	public static RoomInfo[] GetRoomList()
	{
		return !offline && state == PeerState.JoinedLobby ? (RoomInfo[])listing.Clone() : new RoomInfo[0];
	}

	/// <summary>
	/// typedLobby is ignored in this stub, so every room goes to the one lobby; Photon uses it to
	/// pick the lobby the room is listed in.
	/// </summary>
	public static bool CreateRoom(string roomName, RoomOptions roomOptions, object typedLobby)
	{
		RoomOptions options = roomOptions ?? new RoomOptions();
		string name = roomName ?? Guid.NewGuid().ToString();
		return Request("CreateRoom", "create", new JsonObject
		{
			["name"] = name, ["max"] = options.maxPlayers, ["open"] = options.isOpen, ["visible"] = options.isVisible,
			["props"] = Wire.Write(options.customRoomProperties), ["lobbyKeys"] = Strings(options.customRoomPropertiesForLobby)
		}, () =>
		{
			Enter(new Room(name, options.maxPlayers, options.isOpen, options.isVisible, options.customRoomProperties));
			Send("OnCreatedRoom", null);
			Send("OnJoinedRoom", null);
		});
	}

	public static bool JoinRoom(string roomName)
	{
		return Request("JoinRoom", "join", new JsonObject { ["name"] = roomName }, () =>
		{
			Enter(new Room(roomName, 0, true, true, null));
			Send("OnJoinedRoom", null);
		});
	}

	public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, int expectedMaxPlayers)
	{
		return Request("JoinRandomRoom", "random", new JsonObject { ["expected"] = Wire.Write(expectedCustomRoomProperties), ["max"] = expectedMaxPlayers }, () =>
		{
			Enter(new Room(Guid.NewGuid().ToString(), 0, true, true, null));
			Send("OnJoinedRoom", null);
		});
	}

	public static bool LeaveRoom()
	{
		if (joined == null)
		{
			Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one.");
			return false;
		}
		if (!offline)
		{
			if (link == null) return false;
			state = PeerState.Leaving;
			link.Post("leave", new JsonObject());
			return true;
		}
		Later(() =>
		{
			joined = null;
			Send("OnLeftRoom", null);
		});
		return true;
	}

	// The master client asks the server to drop a player from the room.
	public static bool CloseConnection(PhotonPlayer kickPlayer)
	{
		if (!isMasterClient || joined == null || !joined.players.Contains(kickPlayer) || (!offline && link == null))
		{
			Debug.LogError("CloseConnection: only the master client can kick a player of its room.");
			return false;
		}
		if (offline) Disconnect();
		else link.Post("close", new JsonObject { ["target"] = kickPlayer.actor });
		return true;
	}

	// Sets the changes here at once; in a room they go to the server, which tells every player.
	internal static void SetProperties(object owner, Hashtable properties, Hashtable propertiesToSet)
	{
		Hashtable changes = propertiesToSet.Copy();
		properties.Merge(changes);
		if (joined == null || offline || link == null) return;
		PhotonPlayer p = owner as PhotonPlayer;
		if (owner == joined || joined.players.Contains(p))
			link.Post("props", new JsonObject { ["target"] = p != null ? p.actor : 0, ["changes"] = Wire.Write(changes) });
	}

	internal static void RoomChanged(Room changed)
	{
		if (changed == joined && !offline && link != null)
			link.Post("room", new JsonObject { ["open"] = changed.open, ["visible"] = changed.visible });
	}

	internal static void SendRpc(string view, string method, object[] parameters)
	{
		var args = new JsonArray();
		foreach (object p in parameters) args.Add(Wire.Write(p));
		if (!offline && link != null && joined != null)
			link.Post("rpc", new JsonObject { ["view"] = view, ["method"] = method, ["args"] = args });
	}

	static bool Request(string operation, string path, JsonObject body, Action offlineAnswer)
	{
		if (!offline && state != PeerState.JoinedLobby && state != PeerState.ConnectedToMaster)
		{
			Debug.LogError(operation + " failed. Client is not on the master server or not yet ready. Current state: " + state);
			return false;
		}
		if (offline)
		{
			Later(offlineAnswer);
			return true;
		}
		before = state;
		state = PeerState.Joining;
		body["player"] = local.name;
		body["playerProps"] = Wire.Write(local.customProperties);
		link.Post(path, body);
		return true;
	}

	static void Enter(Room room)
	{
		room.players.Add(local);
		room.master = local;
		joined = room;
	}

	// What the server sent, in order, on the engine loop.
	static void Take(JsonObject e)
	{
		string name = (string)e["event"];
		if (joined == null && Array.IndexOf(new[] { "enter", "exit", "props", "room", "rpc" }, name) >= 0) return;
		switch (name)
		{
			case "connected":
				local.actor = (int)e["detail"];
				state = PeerState.ConnectedToMaster;
				Send("OnConnectedToPhoton", null);
				break;
			case "connect-failed":
				Debug.LogWarning("Connect failed: " + (string)e["detail"]);
				link = null;
				state = PeerState.PeerCreated;
				Send("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
				break;
			case "lobby":
				state = PeerState.JoinedLobby;
				Send("OnJoinedLobby", null);
				break;
			case "left-lobby":
				state = PeerState.ConnectedToMaster;
				Send("OnLeftLobby", null);
				break;
			case "rooms":
				listing = Array.ConvertAll(e["rooms"].AsArray().ToArray(), r => new RoomInfo((string)r["name"], (int)r["count"], (int)r["max"], Wire.Table(r["props"])));
				break;
			case "joined":
				joined = new Room((string)e["name"], (int)e["max"], (bool)e["open"], (bool)e["visible"], Wire.Table(e["props"]));
				foreach (JsonNode p in e["players"].AsArray())
					joined.players.Add((int)p["actor"] == local.actor ? local : new PhotonPlayer((int)p["actor"], (string)p["name"], Wire.Table(p["props"])));
				joined.master = Player((int)e["master"]);
				state = PeerState.Joined;
				if ((bool)e["created"]) Send("OnCreatedRoom", null);
				Send("OnJoinedRoom", null);
				break;
			case "failed":
				state = before;
				Send((string)e["callback"], new object[] { (short)(int)e["code"], (string)e["message"] });
				break;
			case "left":
				joined = null;
				state = PeerState.ConnectedToMaster;
				Send("OnLeftRoom", null);
				break;
			case "enter":
			{
				JsonNode p = e["player"];
				var other = new PhotonPlayer((int)p["actor"], (string)p["name"], Wire.Table(p["props"]));
				joined.players.Add(other);
				Send("OnPhotonPlayerConnected", other);
				break;
			}
			case "exit":
			{
				PhotonPlayer gone = Player((int)e["actor"]), master = joined.master;
				joined.players.Remove(gone);
				joined.master = Player((int)e["master"]);
				Send("OnPhotonPlayerDisconnected", gone);
				if (joined != null && joined.master != master) Send("OnMasterClientSwitched", joined.master);
				break;
			}
			case "props":
			{
				Hashtable changes = Wire.Table(e["changes"]);
				int target = (int)e["target"];
				PhotonPlayer owner = target == 0 ? null : Player(target);
				if (target != 0 && owner == null) break;
				if ((int)e["from"] != local.actor) (target == 0 ? joined.customProperties : owner.customProperties).Merge(changes);
				if (target == 0) Send("OnPhotonCustomRoomPropertiesChanged", changes);
				else Send("OnPhotonPlayerPropertiesChanged", new object[] { owner, changes });
				break;
			}
			case "room":
				joined.Settings((bool)e["open"], (bool)e["visible"]);
				break;
			case "rpc":
				PhotonView.Call((string)e["view"], (string)e["method"], Array.ConvertAll(e["args"].AsArray().ToArray(), Wire.Read));
				break;
			case "closed":
				Lost(DisconnectCause.DisconnectByServer);
				break;
			case "lost":
				Debug.LogWarning("Connection lost: " + (string)e["detail"]);
				Lost(DisconnectCause.TimeoutDisconnect);
				break;
			case "disconnected":
				closing = null;
				joined = null;
				state = PeerState.PeerCreated;
				Send("OnDisconnectedFromPhoton", null);
				break;
		}
	}

	static void Lost(DisconnectCause cause)
	{
		link = null;
		joined = null;
		state = PeerState.PeerCreated;
		Send("OnConnectionFail", cause);
		Send("OnDisconnectedFromPhoton", null);
	}

	static PhotonPlayer Player(int actor)
	{
		return joined != null ? joined.players.Find(p => p.actor == actor) : null;
	}

	static JsonArray Strings(string[] values)
	{
		var a = new JsonArray();
		foreach (string v in values ?? new string[0]) a.Add(v);
		return a;
	}

	static void Runner()
	{
		if (runner != null) return;
		var go = new GameObject("PhotonMono");
		UnityEngine.Object.DontDestroyOnLoad(go);
		runner = go.AddComponent<PhotonRunner>();
	}

	// Runs the answer on a later frame than the request.
	static void Later(Action answer)
	{
		// Photon's offline mode sends these callbacks during the call that causes them, so code
		// that expects them at once sees them one frame late here.
		Runner();
		answers.Add(new KeyValuePair<int, Action>(Time.frameCount, answer));
	}

	internal static void Answer()
	{
		List<KeyValuePair<int, Action>> due = answers.FindAll(a => a.Key < Time.frameCount);
		answers.RemoveAll(a => a.Key < Time.frameCount);
		foreach (KeyValuePair<int, Action> a in due) Guard(a.Value);
		JsonObject e;
		// A closing connection gives only its end; the rest of what it had is dropped.
		while (closing != null && closing.Next(out e))
			if ((string)e["event"] == "disconnected") Guard(() => Take(e));
		for (Link l = link; l != null && l == link && l.Next(out e);) Guard(() => Take(e));
	}

	static void Guard(Action action)
	{
		try
		{
			action();
		}
		catch (Exception x)
		{
			Debug.LogException(x);
		}
	}

	// Calls the method by name on every live MonoBehaviour.
	static void Send(string method, object argument)
	{
		var seen = new HashSet<GameObject>();
		foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.MonoBehaviour)))
		{
			GameObject go = ((Component)o).gameObject;
			if (seen.Add(go)) go.SendMessage(method, argument, SendMessageOptions.DontRequireReceiver);
		}
	}
}

internal sealed class PhotonRunner : UnityEngine.MonoBehaviour
{
	void Update() { PhotonNetwork.Answer(); }
}
