/*
 * Banner row that loads its image. When its button is released it pushes the code input screen,
 * and the row stays disabled until that screen is about to be destroyed.
 */
using UnityEngine;

public class SerialCodeContentRow : MonoConstructable {
	public ResourceUITexture	texture;
	public GameObject			inputScreenPrefab;	// 入力画面

	#region - Public Interface -

	public void Load( string resourceId) {
		Construct();
		texture.Load( resourceId, false, true);
		

		SimpleButton	btn = transform.Find( "Button/Background").GetComponent< SimpleButton>();
		btn.OnPressDelegate = OnPressInputButton;
	}

	#endregion - Public Interface -
	
	#region - Protected Functions -
	
	protected void OnPressInputButton( bool isDown, SimpleButton button) {
		if( isDown == false && this.enabled) {
			// Disabled at once so repeated taps cannot push several screens.
			this.enabled = false;

			ScreenController.Instance.PushScreen( inputScreenPrefab, (screen) => {
				// 閉じるまでscreenを無効にする
				SimpleScreen.OnWillDestroyHandler	del = null;
				// Removes itself on its first call, so the row is enabled again only once.
				del = (screen2) => {
					if( del != null) {
						screen.OnWillDestroy -= del;
						del = null;

						// 戻ってきたらこのコンテンツを有効にする
						this.enabled = true;
					}
				};

				screen.OnWillDestroy += del;
			});
		}
	}

	#endregion - Protected Functions -
}
