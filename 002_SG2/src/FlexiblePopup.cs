/*
 * A popup that changes its own child objects by transform path: it attaches press handlers to
 * SimpleButton components, sets the text of UISysFontLabel components and swaps the sprite name of
 * UISprite components. Paths are resolved with Transform.Find relative to the popup's root, so
 * "/"-separated paths reach deeper descendants. A missing object or component is logged for labels
 * and sprites, while the button method reports it only through its false return value.
 */
using UnityEngine;

/* ========================================================
 * ボタンやラベルをパス指定で操作できる汎用ポップアップ
 * ポップアップの情報に従ってボタンにイベントを登録していく
 */
public class FlexiblePopup : SimplePopup
{
	public FlexiblePopup() : base()
	{}

	public override void Instantiate()
	{
		base.Instantiate();
	}

	public override void Show()
	{
		base.Show();
	}

	// ボタンのパスを指定して同時に動作するイベントメソッドを登録する
	public bool SetButtonPushEvent(string buttonPath, SimpleButton.OnPressHandler pushEvent, bool isAddCloseEvent = true)
	{
		bool isResult = false;
		// Transform.Find returns null when the path does not match, and that null check keeps the
		// method from throwing.
		Transform buttonTransform = gameObject.transform.Find(buttonPath);
		GameObject buttonObject = (buttonTransform != null) ? buttonTransform.gameObject : null;
		if (buttonObject != null)
		{
			SimpleButton arButton = buttonObject.GetComponent<SimpleButton>();
			if (arButton != null)
			{
				// Handlers are added with +=, so calling this twice for one button registers
				// pushEvent twice. Delegates run in the order they were added, so pushEvent runs
				// before ClosePopup.
				arButton.OnPressDelegate += pushEvent;
				if (isAddCloseEvent == true)
				{
					arButton.OnPressDelegate += this.ClosePopup;
				}
				isResult = true;
			}
		}
		return isResult;
	}

	protected void ClosePopup(bool isDown, SimpleButton button)
	{
		// Closes only on release (isDown false) and only while the button component is enabled, so
		// pressing down alone never closes the popup.
		if (!isDown && button.enabled == true)
		{
			this.Close();
		}
	}

	public void SetMessageToUISysFontLabel(string messageObjectPath, string message)
	{
		Transform messageObject = gameObject.transform.Find(messageObjectPath);
		if (
			messageObject != null &&
			messageObject.gameObject != null
		)
		{
			UISysFontLabel messageScript = messageObject.gameObject.GetComponent<UISysFontLabel>();
			if (messageScript != null)
			{
				messageScript.Text = message;
			}
			else
			{
				Dbg.Error(string.Format("<<FlexiblePopup set message error>> message script is null : path = {0}, message = {1}", messageObjectPath, message));
			}
		}
		else
		{
			Dbg.Error(string.Format("<<FlexiblePopup set message error>> message object is null : path = {0}, message = {1}", messageObjectPath, message));
		}
	}

	/**
	 * スプライト入れ替え
	 * @param	ポップアップが持つゲームオブジェクトパス
	 * @param	テクスチャバンドル内にあるテクスチャ名
	 */
	public void SetSprite(string targetObjectPath,string spriteName)
	{
		Transform targetObject = gameObject.transform.Find(targetObjectPath);
		if ( targetObject != null && targetObject.gameObject != null)
		{
			UISprite targetObjectScript = targetObject.gameObject.GetComponent<UISprite>();
			if (targetObjectScript != null)
			{
				targetObjectScript.spriteName = spriteName;
			}
			else
			{
				Dbg.Error( string.Format( "<<FlexiblePopup set sprite error>> sprite script is null : path = {0}, message = {1}", targetObjectPath, spriteName ) );
			}
		}
		else
		{
			Dbg.Error( string.Format( "<<FlexiblePopup set sprite error>> sprite object is null : path = {0}, spriteName = {1}", targetObjectPath, spriteName ) );
		}
	}
}
