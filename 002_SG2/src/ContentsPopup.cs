/*
 * Instantiates a content prefab under this popup; Contents returns that instance, or null before
 * SetupContents runs.
 */
using UnityEngine;

using Holoville.HOTween;
using Holoville.HOTween.Core;

public class ContentsPopup : SimpleMessagePopup
{
    protected GameObject _contents;

    public ContentsPopup()
        : base()
    {
    }

    public GameObject Contents
    {
        get { return _contents; }
    }

    public void SetupContents(GameObject prefab)
    {
        _contents = NGUIUtils.Instantiate(prefab, transform);
    }
}
