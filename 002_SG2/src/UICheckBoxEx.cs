/*
 * Checkbox that polls its checked state every frame and, when that differs from the last value it
 * saw, sends the new value to a configured receiver through SendMessage.
 */
using UnityEngine;

/// <summary>
/// UICheckboxを状態が変わったときに外部に通知できるように拡張したクラス
/// </summary>
public class UICheckBoxEx : UICheckbox
{
	[SerializeField]
	protected GameObject onClickedEventReceiver;	// チェックボックスが状態を切り替えた際に通知を受け取るゲームオブジェクト
	[SerializeField]
	protected string onClickedFunctionName;			// 通知に使うSendMessageのメソッド名

	protected bool checkBoxState = false;			// 前フレームのチェックボックス状態
	protected bool isFirstTimeCheck = true;			// チェックボックス状態の初期化用フラグ

	//--------------------------------------------------------------------------
	// MonoBehaviour
	//--------------------------------------------------------------------------
	void Update ()
	{
		// 初回フレームの状態を覚えておく（コンストラクタ内で処理できないので）
		if (isFirstTimeCheck)
		{
			isFirstTimeCheck = false;
			// Because the first frame only records the state, the starting value is never reported
			// as a change.
			UpdateCheckBoxState();
		}
		else
		{
			// 状態が変わっていないときは特に何もしない
			if (isChecked != checkBoxState)
			{
				// チェックボックス状態が変わったとき
				if (onClickedEventReceiver != null && !string.IsNullOrEmpty(onClickedFunctionName)) {
					// The bool isChecked is passed as the argument. DontRequireReceiver avoids an
					// error when the receiver has no such method.
					onClickedEventReceiver.SendMessage(onClickedFunctionName, isChecked, SendMessageOptions.DontRequireReceiver);
				}
				// The state is recorded even when no receiver is configured, so a receiver
				// assigned later only hears about new changes.
				UpdateCheckBoxState();
			}
		}
	}

	//--------------------------------------------------------------------------
	// 内部メソッド
	//--------------------------------------------------------------------------
	protected void UpdateCheckBoxState()
	{
		checkBoxState = isChecked;
	}
}
