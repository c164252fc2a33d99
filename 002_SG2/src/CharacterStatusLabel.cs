/// <summary>
/// Shows a status value against a maximum. Setting StatusPoints clamps it to 0..MaxStatusPoints and
/// refreshes the label text, the label color and the max and first-level sprites. StatusUpAction
/// only animates a signed difference label with alpha and position tweens. Initialize sets the
/// maximum to 0, which also pulls the points down, and hides the optional extras.
/// </summary>
public class CharacterStatusLabel : MonoConstructable
{
	public I18n.LocalizableBase statusLabel;

	protected uint _statusPoints = 0;
	protected uint _maxStatusPoints = 0;

	public uint MaxStatusPoints {
		get {
			return _maxStatusPoints;
		}
		set {
			_maxStatusPoints = value;
			// Lowering the maximum below the current points clamps them through the setter, which
			// also refreshes the display.
			if (_maxStatusPoints < StatusPoints) {
				StatusPoints = _maxStatusPoints;
			}
		}
	}

	public uint StatusPoints {
		get {
			return _statusPoints;
		}
		set {
			// Example: with a maximum of 10, a value of 15 is stored as 10.
			_statusPoints = (uint)UnityEngine.Mathf.Clamp(value, 0, MaxStatusPoints);
			ForceUpdate();
		}
	}

	public I18n.LocalizableBase statusTitleLabel;
	public LocalizedUILabelHelper statusPointLabel;
	public LocalizedUILabelHelper diffStatusPointLabel;
	protected UnityEngine.Color _defaultLabelColor;
	public UnityEngine.Color maxStatusPointsLabelColor;
	public UISprite maxSprite;
	public bool showMaxLevelSprite = true;
	public UISprite firstLevelSprite;
	public bool showFirstLevelSprite;

	protected TweenAlpha updateAlphaTween;
	protected TweenPosition updatePositionTween;

	protected override bool OnConstruct()
	{
		_defaultLabelColor = statusPointLabel.Label.color;
		updateAlphaTween = diffStatusPointLabel.GetComponent<TweenAlpha>();
		updateAlphaTween.enabled = false;
		updatePositionTween = diffStatusPointLabel.GetComponent<TweenPosition>();
		updatePositionTween.enabled = false;
		Initialize();
		return true;
	}

	public void Initialize()
	{
		// When the points are nonzero, they drop to 0 through the setter; when they are already 0,
		// no refresh runs.
		MaxStatusPoints = 0;
		statusPointLabel.Label.color = _defaultLabelColor;
		diffStatusPointLabel.Label.alpha = 0.0f;
		statusLabel.enabled = false;
		if (maxSprite != null) {
			maxSprite.enabled = false;
		}
		if (firstLevelSprite != null) {
			firstLevelSprite.enabled = false;
		}
	}
	
	public void SetStatusLabelKey(string key)
	{
		statusLabel.I18nKey = key;
		statusLabel.UpdateTranslation();
		statusLabel.enabled = true;
	}

	public override void ForceUpdate()
	{
		statusTitleLabel.UpdateTranslation();
		statusPointLabel.SetTranslated(StatusPoints.ToString());
		// The max color is used only when showMaxLevelSprite is set and the points equal the
		// maximum.
		statusPointLabel.Label.color = showMaxLevelSprite && StatusPoints == MaxStatusPoints ? maxStatusPointsLabelColor : _defaultLabelColor;
		if (maxSprite != null) {
			// When showFirstLevelSprite is set, the first-level sprite shows and the max sprite
			// stays hidden.
			maxSprite.enabled = showMaxLevelSprite && StatusPoints == MaxStatusPoints && !showFirstLevelSprite;
		}
		if (firstLevelSprite != null) {
			firstLevelSprite.enabled = showFirstLevelSprite;
		}
	}

	public void StatusUpAction(uint updateStatus)
	{
		// StatusPoints is not changed here; only the difference label is animated.
		if (StatusPoints == updateStatus) {
			return;
		}

		int diff = (int)updateStatus - (int)StatusPoints;
		// Formats 3 as "+3" and -2 as "-2"; a difference of zero never reaches this line because
		// of the early return.
		diffStatusPointLabel.SetTranslated(diff.ToString("+#;-#;#"));
		updateAlphaTween.enabled = true;
		updatePositionTween.enabled = true;
		// Resetting before Play restarts both tweens from the beginning on every call.
		updateAlphaTween.Reset();
		updatePositionTween.Reset();
		updateAlphaTween.Play(true);
		updatePositionTween.Play(true);
	}
}
