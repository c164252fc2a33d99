/*
 * Plays named frame sequences by swapping the sprite name on the UISprite of the same GameObject.
 * Play finds the animation by name and shows frame 0. Update adds up scaled deltaTime and steps
 * through frames, possibly several in one call. At the end of a pass, DidPlay fires OnDidPlay and
 * then the one-shot handler given to Play. A non-looping animation then goes through Finish, which
 * also raises OnDidStop.
 */
using System;
using UnityEngine;

/// <summary>
/// 同じ GameObject の UISprite のスプライト名をコマ送りで切り替える。
/// 1回分再生し終わるたびに OnDidPlay、ループしないアニメーションが終わったら続けて OnDidStop を呼ぶ。
/// </summary>
public class UISpriteAnimator : MonoBehaviour
{
	public delegate void OnDidPlayHandler(UISpriteAnimator animator);
	public delegate void OnDidStopHandler(UISpriteAnimator animator);

	[Serializable]
	public class AnimationFrame
	{
		public string spriteName;
		// データ上の長さ (ミリ秒)
		public float duration;
		// 再生に使う長さ (秒)。0 以下なら framesPerSecond から決める
		public float _duration;
	}

	[Serializable]
	public class Animation
	{
		public string name;
		public bool loop;
		public AnimationFrame[] frames;
	}

	public Animation[] animations;
	public float framesPerSecond = 10f;

	public event OnDidPlayHandler OnDidPlay;
	public event OnDidStopHandler OnDidStop;

	protected UISprite _sprite;
	protected Animation _current;
	protected int _frameIndex;
	protected float _time;
	protected bool _isPlaying;
	protected bool _usePixelScale;
	protected Vector2 _pixelScale = Vector2.one;
	protected OnDidPlayHandler _onDidPlayOnce;

	public bool IsPlaying
	{
		get { return _isPlaying; }
	}

	// true ならコマごとに MakePixelPerfect し、PixelScale 倍にする
	public bool UsePixelScale
	{
		get { return _usePixelScale; }
		set { _usePixelScale = value; }
	}

	public Vector2 PixelScale
	{
		get { return _pixelScale; }
		set { _pixelScale = value; }
	}

	public Animation GetAnimationByName(string name)
	{
		if (animations != null) {
			foreach (Animation animation in animations) {
				if (animation != null && animation.name == name) {
					return animation;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// restart が false で同じアニメーションを再生中なら、そのまま続ける
	/// </summary>
	public void Play(string name, bool restart, OnDidPlayHandler onDidPlay = null)
	{
		Animation animation = GetAnimationByName(name);
		if (animation == null) {
			Debug.LogWarning("UISpriteAnimator: no animation " + name + " on " + gameObject.name);
			return;
		}
		// The one-shot handler is replaced even when the running animation simply continues, so
		// the new handler gets that animation's next end of pass.
		_onDidPlayOnce = onDidPlay;
		if (!restart && _isPlaying && _current == animation) {
			return;
		}
		_current = animation;
		_frameIndex = 0;
		_time = 0f;
		_isPlaying = true;
		ShowFrame();
	}

	public void Stop()
	{
		_isPlaying = false;
		_onDidPlayOnce = null;
	}

	protected void Update()
	{
		if (!_isPlaying) {
			return;
		}
		_time += Time.deltaTime;
		AnimationFrame[] frames = _current.frames;
		// The loop lets one long update cover several frames. At 10 fps (0.1 s frames), a
		// deltaTime of 0.25 advances two frames and leaves 0.05 over. A loop wrap returns at once,
		// so at most one pass ends per Update.
		while (_isPlaying) {
			// A null or empty frame list ends the animation at once, even when it loops.
			if (frames == null || frames.Length == 0) {
				Finish();
				return;
			}
			float frameTime = FrameTime(frames[_frameIndex]);
			if (_time < frameTime) {
				return;
			}
			_time -= frameTime;
			if (_frameIndex + 1 < frames.Length) {
				++_frameIndex;
				ShowFrame();
			} else if (_current.loop) {
				_frameIndex = 0;
				ShowFrame();
				// Frame 0 is shown before DidPlay, so handlers that call Play or Stop act on an
				// already reset frame.
				DidPlay();
				return;
			} else {
				Finish();
				return;
			}
		}
	}

	protected void Finish()
	{
		_isPlaying = false;
		DidPlay();
		// ハンドラの中で次の再生が始まっていなければ停止を通知する
		if (!_isPlaying && OnDidStop != null) {
			OnDidStop(this);
		}
	}

	protected float FrameTime(AnimationFrame frame)
	{
		float time = (frame != null && frame._duration > 0f) ? frame._duration : 1f / framesPerSecond;
		// The 0.001 floor keeps the while loop from spinning on zero or negative times. A
		// framesPerSecond of 0 gives 1/0 = infinity, so such a frame never advances.
		return Mathf.Max(time, 0.001f);
	}

	protected void DidPlay()
	{
		// The handler is cleared before the events run, so a Play started inside OnDidPlay can set
		// a fresh one-shot handler that is not lost.
		OnDidPlayHandler once = _onDidPlayOnce;
		_onDidPlayOnce = null;
		if (OnDidPlay != null) {
			OnDidPlay(this);
		}
		if (once != null) {
			once(this);
		}
	}

	protected void ShowFrame()
	{
		if (_sprite == null) {
			_sprite = GetComponent<UISprite>();
		}
		AnimationFrame[] frames = _current.frames;
		// A bad index, missing frame or missing sprite only skips the display; timing still moves
		// on.
		if (_sprite == null || frames == null || _frameIndex >= frames.Length || frames[_frameIndex] == null) {
			return;
		}
		_sprite.spriteName = frames[_frameIndex].spriteName;
		if (_usePixelScale) {
			// The scale MakePixelPerfect leaves is then multiplied per axis, and z is kept. For
			// example, PixelScale (2, 2) doubles width and height.
			_sprite.MakePixelPerfect();
			Vector3 scale = _sprite.cachedTransform.localScale;
			_sprite.cachedTransform.localScale = new Vector3(scale.x * _pixelScale.x, scale.y * _pixelScale.y, scale.z);
		}
	}
}
