/*
 * Makes a set of button GameObjects act as a radio group. Each button has a Background child with
 * a SimpleButton and a Check child with a UISprite. Choosing a button shows only its check sprite
 * and raises OnStateDidChange.
 */
using UnityEngine;

public class RadioButtonController : MonoConstructable
{
	protected class RadioButton
	{
		/// <summary>
		/// Stored in the SimpleButton's Data so that a press can be mapped back to its button.
		/// </summary>
		public uint index;
	}

	public delegate void OnStateDidChangeHandler(RadioButtonController sender);

	public RadioButtonController.OnStateDidChangeHandler OnStateDidChange;

	public GameObject[] buttons;

	protected uint _selectedIndex;

	protected UISprite[] _checks;

	public uint SelectedIndex
	{
		get
		{
			return this._selectedIndex;
		}
		set
		{
			// Setting the index in code updates the checks but does not raise OnStateDidChange.
			this._selectedIndex = value;
			this.UpdateCheckState(this._selectedIndex);
		}
	}

	protected override bool OnConstruct()
	{
		if (this.buttons != null && this.buttons.Length > 0)
		{
			this._checks = new UISprite[this.buttons.Length];
			for (uint num = 0u; num < (uint)this.buttons.Length; num++)
			{
				GameObject gameObject = this.buttons[(int)num];
				Transform transform = gameObject.transform.Find("Background");
				SimpleButton component = transform.GetComponent<SimpleButton>();
				component.OnPressDelegate = new SimpleButton.OnPressHandler(this.OnButtonPress);
				RadioButtonController.RadioButton radioButton = new RadioButtonController.RadioButton();
				radioButton.index = num;
				component.Data = radioButton;
				Transform transform2 = gameObject.transform.Find("Check");
				UISprite component2 = transform2.GetComponent<UISprite>();
				this._checks[(int)num] = component2;
			}
		}
		return base.OnConstruct();
	}

	protected void OnButtonPress(bool isDown, SimpleButton button)
	{
		// isDown is not checked, so every call selects the button and notifies listeners.
		RadioButtonController.RadioButton radioButton = (RadioButtonController.RadioButton)button.Data;
		this._selectedIndex = radioButton.index;
		this.UpdateCheckState(this._selectedIndex);
		if (this.OnStateDidChange != null)
		{
			this.OnStateDidChange(this);
		}
	}

	protected void UpdateCheckState(uint selectedIndex)
	{
		for (uint num = 0u; num < (uint)this._checks.Length; num++)
		{
			UISprite uISprite = this._checks[(int)num];
			bool flag = false;
			if (num == selectedIndex)
			{
				flag = true;
			}
			// An index beyond the last button leaves every check hidden; enabled is only written
			// when its value changes.
			if (uISprite.enabled != flag)
			{
				uISprite.enabled = flag;
			}
		}
	}
}
