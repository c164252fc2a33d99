// Stand-in for the Unity engine: Camera. No renderer; it keeps its settings and maps world points to the
// fixed Screen (orthographic).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public int cullingMask = -1;
		// As NGUI sets its UI camera: orthographic, 1 unit from the centre to the top edge.
		const float orthographicSize = 1f;

		public static Camera main
		{
			get
			{
				foreach (Camera c in allCameras)
					if (c.gameObject.tag == "MainCamera") return c;
				return null;
			}
		}

		public static Camera[] allCameras
		{
			get
			{
				var list = new List<Camera>();
				foreach (GameObject go in Engine.Live())
					if (go.activeInHierarchy)
						foreach (Camera c in go.GetComponents<Camera>())
							if (c.enabled) list.Add(c);
				return list.ToArray();
			}
		}

		public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 v = Quaternion.Inverse(t.rotation) * (position - t.position);
			float h = orthographicSize;
			float w = h * pixelWidth / pixelHeight;
			return new Vector3((v.x / w + 1f) * 0.5f * pixelWidth, (v.y / h + 1f) * 0.5f * pixelHeight, v.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Transform t = transform;
			float nx = position.x / pixelWidth * 2f - 1f, ny = position.y / pixelHeight * 2f - 1f;
			float aspect = (float)pixelWidth / pixelHeight;
			Vector3 local = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, 0f);
			return new Ray(t.position + t.rotation * local, t.rotation * Vector3.forward);
		}
	}
}
