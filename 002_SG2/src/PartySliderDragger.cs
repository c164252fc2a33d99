/*
 * Forwards press and drag events from its own object, which AddPartySliderDragger attaches to
 * character thumbs, to the assigned PartySlider.
 */
using UnityEngine;

public class PartySliderDragger : MonoBehaviourBase
{
	public PartySlider slider;
	
	protected void OnPress( bool pressed )
	{
		if(this.enabled && this.gameObject.activeSelf && this.slider != null)
		{
			this.slider.OnPress(pressed);
		}
	}
	
	protected void OnDrag( Vector2 delta )
	{
		if(this.enabled && this.gameObject.activeSelf && this.slider != null)
		{
			this.slider.OnDrag(delta);
		}
	}
}
