// Stand-in for NGUI: UICheckbox (a checked state) and UIButtonMessage (sends `functionName` to
// `target`, or to its own object, when clicked).
using UnityEngine;

public class UICheckbox : MonoBehaviour
{
	public bool isChecked;
}

public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	void OnClick()
	{
		if (!enabled || string.IsNullOrEmpty(functionName)) return;
		GameObject go = target != null ? target : gameObject;
		go.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
