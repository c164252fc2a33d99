/*
 * Relays press, drag and scroll events received on this object to a grid. If no grid is assigned,
 * Start looks for one among the parents; each relay is skipped while the component is disabled,
 * the object is inactive or no grid is set.
 */
using UnityEngine;

/// <summary>
/// Forwards press, drag and scroll input to a UISimpleGrid
/// </summary>

[AddComponentMenu("NGUI/Interaction/Simple Grid Draggable")]
[ExecuteInEditMode]
public class UISimpleGridDraggable : MonoBehaviourBase
{
    public UISimpleGrid grid;

	protected void Start ()
	{
        if (grid == null)
        {
            grid = NGUITools.FindInParents<UISimpleGrid>(gameObject);
        }
	}

    protected void OnPress (bool pressed)
    {
        if (enabled && gameObject.activeSelf && grid != null)
        {
            grid.OnPress(pressed);
        }
    }

    protected void OnDrag (Vector2 delta)
    {
        if (enabled && gameObject.activeSelf && grid != null)
        {
            grid.OnDrag(delta);
        }
    }

    protected void OnScroll (float delta)
    {
        if (enabled && gameObject.activeSelf && grid != null)
        {
            grid.OnScroll(delta);
        }
    }
}
