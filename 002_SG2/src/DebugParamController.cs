/*
 * Disables its own component in Awake, before any Update runs.
 */
using UnityEngine;

public class DebugParamController : MonoBehaviour 
{
	void Awake ()
    {
		this.enabled = false;
	}
}
