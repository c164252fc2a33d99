/*
 * Base for tutorial flows that track progress as Index, StepIndex and SubStepIndex, each stamped
 * with the time it last changed. Changing one level resets the timestamps of the levels below it.
 * Helpers create and close the single popup and single arrow held at a time through
 * ScreenController. They can also chain several popups by advancing SubStepIndex and report step
 * durations to Countly.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialController : MonoConstructable
{
	// Index (チュートリアルクエストのクリア数) ごとの段階
	public enum State
	{
		STORY = 0,
		MATERIAL = 1,
		NICKNAME = 2,
	}

	//==============================================================================
	// メンバ変数
	//==============================================================================
	protected bool _isEnabled;

	/// <summary>
	/// These timestamps come from Countly.Utils.GetCurrentTime and are treated as seconds in
	/// EmitStepAnalytics.
	/// </summary>
	protected long _indexTimestamp;
	protected int _index;

	protected long _stepIndexTimestamp;
	protected uint _stepIndex;

	protected long _subStepIndexTimestamp;
	protected uint _subStepIndex;

	protected TutorialPopup _popup;
	protected TutorialArrow _arrow;

	//==============================================================================
	// アクセサ
	//==============================================================================
	public bool IsEnabled { get { return _isEnabled; } }

	virtual public int Index
	{
		get { return _index; }
		// Setting Index stamps all three levels with the same time, so step and sub-step durations
		// restart as well.
		protected set { _indexTimestamp = GetTimestamp(); _stepIndexTimestamp = _indexTimestamp; _subStepIndexTimestamp = _stepIndexTimestamp; _index = value; }
	}

	virtual public uint StepIndex
	{
		get { return _stepIndex; }
		protected set { _stepIndexTimestamp = GetTimestamp(); ; _subStepIndexTimestamp = _stepIndexTimestamp; _stepIndex = value; }
	}

	virtual public uint SubStepIndex
	{
		get { return _subStepIndex; }
		protected set { _subStepIndexTimestamp = GetTimestamp(); _subStepIndex = value; }
	}

	//==============================================================================
	// メソッド
	//==============================================================================
	protected override bool OnConstruct()
	{
		// All timers start at construction time so that the first measured duration counts from
		// here.
		_indexTimestamp = GetTimestamp();
		_stepIndexTimestamp = _indexTimestamp;
		_subStepIndexTimestamp = _stepIndexTimestamp;

		return true;
	}

	//------------------------------------------------------------------------------
	protected bool StateMatches(int index)
	{
		return Index == index;
	}

	protected bool StateMatches(int index, int stepIndex)
	{
		return Index == index && StepIndex == stepIndex;
	}

	protected bool StateMatches(int index, int stepIndex, int subStepIndex)
	{
		return Index == index && StepIndex == stepIndex && SubStepIndex == subStepIndex;
	}

	//------------------------------------------------------------------------------
	protected void ShowPopupSequence(uint subStepCount, ScreenController.OnDidCloseTutorialPopupHandler onDestroy, TutorialPopup.Side side = TutorialPopup.Side.Center, string actionKey = "ok")
	{
		// With a count of 0 the callback runs at once and no popup is shown.
		if (subStepCount <= 0)
		{
			onDestroy();
			return;
		}

		// Each close advances SubStepIndex before recursing. Starting at sub-step 0 with a count
		// of 3 therefore shows popups 0, 1 and 2, then calls onDestroy.
		ShowPopup(()=>{
			SubStepIndex++;
			ShowPopupSequence(subStepCount - 1, onDestroy, side, actionKey);
		}, side);
	}

	protected void CreatePopup(ScreenController.OnDidCloseTutorialPopupHandler onDestroy, TutorialPopup.Side side = TutorialPopup.Side.Center, string actionKey = "ok")
	{
		// Only one popup is kept, so any existing one is closed first.
		DestroyPopup();
		_popup = ScreenController.Instance.CreateTutorialPopup((uint)Index, StepIndex, SubStepIndex, side, actionKey, onDestroy);
	}

	protected void ShowArrow(Vector3 targetPos, TutorialArrow.Direction direction)
	{
		DestroyArrow();
		_arrow = ScreenController.Instance.CreateTutorialArrow(targetPos, direction);
	}

	protected void ShowArrow(Component c, TutorialArrow.Direction direction, float xOffset = 0.0f, float yOffset = 0.0f)
	{
		Transform t = c.transform;
		// xOffset and yOffset scale the half-extents of the widget's bounds. A value of 0 points
		// at the center, 1 at the right or top edge, and -1 at the left or bottom edge.
		Bounds b = NGUIMath.CalculateAbsoluteWidgetBounds(t);

		Vector3 pos = b.center;
		pos.x += b.extents.x * xOffset;
		pos.y += b.extents.y * yOffset;

		ShowArrow(pos, direction);
	}

	protected void DestroyPopup()
	{
		if(_popup != null)
		{
			// _popup is cleared before Close, so any code reached from Close finds no popup to
			// close again.
			TutorialPopup popup = _popup;
			_popup = null;

			popup.Close();
		}
	}

	protected void DestroyArrow()
	{
		if (_arrow != null)
		{
			TutorialArrow arrow = _arrow;
			_arrow = null;

			Destroy(arrow.gameObject);
		}
	}

	protected void ShowPopup(ScreenController.OnDidCloseTutorialPopupHandler onDestroy, TutorialPopup.Side side = TutorialPopup.Side.Center, bool blockColliderEnabled = true)
	{
		// The wrapper clears _popup before running the caller's handler, so the handler can open
		// the next popup without CreatePopup closing it as a stale one.
		CreatePopup(() => { _popup = null; onDestroy(); }, side, "ok");
		_popup.Show(blockColliderEnabled);
	}

	protected long GetTimestamp()
	{
		return (long)(Countly.Utils.GetCurrentTime());
	}
	protected void EmitStepAnalytics(string stepName)
	{
		const bool enabled = true;

		Construct();

		long now = GetTimestamp();

		long duration = 0;
		if(now > _indexTimestamp)
		{
			// Duration counts from the step's timestamp. For example, 135 s gives duration_m 2 and
			// duration_s 10, since the remainder of 15 is rounded down to tens.
			duration = now - _stepIndexTimestamp;
		}
		// logged_in is "yes" when the account can log out.
		bool loggedIn = SG2Instance.UserAccount.CanLogout == enabled;
		CountlyManager.Emit("tutorial." + stepName, 1, new Dictionary<string, string>(){
			{ "duration_m", "" + (duration / 60) },
			{ "duration_s", "" + (duration % 60 / 10 * 10) },
			{ "logged_in", loggedIn ? "yes" : "no" },
		});
	}
}
