/*
 * Component holding a Font reference that is set in the Inspector.
 */
using UnityEngine;

public class DebugMenu : MonoBehaviour
{
    [SerializeField]
    Font m_UseFont = null;
}
