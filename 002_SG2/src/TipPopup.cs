/*
 * Popup that shows one loading tip at a time and lets the user step through them. Setup picks a
 * category and a tip, choosing at random when an index is negative. The CategoryId and TipId
 * setters wrap values that fall out of range. Setting CategoryId also reloads the tip count, so
 * TipId bounds always refer to the current category.
 */
using UnityEngine;

public class TipPopup : SimpleMessageWithDetailPopup
{
	protected int _categoryCount = 0;
	protected int _categoryId = 0;
	protected int _tipCount = 0;
	protected int _tipId = 0;
	protected bool _transverseCategories = false;

	//-------------------------------------------------------------------------
	//	プロパティ
	//-------------------------------------------------------------------------
	protected int CategoryId
	{
		get { return _categoryId; }
		set
		{
			_categoryId = value;
			if (_categoryId < 0)
			{
				// Wraps in both directions: with 3 categories, -1 becomes 2 and 3 becomes 0.
				_categoryId = _categoryCount - 1;
			}
			else if (_categoryId >= _categoryCount)
			{
				_categoryId = 0;
			}
			_tipCount = TipDictionary.GetCategoryTipCount(CategoryId);
		}
	}

	protected int TipId
	{
		get { return _tipId; }
		set
		{
			_tipId = value;
			if (_tipId < 0)
			{
				if (_transverseCategories)
				{
					CategoryId--;
				}
				// When crossing categories, CategoryId-- has already reloaded _tipCount, so the
				// index lands on the last tip of the previous category. Otherwise it wraps within
				// the current category.
				_tipId = _tipCount - 1;
			}
			else if (_tipId >= _tipCount)
			{
				if (_transverseCategories)
				{
					CategoryId++;
				}
				_tipId = 0;
			}
		}
	}

	public bool TransverseCategories
	{
		get { return _transverseCategories; }
		set { _transverseCategories = value; }
	}

	//-------------------------------------------------------------------------
	//	メソッド
	//-------------------------------------------------------------------------
	public virtual void Setup(int categoryId = -1, int tipId = -1)
	{
		SetupCategory(categoryId);
		// SetupCategory must run first, because its CategoryId assignment loads the _tipCount that
		// SetupTips uses for the random pick and for wrapping.
		SetupTips(tipId);
		UpdateTip();
	}

	public void Previous()
	{
		if (enabled == false)
		{
			return;
		}
		TipId--;
		UpdateTip();
	}

	public void Next()
	{
		if (enabled == false)
		{
			return;
		}
		TipId++;
		UpdateTip();
	}

	protected virtual void UpdateTip()
	{
		string temp = TipDictionary.GetTipKey(CategoryId, TipId);
		string title = temp + ".title";
		string titleAlt = I18nInstance.LocalizeI18nKeyForPlatform(title);
		// The platform-specific key is used only when it has a translation; otherwise the plain
		// key is kept.
		if (I18nInstance.HasTranslation(titleAlt))
		{
			title = titleAlt;
		}
		localizedMessage.I18nKey = title;
		localizedMessage.UpdateTranslation();
		string detail = temp + ".detail";
		string detailAlt = I18nInstance.LocalizeI18nKeyForPlatform(detail);
		if (I18nInstance.HasTranslation(detailAlt))
		{
			detail = detailAlt;
		}
		localizedDetail.I18nKey = detail;
		localizedDetail.UpdateTranslation();
		ForceUpdate();
	}

	//-------------------------------------------------------------------------
	//	内部メソッド
	//-------------------------------------------------------------------------
	protected void SetupCategory(int categoryId)
	{
		_categoryCount = TipDictionary.GetCategoryCount();
		if (categoryId < 0)
		{
			// Random.Range with int arguments excludes the upper bound, so the pick lies between 0
			// and count-1.
			categoryId = Random.Range(0, _categoryCount);
		}
		CategoryId = categoryId;
	}

	protected void SetupTips(int tipId)
	{
		if (tipId < 0)
		{
			tipId = Random.Range(0, _tipCount);
		}
		TipId = tipId;
	}
}
