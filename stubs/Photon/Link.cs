// Stand-in for Photon: the connection to the realtime server, which the game server stand-in holds (its Rooms). The
// operations are posted as JSON over System.Net.Http (so the proxy setting, HttpClient.DefaultProxy or http_proxy,
// takes them to the server stand-in), those asked within a send interval together, in the order asked; a background
// thread long-polls the player's events. Both only queue what comes back: PhotonNetwork takes it on the engine loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using ExitGames.Client.Photon;

internal sealed class Link
{
	public const string Host = "realtime.game-server.example";
	static readonly TimeSpan Patience = TimeSpan.FromSeconds(5), Interval = TimeSpan.FromMilliseconds(20);
	readonly List<JsonObject> pending = new List<JsonObject>();

	public readonly ConcurrentQueue<JsonObject> Inbox = new ConcurrentQueue<JsonObject>();
	readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
	Task chain;
	int actor;
	volatile bool closed;

	public Link()
	{
		chain = Task.Run(Connect);
	}

	// Sends after every operation asked before has been answered. As Photon sends what was asked at its send interval,
	// the operations asked within one go together, in order: the others take them in one frame.
	public void Post(string operation, JsonObject body)
	{
		body["op"] = operation;
		lock (Inbox)
		{
			pending.Add(body);
			if (pending.Count == 1) chain = chain.ContinueWith(_ =>
			{
				Thread.Sleep(Interval);
				var ops = new JsonArray();
				lock (Inbox)
				{
					foreach (JsonObject op in pending) ops.Add(op);
					pending.Clear();
				}
				Send("ops", new JsonObject { ["ops"] = ops });
			});
		}
	}

	// The next event, if any; the events of one poll are queued together, so a frame takes them all or none.
	public bool Next(out JsonObject e)
	{
		lock (Inbox) return Inbox.TryDequeue(out e);
	}

	// Says goodbye to the server after the operations asked before, then queues "disconnected".
	public void Close()
	{
		lock (Inbox) chain = chain.ContinueWith(_ =>
		{
			Send("disconnect", new JsonObject());
			Stop("disconnected");
		});
	}

	void Connect()
	{
		try
		{
			actor = (int)Call("connect", new JsonObject())["actor"];
			Local("connected", actor);
			new Thread(Poll) { IsBackground = true, Name = "Photon poll" }.Start();
		}
		catch (Exception e)
		{
			Stop("connect-failed", e.Message);
		}
	}

	void Send(string operation, JsonObject body)
	{
		if (closed) return;
		body["actor"] = actor;
		try
		{
			Call(operation, body);
		}
		catch (Exception e)
		{
			Stop("lost", e.Message);
		}
	}

	// Fetches the events in order; a server that does not know this player any more, or one that stays out of
	// reach, ends the connection.
	void Poll()
	{
		int after = 0;
		DateTime failing = DateTime.MaxValue;
		while (!closed)
		{
			try
			{
				JsonArray events = Call("poll", new JsonObject { ["actor"] = actor, ["after"] = after })["events"].AsArray();
				lock (Inbox)
					foreach (JsonNode e in events)
					{
						after = (int)e["seq"];
						if (closed) break;
						if ((string)e["event"] == "closed") closed = true;
						Inbox.Enqueue((JsonObject)e.DeepClone());
					}
				failing = DateTime.MaxValue;
			}
			catch (Exception e)
			{
				if (closed) break;
				HttpRequestException h = e as HttpRequestException;
				if (failing == DateTime.MaxValue) failing = DateTime.UtcNow;
				if ((h != null && h.StatusCode == HttpStatusCode.NotFound) || DateTime.UtcNow - failing > Patience) Stop("lost", e.Message);
				else Thread.Sleep(200);
			}
		}
		http.Dispose();
	}

	JsonObject Call(string path, JsonObject body)
	{
		var content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
		using (HttpResponseMessage r = http.Send(new HttpRequestMessage(HttpMethod.Post, "http://" + Host + "/" + path) { Content = content }))
		{
			r.EnsureSuccessStatusCode();
			return (JsonObject)JsonNode.Parse(r.Content.ReadAsStream());
		}
	}

	void Local(string name, JsonNode detail = null)
	{
		Inbox.Enqueue(new JsonObject { ["event"] = name, ["detail"] = detail });
	}

	// Ends the connection with that event; a loss after the end is none.
	void Stop(string name, JsonNode detail = null)
	{
		lock (Inbox)
		{
			if (closed && name == "lost") return;
			closed = true;
		}
		Local(name, detail);
		http.Dispose();
	}
}

// Stand-in for Photon's serialization of property and RPC values: the types the game sends, tagged so that
// they read back as the same types. An enum goes as its int, as the game reads it back with a cast.
internal static class Wire
{
	public static JsonNode Write(object value)
	{
		if (value == null) return null;
		if (value is Enum) value = Convert.ToInt32(value);
		switch (value)
		{
			case bool b: return new JsonArray("b", b);
			case int i: return new JsonArray("i", i);
			case long l: return new JsonArray("l", l);
			case float f: return new JsonArray("f", f);
			case double d: return new JsonArray("d", d);
			case string s: return new JsonArray("s", s);
			case int[] ints: return new JsonArray("i[]", List(ints));
			case string[] strings: return new JsonArray("s[]", List(strings));
		}
		throw new ArgumentException("cannot serialize(): " + value.GetType());
	}

	public static object Read(JsonNode node)
	{
		if (node == null) return null;
		JsonNode v = node[1];
		switch ((string)node[0])
		{
			case "b": return (bool)v;
			case "i": return (int)v;
			case "l": return (long)v;
			case "f": return (float)v;
			case "d": return (double)v;
			case "s": return (string)v;
			case "i[]": return Array.ConvertAll(v.AsArray().ToArray(), n => (int)n);
			default: return Array.ConvertAll(v.AsArray().ToArray(), n => (string)n);
		}
	}

	public static JsonObject Write(Hashtable table)
	{
		var o = new JsonObject();
		if (table != null)
			foreach (KeyValuePair<object, object> pair in table) o[(string)pair.Key] = Write(pair.Value);
		return o;
	}

	public static Hashtable Table(JsonNode node)
	{
		var table = new Hashtable();
		foreach (KeyValuePair<string, JsonNode> pair in node.AsObject()) table[pair.Key] = Read(pair.Value);
		return table;
	}

	static JsonArray List<T>(T[] values)
	{
		var a = new JsonArray();
		foreach (T v in values) a.Add(JsonValue.Create(v));
		return a;
	}
}
