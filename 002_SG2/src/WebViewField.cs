/*
 * Hosts a native web view over an NGUI widget and drives a local container page through JavaScript
 * to show a URL, static text or an editable text area. Each Setup method stores a script in _js,
 * adds a one-shot handler for the matching onloadjs reply, and reloads the container hidden; when
 * the page reports onload the pending script runs once, and its reply calls the caller's callback.
 * LateUpdate keeps the view's margins matched to the widget's on-screen rectangle.
 */
using System;
using UnityEngine;

public class WebViewField : WebViewController
{
	public delegate void OnDidLoadHandler();

	protected delegate void OnDidLoadJSHandler(string name, string val);

	public delegate void OnReceiveScreenChangeRequestHandler(string destinationKey, string destinationParam);

	protected bool _initialized;

	protected string _fileName = "file:///android_asset/container.html";

	protected string _js;

	protected string _inputFieldText;

	public float TextSize = 1f;

	public float LineHeight = 1f;

	public Color TextColor = Color.black;

	public Color BackgroundColor = Color.clear;

	/// <summary>
	/// Margins start at values no clamped margin can equal, so the first UpdateMargin always pushes
	/// margins to the view.
	/// </summary>
	protected int _ml = int.MaxValue;

	protected int _mr = int.MinValue;

	protected int _mb = int.MinValue;

	protected int _mt = int.MaxValue;

	protected int _tw = 1;

	protected int _th = 1;

	protected float _ratio = 1f;

	protected Camera _uiCamera;

	public string InputFieldText
	{
		get
		{
			return _inputFieldText;
		}
	}

	public event OnDidLoadHandler OnDidLoad;

	protected event OnDidLoadJSHandler OnDidLoadJS;

	public event OnReceiveScreenChangeRequestHandler OnReceiveScreenChangeRequest;

	protected void InitWebView()
	{
		_initialized = true;
		UIRoot uIRoot = NGUITools.FindInParents<UIRoot>(base.gameObject);
		// Scales text to screen pixels: a 1920 pixel screen with manualHeight 960 gives 1920 / 960
		// / 2 = 1.
		_ratio = (float)Screen.height / (float)uIRoot.manualHeight;
		_ratio /= 2f;
		Callback = OnWebViewCallBack;
		UpdateMargin();
	}

	protected void ReloadURL()
	{
		// Hidden first; it becomes visible again in OnWebViewLoad or in the URL setup handler.
		SetVisibility(false);
		LoadURL(_fileName);
		UpdateMargin();
	}

	/// <summary>
	/// Messages from the page are comma-separated, with the command first. Each field is
	/// unescaped after splitting, so an escaped comma inside a value stays in that value.
	/// </summary>
	protected void OnWebViewCallBack(string msg)
	{
		if (string.IsNullOrEmpty(msg))
		{
			return;
		}
		string[] array = msg.Split(new string[1] { "," }, StringSplitOptions.None);
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = WWW.UnEscapeURL(array[i]);
		}
		if (array.Length <= 0)
		{
			return;
		}
		// Commands handled are onload, onloadjs with a name and optional value, changeScreen with
		// a key and optional parameter, openBrowser with a URL, and openMailerForQA; anything
		// else, or too few fields, is ignored.
		string text = array[0];
		string text2;
		if (text == "onload")
		{
			OnWebViewLoad();
		}
		else if (text == "onloadjs" && array.Length >= 2)
		{
			string text3 = array[1];
			string text4 = string.Empty;
			if (array.Length >= 3 && !string.IsNullOrEmpty(array[2]))
			{
				text4 = array[2];
			}
			if (text3 == "getTextareaValue")
			{
				// Stored before the handlers run so GetInputFieldText's callback reads the new
				// value.
				_inputFieldText = text4;
			}
			OnWebViewLoadJS(text3, text4);
		}
		else if (text == "changeScreen" && array.Length >= 2)
		{
			if (this.OnReceiveScreenChangeRequest != null)
			{
				text2 = array[1];
				string destinationParam = string.Empty;
				if (array.Length >= 3)
				{
					destinationParam = array[2];
				}
				text2 = text2.Trim();
				destinationParam = destinationParam.Trim();
				this.OnReceiveScreenChangeRequest(text2, destinationParam);
			}
		}
		else if (text == "openBrowser" && array.Length >= 2)
		{
			// The URL is unescaped a second time here, on top of the unescape already applied to
			// each field.
			Application.OpenURL(WWW.UnEscapeURL(array[1]));
		}
		else if (text == "openMailerForQA" && this.OnReceiveScreenChangeRequest != null)
		{
			// Passed on as a screen change to the fixed key unsolved with no parameter, only when
			// a listener exists.
			text2 = "unsolved";
			this.OnReceiveScreenChangeRequest(text2, string.Empty);
		}
	}

	protected void OnWebViewLoad()
	{
		// With no pending script the page is ready, so the view is shown and OnDidLoad fires;
		// otherwise _js is cleared before evaluating, so the script runs only once per Setup.
		if (string.IsNullOrEmpty(_js))
		{
			SetVisibility(true);
			if (this.OnDidLoad != null)
			{
				this.OnDidLoad();
			}
		}
		else
		{
			string text = _js;
			_js = null;
			EvaluateJS(text);
		}
	}

	protected void OnWebViewLoadJS(string name, string val)
	{
		if (this.OnDidLoadJS != null)
		{
			this.OnDidLoadJS(name, val);
		}
	}

	public void SetupURL(string url, Action callback)
	{
		InitWebView();
		_js = string.Format("Unity.loadURL({0});", HTMLUtils.GetJavaScriptString(url));
		OnDidLoadJSHandler del = null;
		del = delegate(string name, string val)
		{
			// The del check and the self-removal make the handler fire at most once; of the Setup
			// methods, only the URL one makes the view visible here.
			if (del != null && name == "loadURL")
			{
				this.OnDidLoadJS = (OnDidLoadJSHandler)Delegate.Remove(this.OnDidLoadJS, del);
				del = null;
				SetVisibility(true);
				callback();
			}
		};
		this.OnDidLoadJS = (OnDidLoadJSHandler)Delegate.Combine(this.OnDidLoadJS, del);
		ReloadURL();
	}

	public void SetupTextField(Action callback, string str, string alignment = "left", string fontWeight = "bold")
	{
		InitWebView();
		// TextSize is multiplied by _ratio before it is sent to the page.
		_js = string.Format("Unity.loadText({0},\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\");", HTMLUtils.GetJavaScriptString(HTMLUtils.HTMLText(str)), TextSize * _ratio, HTMLUtils.HexColor(TextColor), HTMLUtils.HexColor(BackgroundColor), LineHeight, alignment, fontWeight);
		OnDidLoadJSHandler del = null;
		del = delegate(string name, string val)
		{
			if (del != null && name == "loadText")
			{
				this.OnDidLoadJS = (OnDidLoadJSHandler)Delegate.Remove(this.OnDidLoadJS, del);
				del = null;
				callback();
			}
		};
		this.OnDidLoadJS = (OnDidLoadJSHandler)Delegate.Combine(this.OnDidLoadJS, del);
		ReloadURL();
	}

	public void SetupInputField(Action callback, string str, string placeholder = "", uint maxLength = 0u, string alignment = "left", string fontWeight = "bold")
	{
		InitWebView();
		_js = string.Format("Unity.loadTextarea({0},\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\",\"{7}\",\"{8}\");", HTMLUtils.GetJavaScriptString(HTMLUtils.HTMLText(str)), placeholder, maxLength, TextSize * _ratio, HTMLUtils.HexColor(TextColor), HTMLUtils.HexColor(BackgroundColor), LineHeight, alignment, fontWeight);
		OnDidLoadJSHandler del = null;
		del = delegate(string name, string val)
		{
			if (del != null && name == "loadTextarea")
			{
				this.OnDidLoadJS = (OnDidLoadJSHandler)Delegate.Remove(this.OnDidLoadJS, del);
				del = null;
				callback();
			}
		};
		this.OnDidLoadJS = (OnDidLoadJSHandler)Delegate.Combine(this.OnDidLoadJS, del);
		ReloadURL();
	}

	public void GetInputFieldText(Action<string> callback)
	{
		OnDidLoadJSHandler del = null;
		del = delegate(string name, string val)
		{
			if (del != null && name == "getTextareaValue")
			{
				this.OnDidLoadJS = (OnDidLoadJSHandler)Delegate.Remove(this.OnDidLoadJS, del);
				del = null;
				callback(_inputFieldText);
			}
		};
		this.OnDidLoadJS = (OnDidLoadJSHandler)Delegate.Combine(this.OnDidLoadJS, del);
		// The page answers with onloadjs, getTextareaValue and the value, which the handler above
		// turns into the callback.
		EvaluateJS("Unity.getTextareaValue();");
	}

	protected void UpdateMargin()
	{
		if (!_initialized || _transform == null)
		{
			return;
		}
		if (_uiCamera == null)
		{
			_uiCamera = NGUITools.FindCameraForLayer(base.gameObject.layer);
			if (_uiCamera == null)
			{
				return;
			}
		}
		int width = Screen.width;
		int height = Screen.height;
		// Corners of the widget's unit quad are turned into screen pixels; screen y grows upward,
		// so the top margin is the height minus the upper corner's y.
		Vector3 vector = _transform.TransformPoint(new Vector3(-0.5f, -0.5f, 0f));
		Vector3 vector2 = _transform.TransformPoint(new Vector3(0.5f, 0.5f, 0f));
		vector = _uiCamera.WorldToScreenPoint(vector);
		vector2 = _uiCamera.WorldToScreenPoint(vector2);
		int num = (int)vector.x;
		int num2 = height - (int)vector2.y;
		int num3 = width - (int)vector2.x;
		int num4 = (int)vector.y;
		// Example on a 1080 x 1920 screen: corners (100, 200) and (980, 1700) give left 100, top
		// 220, right 100, bottom 200, and an 880 by 1500 view.
		num = Mathf.Clamp(num, 0, width - 1);
		num2 = Mathf.Clamp(num2, 0, height - 1);
		num3 = Mathf.Clamp(num3, 0, width - num - 1);
		num4 = Mathf.Clamp(num4, 0, height - num2 - 1);
		// SetMargins is called only when a margin changed, since this runs every frame from
		// LateUpdate.
		if (num != _ml || num3 != _mr || num4 != _mb || num2 != _mt)
		{
			_ml = num;
			_mr = num3;
			_mb = num4;
			_mt = num2;
			_tw = width - (num + num3);
			_th = height - (num2 + num4);
			SetMargins(num, num2, num3, num4);
		}
	}

	protected void LateUpdate()
	{
		UpdateMargin();
	}

	public override void SetVisibility(bool v)
	{
		base.SetVisibility(v);
	}
}
