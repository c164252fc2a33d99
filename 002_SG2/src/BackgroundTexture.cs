/*
 * Resizes a background by setting the UIStretchEx on its own transform to the given size and
 * forcing an update. The component is looked up only once.
 */
using UnityEngine;


public class BackgroundTexture : ResourceUITexture
{
	protected UIStretchEx _stretch;

	protected bool _isInitialized;

	protected void Initialize()
	{
		if (!_isInitialized)
		{
			_isInitialized = true;
			_stretch = _transform.GetComponent<UIStretchEx>();
		}
	}

	protected override void UpdateScale(int sWidth, int sHeight)
	{
		Initialize();
		_stretch.initialSize.x = sWidth;
		_stretch.initialSize.y = sHeight;
		_stretch.ForceUpdate();
	}
}
