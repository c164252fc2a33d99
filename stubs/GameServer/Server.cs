// Stand-in for the game's API and download server: a small HTTP/1.1 server on 127.0.0.1. It takes the proxy-form
// requests that the game's HTTP makes when pointed at it with the proxy setting, and answers by host and path:
// the API, the asset pack (Range requests answered 206), the status pages and the static pages. The API's HTTPS
// comes as a proxy's CONNECT: the tunnel's TLS ends here, with a certificate for the API host made at the start
// and trusted for this user's .NET programs (the user's root store) until the stop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace GameServer
{
	public class Answer
	{
		public readonly int Status;
		public readonly byte[] Body;
		public readonly string Type;

		public Answer(int status, byte[] body, string type = "application/octet-stream")
		{
			Status = status;
			Body = body ?? new byte[0];
			Type = type;
		}

		public static Answer Text(int status, string text, string type = "text/plain")
		{
			return new Answer(status, Encoding.UTF8.GetBytes(text), type + "; charset=utf-8");
		}
	}

	public class Server
	{
		public const string ApiHost = "api.game-server.example";
		static readonly string[] PageHosts = { "www.game.example", "www.gamesite.example", "www.game-site.example", "www.game-portal.example", "www.shop-rules.example", "hunt-info.example" };

		// The header that carries the auth token: what the Client component has in authHeaderName.
		public string AuthHeader = "X-Auth-Token";
		public TextWriter Log;
		public readonly Master Master;
		public readonly Api Api;
		public readonly Rooms Rooms = new Rooms();
		public int Port { get; private set; }

		TcpListener listener;
		X509Certificate2 certificate, trusted;
		readonly List<TcpClient> open = new List<TcpClient>();

		public Server() : this(Master.BuiltIn())
		{
		}

		public Server(string masterJson)
		{
			Master = new Master(masterJson);
			Api = new Api(Master);
		}

		// Listens on 127.0.0.1 (port 0: a free one) and gives the port.
		public int Start(int port = 0)
		{
			using (RSA key = RSA.Create(2048))
			{
				var request = new CertificateRequest("CN=" + ApiHost, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				var names = new SubjectAlternativeNameBuilder();
				names.AddDnsName(ApiHost);
				request.CertificateExtensions.Add(names.Build());
				X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
				certificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pkcs12), null);
				trusted = X509CertificateLoader.LoadCertificate(made.RawData);
			}
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			using (var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
			{
				roots.Open(OpenFlags.ReadWrite);
				roots.Add(trusted);
			}
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			TcpListener l = listener;
			Task.Run(async () => {
				try
				{
					for (;;)
					{
						TcpClient client = await l.AcceptTcpClientAsync();
						lock (open) open.Add(client);
						_ = Task.Run(() => Serve(client));
					}
				}
				catch (ObjectDisposedException) { }
				catch (SocketException) { }
			});
			return Port;
		}

		public void Stop()
		{
			if (listener != null) listener.Stop();
			listener = null;
			if (trusted != null)
				using (var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
				{
					roots.Open(OpenFlags.ReadWrite);
					roots.Remove(trusted);
				}
			trusted = null;
			lock (open)
			{
				foreach (TcpClient client in open) client.Close();
				open.Clear();
			}
		}

		void Serve(TcpClient client)
		{
			try
			{
				using (client)
				{
					Stream net = client.GetStream();
					var input = new BufferedStream(net);
					string scheme = "http://";
					for (;;)
					{
						string[] line = (ReadLine(input) ?? "").Split(' ');
						if (line.Length < 3) return;
						var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
						for (string h = ReadLine(input); !string.IsNullOrEmpty(h); h = ReadLine(input))
							if (h.IndexOf(':') > 0) headers[h.Substring(0, h.IndexOf(':')).Trim()] = h.Substring(h.IndexOf(':') + 1).Trim();
						// A tunnel to the API host: its requests come through TLS on this connection.
						if (line[0] == "CONNECT")
						{
							if (line[1].Split(':')[0].ToLowerInvariant() != ApiHost) { Write(net, Answer.Text(404, "not found"), null, true); return; }
							Send(net, Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
							var tls = new SslStream(net);
							tls.AuthenticateAsServer(certificate);
							net = tls;
							input = new BufferedStream(tls);
							scheme = "https://";
							continue;
						}
						if (Header(headers, "Expect") == "100-continue") Send(net, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
						byte[] body = new byte[int.Parse(Header(headers, "Content-Length") ?? "0")];
						for (int read = 0, n; read < body.Length; read += n)
							if ((n = input.Read(body, read, body.Length - read)) == 0) return;
						Uri uri = line[1].StartsWith("/") ? new Uri(scheme + Header(headers, "Host") + line[1]) : new Uri(line[1]);
						Answer answer;
						try
						{
							answer = Route(line[0], uri.Host.ToLowerInvariant(), uri.AbsolutePath, headers, body);
						}
						catch (Exception e)
						{
							Console.Error.WriteLine(e);
							answer = Answer.Text(500, e.Message);
						}
						if (Log != null) Log.WriteLine(line[0] + " " + uri + " " + answer.Status);
						bool close = line[2] == "HTTP/1.0" || "close".Equals(Header(headers, "Connection"), StringComparison.OrdinalIgnoreCase);
						Write(net, answer, Header(headers, "Range"), close);
						if (close) return;
					}
				}
			}
			catch (IOException) { }
			catch (ObjectDisposedException) { }
			catch (System.Security.Authentication.AuthenticationException) { }
			finally
			{
				lock (open) open.Remove(client);
			}
		}

		Answer Route(string method, string host, string path, Dictionary<string, string> headers, byte[] body)
		{
			if (host == ApiHost && method == "POST" && path.StartsWith("/api/"))
				return Api.Call(path.Substring("/api/".Length), Header(headers, AuthHeader), body);
			if (host == Rooms.Host && method == "POST") return Rooms.Call(path, body);
			if (host == ApiHost && path == "/assets/" + Master.Data.version)
				return new Answer(200, Master.Pack);
			// ScreenController reads these: anything but "true" means neither in review nor beta.
			if ((host == "www.app-status.example" || host == "www.gamesite.example") && (path == "/status/review" || path == "/status/beta"))
				return Answer.Text(200, "false");
			if (Array.IndexOf(PageHosts, host) >= 0)
				return Answer.Text(200, "<html><body><p>" + WebUtility.HtmlEncode(host + path) + "</p></body></html>", "text/html");
			return Answer.Text(404, "not found");
		}

		static string Header(Dictionary<string, string> headers, string name)
		{
			string value;
			return name != null && headers.TryGetValue(name, out value) ? value : null;
		}

		static string ReadLine(Stream input)
		{
			var line = new StringBuilder();
			for (int c = input.ReadByte(); c >= 0; c = input.ReadByte())
			{
				if (c == '\n') return line.ToString().TrimEnd('\r');
				line.Append((char)c);
			}
			return line.Length > 0 ? line.ToString() : null;
		}

		static void Write(Stream net, Answer answer, string range, bool close)
		{
			int status = answer.Status;
			byte[] body = answer.Body;
			string extra = "";
			if (range != null && status == 200 && range.StartsWith("bytes="))
			{
				string[] ends = range.Substring("bytes=".Length).Split('-');
				long from = 0, to = 0;
				bool hasFrom = long.TryParse(ends[0], out from), hasTo = ends.Length > 1 && long.TryParse(ends[1], out to);
				if (!hasFrom) { from = hasTo ? body.Length - to : 0; to = body.Length - 1; }
				else if (!hasTo) to = body.Length - 1;
				if (from < 0 || from > to || from >= body.Length)
				{
					status = 416;
					extra = "Content-Range: bytes */" + body.Length + "\r\n";
					body = new byte[0];
				}
				else
				{
					to = Math.Min(to, body.Length - 1);
					extra = "Content-Range: bytes " + from + "-" + to + "/" + body.Length + "\r\n";
					body = new ArraySegment<byte>(body, (int)from, (int)(to - from + 1)).ToArray();
					status = 206;
				}
			}
			string head = "HTTP/1.1 " + status + " " + Reason(status) + "\r\nContent-Type: " + answer.Type + "\r\nContent-Length: " + body.Length +
				"\r\n" + extra + "Connection: " + (close ? "close" : "keep-alive") + "\r\n\r\n";
			Send(net, Encoding.ASCII.GetBytes(head));
			Send(net, body);
		}

		static void Send(Stream net, byte[] bytes)
		{
			net.Write(bytes, 0, bytes.Length);
			net.Flush();
		}

		static string Reason(int status)
		{
			switch (status)
			{
				case 200: return "OK";
				case 206: return "Partial Content";
				case 400: return "Bad Request";
				case 401: return "Unauthorized";
				case 403: return "Forbidden";
				case 404: return "Not Found";
				case 416: return "Range Not Satisfiable";
				default: return "Error";
			}
		}
	}
}
