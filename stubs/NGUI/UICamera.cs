// Stand-in for NGUI: UICamera, which sends touches to the UI seen by its camera. There is no input
// device, so no touch is passed; currentTouch stays null unless a touch is being handled.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 totalDelta;
		public GameObject current;
	}

	static List<UICamera> mList = new List<UICamera>();

	public static MouseOrTouch currentTouch;

	public int eventReceiverMask = -1;

	public Camera cachedCamera { get { return GetComponent<Camera>(); } }

	public static UICamera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		foreach (UICamera cam in mList)
		{
			Camera c = cam.cachedCamera;
			if (cam && c != null && (c.cullingMask & mask) != 0) return cam;
		}
		return null;
	}

	void Awake() { mList.Add(this); }

	void OnDestroy() { mList.Remove(this); }
}
