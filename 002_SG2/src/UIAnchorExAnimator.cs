/*
 * Animates the offsets of the UIAnchorEx on the same GameObject with its own Update loop; HOTween
 * supplies only the EaseType enum. SetTargets, run from Awake or from the first Play or Reset,
 * records the anchor's offsets as the start point. Play arms a timer, and Update advances it with
 * unscaled time. Apply blends between the start and this component's offsets and forces the anchor
 * to lay out again. When a run ends, OnComplete fires first, then the one-shot handler for that
 * direction.
 */
using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// 同じ GameObject の UIAnchorEx のオフセットを動かす。
/// 開始位置はアンカーの元のオフセット (SetTargets の時点のもの)、目標はこのコンポーネントの relativeOffset / pixelOffset。
/// Play(true) で開始位置から目標へ、Play(false) で目標から開始位置へ動かす。時間は timeScale の影響を受けない。
/// </summary>
public class UIAnchorExAnimator : MonoBehaviour
{
	public delegate void OnCompleteHandler(bool forward, UIAnchorExAnimator animator);
	public delegate void OnCompleteOnceHandler(UIAnchorExAnimator animator);

	public Vector2 relativeOffset = Vector2.zero;
	public Vector2 pixelOffset = Vector2.zero;
	public float duration = 0.3f;
	// 0 以下なら待たない
	public float delay = 0f;
	public EaseType easeType = EaseType.EaseOutCubic;

	public event OnCompleteHandler OnComplete;

	protected UIAnchorEx _anchor;
	protected Vector2 _fromRelativeOffset;
	protected Vector2 _fromPixelOffset;
	/// <summary>
	/// Once this is true the start point is never captured again on its own. Because Apply writes
	/// to the anchor, calling SetTargets mid-run would record an in-between position as the new
	/// start.
	/// </summary>
	protected bool _hasTargets;
	protected bool _isPlaying;
	protected bool _forward;
	protected float _time;
	protected OnCompleteOnceHandler _onceForward;
	protected OnCompleteOnceHandler _onceBackward;

	protected UIAnchorEx Anchor
	{
		get
		{
			if (_anchor == null) {
				_anchor = GetComponent<UIAnchorEx>();
			}
			return _anchor;
		}
	}

	protected void Awake()
	{
		if (!_hasTargets) {
			SetTargets();
		}
	}

	/// <summary>
	/// アンカーの今のオフセットを開始位置にする
	/// </summary>
	public void SetTargets()
	{
		if (Anchor == null) {
			return;
		}
		_fromRelativeOffset = Anchor.relativeOffset;
		_fromPixelOffset = Anchor.pixelOffset;
		_hasTargets = true;
	}

	public void Play(bool forward)
	{
		if (!_hasTargets) {
			SetTargets();
		}
		_forward = forward;
		// A delay is expressed as negative time that Update counts up to zero. For example, a
		// delay of 0.2 starts the timer at -0.2, and no movement happens until it passes 0.
		_time = (delay > 0f) ? -delay : 0f;
		_isPlaying = true;
		enabled = true;
		// This snaps to the start of the chosen direction at once: for Play(false), t 0 becomes
		// Ease(1), which is the target offset.
		Apply(0f);
	}

	/// <summary>
	/// 止めて、forward 方向の開始位置に戻す
	/// </summary>
	public void Reset(bool forward)
	{
		if (!_hasTargets) {
			SetTargets();
		}
		_isPlaying = false;
		_forward = forward;
		Apply(0f);
	}

	/// <summary>
	/// 次に forward 方向の再生が終わったとき一度だけ呼ぶ
	/// </summary>
	public void HandleCompleteOnce(bool forward, OnCompleteOnceHandler handler)
	{
		if (forward) {
			_onceForward += handler;
		} else {
			_onceBackward += handler;
		}
	}

	protected void Update()
	{
		if (!_isPlaying) {
			return;
		}
		_time += Time.unscaledDeltaTime;
		if (_time < 0f) {
			return;
		}
		// If duration is 0 or less, this test fails as soon as time reaches 0, so the run jumps
		// straight to Apply(1) and never divides by zero.
		if (_time < duration) {
			Apply(_time / duration);
			return;
		}

		Apply(1f);
		_isPlaying = false;
		// The one-shot handler is taken and cleared before any callback runs, so a handler that
		// registers again for the next run is kept. OnComplete is always called before the
		// one-shot handler.
		bool forward = _forward;
		OnCompleteOnceHandler once = forward ? _onceForward : _onceBackward;
		if (forward) {
			_onceForward = null;
		} else {
			_onceBackward = null;
		}
		if (OnComplete != null) {
			OnComplete(forward, this);
		}
		if (once != null) {
			once(this);
		}
	}

	protected void Apply(float t)
	{
		if (Anchor == null) {
			return;
		}
		// A backward run mirrors the time, not the curve. For EaseOut, t 0.25 backward gives
		// Ease(0.75) = 1 - 0.25³ ≈ 0.984, so the offset stays near the target and leaves it
		// slowly.
		float e = Ease(_forward ? t : 1f - t);
		Anchor.relativeOffset = _fromRelativeOffset + (relativeOffset - _fromRelativeOffset) * e;
		Anchor.pixelOffset = _fromPixelOffset + (pixelOffset - _fromPixelOffset) * e;
		Anchor.ForceUpdate();
	}

	protected float Ease(float t)
	{
		// Only the name prefix picks the curve, giving three shapes: quadratic in-out, cubic in
		// and cubic out; every other value is linear. EaseInOut must be tested before EaseIn
		// because it also starts with EaseIn. For example, t 0.25 gives 0.125 for in-out.
		string name = easeType.ToString();
		if (name.StartsWith("EaseInOut")) {
			return (t < 0.5f) ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
		}
		if (name.StartsWith("EaseIn")) {
			return t * t * t;
		}
		if (name.StartsWith("EaseOut")) {
			return 1f - (1f - t) * (1f - t) * (1f - t);
		}
		return t;
	}
}
