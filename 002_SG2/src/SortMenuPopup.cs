/*
 * Popup that builds one SortButton per sort option, lays them out three to a line, and reports
 * clicks through a callback. A sort click marks the clicked button green, stores its index in
 * SelectedIndex and calls the callback with false. The done button calls the callback with true.
 * Initialize must run before any click, because it creates the button list and stores the
 * callback.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// ソートボタンを格納するポップアップクラス
/// </summary>
public class SortMenuPopup : SimplePopup
{
    public GameObject sortButtonPrefab;
    public GameObject movePartsPrefab;
    public GameObject sortWindowPrefab;
    public SimpleButton doneButtonPrefab;

    protected Action<bool> _onClickSort;
    ArrayList _sortButtonList;

    int _selectedIndex;
    /// <summary>
    /// アクティブなソートの現在のインデックスを返す
    /// </summary>
    public int SelectedIndex
    {
        get
        {
            return _selectedIndex;
        }
    }

    public void Initialize(int selectedIndex, int sortCount, string sortLabel_i18nSortKeyPrefix, Action<bool> onClick)
    {
        _sortButtonList = new ArrayList();

        _selectedIndex = selectedIndex;

        for (int i = 0; i < sortCount; i++)
        {
            var gb = NGUIUtils.Instantiate(sortButtonPrefab, movePartsPrefab.transform);
            var sortButton = gb.GetComponent<SortButton>();

            _sortButtonList.Add(sortButton);

            SetupSortButton(i, sortButton);
            sortButton.SetupLabel(i, sortLabel_i18nSortKeyPrefix);

            bool isSelected = (i == selectedIndex);
            // Only the flag is stored here; each button applies its color in its own Start.
            sortButton.IsSelected = isSelected;

            sortButton.button.OnPressDelegate = OnClickSort;
        }

        doneButtonPrefab.OnPressDelegate = OnClickDone;

        _onClickSort = onClick;
    }

    protected void OnClickSort(bool isDown, SimpleButton button)
    {
        if (!isDown && button.enabled)
        {
            UpdateSortButtonState(button);

            _onClickSort(false);
        }
    }

    protected void OnClickDone(bool isDown, SimpleButton button)
    {
        if (!isDown && button.enabled)
        {
            _onClickSort(true);
        }
    }

    private void UpdateSortButtonState(SimpleButton targetButton)
    {

        for (int i = 0; i < _sortButtonList.Count; i++)
        {
            var sortButton = (SortButton)_sortButtonList[i];
            var button = sortButton.button;

            // Exactly the button that was pressed turns green and sets _selectedIndex; every other
            // button turns black.
            if (button.Equals(targetButton))
            {
                sortButton.SetupButtonState(true);
                _selectedIndex = i;
            }
            else
            {
                sortButton.SetupButtonState(false);
            }
        }
    }

    private void SetupSortButton(int i, SortButton sortButton)
    {
        float boxScale = sortWindowPrefab.transform.localScale.y;

        float up = 0;

        // row is the horizontal slot (i % 3) and col is the vertical line (i / 3); for example i 4
        // gives row 1 and col 1.
        int row = i % 3;
        int col = i / 3;

        float uw0 = sortButton.button.transform.localScale.x;
        float uh0 = sortButton.button.transform.localScale.y;

        // Slots 0, 1 and 2 sit at x values of -(uw0+10), 0 and uw0+10, so each line of three is
        // centered on x 0.
        float x0 = -(uw0) - 10;
        float x = row * (uw0 + 10);

        // The first line starts 0.8 of the half gap between the window height and the button
        // height; each following line moves down by uh0 + 12.
        float yCenter = (0.8f) * (boxScale - uh0) / 2;
        float y = -col * (uh0 + 12);

        sortButton.transform.localPosition = new Vector3(x0 + x, yCenter + y, up);
    }
}
