// Stand-in for Photon: PhotonNetwork, with the game server in this process. Rooms live here; each
// request is answered a frame later on the engine loop, and the answer is called by name on every
// live MonoBehaviour, as Photon does. Only this process's player is ever in a room.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

public class ServerSettings
{
	public string AppID;
}

public class NetworkingPeer
{
	public string ServerAddress { get { return PhotonNetwork.connected ? "in-process" : string.Empty; } }
}

public static class PhotonNetwork
{
	static readonly List<Room> rooms = new List<Room>();
	static readonly List<KeyValuePair<int, Action>> answers = new List<KeyValuePair<int, Action>>();
	static readonly PhotonPlayer local = new PhotonPlayer();
	static readonly ServerSettings settings = new ServerSettings();
	static readonly NetworkingPeer peer = new NetworkingPeer();
	static PeerState state = PeerState.PeerCreated;
	static bool offline;
	static Room joined;
	static PhotonRunner runner;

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
		get { return offline ? (joined != null ? PeerState.Joined : PeerState.ConnectedToMaster) : state; }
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

	public static bool ConnectUsingSettings(string gameVersion)
	{
		if (offline || state != PeerState.PeerCreated)
		{
			Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while disconnected. Current state: " + connectionStateDetailed);
			return false;
		}
		state = PeerState.Connecting;
		Later(() =>
		{
			state = PeerState.ConnectedToMaster;
			Send("OnConnectedToPhoton", null);
			Later(() =>
			{
				state = PeerState.JoinedLobby;
				Send("OnJoinedLobby", null);
			});
		});
		return true;
	}

	public static void Disconnect()
	{
		if (!offline && (state == PeerState.PeerCreated || state == PeerState.Disconnecting)) return;
		answers.Clear();
		offline = false;
		state = PeerState.Disconnecting;
		Later(() =>
		{
			if (joined != null) Exit();
			state = PeerState.PeerCreated;
			Send("OnDisconnectedFromPhoton", null);
		});
	}

	public static bool LeaveLobby()
	{
		if (offline || state != PeerState.JoinedLobby) return false;
		Later(() =>
		{
			state = PeerState.ConnectedToMaster;
			Send("OnLeftLobby", null);
		});
		return true;
	}

	public static RoomInfo[] GetRoomList()
	{
		var list = new List<RoomInfo>();
		if (!offline && state == PeerState.JoinedLobby)
			foreach (Room r in rooms)
				if (r.visible) list.Add(r.Listing());
		return list.ToArray();
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, object typedLobby)
	{
		return Request("CreateRoom", () =>
		{
			string name = roomName ?? Guid.NewGuid().ToString();
			if (!offline && rooms.Exists(r => r.name == name)) return Failed("OnPhotonCreateRoomFailed", 32766, "A game with the specified id already exist.");
			Enter(new Room(name, roomOptions ?? new RoomOptions()));
			Send("OnCreatedRoom", null);
			Send("OnJoinedRoom", null);
			return true;
		});
	}

	public static bool JoinRoom(string roomName)
	{
		return Request("JoinRoom", () =>
		{
			Room room = offline ? new Room(roomName, new RoomOptions()) : rooms.Find(r => r.name == roomName);
			if (room == null) return Failed("OnPhotonJoinRoomFailed", 32758, "Game does not exist");
			if (!room.open) return Failed("OnPhotonJoinRoomFailed", 32764, "Game closed");
			if (room.IsFull) return Failed("OnPhotonJoinRoomFailed", 32765, "Game full");
			Enter(room);
			Send("OnJoinedRoom", null);
			return true;
		});
	}

	public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, int expectedMaxPlayers)
	{
		return Request("JoinRandomRoom", () =>
		{
			Room room = offline ? new Room(Guid.NewGuid().ToString(), new RoomOptions()) : rooms.Find(r => r.open && r.visible && !r.IsFull
				&& (expectedMaxPlayers == 0 || r.maxPlayers == expectedMaxPlayers) && Matches(r, expectedCustomRoomProperties));
			if (room == null) return Failed("OnPhotonRandomJoinFailed", 32760, "No match found");
			Enter(room);
			Send("OnJoinedRoom", null);
			return true;
		});
	}

	public static bool LeaveRoom()
	{
		if (joined == null)
		{
			Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one.");
			return false;
		}
		if (!offline) state = PeerState.Leaving;
		Later(() =>
		{
			Exit();
			Send("OnLeftRoom", null);
			if (offline) return;
			state = PeerState.ConnectedToMaster;
			Later(() =>
			{
				state = PeerState.JoinedLobby;
				Send("OnJoinedLobby", null);
			});
		});
		return true;
	}

	// The master client asks the server to drop a player from the room.
	public static bool CloseConnection(PhotonPlayer kickPlayer)
	{
		if (!isMasterClient || joined == null || !joined.players.Contains(kickPlayer))
		{
			Debug.LogError("CloseConnection: only the master client can kick a player of its room.");
			return false;
		}
		if (kickPlayer == local) Disconnect();
		return true;
	}

	internal static void SetProperties(object owner, Hashtable properties, Hashtable propertiesToSet)
	{
		Hashtable changes = propertiesToSet.Copy();
		properties.Merge(changes);
		if (joined == null || offline) return;
		if (owner == joined) Later(() => Send("OnPhotonCustomRoomPropertiesChanged", changes));
		else if (joined.players.Contains(owner as PhotonPlayer)) Later(() => Send("OnPhotonPlayerPropertiesChanged", new object[] { owner, changes }));
	}

	static bool Request(string operation, Func<bool> answer)
	{
		if (!offline && state != PeerState.JoinedLobby && state != PeerState.ConnectedToMaster)
		{
			Debug.LogError(operation + " failed. Client is not on the master server or not yet ready. Current state: " + state);
			return false;
		}
		PeerState before = state;
		if (!offline) state = PeerState.Joining;
		Later(() =>
		{
			if (!answer() && !offline) state = before;
		});
		return true;
	}

	static bool Failed(string callback, short code, string message)
	{
		Send(callback, new object[] { code, message });
		return false;
	}

	static bool Matches(Room room, Hashtable expected)
	{
		if (expected == null) return true;
		foreach (KeyValuePair<object, object> pair in expected)
			if (Array.IndexOf(room.lobbyKeys, pair.Key as string) < 0 || !Equals(room.customProperties[pair.Key], pair.Value)) return false;
		return true;
	}

	static void Enter(Room room)
	{
		if (!offline && !rooms.Contains(room)) rooms.Add(room);
		room.players.Add(local);
		if (room.master == null) room.master = local;
		joined = room;
		if (!offline) state = PeerState.Joined;
	}

	static void Exit()
	{
		Room room = joined;
		joined = null;
		room.players.Remove(local);
		if (room.master == local) room.master = room.players.Count > 0 ? room.players[0] : null;
		if (room.players.Count == 0) rooms.Remove(room);
	}

	// Runs the answer on a later frame than the request.
	static void Later(Action answer)
	{
		if (runner == null)
		{
			var go = new GameObject("PhotonMono");
			UnityEngine.Object.DontDestroyOnLoad(go);
			runner = go.AddComponent<PhotonRunner>();
		}
		answers.Add(new KeyValuePair<int, Action>(Time.frameCount, answer));
	}

	internal static void Answer()
	{
		List<KeyValuePair<int, Action>> due = answers.FindAll(a => a.Key < Time.frameCount);
		answers.RemoveAll(a => a.Key < Time.frameCount);
		foreach (KeyValuePair<int, Action> a in due)
		{
			try
			{
				a.Value();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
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
