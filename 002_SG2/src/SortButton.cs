/*
 * Sort menu entry whose label color marks whether it is the selected sort option.
 */
using UnityEngine;

public class SortButton : MonoBehaviour
{
    public SimpleButton button;
    public UISysFontLabel label;

    private bool _isSelected = false;
    public bool IsSelected
    {
        get
        {
            return _isSelected;
        }

        set
        {
            _isSelected = value;
        }
    }

    /// <summary>
    /// Setting IsSelected does not recolor the label; only Start and SetupButtonState do.
    /// </summary>
    void Start()
    {
        SetupButtonState(_isSelected);
    }

    public void SetupLabel(int i, string textKey)
    {
        var localizableBase = label.GetComponent<I18n.LocalizableBase>();
        // The key is the prefix with the index appended, so prefix "Key" and i 2 give "Key2".
        localizableBase.I18nKey = textKey + i;
        localizableBase.UpdateTranslation();
    }

    public void SetupButtonState(bool isSelected)
    {
        if (isSelected)
        {
            Color color = new Color(0.09f, 0.52f, 0.11f, 1.0f);
            label.color = color;
        }
        else
        {
            Color c = Color.black;
            label.color = c;
        }
    }
}
