// The person at the screen: taps "touch to start" once it shows, as UICamera passes a touch (OnPress down, then up).
using UnityEngine;

namespace Player
{
	public class Finger : MonoBehaviour
	{
		public bool tapped;

		void Update()
		{
			if (tapped) return;
			TouchToStart start = (TouchToStart)FindObjectOfType(typeof(TouchToStart));
			if (start == null || start.button == null || !start.button.collider.enabled) return;
			start.button.gameObject.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			start.button.gameObject.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			tapped = true;
		}
	}
}
