// Stand-in for the realtime server that the game's Photon networking talks to: the rooms, held here so that players in
// two processes meet. The Photon stand-in (stubs/Photon) posts its operations as JSON to Host (/ops: those asked
// together, in order), and long-polls /poll for its events in order. Property and RPC values are kept as the client
// wrote them; only equality of the expected properties of a random join is read. A player that stops polling is dropped
// at the first call after it has not polled for Timeout: as its last poll is held up to Wait and the others' calls come
// at least every Wait, 12 to 20 s after its run ends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
	public class Rooms
	{
		public const string Host = "realtime.game-server.example";
		static readonly TimeSpan Wait = TimeSpan.FromSeconds(4), Timeout = TimeSpan.FromSeconds(12);

		class Peer
		{
			public int Actor;
			public string Name = "";
			public JsonObject Props = new JsonObject();
			public Room Room;
			public bool InLobby, Closed;
			public DateTime Seen = DateTime.UtcNow;
			public int Seq;
			public string Listing;
			public readonly List<JsonObject> Events = new List<JsonObject>();
		}

		class Room
		{
			public string Name;
			public int Max;
			public bool Open, Visible;
			public string[] LobbyKeys;
			public JsonObject Props;
			public readonly List<Peer> Players = new List<Peer>();
			public Peer Master;
		}

		readonly object gate = new object();
		readonly Dictionary<int, Peer> peers = new Dictionary<int, Peer>();
		readonly List<Room> rooms = new List<Room>();
		int lastActor;

		public Answer Call(string path, byte[] body)
		{
			JsonObject q = body.Length > 0 ? (JsonObject)JsonNode.Parse(body) : new JsonObject();
			lock (gate)
			{
				Sweep();
				if (path == "/connect")
				{
					var peer = new Peer { Actor = ++lastActor, InLobby = true };
					peers[peer.Actor] = peer;
					Push(peer, Event("lobby"));
					Lobby();
					return Json(new JsonObject { ["actor"] = peer.Actor });
				}
				Peer p;
				if (!peers.TryGetValue((int)q["actor"], out p)) return Answer.Text(404, "no such player");
				if (path == "/poll") return Poll(p, (int)q["after"]);
				// The operations a player sent together, in order; the others' polls see all their events at once.
				foreach (JsonNode op in path == "/ops" ? q["ops"].AsArray() : new JsonArray(q.DeepClone()))
					if (!p.Closed) Operate(p, (string)op["op"] ?? path.TrimStart('/'), (JsonObject)op);
				Lobby();
				return Json(new JsonObject());
			}
		}

		void Operate(Peer p, string op, JsonObject q)
		{
			switch (op)
			{
				case "create":
				{
					string name = (string)q["name"];
					if (rooms.Exists(r => r.Name == name)) { Failed(p, "OnPhotonCreateRoomFailed", 1, "room name taken"); return; }
					var room = new Room { Name = name, Max = (int)q["max"], Open = (bool)q["open"], Visible = (bool)q["visible"], Props = Copy(q["props"]),
						LobbyKeys = q["lobbyKeys"].AsArray().Select(k => (string)k).ToArray() };
					rooms.Add(room);
					Enter(p, room, q, true);
					return;
				}
				case "join":
				{
					Room room = rooms.Find(r => r.Name == (string)q["name"]);
					if (room == null) Failed(p, "OnPhotonJoinRoomFailed", 2, "no such room");
					else if (!room.Open) Failed(p, "OnPhotonJoinRoomFailed", 3, "room closed");
					else if (Full(room)) Failed(p, "OnPhotonJoinRoomFailed", 4, "room full");
					else Enter(p, room, q, false);
					return;
				}
				case "random":
				{
					int max = (int)q["max"];
					JsonObject expected = q["expected"] as JsonObject ?? new JsonObject();
					Room room = rooms.Find(r => r.Open && r.Visible && !Full(r) && (max == 0 || r.Max == max)
						&& expected.All(e => r.LobbyKeys.Contains(e.Key) && JsonNode.DeepEquals(r.Props[e.Key], e.Value)));
					if (room == null) Failed(p, "OnPhotonRandomJoinFailed", 5, "no open room matches");
					else Enter(p, room, q, false);
					return;
				}
				case "leave":
					Exit(p);
					Push(p, Event("left"));
					p.InLobby = true;
					Push(p, Event("lobby"));
					return;
				case "leave-lobby":
					p.InLobby = false;
					Push(p, Event("left-lobby"));
					return;
				case "props":
				{
					int target = (int)q["target"];
					JsonObject props = target == 0 ? p.Room?.Props : p.Room?.Players.Find(o => o.Actor == target)?.Props;
					if (props == null) return;
					foreach (KeyValuePair<string, JsonNode> change in (JsonObject)q["changes"])
					{
						props.Remove(change.Key);
						if (change.Value != null) props[change.Key] = change.Value.DeepClone();
					}
					ToRoom(p.Room, null, Event("props", ("target", target), ("from", p.Actor), ("changes", q["changes"].DeepClone())));
					return;
				}
				case "room":
					if (p.Room == null) return;
					p.Room.Open = (bool)q["open"];
					p.Room.Visible = (bool)q["visible"];
					ToRoom(p.Room, p, Event("room", ("open", p.Room.Open), ("visible", p.Room.Visible)));
					return;
				case "rpc":
					if (p.Room != null) ToRoom(p.Room, p, Event("rpc", ("view", q["view"].DeepClone()), ("method", q["method"].DeepClone()), ("args", q["args"].DeepClone())));
					return;
				case "close":
				{
					Peer kicked;
					if (p.Room == null || p.Room.Master != p || !peers.TryGetValue((int)q["target"], out kicked) || kicked.Room != p.Room) return;
					Exit(kicked);
					kicked.Closed = true;
					Push(kicked, Event("closed"));
					return;
				}
				case "disconnect":
					Exit(p);
					peers.Remove(p.Actor);
					return;
			}
		}

		static bool Full(Room room) { return room.Max > 0 && room.Players.Count >= room.Max; }

		void Enter(Peer p, Room room, JsonObject q, bool created)
		{
			Exit(p);
			p.InLobby = false;
			p.Name = (string)q["player"] ?? "";
			p.Props = Copy(q["playerProps"]);
			room.Players.Add(p);
			if (room.Master == null) room.Master = p;
			p.Room = room;
			ToRoom(room, p, Event("enter", ("player", Player(p))));
			var players = new JsonArray();
			foreach (Peer o in room.Players) players.Add(Player(o));
			Push(p, Event("joined", ("created", created), ("name", room.Name), ("max", room.Max), ("open", room.Open), ("visible", room.Visible),
				("props", room.Props.DeepClone()), ("master", room.Master.Actor), ("players", players)));
		}

		// Takes the player out of its room; the others see it go, and a new master if it was the master.
		void Exit(Peer p)
		{
			Room room = p.Room;
			if (room == null) return;
			p.Room = null;
			room.Players.Remove(p);
			if (room.Players.Count == 0)
			{
				rooms.Remove(room);
				return;
			}
			if (room.Master == p) room.Master = room.Players[0];
			ToRoom(room, null, Event("exit", ("actor", p.Actor), ("master", room.Master.Actor)));
		}

		// A failed create or join: the callback with a code and text of this stand-in's own (the game reads neither).
		void Failed(Peer p, string callback, int code, string message)
		{
			Push(p, Event("failed", ("callback", callback), ("code", code), ("message", message)));
		}

		// Each player in the lobby is sent the room list when it has changed for it.
		void Lobby()
		{
			var list = new JsonArray();
			foreach (Room r in rooms.Where(r => r.Visible))
			{
				var shown = new JsonObject();
				foreach (string key in r.LobbyKeys)
					if (r.Props.ContainsKey(key)) shown[key] = r.Props[key]?.DeepClone();
				list.Add(new JsonObject { ["name"] = r.Name, ["count"] = r.Players.Count, ["max"] = r.Max, ["props"] = shown });
			}
			string listing = list.ToJsonString();
			foreach (Peer p in peers.Values)
				if (p.InLobby && !p.Closed && p.Listing != listing)
				{
					p.Listing = listing;
					Push(p, Event("rooms", ("rooms", JsonNode.Parse(listing))));
				}
		}

		Answer Poll(Peer p, int after)
		{
			p.Seen = DateTime.UtcNow;
			p.Events.RemoveAll(e => (int)e["seq"] <= after);
			DateTime end = DateTime.UtcNow + Wait;
			while (p.Events.Count == 0 && DateTime.UtcNow < end && peers.ContainsKey(p.Actor))
				Monitor.Wait(gate, end - DateTime.UtcNow);
			p.Seen = DateTime.UtcNow;
			return Json(new JsonObject { ["events"] = new JsonArray(p.Events.Select(e => e.DeepClone()).ToArray()) });
		}

		// Drops the players that have not polled for a while, as a lost connection.
		void Sweep()
		{
			DateTime now = DateTime.UtcNow;
			foreach (Peer p in peers.Values.Where(p => now - p.Seen > Timeout).ToList())
			{
				Exit(p);
				peers.Remove(p.Actor);
			}
		}

		void ToRoom(Room room, Peer except, JsonObject e)
		{
			foreach (Peer o in room.Players)
				if (o != except) Push(o, (JsonObject)e.DeepClone());
		}

		void Push(Peer p, JsonObject e)
		{
			e["seq"] = ++p.Seq;
			p.Events.Add(e);
			Monitor.PulseAll(gate);
		}

		static JsonObject Player(Peer p)
		{
			return new JsonObject { ["actor"] = p.Actor, ["name"] = p.Name, ["props"] = p.Props.DeepClone() };
		}

		static JsonObject Event(string name, params (string, JsonNode)[] fields)
		{
			var e = new JsonObject { ["event"] = name };
			foreach ((string key, JsonNode value) in fields) e[key] = value;
			return e;
		}

		static JsonObject Copy(JsonNode node)
		{
			return node is JsonObject o ? (JsonObject)o.DeepClone() : new JsonObject();
		}

		static Answer Json(JsonObject o)
		{
			return new Answer(200, Encoding.UTF8.GetBytes(o.ToJsonString()), "application/json");
		}
	}
}
