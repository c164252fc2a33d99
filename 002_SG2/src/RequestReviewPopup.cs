/*
 * Popup that shows one downloadable image for a review request. Load first finds and enables the
 * stretch component on the background, then starts the texture load and reports the result through
 * the caller's handler.
 */
using UnityEngine;

public class RequestReviewPopup : SimpleMessagePopup {
	public ResourceUITexture	texture;
	protected UIStretchEx		_stretch;
	public UIStretchEx Stretch {
		get {
			// Found lazily under Contents/Background and cached; Load requires it to exist there.
			if( _stretch == null) {
				Transform	t = _transform.Find( "Contents/Background");
				if( t != null) {
					_stretch = t.GetComponent<UIStretchEx>();
					if( _stretch != null) {
						_stretch.ForceRecursiveUpdate();
					}
				}
			}

			return _stretch;
		}
	}



	#region - Public Interface -

	public void Load( string resourceId, ResourceUITexture.OnDidLoadHandler OnDidLoad) {
		UIStretchEx	stretch = Stretch;
		stretch.enabled = true;
		texture.Load( resourceId, false, false, OnDidLoad);
	}

	#endregion - Public Interface -

}
