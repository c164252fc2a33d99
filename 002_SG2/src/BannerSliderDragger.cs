/*
 * Forwards NGUI press and drag events from this object to the assigned slider while this component
 * is enabled and its object is active.
 */
using UnityEngine;

public class BannerSliderDragger : MonoBehaviourBase 
{
	public BannerSlider slider;


	
	protected void OnPress(bool pressed)
	{
		if( this.enabled && this.gameObject.activeSelf && slider != null )
		{
			slider.OnPress( pressed );
		}
	}
	
	protected void OnDrag(Vector2 delta)
	{
		if( this.enabled && this.gameObject.activeSelf && slider != null )
		{
			slider.OnDrag( delta );
		}
	}
}
