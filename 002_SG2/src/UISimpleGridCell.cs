/*
 * Holds one grid cell's size and the offset the grid assigns to it. When a stretch is attached,
 * size is added to the stretch's local scale, which can be refreshed first; without a stretch,
 * size is returned as it is.
 */
using UnityEngine;

/// <summary>
/// This simple cell implementation is used for the UISimpleGrid
/// </summary>

[AddComponentMenu("NGUI/Interaction/Simple Grid Cell")]
[ExecuteInEditMode]
public class UISimpleGridCell : MonoBehaviourBase
{
	public Vector2 size;
	public UIStretchEx stretch;

	#region Private and protected members

	protected Vector2 _offset = Vector2.zero;

	#endregion

	public Vector2 Offset
	{
		get 
		{
			return _offset;
		}
		
		set 
		{
			_offset = value;
		}
	}
	
	public Vector2 GetSize(bool update = false)
	{
		if (stretch != null)
		{
			if (update)
			{
				stretch.ForceUpdate();
			}
			
			Vector3 scale = stretch.transform.localScale;
			
			return new Vector2(scale.x + size.x, scale.y + size.y);
		}
		else
		{
			return size;
		}
	}
}
