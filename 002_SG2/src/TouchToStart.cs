/*
 * Switches the tap-to-start control between a pulsing tap prompt and a steady loading state, using
 * one panel alpha tween and a word sprite. Load must be called first, since the other methods use
 * the tween and word transform it looks up. PrepareLoading disables the button's collider so no
 * further taps arrive, and EnableTouchToStart turns it back on.
 */
using UnityEngine;

//======================================================================================================================
// 「画面を開始するボタン」
public class TouchToStart : MonoBehaviourBase {
	//==================================================================================================================
	// public variants

	// ボタン
	public SimpleButton button;

	//==================================================================================================================
	// protected variants

	// パネルのトゥイーン
	protected TweenAlpha _panelTween;

	// 背景
	protected Transform _bg;

	// 文字
	protected Transform _word;

	//==================================================================================================================
	// public methods

	// 読み込む
	public void Load() {
		_bg = transform.Find("Panel/BG");
		_word = transform.Find("Panel/Word");
		var parent = transform.Find("Panel");
		_panelTween = parent.GetComponent<TweenAlpha>();
		_panelTween.enabled = true;
	}

	// ローディング状態に入るための準備をする
	public void PrepareLoading() {
		// Setting from to the current to value makes the tween hold one alpha; played once over
		// 0.5s, it stops the pulse at that level.
		_panelTween.from = _panelTween.to;
		_panelTween.style = UITweener.Style.Once;
		_panelTween.duration = 0.5f;
		_panelTween.Reset();
		_panelTween.enabled = true;
		_panelTween.Play(true);

		var sprite = _word.GetComponent<UISprite>();
		sprite.spriteName = "word_loading";
		sprite.MakePixelPerfect();

		button.collider.enabled = false;
	}

	// タッチして開始のUIを出す
	public void EnableTouchToStart() {
		// Restores the prompt: alpha runs from 0 to 1 and back in ping-pong, with each leg taking
		// one second.
		_panelTween.from = 0.0f;
		_panelTween.to = 1.0f;
		_panelTween.style = UITweener.Style.PingPong;
		_panelTween.duration = 1.0f;
		_panelTween.Reset();
		_panelTween.enabled = true;
		_panelTween.Play(true);

		var sprite = _word.GetComponent<UISprite>();
		sprite.spriteName = "word_taptostart";
		sprite.MakePixelPerfect();

		button.collider.enabled = true;
	}

	// ローディング状態にする
	public void SetLoading() {

	}
}
