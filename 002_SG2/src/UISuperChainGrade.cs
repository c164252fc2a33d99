/*
 * Shows a chain count on a label, then after displayTime deactivates itself and runs the callback.
 * Show activates the object first so that the coroutine can start. It stops any earlier hide
 * timer, so a second call restarts the wait and the first callback is never run.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// スーパーチェイン発生時のチェイン数を表示し、displayTime 後に隠して onComplete を呼ぶ
/// </summary>
public class UISuperChainGrade : MonoBehaviour
{
	public UILabel label;
	public float displayTime = 1.2f;

	public void StartUI(int value, Action onComplete)
	{
		Show(value.ToString(), onComplete);
	}

	// 文字を出し、displayTime 後に隠して onComplete を呼ぶ（UISuperChainTotalLabel も使う）
	protected void Show(string text, Action onComplete)
	{
		gameObject.SetActive(true);
		if (label == null) {
			label = GetComponentInChildren<UILabel>();
		}
		if (label != null) {
			label.text = text;
		}
		StopAllCoroutines();
		// 親が非表示ならコルーチンを動かせないので、待たずに終える
		if (!gameObject.activeInHierarchy) {
			if (onComplete != null) {
				onComplete();
			}
			return;
		}
		StartCoroutine(Hide(onComplete));
	}

	protected IEnumerator Hide(Action onComplete)
	{
		// WaitForSeconds runs on scaled time, so while timeScale is 0 the label stays up and
		// onComplete waits.
		yield return new WaitForSeconds(displayTime);
		gameObject.SetActive(false);
		if (onComplete != null) {
			onComplete();
		}
	}
}
