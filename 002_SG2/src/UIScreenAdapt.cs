using UnityEngine;

/// <summary>
/// Attach this to a panel and it will always expand its width bounds to fit the screen.
/// Keep in mind that it doesn't make much sense for the height of your UI to be larger
/// than that of the managed bounds.
/// </summary>

// Screen adaptations permit us to adjust the dimensions of any widget or panel dynamically.

[AddComponentMenu("NGUI/UI/Screen Adapt")]
[ExecuteInEditMode]
public class UIScreenAdapt : MonoBehaviourBase
{
	/// <summary>
	/// Adjust the camera used for calculations if there is one.
	/// If the camera is on the same object as this script, you won't have to worry about this.
	/// </summary>

	public new UnityEngine.Camera uiCamera;

	/// <summary>
	/// If set, the vertical scale follows the horizontal one, keeping the aspect ratio
	/// </summary>
	public bool keepRatio = false;
	
	/// <summary>
	/// Expected width of the UI
	/// </summary>
	public float expectedWidth = 640f;
	 
	/// <summary>
	/// Minimum allowed horizontal scale
	/// </summary>
	public float minScale = 0.0f;
	
	/// <summary>
	/// Maximum allowed horizontal scale
	/// </summary>
	public float maxScale = 1.0f;
	
	// Root
	UIRoot mRoot;
	
	// Last known window size and settings, to detect changes
	private float lastWidth = -1f;
	/// <summary>
	/// The starting values of -1 never match a real camera rect, so the first update always runs.
	/// </summary>
	private float lastHeight = -1f;
    private bool lastKeepRatio = false;
    private float lastMinScale = 0f;
    private float lastMaxScale = 1f;

	protected override void Awake()
	{
		base.Awake();
		Update();
	}

	// Forces an updated on start
	protected void Start ()
	{
		Update();
	}

	// Called when the script is enabled, obviously
	private void OnEnable () 
	{
		mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
	}

	// Internal manual update
	private void UpdateManual()
	{
		// A manual height of 1 or less would make the expected ratio useless, so the scale is left
		// alone.
		if (mRoot.manualHeight <= 1f)
		{
			return;
		}
		
		UnityEngine.Rect rect = uiCamera.pixelRect;
		
		// The scale is recomputed only when the camera size or a setting changes.
		if (lastWidth != rect.width || 
			lastHeight != rect.height || 
			lastKeepRatio != keepRatio ||
			lastMinScale != minScale ||
			lastMaxScale != maxScale	
		)
		{
			lastWidth = rect.width;
			lastHeight = rect.height;
			
			lastKeepRatio = keepRatio;
			lastMinScale = minScale;
			lastMaxScale = maxScale;
			
			if (lastWidth > 1f && lastHeight > 1f)
			{
				// Screen aspect divided by the design aspect. A 1280x720 screen with expectedWidth
				// 640 and manualHeight 960 gives 1.778 / 0.667 = 2.67, before clamping.
				float scale = lastWidth / lastHeight / (expectedWidth / mRoot.manualHeight);
				
				UnityEngine.Vector3 ls = _transform.localScale;
				
				ls.x = UnityEngine.Mathf.Clamp(
					scale, 
					lastMinScale,
					lastMaxScale
				);
				
				if (lastKeepRatio)
				{
					// Only the x scale is derived; y follows it only when keepRatio is set, and z
					// is never changed.
					ls.y = ls.x;
				}
				
				_transform.localScale = ls;
			}
		}
	}
	
	// Internal automatic update
	private void UpdateAutomatic()
	{
		UnityEngine.Rect rect = uiCamera.pixelRect;
		
		float adjustedWidth = rect.width;
		float adjustedHeight = rect.height;
		
		if (lastWidth != adjustedWidth || 
			lastHeight != adjustedHeight || 
			lastKeepRatio != keepRatio ||
			lastMinScale != minScale ||
			lastMaxScale != maxScale	
		)
		{
			lastWidth = adjustedWidth;
			lastHeight = adjustedHeight;
			
			lastKeepRatio = keepRatio;
			lastMinScale = minScale;
			lastMaxScale = maxScale;

			float pixelSizeAdjustment = mRoot != null ? mRoot.pixelSizeAdjustment : 1f;

			// Fix our pixelRoot scale multiplication if any
			if (pixelSizeAdjustment != 1f && adjustedHeight > 1f)
			{
				// Works in root units, as the clip range adaptation does: activeHeight 720 and a
				// 1440 pixel tall camera halve the width before it is divided by expectedWidth.
				float scale = mRoot.activeHeight / adjustedHeight;
				adjustedWidth *= scale;
				adjustedHeight *= scale;
			}
				
			// The guard uses the raw pixel size stored above, not the adjusted one.
			if (lastWidth > 1f && lastHeight > 1f)
			{
				UnityEngine.Vector3 ls = _transform.localScale;
				
				ls.x = UnityEngine.Mathf.Clamp(
					adjustedWidth / expectedWidth, 
					lastMinScale,
					lastMaxScale
				);
				
				if (lastKeepRatio)
				{
					ls.y = ls.x;
				}
				
				_transform.localScale = ls;
			}
		}
	}
	
	// General update
	private void Update()
	{
		// Without a camera or a root the update is skipped; both are searched for again on the
		// next frame.
		if (uiCamera == null)
		{
			uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
			
			if (uiCamera == null)
			{
				return;
			}
		}
		
		if (mRoot == null)
		{
			mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
			
			if (mRoot == null)
			{
				return;
			}
		}
		
		if (mRoot.automatic)
		{
			UpdateAutomatic();
		}
		else
		{
			UpdateManual();
		}
	}
}
