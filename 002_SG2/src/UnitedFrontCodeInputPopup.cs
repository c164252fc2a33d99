/*
 * Popup for entering a share code. Load wires the participate and close buttons, the caller
 * registers its participate handler, and GetUnitedFrontCode reads the code from the label.
 */
using UnityEngine;

public class UnitedFrontCodeInputPopup : SimplePopup
{
    public delegate void OnPressHandler(UnitedFrontCodeInputPopup popup, bool isDown, SimpleButton button);

    [SerializeField]
    protected SimpleButton btnParticipation = null;
    protected OnPressHandler onPressParticipationEvent = null;

    [SerializeField]
    protected SimpleButton btnClose = null;
    [SerializeField]
    protected UISysFontLabel lblUnitedFrontCode = null;

    public void Load()
    {
        btnParticipation.OnPressDelegate = OnPressParticipation;
        btnClose.OnPressDelegate = OnPressCloseButton;
    }

    public void OnJoinSubmit(string inputString)
    {
    }

    public void SetOnPressParticipationButton(OnPressHandler onPressEvent)
    {
        // Replaces any handler set before; only one is kept.
        onPressParticipationEvent = onPressEvent;
    }

    protected void OnPressParticipation(bool isDown, SimpleButton button)
    {
        // Acts on release while the button is enabled. The popup itself is passed on so the
        // handler can read the code, and nothing happens if no handler was set.
        if (isDown == false && button.enabled)
        {
            if(onPressParticipationEvent != null) onPressParticipationEvent(this,isDown, button);
        }
    }

    protected void OnPressCloseButton(bool isDown, SimpleButton button)
    {
        if (isDown == false && button.enabled)
        {
            Close();
        }
    }

    public string GetUnitedFrontCode()
    {
        // Returns the label text as shown, without any checks.
        return lblUnitedFrontCode.Text;
    }
}
