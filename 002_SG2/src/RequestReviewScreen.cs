/*
 * Screen that asks the player for an app review, showing an image picked by dungeon id. Setup
 * stores the id, and Show builds the popup from contentsPrefab and loads its image; the popup
 * appears only once the image has loaded. The left button opens the store review page and the
 * right one just closes the popup. Any popup close, a failed image load or a missing prefab pops
 * this screen from ScreenController.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RequestReviewScreen : SimpleScreen {
	public GameObject		contentsPrefab;


	protected uint			_dungeonId;
	

	// -------------------------------------------------- //
	// Static
	// -------------------------------------------------- //
	public static string GetResourceId( uint dungeonId) {
		// For example, dungeon id 12 gives "review/dungeons/12.png".
		return string.Format( "review/dungeons/{0}.png", dungeonId);
	}

	public static bool HasResourceId( uint dungeonId) {
		bool	VALIDATE_ONLY = true;
		var		rm = SG2Instance.ClientResource;
		var		resourceId = RequestReviewScreen.GetResourceId( dungeonId);
		// False when no client resource manager exists; otherwise true only when the manager
		// reports the id as valid.
		return (rm != null) && (rm.IsValidResourceId( resourceId) == VALIDATE_ONLY);
	}


	#region - Public Interface -

	// SimpleScreen Interfaces
	public override void Show() {
		base.Show();
		Initialize();
		OnShown();
	}


	public override void Close() {
		// Guards against a second close once the screen has been disabled, for example by
		// PushContext.
		if( this.enabled == false) {
			return;
		}
		
		base.Close();
		StartCoroutine( AnimateInOut( false, 0.2f));
		OnClosed();
		GameObject.Destroy( this.gameObject);
	}


	public override void PushContext() {
		// Disabled at once so input is ignored during the fade-out; AnimateIn turns it back on
		// only after the fade-in ends.
		this.enabled = false;
		StartCoroutine( AnimateOut());
	}


	protected IEnumerator AnimateOut() {
		yield return StartCoroutine( AnimateInOut( false, 0.2f));

		NGUIUtils.SetActiveDownwards( this.gameObject, false);
		base.PushContext();
	}


	public override void PopContext() {
		NGUIUtils.SetActiveDownwards( this.gameObject, true);
		StartCoroutine( AnimateIn());
	}


	protected IEnumerator AnimateIn() {
		// AnimateOut()部分で設定だと表示時に右下の方から出てきてしまうため
		AnimationReset( false);

		// activeを切り替えた直後に設定しても画面外の位置が設定されてしまうのでワンテンポ挟む
		yield return new WaitForEndOfFrame();

		yield return StartCoroutine( AnimateInOut( true, 0.2f));
		
		this.enabled = true;

		base.PopContext();
	}

	#endregion - Public Interface -



	#region - Protected Functions -
	/// <summary>
	/// Must be called before Show, because Initialize reads _dungeonId.
	/// </summary>
	public void Setup( uint dungeonId) {
		_dungeonId = dungeonId;
	}


	protected void Initialize() {
		CreatePopup( _dungeonId);
	}


	protected void CreatePopup( uint dungeonId) {
		if( contentsPrefab == null) {
			OnDidFailCreatePopup();
			return;
		}

		var popup = (RequestReviewPopup) SimpleScreen.Instantiate( contentsPrefab, _transform);

		// OKは評価
		popup.SetupLeftButton( "request_review_write", (bool isDown, SimpleButton button) => {
			// Acts on release only, and only while the popup is enabled, so a second tap cannot
			// close it twice.
			if( isDown == false && popup.enabled) {
				popup.Close();

				AppMarketUtils.OpenAppReviewURL();	// 評価URL
			}
		});


		// その他は後ほど
		popup.SetupRightButton( "request_review_later", (bool isDown, SimpleButton button) => {
			if( isDown == false && popup.enabled) {
				popup.Close();
			}
		});;


		// 閉じたらScreenを閉じる
		SimpleScreen.OnDidCloseHandler	del = null;
		// Removes itself on the first call, so the screen is popped once even if the close event
		// fires again.
		del = (SimpleScreen screen) => {
			if( del != null) {
				popup.OnDidClose -= del;
				del = null;

				ScreenController.Instance.PopScreen();
			}
		};
		popup.OnDidClose += del;


		// On a failed load the popup is never shown and the screen is popped instead.
		popup.Load( RequestReviewScreen.GetResourceId( dungeonId), (ResourceUITexture texture, bool success) => {
			if( success == false) {
				OnDidFailCreatePopup();
				return;
			}

			popup.Show();
		});
	}


	public void OnDidFailCreatePopup() {
		ScreenController.Instance.PopScreen();
	}

	#endregion - Protected Functions -
}
