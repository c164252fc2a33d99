/*
 * Base screen for service mail views that shows the preview's web view only while the screen is
 * enabled, resyncing it in OnEnable and OnDisable. PushContext deactivates the screen's objects
 * before the base push, PopContext reactivates them, and Close adds a 0.2-second close animation.
 */
using UnityEngine;

public class ServiceMailScreen : SimpleScreen
{
	
    //
    // Privates.
    //
    protected ServiceMailPreview _mailPreview;

    //
    // Monobehaviours.
    //
    protected void OnEnable()
    {
        UpdateVisibility();
    }
    protected void OnDisable()
    {
        UpdateVisibility();
    }

    public void UpdateVisibility()
    {
        if (_mailPreview != null)
        {
            _mailPreview.webViewField.SetVisibility(enabled);
        }
    }
    
    //
    // SimpleScreen.
    //
    public override void Close()
    {
        base.Close();
        AnimateClose(true, 0.2f);
    }
    public override void PushContext()
    {
        NGUIUtils.SetActiveDownwards(gameObject, false);
        base.PushContext();
    }
    public override void PopContext()
    {
        NGUIUtils.SetActiveDownwards(gameObject, true);
        base.PopContext();
    }
    
}
