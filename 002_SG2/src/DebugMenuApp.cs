/*
 * Holds a DebugMenu reference and disables its own component in Start.
 */
using UnityEngine;

public class DebugMenuApp : MonoBehaviour
{
	[SerializeField]
    DebugMenu m_MenuList;

	void Start ()
	{
        this.enabled = false;
    }
}
