// Stand-in for the native web view plug-in (WebViewController, WebViewHelper): the URL, margins and
// visibility the game sets are kept; no page is loaded, so no page message comes back through Callback.
using System;
using UnityEngine;

public class WebViewController : MonoBehaviour
{
	public Action<string> Callback;

	public string URL { get; private set; }

	public bool Visible { get; private set; }

	public int[] Margins { get; private set; }

	protected Transform _transform { get { return transform; } }

	public void LoadURL(string url) { URL = url; }

	public void EvaluateJS(string js) { Debug.Log("WebView: no page to run " + js); }

	public void SetMargins(int left, int top, int right, int bottom) { Margins = new int[] { left, top, right, bottom }; }

	public virtual void SetVisibility(bool v) { Visible = v; }
}

public static class WebViewHelper
{
	public static void OpenMaintenancePopup(Action onClose) { Debug.Log("WebView: maintenance page"); }
}
