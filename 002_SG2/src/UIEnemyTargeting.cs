/*
 * Wraps a target marker root and its tap button. View shows or hides the root, Button enables or
 * disables the button, and TargetUILocalPosition moves the root. A tap is forwarded to onTargeting
 * subscribers.
 */
using UnityEngine;


public class UIEnemyTargeting : MonoConstructable
{

	public UIButtonMessage buttonTarget;

	public Transform uiTargetRoot;


	/// <summary>
	/// Event to call upon tapping the enemy
	/// </summary>
	public event OnUITargetingHandler onTargeting;


    public bool View
    {
        get
        {
            return uiTargetRoot.gameObject.activeSelf;
        }
        set
        {
            uiTargetRoot.gameObject.SetActive( value );
        }
    }
        
    public bool Button
    {
        get
        {
            return buttonTarget.enabled;
        }
        set
        {
            buttonTarget.enabled = value;
        }
    }

    public Vector3 TargetUILocalPosition
    {
        get
        {
            return uiTargetRoot.localPosition;
        }
        set
        {
            uiTargetRoot.localPosition = value;
        }
    }


    protected override bool OnConstruct()
    {
        return true;
    }

	public void Reset()
	{
        // Construct runs before anything is hidden; OnConstruct itself does no work and reports
        // success.
        Construct();

		View = false;
		Button = false;
	}

	public void OnTargetTap()
	{
		// The event is raised without a null check, so a handler must be subscribed before any tap
		// arrives.
		onTargeting();
	}




	public delegate void OnUITargetingHandler();

}
