/*
 * Types a line's text into its label, one more character every 0.08 seconds after StartShow,
 * moving from None to UpdateText to Complete. ShowFullText skips straight to Complete.
 */
using UnityEngine;

public class TalkTextController : MonoBehaviour {
	public const float NEXT_LETTER_ENABLE_TIME = 0.08f;
	public const float ALLY_TALK_TEXT_ANCHOR_X = -200f;
    

	public enum TalkTextState {
		UpdateText = 0,
		Complete,
		None = -1
	}

	private UISysFontLabel _ballonText;
	private string _contentsFullText;
	private float _showStartTime;
	private TalkTextState _textState;
		
	// Public property
	public TalkTextState TextState {
		get {
			return _textState;
		}
	}			
		
	// Unity method
	private void Update () {
		if (_textState == TalkTextState.UpdateText) {
			float elapsedTime = Time.time - _showStartTime;
			// At 0.41 seconds after StartShow, floor(0.41 / 0.08) = 5, so the first five
			// characters show. A count past the end of the text is cut off there.
			int enableLength = Mathf.FloorToInt(elapsedTime/NEXT_LETTER_ENABLE_TIME);
			
			if (enableLength > 0) {
				char[] fullText = _contentsFullText.ToCharArray();
				string currentText = string.Empty;
				for (int i = 0; i <= enableLength - 1; i++) {
					if(i >= fullText.Length){
						break;
					}
					currentText += fullText[i];
				}
				_ballonText.Text = currentText;
				
				// Complete once the whole text shows; an empty text completes after its first 0.08
				// seconds.
				if (currentText == _contentsFullText) {
					_textState = TalkTextState.Complete;
				}
			}
		}
	}
	
	// Public method
	public void Initialize (SG2.MasterQuestDialogLineData lineData) {
		_ballonText = GetComponent<UISysFontLabel>();
		_contentsFullText = (string)lineData.line;
		
		// Type 1 speakers get their text anchor offset set to -200 pixels.
		if (lineData.actor.type == 1) {
			UIAnchorEx anchorEx = _ballonText.gameObject.GetComponent<UIAnchorEx>();
			if (anchorEx != null) {
				anchorEx.pixelOffset.x = ALLY_TALK_TEXT_ANCHOR_X;
			}
		}
		
		// None keeps Update idle until StartShow.
		_textState = TalkTextState.None;
	}
	
	public void StartShow () {
		_showStartTime = Time.time;
		_textState = TalkTextState.UpdateText;
	}
	
	public void ShowFullText () {
		_ballonText.Text = _contentsFullText;
		_textState = TalkTextState.Complete;
	}
}
