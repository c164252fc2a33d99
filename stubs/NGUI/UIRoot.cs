// Stand-in for NGUI: UIRoot, the top of a UI tree, which sets the height of the virtual screen.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public bool automatic = true;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	public int activeHeight
	{
		get
		{
			if (!automatic) return manualHeight;
			return Mathf.Clamp(Mathf.Max(2, Screen.height), minimumHeight, maximumHeight);
		}
	}

	// Virtual units per screen pixel.
	public float pixelSizeAdjustment { get { return (float)activeHeight / Mathf.Max(2, Screen.height); } }
}
