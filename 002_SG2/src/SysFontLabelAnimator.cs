/*
 * Shows fixString on a label and, every animationInterval seconds, appends a growing prefix of
 * animationString, cycling back to no suffix.
 */
using UnityEngine;

public class SysFontLabelAnimator : MonoConstructable {
    
    [SerializeField]
    protected UISysFontLabel fontLabel;

    [SerializeField]
    protected string fixString;

    [SerializeField]
    protected string animationString;

    [SerializeField]
    protected float animationInterval;

    protected int displayIndex;
    protected float prevSwitchTime;

	// Use this for initialization
	void Start () {
        displayIndex = 0;
        prevSwitchTime = Time.time;

        fontLabel.Text = fixString;
	}
	
	// Update is called once per frame
	void Update () {
	
        if (animationString.Length == 0 || Time.time - animationInterval <= prevSwitchTime)
        {
            return;
        }

        // displayIndex runs from 0 to Length, then wraps to 0. With a three-character string the
        // label shows zero, one, two, then three characters appended, then starts again. An empty
        // string leaves only fixString.
        string convertedString = animationString.Substring(0, displayIndex);
        fontLabel.Text = string.Format("{0}{1}", fixString, convertedString);
        ++displayIndex;
        displayIndex %= animationString.Length + 1;

        prevSwitchTime = Time.time;
    }
}
