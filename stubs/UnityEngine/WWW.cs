// Stand-in for the Unity engine: WWW. http(s) really goes over System.Net.Http (standard proxy settings
// apply); file:// reads the file. A coroutine that yields it resumes when it is done.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
	public sealed class WWW : IDisposable, IWaitable
	{
		static readonly HttpClient client = new HttpClient();

		readonly Task task;
		byte[] m_bytes;
		string m_error;

		public WWW(string url)
		{
			task = Task.Run(() => Fetch(url));
		}

		public bool isDone { get { return task.IsCompleted; } }
		bool IWaitable.keepWaiting { get { return !task.IsCompleted; } }

		async Task Fetch(string url)
		{
			try
			{
				if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					string path = Uri.UnescapeDataString(url.Substring("file://".Length));
					m_bytes = File.Exists(path) ? await File.ReadAllBytesAsync(path) : null;
					if (m_bytes == null) m_error = "Couldn't open file " + path;
					return;
				}
				using (HttpResponseMessage response = await client.GetAsync(url))
				{
					m_bytes = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode) m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				m_error = e.GetBaseException().Message;
			}
		}

		public string error { get { return isDone ? m_error : null; } }

		public byte[] bytes
		{
			get
			{
				if (!isDone) throw new InvalidOperationException("WWW is not ready downloading yet");
				return m_bytes ?? new byte[0];
			}
		}

		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }

		/// <summary>
		/// This does nothing and the fetch runs on, whereas Unity's Dispose aborts the request.
		/// </summary>
		public void Dispose() { }

		public static string EscapeURL(string s) { return HttpUtility.UrlEncode(s); }

		public static string UnEscapeURL(string s) { return HttpUtility.UrlDecode(s); }
	}
}
