/*
 * Base for option pages: on construction a subclass builds its controls with LoadSliders and then
 * fills them with LoadPreferences, which needs those controls. When destroyed it copies the
 * general preferences, lets the subclass write into the copy, and stores and applies it only if
 * that returns true.
 */
using SG2;
using UnityEngine;

public abstract class GeneralOptionsPanel : MonoConstructable
{
	protected abstract string AnalyticsKeyPrefix {
		get;
	}

	public string AnalyticsContext {
		get;
		set;
	}

	protected override bool OnConstruct()
	{
		LoadSliders();
		LoadPreferences();
		return true;
	}

	protected void OnDestroy()
	{
		SavePreferences();
	}

	protected abstract void LoadSliders();

	protected SliderController LoadSlider(string goName, SliderController.OnStateDidChangeHandler handler)
	{
		var t = _transform.Find(goName + "/ScrollBar");
		var sliderController = t.GetComponent<SliderController>();
		sliderController.OnStateDidChange += handler;
		return sliderController;
	}

	protected RadioButtonController LoadRadio(string goName, RadioButtonController.OnStateDidChangeHandler handler)
	{
		var t = _transform.Find(goName);
		var radioButtonController = t.GetComponent<RadioButtonController>();
		radioButtonController.Construct();
		radioButtonController.OnStateDidChange += handler;
		return radioButtonController;
	}

	protected abstract void LoadPreferences();

	protected void SavePreferences()
	{
		var generalPref = SG2Instance.GeneralPref;
		// With no general preferences loaded, nothing is saved.
		if (generalPref == null) {
			return;
		}
		var prevData = generalPref.Data;
		var curData = new GeneralPrefData(prevData);
		if (SavePreferences(curData)) {
			generalPref.Data = curData;
			generalPref.Save(true);
			generalPref.ApplyPreferences();
		}
	}

	protected abstract bool SavePreferences(GeneralPrefData curData);

	/// <summary>
	/// Sends one count of "&lt;prefix&gt;.change", e.g. "game_options.change", carrying user
	/// segmentation, the option as "on" or "off" and, when set, the context.
	/// </summary>
	protected void ChangeBoolOptionAnalytics(string option, bool isEnabled)
	{
		var keyValues = new System.Collections.Generic.Dictionary<string, string>(5);
		SG2Instance.AddUserSegmentation(keyValues);
		keyValues[option] = isEnabled ? "on" : "off";
		if (!string.IsNullOrEmpty(AnalyticsContext)) {
			keyValues["context"] = AnalyticsContext;
		}

		CountlyManager.Emit(AnalyticsKeyPrefix + ".change", 1, keyValues);
	}
}
