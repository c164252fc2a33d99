// Stand-in for the native web view plug-in (WebViewController, WebViewHelper): nothing is drawn, but the page given
// loads as far as its script goes. A load answers "onload" through Callback, a script run on the page
// (Unity.<name>(<arguments>)) answers "onloadjs,<name>", getTextareaValue with the text area's value; the answers come
// on the engine loop's next frame, as a device's page sends them. The URL, margins, visibility, the text the page shows
// and its text area's value (what a user types there) are kept.
using System;
using System.Text.Json;
using UnityEngine;

public class WebViewController : MonoBehaviour
{
	public Action<string> Callback;

	public string URL { get; private set; }

	public bool Visible { get; private set; }

	public int[] Margins { get; private set; }

	public string Text { get; private set; }

	public string TextareaValue;

	protected Transform _transform { get { return transform; } }

	public void LoadURL(string url)
	{
		URL = url;
		Answer("onload");
	}

	public void EvaluateJS(string js)
	{
		Debug.Log("WebView: run " + js);
		int open = js.IndexOf('('), close = js.LastIndexOf(')');
		if (!js.StartsWith("Unity.") || open < 0 || close < open) return;
		string name = js.Substring(6, open - 6);
		string[] args;
		try
		{
			args = JsonSerializer.Deserialize<string[]>("[" + js.Substring(open + 1, close - open - 1) + "]");
		}
		catch (JsonException e)
		{
			// The page's script stops at the error: no answer.
			Debug.Log("WebView: script error " + e.Message);
			return;
		}
		if (name == "loadURL") URL = args[0];
		if (name == "loadText" || name == "loadTextarea") Text = args[0];
		if (name == "loadTextarea") TextareaValue = args[0];
		Answer("onloadjs," + name + (name == "getTextareaValue" ? "," + WWW.EscapeURL(TextareaValue ?? "") : ""));
	}

	public void SetMargins(int left, int top, int right, int bottom) { Margins = new int[] { left, top, right, bottom }; }

	public virtual void SetVisibility(bool v) { Visible = v; }

	void Answer(string message)
	{
		PluginCallbacks.Post(() => {
			if (this != null && Callback != null) Callback(message);
		});
	}
}

public static class WebViewHelper
{
	public static void OpenMaintenancePopup(Action onClose) { Debug.Log("WebView: maintenance page"); }
}
