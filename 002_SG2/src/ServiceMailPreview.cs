/*
 * Extends the message popup with a web-view field that shows mail text or takes text input. Each
 * call passes its callback to the field and does nothing when no field is assigned.
 */
using UnityEngine;
using SG2;

public class ServiceMailPreview : SimpleMessagePopup {
	//for IOS WebView
	public WebViewField webViewField;
	
	public void UpdateText (string text, System.Action callback) {
		if( webViewField != null ) {
			webViewField.SetupTextField (callback, text, "left", "bold");
		}
	}
	
	/// <summary>
	/// Starts with an empty value. The defaults are an empty placeholder and a maxLength of 0.
	/// </summary>
	public void UpdateInput (System.Action callback, string placeholder = "", uint maxLength = 0) {
		if( webViewField != null ) {
			webViewField.SetupInputField ( callback,  string.Empty, placeholder, maxLength, "left", "normal");
		}
	}
	
	public void GetInput (System.Action<string> callback) {
		if( webViewField != null ) {
			webViewField.GetInputFieldText (callback);
		}
	}
}
