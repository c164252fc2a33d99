/*
 * Builds a row of page-indicator icons from a prefab and lays them out centred on x = 0. A release
 * on an icon is forwarded to a page-press handler with that icon's index. The icon of the current
 * page is highlighted. Icons are appended with AddPaging and then positioned by calling
 * Reposition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PagingIconManager : MonoConstructable
{
	public delegate void OnPagePressHandler(int index);

	protected PagingIconManager.OnPagePressHandler _onPagePressHandler;
	protected List<PagingIcon> _pagingIconList;
	public bool _ispagingIconPress = true;
	/// <summary>
	/// Index of the highlighted icon; -1 means none.
	/// </summary>
	protected int _lastPageIndex = -1;
	public float space;
	public GameObject iconPrefab;
	public string pageName = string.Empty;

	public PagingIconManager.OnPagePressHandler OnPagePressDelegate
	{
		set
		{
			this._onPagePressHandler = value;
		}
	}

	public bool IsPagingIconPress
	{
		get
		{
			return this._ispagingIconPress;
		}
		set
		{
			this._ispagingIconPress = value;
		}
	}

	protected override bool OnConstruct()
	{
		this._pagingIconList = new List<PagingIcon>();
		return true;
	}

	public void AddPaging()
	{
		// Construct is called before _pagingIconList is read, since OnConstruct creates the list.
		this.Construct();
		int count = this._pagingIconList.Count;
		GameObject gameObject = NGUIUtils.Instantiate(this.iconPrefab, this._transform, this.iconPrefab.transform);
		// The icon's index is its position in the list, so the third icon with pageName "page" is
		// named page2 and has PageCount 2.
		gameObject.name = this.pageName + count;
		PagingIcon component = gameObject.GetComponent<PagingIcon>();
		component.PageCount = count;
		component.OnIconPressDelegate = new PagingIcon.OnIconPressHandler(this.OnPageIconPressed);
		this._pagingIconList.Add(component);
	}

	public void Reposition()
	{
		this.Construct();
		// Centres the row on x = 0. With 4 icons and space 10, the offset is 5 and the start is
		// -2*10+5 = -15, giving -15, -5, 5, 15.
		float num = (this._pagingIconList.Count % 2 != 0) ? 0f : (this.space / 2f);
		// Odd counts need no half-space offset: 3 icons with space 10 start at -10, giving -10, 0
		// and 10.
		float num2 = (float)(-(float)Mathf.FloorToInt((float)(this._pagingIconList.Count / 2)) * this.space) + num;
		for (int i = 0; i < this._pagingIconList.Count; i++)
		{
			Transform transform = this._pagingIconList[i].transform;
			Vector3 localPosition = transform.localPosition;
			localPosition.x = num2 + (float)i * this.space;
			transform.localPosition = localPosition;
		}
	}

	protected void OnPageIconPressed(bool isDown, PagingIcon icon)
	{
		// Only a release (isDown false) reaches the handler, and only while pressing is allowed,
		// this component is enabled and the icon is enabled.
		if (!this._ispagingIconPress)
		{
			return;
		}
		if (base.enabled)
		{
			if (icon.enabled)
			{
				if (!isDown)
				{
					if (this._pagingIconList != null)
					{
						if (this._pagingIconList.Count > 0)
						{
							if (this._onPagePressHandler != null)
							{
								this._onPagePressHandler(icon.PageCount);
							}
						}
					}
				}
			}
		}
	}

	public void UpdatePagingIcon(int index)
	{
		if (this._pagingIconList == null)
		{
			return;
		}
		if (this._pagingIconList.Count <= 0)
		{
			return;
		}
		// The previous icon is turned off only if its index is still in range. An out-of-range
		// index is still stored, so passing -1 clears the highlight without setting a new one.
		if (-1 < this._lastPageIndex && this._lastPageIndex < this._pagingIconList.Count)
		{
			this._pagingIconList[this._lastPageIndex].UpdateEnabledIcon(false);
		}
		if (-1 < index && index < this._pagingIconList.Count)
		{
			this._pagingIconList[index].UpdateEnabledIcon(true);
		}
		this._lastPageIndex = index;
	}
}
