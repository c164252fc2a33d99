using System;
using UnityEngine;

///<summary>
///@class UIPanelClipRangeAdapt
/// 
/// Give the ability to a panel to adapt the clip range of its panel in connection with its container screen (clipping rect / root transform or whatever)
///</summary>

[ExecuteInEditMode, AddComponentMenu("NGUI/UI/PanelClipRange Adapt")]
public class UIPanelClipRangeAdapt : MonoBehaviourBase
{

	/// <summary>
	/// Adjust the camera used for calculations if there is one.
	/// If the camera is on the same object as this script, you won't have to worry about this.
	/// </summary>
	public new UnityEngine.Camera uiCamera;
	
	/// <summary>
	/// Widget that will be used to calculate the adapted clip range of the panel.
	/// </summary>
	public UIWidget widget;
	
	/// <summary>
	/// Panel container that will be used to calculate the adapted clip range of the panel.
	/// </summary>
	public UIPanel panelContainer;
	
	/// <summary>
	/// Transform that will be used to calculate the adapted clip range of the panel.
	/// </summary>
	public UnityEngine.Transform observedTransform;
	
	/// <summary>
	/// Different behaviors for the clipping adaptation
	/// </summary>
	public UIPanelClipRangeAdapt.Style style;
	
	/// <summary>
	/// If true, the clip range will apply to the minimum/maximum pixel sizes
	/// </summary>
	public bool applyClamp;
	
	/// <summary>
	/// Size relative to the screen used for the clip range.
	/// X = 0.5f is half the width of the screen.
	/// Y = 0.5f is half the height of the screen.
	/// Use whatever values you want.
	/// </summary>
	public UnityEngine.Vector2 relativeSize = UnityEngine.Vector2.one;
	
	/// <summary>
	/// Initial size of the clip range.
	/// </summary>
	public UnityEngine.Vector2 initialSize = UnityEngine.Vector2.one;
	
	/// <summary>
	/// Pixel offset of the clip range.
	/// </summary>
	public UnityEngine.Vector2 pixelOffset = UnityEngine.Vector2.zero;
	
	/// <summary>
	/// Absolute pixel size minimum clamping values
	/// </summary>
	public UnityEngine.Vector2 pixelClampMin = UnityEngine.Vector2.zero;
	/// <summary>
	/// Only read when applyClamp is set; the infinite defaults leave the upper bound open until a
	/// limit is given.
	/// </summary>
	public UnityEngine.Vector2 pixelClampMax = new UnityEngine.Vector2(
		float.PositiveInfinity, 
		float.PositiveInfinity
	);
	
	UIRoot mRoot;
	
	UnityEngine.Rect mRect = new UnityEngine.Rect();
	
	UIPanel _panel;
	
	/// <summary>
	/// Running the adaptation from Awake and Start as well as every frame gives the panel a clip
	/// range before its first render, also in edit mode.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		Update();
	}

	protected void Start ()
	{
		Update();
	}
	
	private void OnEnable()
	{
		// The root is only looked up here when no widget is set; ForceUpdate looks it up again
		// whenever it is still null.
		if (widget == null)
		{
			mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
		}
	}
	
	private void Update()
	{
		ForceUpdate ();
	}

	/// <summary>
	/// Only the size components (z, w) are clamped, so the clip centre (x, y) is never moved. An
	/// axis passed as false is left as it was.
	/// </summary>
	protected UnityEngine.Vector4 Clamp(UnityEngine.Vector4 clipRange, bool x, bool y) 
	{
		if (!applyClamp)
		{
			return clipRange;
		}
		
		if (x)
		{
			clipRange.z = UnityEngine.Mathf.Clamp(
				clipRange.z, 
				pixelClampMin.x,
				pixelClampMax.x
			);
		}
		
		if (y)
		{
			clipRange.w = UnityEngine.Mathf.Clamp (
				clipRange.w, 
				pixelClampMin.y,
				pixelClampMax.y
			);
		}
		
		return clipRange;
	}
	
	/// <summary>
	/// Forces the clip range adaptation.
	/// </summary>	
	public override void ForceUpdate()
	{
		// With Style.None the panel's clip range is never touched.
		if (style == Style.None) return;
		
		bool x = true;
		bool y = true;
		
		float pixelSizeAdjustment = 1f;
		
		if (mRoot == null)
		{
			mRoot = NGUITools.FindInParents<UIRoot>(gameObject);
		}
		
		if (_panel == null)
		{
			_panel = GetComponent<UIPanel>();
		}
		
		// Without a root or a panel on this object nothing is computed and the clip range keeps
		// its last value.
		if (mRoot == null || _panel == null) return;
		
		if (panelContainer != null)
		{ 
			// Panel has priority over the widget
			if (panelContainer.clipping == UIDrawCall.Clipping.None)
			{
				// An unclipped container spans the whole screen, centred on the origin; for
				// example 1280x720 gives a rect from (-640,-360) to (640,360).
				mRect.xMin = -Screen.width * 0.5f;
				mRect.yMin = -Screen.height * 0.5f;
				mRect.xMax = -mRect.xMin;
				mRect.yMax = -mRect.yMin;
			}
			else
			{
				// Panel's clipping rect is always calculated by the center rather
				// than by the bottom-left like with everything else.
				UnityEngine.Vector4 range = panelContainer.clipRange;
				
				// The container's clip range is centre based, so half the size is subtracted to
				// get the bottom-left corner; centre (0,0) with size 200x100 gives x=-100, y=-50.
				mRect.x = range.x - (range.z  * 0.5f);
				mRect.y = range.y - (range.w  * 0.5f);
				mRect.width = range.z;
				mRect.height = range.w; 
			}
		}
		else if (widget != null)
		{
			UnityEngine.Transform cache = widget.cachedTransform;
			
			UnityEngine.Vector3 localScale = cache.localScale;
			UnityEngine.Vector3 localPosition = cache.localPosition;
			
			UnityEngine.Vector3 v = (UnityEngine.Vector3) widget.relativeSize;
			UnityEngine.Vector3 offset = (UnityEngine.Vector3) widget.pivotOffset;
			// Lowering the pivot's y by one measures the rect from the widget's top edge, in the
			// widget's scaled units.
			offset.y -= 1;
			offset.x *= widget.relativeSize.x * localScale.x;
			offset.y *= widget.relativeSize.y * localScale.y;
			
			mRect.x = localPosition.x + offset.x;
			mRect.y = localPosition.y + offset.y; 
			mRect.width = v.x * localScale.x;
			mRect.height = v.y * localScale.y;
		}
		else if (observedTransform != null)
		{
			// Then, we have a standard transform, which we will simply ignore the rotation
			// caused by spinning around like a torus, for example
			// We will also use the full size of the HUDRoot, so that the adapted rect will
			// adapt its size nicely
			UnityEngine.Vector3 localScale = observedTransform.localScale;
			UnityEngine.Vector3 localPosition = observedTransform.localPosition;
			
			// The transform's scale is taken as its pixel size, centred on its local position.
			mRect.x = localPosition.x - (localScale.x * 0.5f);
			mRect.y = localPosition.y - (localScale.y * 0.5f);
			mRect.width = localScale.x;
			mRect.height = localScale.y;
		}
		else if (uiCamera != null || (uiCamera = NGUITools.FindCameraForLayer(gameObject.layer)) != null)
		{
			// Using the camera's rect is a convenient way to bind the in-game rect size
			// on the whole screen, which permits us to calculate it instantly
			// For example, this is used for standard reticles or crosshairs
			
			mRect = uiCamera.pixelRect;
			
			if (mRoot != null)
			{
				// Only this camera branch picks up the root's pixel size adjustment; every other
				// source is already in the panel's units.
				pixelSizeAdjustment = mRoot.pixelSizeAdjustment;
			}
		}
		else
		{
			return;
		}

		// Retrieving convenient rect size
		
		float w = mRect.width;
		float h = mRect.height;
			
		// Fix our pixelRoot scale multiplication if any
		if (pixelSizeAdjustment != 1f && h > 1f)
		{
			// Converts screen pixels to the root's virtual units; with activeHeight 720 and a 1440
			// pixel tall rect, scale is 0.5, so 2560x1440 becomes 1280x720.
			float scale = mRoot.activeHeight / h;
			w *= scale;
			h *= scale;
		}
		
		// We don't want to harm the remaining data values
		
		UnityEngine.Vector4 newClipRange = _panel.clipRange;
			
		if (style == Style.BasedOnHeight)
		{
			// Both axes follow the height, so the clip range scales only with screen height;
			// relativeSize 1 and 0.5 on a 720 high rect gives 720x360.
			newClipRange.z = relativeSize.x * h + pixelOffset.x;
			newClipRange.w = relativeSize.y * h + pixelOffset.y;
			
			newClipRange = Clamp(newClipRange, true, true);
		}
		else if (style == Style.FillKeepingRatio)
		{
			// A rect with zero height or a zero initialSize.y turns these ratios into infinity or
			// NaN.
			float currentRatio = w / h;
			
			float initialRatio = initialSize.x / initialSize.y;
			
			// When the container is wider than the design ratio, the width is filled and the
			// height overflows. With initialSize 4:3 and an 800x450 rect the factor is 200, giving
			// 800x600.
			if (initialRatio < currentRatio)
			{
				float factor = (float) w / initialSize.x;
				
				newClipRange.z = w + pixelOffset.x;
				newClipRange.w = (float) initialSize.y * factor + pixelOffset.y;
			}
			else
			{
				float factor = (float) h / initialSize.y;
				
				newClipRange.z = (float) initialSize.x * factor + pixelOffset.x;
				newClipRange.w = h + pixelOffset.y;
			}
			
			newClipRange = Clamp (newClipRange, true, true);
		}
		else if (style == Style.FitInternalKeepingRatio)
		{
			float currentRatio = w / h;
			
			float initialRatio = initialSize.x / initialSize.y;
			
			// The reverse test keeps the whole design size inside the container. With initialSize
			// 4:3 and an 800x450 rect the factor is 150, giving 600x450.
			if (initialRatio > currentRatio)
			{
				float factor = (float) w / initialSize.x;
				
				newClipRange.z = w + pixelOffset.x;
				newClipRange.w = (float) initialSize.y * factor + pixelOffset.y;
			}
			else
			{
				float factor = (float) h / initialSize.y;
				
				newClipRange.z = (float) initialSize.x * factor + pixelOffset.x;
				newClipRange.w = h + pixelOffset.y;
			}
			
			newClipRange = Clamp (newClipRange, true, true);
		}
		else
		{
			// Then, product of relative size and pixel data size plus an arbitrary simple pixel offset
			// New Range size on rely on the widget bounds
			
			if (style == Style.Both || style == Style.Horizontal)
			{
				newClipRange.z = relativeSize.x * w + pixelOffset.x;
			}
			else
			{
				// An axis not driven by this style is also left out of the clamp, so its size
				// stays untouched.
				x = false;
			}
			
			if (style == Style.Both || style == Style.Vertical)
			{
				newClipRange.w = relativeSize.y * h + pixelOffset.y;
			}
			else
			{
				y = false;
			}
		}
		
		// Ratio and height styles reach this point already clamped; clamping again gives the same
		// result.
		newClipRange = Clamp (newClipRange, x, y);
		
		// We need to recalculate our panel because we changed the range
		if (_panel.clipRange != newClipRange)
		{
			_panel.clipRange = newClipRange;
		}
	}

	public enum Style
	{
		/// <summary>
		/// Nothing
		/// </summary>
		None,
		
		/// <summary>
		/// Horizontal only
		/// </summary>
		Horizontal,
		
		/// <summary>
		/// Vertical only
		/// </summary>
		Vertical,
		
		/// <summary>
		/// Both horizontal and vertical
		/// </summary>
		Both,
		
		/// <summary>
		/// Everything based on the height value (with rely on aspect ratio)
		/// </summary>
		BasedOnHeight,
		
		/// <summary>
		/// The panel is completly stretched over its container while keeping the ratio, meaning things may be cropped if not necessary
		/// </summary>
		FillKeepingRatio,
		
		/// <summary>
		/// The panel mostly fit into its container while keeping the given ratio, which means the given size will always stay internal
		/// </summary>
		FitInternalKeepingRatio
	}
}
