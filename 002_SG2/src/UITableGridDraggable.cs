/*
 * Forwards NGUI drag and wheel events on this object to a UITableGrid. If none is assigned, the
 * grid is taken from the parents at Start. Nothing is forwarded while the component is disabled.
 */
using UnityEngine;

/// <summary>
/// ドラッグとホイールを UITableGrid に伝える
/// </summary>
public class UITableGridDraggable : MonoBehaviour
{
	public UITableGrid grid;

	protected void Start()
	{
		if (grid == null) {
			grid = NGUITools.FindInParents<UITableGrid>(gameObject);
		}
	}

	protected void OnDrag(Vector2 delta)
	{
		if (enabled && grid != null) {
			grid.OnDrag(delta);
		}
	}

	protected void OnScroll(float delta)
	{
		if (enabled && grid != null) {
			grid.OnScroll(delta);
		}
	}
}
