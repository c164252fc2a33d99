/*
 * Tutorial message popup that loads its text from keys built from the tutorial, step and sub-step
 * indices. It drops the header when no title exists and anchors itself to the top, bottom or
 * center of the screen. The vertical offset depends on the stretched background height, so
 * LateUpdate re-applies the anchor whenever that height or the side changes.
 */
using UnityEngine;

public class TutorialPopup : SimpleMessagePopup
{
	//-------------------------------------------------------------------------
	//	列挙型
	//-------------------------------------------------------------------------
	public enum Side
	{
		Top,
		Bottom,
		Center,
	}

	//-------------------------------------------------------------------------
	//	インスペクタ参照
	//-------------------------------------------------------------------------
	public UIAnchorEx anchor;
	public I18n.LocalizableBase localizedDetail;
	public UIStretchEx backgroundStretch;
	public GameObject header;

	//-------------------------------------------------------------------------
	//	メンバ変数
	//-------------------------------------------------------------------------
	protected float _lastBackgroundHeight = float.MinValue;
	/// <summary>
	/// _lastBackgroundHeight starts at MinValue, which no real height matches, so the first
	/// LateUpdate always positions the anchor.
	/// </summary>
	protected UIAnchorEx.Side _lastSide = UIAnchorEx.Side.Left;
	protected UIAnchorEx.Side _side = UIAnchorEx.Side.Left;

	//-------------------------------------------------------------------------
	//	メソッド
	//-------------------------------------------------------------------------
	public void Show(bool colliderEnabled)
	{
		_enableCollider = colliderEnabled;
		Show();
	}

	public override void Close()
	{
		// Clearing backgroundStretch stops LateUpdate from repositioning the popup while it
		// closes.
		backgroundStretch = null;
		base.Close();
	}

	public void Setup(uint tutorialIndex, uint stepIndex, uint subStepIndex, Side side = Side.Center)
	{
		// For example, tutorial 1, step 2, sub-step 0 gives
		// "popup.tutorial.tutorial1.title.step2.0".
		string title = string.Format("popup.tutorial.tutorial{0}.title.step{1}.{2}", tutorialIndex, stepIndex, subStepIndex);
		string message = string.Format("popup.tutorial.tutorial{0}.message.step{1}.{2}", tutorialIndex, stepIndex, subStepIndex);

		//	詳細
		localizedDetail.I18nKey = message;
		localizedDetail.UpdateTranslation();

		//	見出し
		if (I18nInstance.HasTranslation(title))
		{
			localizedMessage.I18nKey = title;
			localizedMessage.UpdateTranslation();
		}
		else
		{
			//	見出しが必要ない場合
			Destroy(header);
			// The detail text moves up 30 units into the space the removed header used.
			Vector3 pos = localizedDetail.transform.localPosition;
			pos.y += 30.0f;
			localizedDetail.transform.localPosition = pos;

			Vector2 offset = backgroundStretch.pixelOffset;
			offset.y -= 50.0f;                      // とりあえず50px程度狭めてみる....
			backgroundStretch.pixelOffset = offset;
		}

		// _lastSide is set to Left, which Setup never assigns to _side, so the next LateUpdate
		// always applies the anchor.
		_lastSide = UIAnchorEx.Side.Left;
		if (side == Side.Top) _side = UIAnchorEx.Side.Top;
		else if (side == Side.Bottom) _side = UIAnchorEx.Side.Bottom;
		else _side = UIAnchorEx.Side.Center;
		backgroundStretch.ForceUpdate();
	}

	//-------------------------------------------------------------------------
	//	メソッド
	//-------------------------------------------------------------------------
	protected void LateUpdate()
	{
		if (backgroundStretch == null)
		{
			return;
		}
		float height = backgroundStretch.transform.localScale.y;
		if (height == _lastBackgroundHeight && _side == _lastSide)
		{
			return;
		}
		_lastBackgroundHeight = height;
		_lastSide = _side;

		if (_side == UIAnchorEx.Side.Top)
		{
			// The offset is half the background height plus a margin of 50 for Top or 30 for
			// Bottom. A height of 200 gives -150 at the top and 130 at the bottom.
			anchor.pixelOffset = new Vector2(0.0f, -height * 0.5f - 50.0f);
			anchor.relativeOffset = new Vector2(0.0f, 0.0f);
			anchor.side = _side;
			anchor.ForceUpdate();
		}
		else if (_side == UIAnchorEx.Side.Bottom)
		{
			anchor.pixelOffset = new Vector2(0.0f, height * 0.5f + 30.0f);
			anchor.relativeOffset = new Vector2(0.0f, 0.0f);
			anchor.side = _side;
			anchor.ForceUpdate();
		}
	}
}
