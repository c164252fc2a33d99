// Stand-in for the URLClient plug-in (HTTPClient, HTTPRequest, HTTPResponse, response handlers): real HTTP
// through System.Net.Http, which honours the standard proxy setting (HttpClient.DefaultProxy). A background
// task reads the body; each IsDone poll (the game's coroutines) hands the data received so far to the
// response handler on the polling thread, so a handler sees the body as it arrives.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace URLClient
{
	public enum CachePolicy { NoCache, BypassCache }

	public class Error
	{
		public enum KnownCode { InvaildParameter }

		public readonly string Domain;
		public readonly int Code;
		public readonly string Description;

		public Error(string domain, int code, string description)
		{
			Domain = domain;
			Code = code;
			Description = description;
		}

		public override string ToString() { return Domain + "(" + Code + "): " + Description; }
	}

	public class HTTPRequest
	{
		public string URL;
		public string Method = "GET";
		public byte[] Body;
		public readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public void SetURL(string url) { URL = url; }

		public void SetMethod(string method) { Method = method; }

		public void SetBody(byte[] body) { Body = body; }

		// A header without a name or a value cannot be sent, so it is left out.
		public void SetHeader(string name, string value)
		{
			if (!string.IsNullOrEmpty(name) && value != null) Headers[name] = value;
		}
	}

	public class HTTPResponse
	{
		public readonly int statusCode;
		public readonly NameValueCollection Headers;
		readonly HTTPBufferedResponseHandler handler;

		internal HTTPResponse(int statusCode, NameValueCollection headers, HTTPBufferedResponseHandler handler)
		{
			this.statusCode = statusCode;
			Headers = headers;
			this.handler = handler;
		}

		// The body as text (UTF-8 when no encoding is given); only a memory stream handler keeps the body.
		public string ContentToString(Encoding encoding)
		{
			HTTPResponseMemoryStreamHandler memory = handler as HTTPResponseMemoryStreamHandler;
			if (memory == null) return null;
			return (encoding ?? Encoding.UTF8).GetString(memory.Stream.ToArray());
		}
	}

	public abstract class HTTPBufferedResponseHandler : IDisposable
	{
		public bool allowFollowRedirects = true;
		public int maxRedirectCount = 10;
		public bool allowInvalidSSLCertificates;
		public CachePolicy cachePolicy;
		protected Error _error;

		public Error Error { get { return _error; } }

		protected abstract void OnDidReceiveData(HTTPResponse response, byte[] buffer, ulong length);

		protected virtual void ReleaseResources(bool disposing) { }

		internal void Receive(HTTPResponse response, byte[] buffer, ulong length) { OnDidReceiveData(response, buffer, length); }

		public void Dispose() { ReleaseResources(true); }
	}

	public class HTTPResponseMemoryStreamHandler : HTTPBufferedResponseHandler
	{
		readonly MemoryStream stream = new MemoryStream();

		public MemoryStream Stream { get { return stream; } }

		protected override void OnDidReceiveData(HTTPResponse response, byte[] buffer, ulong length)
		{
			stream.Write(buffer, 0, (int)length);
		}
	}

	public class HTTPClient : IDisposable
	{
		static readonly Dictionary<string, HttpClient> clients = new Dictionary<string, HttpClient>();
		static IWebProxy clientsProxy;

		readonly HTTPRequest request;
		readonly HTTPBufferedResponseHandler handler;
		readonly Queue<object> received = new Queue<object>();
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		TimeSpan timeout = TimeSpan.FromSeconds(60);
		bool started, finished;
		volatile bool stopped;
		Error error;
		HTTPResponse response;

		public HTTPClient(HTTPRequest request, HTTPBufferedResponseHandler responseHandler)
		{
			this.request = request;
			handler = responseHandler;
		}

		public HTTPRequest Request { get { return request; } }

		public HTTPBufferedResponseHandler ResponseHandler { get { return handler; } }

		public HTTPResponse Response { get { return response; } }

		public Error Error { get { return error ?? handler.Error; } }

		// Time allowed to connect and, after that, for each read of the body to bring data.
		public void SetConnectionTimeout(float seconds) { timeout = TimeSpan.FromSeconds(seconds); }

		public bool IsDone
		{
			get
			{
				Start();
				Deliver();
				lock (received) return finished && received.Count == 0;
			}
		}

		// Sends the request; IsDone starts it too when it has not been started.
		public void Start()
		{
			if (started) return;
			started = true;
			if (string.IsNullOrEmpty(request.URL))
			{
				error = new Error("URLClient", (int)Error.KnownCode.InvaildParameter, "No URL set");
				finished = true;
				return;
			}
			var message = new HttpRequestMessage(new HttpMethod(request.Method), request.URL);
			if (request.Body != null) message.Content = new ByteArrayContent(request.Body);
			foreach (KeyValuePair<string, string> h in request.Headers)
				if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
					message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
			// There is no local cache; both policies also ask the caches on the way not to answer.
			message.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true };
			HttpClient http = Shared(handler);
			Task.Run(() => Run(http, message));
		}

		public void Dispose()
		{
			stopped = true;
			cancel.Cancel();
			handler.Dispose();
		}

		static HttpClient Shared(HTTPBufferedResponseHandler settings)
		{
			int redirects = settings.allowFollowRedirects ? Math.Max(1, settings.maxRedirectCount) : 0;
			string key = redirects + "/" + settings.allowInvalidSSLCertificates;
			lock (clients)
			{
				// A changed proxy setting (a test's fixture) needs new connections.
				if (!ReferenceEquals(clientsProxy, HttpClient.DefaultProxy))
				{
					clients.Clear();
					clientsProxy = HttpClient.DefaultProxy;
				}
				HttpClient http;
				if (!clients.TryGetValue(key, out http))
				{
					var h = new HttpClientHandler { AllowAutoRedirect = redirects > 0, UseCookies = false };
					if (redirects > 0) h.MaxAutomaticRedirections = redirects;
					if (settings.allowInvalidSSLCertificates) h.ServerCertificateCustomValidationCallback = delegate { return true; };
					http = new HttpClient(h) { Timeout = Timeout.InfiniteTimeSpan };
					clients[key] = http;
				}
				return http;
			}
		}

		async Task Run(HttpClient http, HttpRequestMessage message)
		{
			try
			{
				cancel.CancelAfter(timeout);
				using (HttpResponseMessage r = await http.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
				{
					var headers = new NameValueCollection();
					foreach (KeyValuePair<string, IEnumerable<string>> h in r.Headers) headers[h.Key] = string.Join(", ", h.Value);
					foreach (KeyValuePair<string, IEnumerable<string>> h in r.Content.Headers) headers[h.Key] = string.Join(", ", h.Value);
					lock (received) received.Enqueue(new HTTPResponse((int)r.StatusCode, headers, handler));
					using (Stream body = await r.Content.ReadAsStreamAsync(cancel.Token))
					{
						for (;;)
						{
							byte[] buffer = new byte[16384];
							cancel.CancelAfter(timeout);
							int n = await body.ReadAsync(buffer, 0, buffer.Length, cancel.Token);
							if (n == 0) break;
							lock (received) received.Enqueue(new ArraySegment<byte>(buffer, 0, n));
						}
					}
				}
			}
			catch (OperationCanceledException)
			{
				if (!stopped) error = new Error("URLClient", 0, "The request timed out: " + message.RequestUri);
			}
			catch (Exception e)
			{
				HttpRequestException he = e as HttpRequestException;
				error = new Error(e.GetType().Name, he == null ? 0 : (int)he.HttpRequestError, e.Message);
			}
			finally
			{
				cancel.CancelAfter(Timeout.Infinite);
				lock (received) finished = true;
			}
		}

		void Deliver()
		{
			for (;;)
			{
				object item;
				lock (received)
				{
					if (received.Count == 0) return;
					item = received.Dequeue();
				}
				if (item is HTTPResponse)
				{
					response = (HTTPResponse)item;
					continue;
				}
				if (stopped) continue;
				var chunk = (ArraySegment<byte>)item;
				handler.Receive(response, chunk.Array, (ulong)chunk.Count);
				// A handler that found an error in the data stops the transfer.
				if (handler.Error != null)
				{
					stopped = true;
					cancel.Cancel();
				}
			}
		}
	}
}
