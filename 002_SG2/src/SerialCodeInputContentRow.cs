/*
 * Wraps a popup's text field for entering a serial code. Load wires the field's formatter,
 * per-character validator and selection handler, and stores the submit callback, so it must run
 * before GetInputCode, Validate or OnSubmit are used. Selecting the field enables the guard
 * collider and hides the placeholder.
 */
using UnityEngine;
using System;

public class SerialCodeInputContentRow : SimpleMessagePopup
{
	protected UIFormattedSysInput _input;
	protected BoxCollider _guardCollider;

	protected Action _OnOKButtonSubmit;

	public void Load ( Action OnOKButtonSubmit )
	{
		_input = _transform.Find("Foreground").GetComponent<UIFormattedSysInput>();
		_input.formatter = FormatString.SeparateInviteIdBySpace;
		_input.validator = Validate;
		_OnOKButtonSubmit = OnOKButtonSubmit;
		var placeHolderTrans = _transform.Find("Placeholder");
		// The placeholder reappears only when the field loses focus while still empty.
		_input.onChangeSelectedState += delegate (bool isSelected) {
			if (_guardCollider != null) {
				_guardCollider.enabled = isSelected;
			}
			if (isSelected == false && string.IsNullOrEmpty(_input.text)) {
				placeHolderTrans.gameObject.SetActive(true);
			} else {
				placeHolderTrans.gameObject.SetActive(false);
			}
		};

		var guardNode = _transform.Find("Guard/Background");
		var guardButton = guardNode.GetComponent<SimpleButton>();
		if (guardButton != null) {
			// The guard collider is looked up only when the guard node carries a SimpleButton, and
			// it starts disabled until the field is selected.
			_guardCollider = guardNode.GetComponent<BoxCollider>();
			if (_guardCollider != null) {
				_guardCollider.enabled = false;
			}
		}
	}

	public string GetInputCode ()
	{
		if (_input == null || string.IsNullOrEmpty(_input.text)) {
			return string.Empty;
		}

		return _input.text;
	}

	protected void OnSubmit ( string inputString ) 
	{
		if( enabled ) {
			_OnOKButtonSubmit();
		}
	}

	protected char Validate ( string currentText, char nextChar ) 
	{
		// Returning '\0' rejects the keystroke, so input stops at maxChars; otherwise the
		// character goes through the numeric filter and, if it survives, is uppercased.
		if(currentText.Length >= _input.maxChars) {
			return '\0';
		}

		nextChar = TextUtils.FilterNonNumeric(nextChar);
		if (nextChar != '\0') {
			nextChar = Char.ToUpper(nextChar);
		}
		return nextChar;
	}
}
