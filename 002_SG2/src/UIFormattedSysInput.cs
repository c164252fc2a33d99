/*
 * An input field that keeps the raw text and shows the formatter's output on a child
 * UISysFontLabel. Each NGUI OnInput chunk is applied one character at a time to a working copy.
 * That copy is then assigned through the text setter, which refreshes the label; OnSelect only
 * forwards the selection state.
 */
using UnityEngine;

/// <summary>
/// 入力した文字列 (text) を formatter で整形して UISysFontLabel に表示する入力欄。
/// 1文字ごとに validator を通し、'\0' が返れば入力しない。
/// 選択状態と入力は NGUI の OnSelect / OnInput で受け取る。
/// </summary>
public class UIFormattedSysInput : MonoBehaviour
{
	public delegate char Validator(string currentText, char nextChar);
	public delegate string Formatter(string text);
	public delegate void OnChangeSelectedStateHandler(bool isSelected);

	public int maxChars;
	public Validator validator;
	public Formatter formatter;
	public OnChangeSelectedStateHandler onChangeSelectedState;

	protected string _text = string.Empty;
	protected UISysFontLabel _label;

	public string text
	{
		get { return _text; }
		set
		{
			// Null becomes empty, so OnInput can always read Length and Substring.
			_text = value ?? string.Empty;
			UpdateLabel();
		}
	}

	protected void OnSelect(bool isSelected)
	{
		if (onChangeSelectedState != null) {
			onChangeSelectedState(isSelected);
		}
	}

	protected void OnInput(string input)
	{
		string current = _text;
		foreach (char c in input) {
			// A backspace removes the last raw character, not the last formatted one.
			if (c == '\b') {
				if (current.Length > 0) {
					current = current.Substring(0, current.Length - 1);
				}
				continue;
			}
			char next = c;
			// When a validator is set, maxChars is not applied, so the validator must limit the
			// length itself. Without one and with maxChars 4, typing "5" after "1234" is dropped.
			if (validator != null) {
				next = validator(current, next);
			} else if (maxChars > 0 && current.Length >= maxChars) {
				next = '\0';
			}
			if (next != '\0') {
				current += next;
			}
		}
		text = current;
	}

	protected void UpdateLabel()
	{
		if (_label == null) {
			// The label is looked up until one is found, then cached.
			_label = GetComponentInChildren<UISysFontLabel>();
		}
		if (_label != null) {
			_label.Text = (formatter != null) ? formatter(_text) : _text;
		}
	}
}
