/*
 * Shows a text message on one label, enabling that label on Awake.
 */
using UnityEngine;

public class WaitBBBanner : MonoBehaviour
{
	public UISysFontLabel lblText;

	public void Awake()
	{
		lblText.enabled = true;
	}

	public void SetMessage(string text)
	{
		lblText.Text = text;
	}
}
