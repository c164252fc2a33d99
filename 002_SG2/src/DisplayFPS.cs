/*
 * Exposes only an inspector-editable colour, which defaults to white.
 */
using UnityEngine;

public class DisplayFPS : MonoBehaviour
{
    public UnityEngine.Color color = UnityEngine.Color.white;
}
