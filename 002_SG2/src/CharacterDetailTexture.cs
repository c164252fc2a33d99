/// <summary>
/// Shows a character's card image on a child object named "Texture", caching that child's texture,
/// stretch, anchor and animator components the first time a load is requested. Load builds the
/// resource path from the character id and passes it to the base loader. UpdateScale sizes the
/// texture once through the stretch component and then switches stretching off.
/// SetVerticalAlignment moves the texture toward the top or bottom of the screen by an anchor pixel
/// offset, either at once or animated, and the animator's completion handler then disables both
/// anchor and animator.
/// </summary>
public class CharacterDetailTexture : ResourceUITexture
{
	/// <summary>
	/// Example: id 42 gives "characters/42/card.jpg".
	/// </summary>
	public static string GetResourceId(uint characterId)
	{
		return string.Format("characters/{0}/card.jpg", characterId);
	}

	public enum VerticalAlignment {
		Top,
		Center,
		Bottom
	}

	protected UIStretchEx _stretch;
	protected UIAnchorEx _anchor;
	protected UIAnchorExAnimator _animator;
	protected bool _isInitialized = false;
	protected VerticalAlignment _valign = VerticalAlignment.Center;
	/// <summary>
	/// Runs its body once; a missing "Texture" child makes tex null and the following calls throw.
	/// </summary>
	protected void Initialize()
	{
		if (!_isInitialized) {
			_isInitialized = true;
			UnityEngine.Transform tex = _transform.Find("Texture");
			_uiTexture = tex.GetComponent<UITexture>();
			_stretch = tex.GetComponent<UIStretchEx>();
			_anchor = tex.GetComponent<UIAnchorEx>();
			_animator = tex.GetComponent<UIAnchorExAnimator>();
		}
	}
	
	public void Load(SG2.UserCharacterProxy character, bool colored, bool asyncRead, OnDidLoadHandler complete)
	{
		// Components are cached before loading so UpdateScale and SetVerticalAlignment have them.
		Initialize();
		Load(GetResourceId(character.characterId), colored, asyncRead, complete);
	}
	
	protected override void UpdateScale(int sWidth, int sHeight)
	{
		_stretch.initialSize.x = sWidth;
		_stretch.initialSize.y = sHeight;
		_stretch.ForceUpdate();
		// The stretch is applied once and disabled so it stops resizing the texture afterwards.
		_stretch.enabled = false;
	}
	
	public void SetVerticalAlignment(VerticalAlignment valign, bool force)
	{
		_valign = valign;
		// Before the texture is loaded, only the chosen alignment is recorded.
		if (!IsLoaded) {
			return;
		}
		UnityEngine.Vector2 offset = UnityEngine.Vector2.zero;
		if (_valign != VerticalAlignment.Center) {
			_anchor.Init();
			float anchorHeight = _anchor.uiCamera.pixelRect.height;
			anchorHeight *= UIRootHelper.Instance.GetPixelSizeAdjustmentScale(anchorHeight);
			float scaleY = _uiTexture.cachedTransform.localScale.y;
			// Half of the spare height: an adjusted screen height of 1136 and a texture height of
			// 960 give 88, positive for Top and negated for Bottom; a texture taller than the
			// screen gives 0.
			offset.y = UnityEngine.Mathf.Max(0, (anchorHeight - scaleY) / 2);
			if (_valign == VerticalAlignment.Bottom) {
				offset.y = -offset.y;
			}
		}
		// Skips all work when the anchor already sits at the target offset.
		if (_anchor.pixelOffset == offset) {
			return;
		}
		// Snapping stops any running animation and unhooks its handler, then applies the offset
		// with one forced update.
		if (force) {
			_anchor.enabled = false;
			_animator.enabled = false;
			_animator.OnComplete -= OnAnchorAnimatorDidComplete;;
			_anchor.pixelOffset = offset;
			_anchor.ForceUpdate();
		} else {
			_anchor.enabled = true;
			_animator.pixelOffset = offset;
			_animator.SetTargets();
			_animator.enabled = true;
			// Removing before adding keeps one subscription however often this runs.
			_animator.OnComplete -= OnAnchorAnimatorDidComplete;;
			_animator.OnComplete += OnAnchorAnimatorDidComplete;;
			_animator.Play(true);
		}
	}
	
	/// <summary>
	/// Disables both components once the animation ends, so the anchor stops repositioning the
	/// texture.
	/// </summary>
	protected void OnAnchorAnimatorDidComplete(bool forward, UIAnchorExAnimator animator)
	{
		if (_animator != null) {
			_animator.OnComplete -= OnAnchorAnimatorDidComplete;;
			_animator.enabled = false;
		}
		if (_anchor != null) {
			_anchor.enabled = false;
		}
	}
}
