/*
 * Drives one shared tween sequence and copies its animated value onto every registered widget each
 * frame, so all targets move in step. Subclasses build the default looping sequence and choose
 * which widget property receives the value. Update starts that default the first time no sequence
 * is set. The sequence is killed when it is replaced or when the object is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;

/// <summary>
/// 複数のWidgetのアニメーションを同期して行うクラス
/// </summary>
public abstract class SyncAnimationManager : MonoBehaviourBase
{
	//-------------------------------------------------------------------------
	//	メンバ変数
	//-------------------------------------------------------------------------
	protected Sequence _seq;	// シーケンスデータ

    protected List<UIWidget> _widgets = new List<UIWidget>();

	//-------------------------------------------------------------------------
	//	純粋仮想関数
	//-------------------------------------------------------------------------
	protected abstract Sequence CreateDefaultAmination();
	protected abstract void UpdateParam(UIWidget widget);

	//-------------------------------------------------------------------------
	//	メソッド
	//-------------------------------------------------------------------------
	public void AddTarget(UIWidget widget)
	{
		_widgets.Add(widget);
	}

	public void RemoveTarget(UIWidget widget)
	{
		_widgets.Remove(widget);
	}

    public void SetAnimation(Sequence seq)
    {
        // The old sequence goes to Kill before the new one is stored and played, so only one
        // sequence is held at a time.
        HOTweenUtils.Kill(ref _seq);

        _seq = seq;
        _seq.Play();
    }

    void Update()
    {
        // アニメーションがセットされていない場合は、あらかじめ作っておいた
        // デフォルトアニメーションをセットしておく
        if (_seq == null)
        {
            SetAnimation(CreateDefaultAmination());
        }

        // UIWidget の alpha, rotation などを設定
        for (int i = _widgets.Count - 1; i >= 0; i--)
        {
            // Walking backwards lets destroyed widgets be removed without skipping the entry after
            // them.
            if (_widgets[i] == null)
            {
                _widgets.RemoveAt(i);
                continue;
            }

            UpdateParam(_widgets[i]);
        }
    }

    void OnDestroy()
    {
        HOTweenUtils.Kill(ref _seq);
    }
}
