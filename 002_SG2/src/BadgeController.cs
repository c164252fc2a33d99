/*
 * Shows a count badge whose background prefab depends on how many digits the number has. A caller
 * registers a function that maps BadgeCountManager to a count. Each change event from the manager
 * runs that function and assigns Count, whose setter rebuilds or relabels the child objects. The
 * background and label children exist only while the count is positive.
 */
using System;
using UnityEngine;


public class BadgeController : MonoConstructable
{
	public delegate int OnDidChangeBadgeCountHandler(BadgeCountManager badgeCountManager);

	protected static int DIGIT_MAX = 4;

	protected static string DIGIT_OVER_TEXT = "999+";

	public GameObject _backgroundDigit1Prefab;

	public GameObject _backgroundDigit2Prefab;

	public GameObject _backgroundDigit3Prefab;

	public GameObject _backgroundDigitOtherPrefab;

	public GameObject _labelPrefab;

	protected GameObject _backgroundObject;

	protected GameObject _labelObject;

	protected int _count;

	protected OnDidChangeBadgeCountHandler _onDidChangeBadgeCount;

	public int Count
	{
		get
		{
			return _count;
		}
		set
		{
			// InnerUpdate runs before _count is assigned, because it compares the old digit count
			// with the new one.
			InnerUpdate(value);
			_count = value;
		}
	}

	private void OnDestroy()
	{
		if (BadgeCountManager.Instance != null)
		{
			BadgeCountManager.Instance.OnDidChangeBadgeCount -= OnChangeCount;
		}
		_count = 0;
		if (_backgroundObject != null)
		{
			UnityEngine.Object.Destroy(_backgroundObject);
			_backgroundObject = null;
		}
		if (_labelObject != null)
		{
			UnityEngine.Object.Destroy(_labelObject);
			_labelObject = null;
		}
	}

	protected override bool OnConstruct()
	{
		_count = 0;
		_backgroundObject = null;
		_labelObject = null;
		InnerUpdate(_count);
		_transform.localScale = new Vector3(1.2f, 1.2f, 1f);
		return true;
	}

	/// <summary>
	/// Values of zero or less give 0. Other values give their decimal length, capped at DIGIT_MAX:
	/// 7 gives 1 and 12345 gives 4.
	/// </summary>
	protected int calculateDigit(int value)
	{
		int result = 0;
		if (value <= 0)
		{
			result = 0;
		}
		else
		{
			int num = value.ToString().Length;
			if (num > DIGIT_MAX)
			{
				num = DIGIT_MAX;
			}
			result = num;
		}
		return result;
	}

	protected void InnerUpdate(int value)
	{
		if (value <= 0)
		{
			if (_backgroundObject != null)
			{
				UnityEngine.Object.Destroy(_backgroundObject);
				_backgroundObject = null;
			}
			if (_labelObject != null)
			{
				UnityEngine.Object.Destroy(_labelObject);
				_labelObject = null;
			}
			return;
		}
		// Children are rebuilt only when the digit count changes, for example from 9 to 10, while
		// 10 to 11 only relabels. A zero count has digit count 0, so the first positive value
		// always creates them.
		int num = calculateDigit(_count);
		int num2 = calculateDigit(value);
		if (num != num2)
		{
			if (_backgroundObject != null)
			{
				UnityEngine.Object.Destroy(_backgroundObject);
				_backgroundObject = null;
			}
			if (_labelObject != null)
			{
				UnityEngine.Object.Destroy(_labelObject);
				_labelObject = null;
			}
			GameObject gameObject = NGUIUtils.Instantiate(GetBackgroundPrefab(num2), transform);
			gameObject.name = "Background";
			GameObject gameObject2 = NGUIUtils.Instantiate(_labelPrefab, transform);
			gameObject2.name = "Label";
			_backgroundObject = gameObject;
			_labelObject = gameObject2;
		}
		UILabel component = _labelObject.GetComponent<UILabel>();
		// Four or more digits show the overflow text, so 1000 appears as 999+.
		if (num2 < DIGIT_MAX)
		{
			component.text = value.ToString();
		}
		else
		{
			component.text = DIGIT_OVER_TEXT;
		}
	}

	protected GameObject GetBackgroundPrefab(int digit)
	{
		GameObject result = null;
		if (digit == 1)
		{
			result = _backgroundDigit1Prefab;
		}
		else if (digit == 2)
		{
			result = _backgroundDigit2Prefab;
		}
		else if (digit == 3)
		{
			result = _backgroundDigit3Prefab;
		}
		else
		{
			result = _backgroundDigitOtherPrefab;
		}
		return result;
	}

	/// <summary>
	/// Removing the handler before adding it keeps one subscription across repeated calls. The
	/// immediate call shows the current count. Nothing happens if the manager is absent.
	/// </summary>
	public void SetupChangeBadgeCountHandler(OnDidChangeBadgeCountHandler onDidChangeBadgeCount)
	{
		BadgeCountManager instance = BadgeCountManager.Instance;
		if (instance != null)
		{
			BadgeCountManager.Instance.OnDidChangeBadgeCount -= OnChangeCount;
			BadgeCountManager.Instance.OnDidChangeBadgeCount += OnChangeCount;
			_onDidChangeBadgeCount = onDidChangeBadgeCount;
			OnChangeCount(BadgeCountManager.Instance);
		}
	}

	protected void OnChangeCount(BadgeCountManager badgeCountManager)
	{
		if (badgeCountManager != null && _onDidChangeBadgeCount != null)
		{
			Count = _onDidChangeBadgeCount(badgeCountManager);
		}
	}
}
