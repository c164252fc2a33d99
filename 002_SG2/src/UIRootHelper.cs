using System;
using UnityEngine;

/// <summary>
/// Caches inverse scales of the UI root's transform and works out a root height that keeps a
/// minimum design width.
/// </summary>
public class UIRootHelper : MonoConstructable
{
	/// <summary>
	/// Minimum height value of the window will never go below this value,
	/// which will scale up the elements if needed in case of the actual value is lower than
	/// baseWidth / baseHeight
	/// </summary>
	public int baseHeight = 960;
	public int baseWidth = 640;

	#region Private and protected members
	
	protected UIRoot _uiRoot;

	protected UnityEngine.Vector3 _lastScale = UnityEngine.Vector3.one;
	protected UnityEngine.Vector3 _inverseScale = UnityEngine.Vector3.one;
	protected UnityEngine.Vector3 _inverse2DScale = UnityEngine.Vector3.one;
	
	protected float _lastPixelSizeAdjustment = 1f;
	protected float _lastActiveHeight = 1f;
	
	#endregion
	
	/// <summary>
	/// Lazy singleton found in the scene; the first access also runs Construct on the instance
	/// found.
	/// </summary>
	protected static UIRootHelper _instance = null;
	public UIRoot UIRoot
	{
		get 
		{
			if (_uiRoot == null)
			{
				_uiRoot = GetComponent<UIRoot>();
			}
			
			return _uiRoot;
		}
	}
	
	public UnityEngine.Vector3 InverseLocalScale
	{
		get 
		{
			return _inverseScale;
		}
	}
	
	public UnityEngine.Vector3 InverseLocal2DScale
	{
		get 
		{
			return _inverse2DScale;
		}
	}
	
	public static UIRootHelper Instance
	{
		get 
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(UIRootHelper)) as UIRootHelper;
				
				if (_instance != null)
				{
					_instance.Construct();
				}
			}
			
			return _instance;
		}
	}

	protected override bool OnConstruct()
	{
		AdjusMinimumHeight();
		UpdateRoot();
		return true;
	}

	#region Protected methods
	
	protected void OnEnable()
	{
		UpdateRoot();
	}

	protected void UpdateRoot()
	{
		UIRoot t = UIRoot;
		
		if (t != null)
		{
			// Makes the root recompute its scale at once, so the values cached by Update below
			// come from the new scale.
			t.SendMessage ("Update");
		}

		Update ();
	}

	protected void Update()
	{
		#region UIRoot automatic rebuild scale data
		
		// Inverses are recomputed only when the scale changes; a zero scale component gives an
		// infinite inverse.
		if (_lastScale != _transform.localScale)
		{
			_lastScale = _transform.localScale;
			
			// Inverse scales for the localPosition property, which is in pixel space
			
			_inverseScale.x = 1f / _lastScale.x;
			_inverseScale.y = 1f / _lastScale.y;
			_inverseScale.z = 1f / _lastScale.z;
			
			// Inverse scales without Z, useful for 2d coordinate systems, like Sprite or Panel Clip Range
			
			_inverse2DScale.x = _inverseScale.x;
			_inverse2DScale.y = _inverseScale.y;
			_inverse2DScale.z = 1f;
			
			// The root's settings are cached here only through the field; before the UIRoot
			// property has been read, the defaults of 1 stay.
			if (_uiRoot != null)
			{
				_lastPixelSizeAdjustment = _uiRoot.pixelSizeAdjustment;
				_lastActiveHeight = _uiRoot.activeHeight;
			}
		}
		
		#endregion
	}
	
	#endregion
	
	public float GetPixelSizeAdjustmentScale(float rectHeight)
	{
		// Mirrors the adaptation in the clip range and screen scripts: with activeHeight 720 and a
		// 1440 pixel tall rect this returns 0.5.
		if (_lastPixelSizeAdjustment != 1f && rectHeight > 1f)
		{
			return _lastActiveHeight / rectHeight;
		}

		return 1f;
	}

	public void AdjusMinimumHeight()
	{
		// We must change minimum height value in order to keep the minimum height over the native minimum value
		// We want our windows to never have a width minor than a certain value
		
		if (Screen.width < baseWidth)
		{
			UIRoot root = UIRoot;
			
			float ratio1 = (float) Screen.height / (float) baseHeight;
			float ratio2 = (float) Screen.width / (float) baseWidth;
			
			float reduce = 0f;
			
			// The smaller of the two ratios wins, so both base dimensions fit. On a 480x800 screen
			// with a 640x960 base the ratios are 0.833 and 0.75, and the root height becomes
			// 800/0.75 = 1066.
			if (ratio1 > ratio2)
			{
				reduce = ratio2;
			}
			else
			{
				reduce = ratio1;
			}

			if (reduce != 0f)
			{
				// Sets the manual and minimum heights together so the root cannot drop below the
				// new height.
				root.manualHeight = root.minimumHeight = (int) (Screen.height / reduce);
			}
		}
	}
}
