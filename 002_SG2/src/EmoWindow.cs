/*
 * Builds a three-by-two tray of emote icons plus a matching set of named balloon icons, and slides
 * the tray open or closed through an anchor animator. The OPENING and CLOSING states are set when
 * an animation starts and are replaced by OPEN or CLOSE only in the animator's completion
 * callback, so button presses are ignored mid-animation. Each tray icon reports its id back
 * through the selection delegate handed to it at load time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EmoWindow : MonoBehaviour {

	public delegate void OnWindowOpenHandler();

	public enum WindowState {
		CLOSE,
		OPENING,
		OPEN,
		CLOSING
	}

	public const int MAX_ICONS = 6;
	public const int TRAY_WIDTH = 3;
	public const int TRAY_HEIGHT = 2;
	public const float EMO_SPACE_X = 5f;
	public const float EMO_SPACE_Y = 5f;
	/// <summary>
	/// An icon cell is 97 units plus a 5-unit gap, so cells sit 102 units apart on each axis.
	/// </summary>
	public const float EMO_ICON_WIDTH = 97f;

	// PIC-8605
	public int closePixcelOffset = 195;

	public SimpleButton openButton;
	public GameObject emoRoot;
	public GameObject balloonRoot;

	public GameObject windowIconPrefab;
	public GameObject balloonIconPrefab;

	private UIAnchorEx anchor;
	private UIAnchorExAnimator anchorAnim;

	private WindowState _windowState;
	public WindowState CurrentWindowState {
		get { return _windowState; }
	}

	public OnWindowOpenHandler onWindowOpen;
	public OnWindowOpenHandler onWindowClose;
	public EmoWindowIcon.OnSelectWindowIconHandler onSelectWindowIcon;


	/// <summary>
	/// LoadIcons hands each icon the value onSelectWindowIcon has at that moment, so a replacement
	/// handler must be assigned before Initialize(true) to reach the icons.
	/// </summary>
	void Awake () {
		anchor = GetComponent<UIAnchorEx>();
		anchorAnim = GetComponent<UIAnchorExAnimator>();

		_windowState = WindowState.CLOSE;

		openButton.OnPressDelegate = OnOpenPressed;
		onSelectWindowIcon = OnSelectWindowIconHandler;
	
	}



	public void Initialize ( bool enable ) {
		if (!enable) {
			gameObject.SetActive(enable);
		} else {
			LoadIcons ();
		}
	}

	private void LoadIcons () {
		Vector2 pos;
		for ( int j = 0; j < TRAY_HEIGHT; j++ ) {
			for ( int i = 0; i < TRAY_WIDTH; i++ ) {
				// Ids run from 1 in row-major order: cell i=2, j=1 gets id 1*3+2+1 = 6 and is
				// placed at x = 2*97 + 5*2 = 204, y = -(1*97 + 5*1) = -102.
				var emoIconId = (uint)(j*TRAY_WIDTH + i + 1);
				var emoObj = (GameObject)Instantiate(windowIconPrefab);
				emoObj.transform.parent = emoRoot.transform;
				emoObj.transform.localScale = Vector3.one;
				var emoIcon = emoObj.GetComponent<EmoWindowIcon>();
			
					pos.x = i * EMO_ICON_WIDTH + EMO_SPACE_X * i;
					pos.y = -(j * EMO_ICON_WIDTH + EMO_SPACE_Y * j);
					emoIcon.Initialize(emoIconId, pos.x, pos.y, onSelectWindowIcon);


				var balloonObj = (GameObject)Instantiate(balloonIconPrefab);
				balloonObj.transform.parent = balloonRoot.transform;
				balloonObj.transform.localScale = Vector3.one;
				// GetBalloonIcon searches for this exact name, so the two must stay in step.
				balloonObj.name = "Balloon" + emoIconId;
				var balloonIcon = balloonObj.GetComponent<EmoBalloonIcon>();
				balloonIcon.LoadIcon(emoIconId);
			}
		}
	}

	/// <summary>
	/// Acts only on release while enabled; during OPENING or CLOSING the sound plays but nothing
	/// else changes.
	/// </summary>
	private void OnOpenPressed(bool isDown, SimpleButton button) {
		if (enabled && !isDown) {
			SoundManager.Instance.PlaySE("2b", 1f, 1f, 0);
			if (CurrentWindowState == WindowState.CLOSE) {
				OpenWindow();
			} else if (CurrentWindowState == WindowState.OPEN) {
				CloseWindow();
			}
		}
	}



	public void OpenWindow () {
		anchor.pixelOffset.x = closePixcelOffset;
		// The close handler is detached before the open one is attached so only OnOpenComplete
		// runs when the forward animation ends.
		anchorAnim.OnComplete -= OnCloseComplete;
		
		anchorAnim.OnComplete += OnOpenComplete;
		anchorAnim.Play(true);
		_windowState = WindowState.OPENING;

	}

	public void CloseWindow () {
		anchor.pixelOffset.x = closePixcelOffset;
		anchorAnim.OnComplete -= OnOpenComplete;

		anchorAnim.OnComplete += OnCloseComplete;
		anchorAnim.Play(false);
		_windowState = WindowState.CLOSING;
	}


	/// <summary>
	/// Closes after the delay whatever the state is then, without the OPEN check the button path
	/// makes.
	/// </summary>
	public void DelayCloseWindow ( float delay ) {
		StartCoroutine(_delayCloseWindow(delay));
	}
	private IEnumerator _delayCloseWindow ( float delay ) {
		yield return new WaitForSeconds(delay);
		CloseWindow();
	}


	//------------------------------------
	// Window Icon Click Event
	//------------------------------------
	private void OnSelectWindowIconHandler ( uint iconId, EmoWindowIcon windowIcon ) {
		Debug.Log("tap:" + iconId);
	}


	//------------------------------------
	// Window State Event
	//------------------------------------
	private void OnOpenComplete ( bool forward, UIAnchorExAnimator animator ) {
		_windowState = WindowState.OPEN;

		if (onWindowOpen != null) {
			onWindowOpen();
		}
	}
	private void OnCloseComplete ( bool forward, UIAnchorExAnimator animator ) {
		_windowState = WindowState.CLOSE;

		if (onWindowClose != null) {
			onWindowClose();
		}
	}

	/////////////////////////////////////////////////////////////
	/////////////////////////////////////////////////////////////
	public GameObject GetBalloonIcon ( uint iconId ) {
		// Returns null before icons are loaded or for an id outside 1 to 6.
		Transform t = balloonRoot.transform.FindChild("Balloon" + iconId);
		if ( t == null ) {
			return null;
		}
		return t.gameObject;
	}
}

public class EmoWindowIcon : MonoBehaviour {

	public delegate void OnSelectWindowIconHandler ( uint iconId, EmoWindowIcon windowIcon );



	public SimpleButton btnIcon;

	protected ResourceUITexture iconTexture;
	private uint _iconId;

	public Animator animator;

	public event OnSelectWindowIconHandler onSelectWindowIconSelected;

	/// <summary>
	/// For id 3 this gives emo/window/3.png.
	/// </summary>
	public static string GetWindowIconResourceId ( uint iconId ) {
		return string.Format("emo/window/{0}.png", iconId);
	}


	void Awake () {
		iconTexture = transform.FindChild("icon").GetComponent<ResourceUITexture>();
		btnIcon.OnPressDelegate = OnIconPressed;

		onSelectWindowIconSelected = null;
	}

	public void LoadIcon ( uint iconId ) {
		_iconId = iconId;


		var resourceId = GetWindowIconResourceId(_iconId);
		iconTexture.Load(resourceId, true, true);
	}

	public void Initialize ( uint iconId, float x, float y, OnSelectWindowIconHandler iconSelectHandler ) {
		LoadIcon(iconId);

		transform.localPosition = new Vector3(x, y, 0);
		// Assignment replaces any earlier subscriber, so each icon reports to one handler.
		onSelectWindowIconSelected = iconSelectHandler;
		gameObject.name = "WindowIcon" + iconId;
	}


	/// <summary>
	/// On release with a handler set, plays the sound and push animation, then passes the stored id
	/// and this icon to the handler.
	/// </summary>
	private void OnIconPressed (bool isDown, SimpleButton button) {
		if (enabled && !isDown && onSelectWindowIconSelected != null) {
			SoundManager.Instance.PlaySE("2b", 1f, 1f, 0);
			animator.Play("iconAnimPush");
			onSelectWindowIconSelected(_iconId, this);
		}
	}

}
