// The person at the screen: taps through the first run, each button once it shows and takes touches, as UICamera
// passes a touch (OnPress down, then up): "touch to start", then the new user's party choice (the first leader,
// the detail screen's action, "yes" on the confirmation), then the story's skip (the scroll ends) and its "tap to next".
using UnityEngine;

namespace Player
{
	public class Finger : MonoBehaviour
	{
		public bool tapped;
		public int step;

		// The finger stays through scene loads.
		void Awake()
		{
			DontDestroyOnLoad(gameObject);
		}

		void Update()
		{
			SimpleButton button = Next();
			if (button == null || !button.enabled || !button.gameObject.activeInHierarchy || !button.collider.enabled || button.OnPressDelegate == null) return;
			button.gameObject.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			button.gameObject.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			tapped = true;
			step++;
		}

		SimpleButton Next()
		{
			switch (step)
			{
			case 0:
				TouchToStart start = (TouchToStart)FindObjectOfType(typeof(TouchToStart));
				return start == null ? null : start.button;
			case 1:
				InitialPartySelectionScreen list = (InitialPartySelectionScreen)FindObjectOfType(typeof(InitialPartySelectionScreen));
				InitialPartySelectionRowContents row = (InitialPartySelectionRowContents)FindObjectOfType(typeof(InitialPartySelectionRowContents));
				return list == null || !list.enabled || row == null || ScreenController.Instance.TopPopup != null ? null : row.button;
			case 2:
				CharacterDetailSliderScreen detail = (CharacterDetailSliderScreen)FindObjectOfType(typeof(CharacterDetailSliderScreen));
				return detail == null || !detail.enabled || ScreenController.Instance.TopPopup != null ? null : detail.actionButton;
			case 3:
				SimpleMessageWithDetailPopup popup = ScreenController.Instance == null ? null : ScreenController.Instance.TopPopup as SimpleMessageWithDetailPopup;
				return popup == null || popup is DownloadPopup || !popup.enabled || popup.rightButton == null ? null : popup.rightButton.GetComponentInChildren<SimpleButton>();
			case 4:
			case 5:
				TutorialStoryScreen story = (TutorialStoryScreen)FindObjectOfType(typeof(TutorialStoryScreen));
				return story == null || story.tapToNext.activeSelf != (step == 5) ? null : story.skipButton;
			}
			return null;
		}
	}
}
