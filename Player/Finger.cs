// The person at the screen: taps through the first run, each button once it shows and takes touches, as UICamera
// passes a touch (OnPress down, then up): "touch to start", then the new user's party choice (the first leader,
// the detail screen's action, "yes" on the confirmation), then the story's skip (the scroll ends) and its "tap to next".
// In a quest it taps the tutorial's popups and the dialogue's "next", and plays the board when it takes touches:
// down on a cell, over a chain of three neighbouring cells of one weapon, up, through the board's finger events.
// Back in the menu it taps the won quest's result on, and "later" on the review request.
using System.Collections.Generic;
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

		// The touches of the chain being drawn, one a frame.
		readonly Queue<object> touches = new Queue<object>();
		public int chains;
		float nextTap;

		void Update()
		{
			if (Application.loadedLevelName == "Quest")
			{
				Quest();
				return;
			}
			touches.Clear();
			// The result of a won quest: a tap a second moves it on (counts, alerts, close).
			MissionClearWindow result = (MissionClearWindow)FindObjectOfType(typeof(MissionClearWindow));
			if (result != null)
			{
				if (Time.time < nextTap) return;
				Tap(result.outlineButton);
				nextTap = Time.time + 1f;
				return;
			}
			// The review request after it: "later".
			RequestReviewPopup review = (RequestReviewPopup)FindObjectOfType(typeof(RequestReviewPopup));
			if (review != null)
			{
				if (review.enabled) Tap(review.rightButton.GetComponentInChildren<SimpleButton>());
				return;
			}
			if (Nickname()) return;
			if (!Tap(Next())) return;
			tapped = true;
			step++;
		}

		bool Tap(SimpleButton button)
		{
			if (button == null || !button.enabled || !button.gameObject.activeInHierarchy || !button.collider.enabled || button.OnPressDelegate == null) return false;
			button.gameObject.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			button.gameObject.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			return true;
		}

		// The nickname lesson after tutorial quest 2: the OK of its popups (tutorial 2) and of the free gacha lesson's after
		// it (tutorial 3), the name typed into the input as a user types it (the field selected, its text replaced) and the
		// input's OK, the OK of a refused name's message; after the tutorial, the notice popup's close. With emptyNickname
		// the first OK goes with the field empty (the game refuses it), then the name.
		public string nickname = "Mika";
		public bool emptyNickname;

		bool Nickname()
		{
			if (ScreenController.Instance == null) return false;
			SimpleMessagePopup popup = ScreenController.Instance.TopPopup as SimpleMessagePopup;
			if (popup != null)
			{
				string key = popup is TutorialPopup ? ((TutorialPopup)popup).localizedDetail.I18nKey : popup.localizedMessage == null ? null : popup.localizedMessage.I18nKey;
				bool lesson = key != null && (key.StartsWith("popup.tutorial.tutorial2.") || key.StartsWith("popup.tutorial.tutorial3."));
				bool refused = key != null && key.StartsWith("popup.main.user_nickname.");
				if (!lesson && !refused && !(popup is InformationAlertPopup)) return false;
				if (popup.enabled && popup.middleButton != null && Tap(popup.middleButton.GetComponentInChildren<SimpleButton>()) && refused) emptyNickname = false;
				return true;
			}
			// The input under no popup (a call's loading one shows while the name goes up).
			UserProfileNameInput input = (UserProfileNameInput)FindObjectOfType(typeof(UserProfileNameInput));
			if (input == null || !input.enabled || input.middleButton == null || ScreenController.Instance.TopPopup != null) return false;
			string name = emptyNickname ? string.Empty : nickname;
			if (input.GetNickName() != name)
			{
				UIFormattedSysInput field = input.GetComponentInChildren<UIFormattedSysInput>();
				field.SendMessage("OnSelect", true, SendMessageOptions.DontRequireReceiver);
				field.SendMessage("OnInput", new string('\b', input.GetNickName().Length) + name, SendMessageOptions.DontRequireReceiver);
				field.SendMessage("OnSelect", false, SendMessageOptions.DontRequireReceiver);
			}
			Tap(input.middleButton.GetComponentInChildren<SimpleButton>());
			return true;
		}

		void Quest()
		{
			PuzzleController puzzle = (PuzzleController)FindObjectOfType(typeof(PuzzleController));
			if (touches.Count > 0)
			{
				object touch = touches.Dequeue();
				if (touch is FingerDownEvent) puzzle.GetComponent<FingerDownDetector>().Send((FingerDownEvent)touch);
				else if (touch is FingerMotionEvent) puzzle.GetComponent<FingerMotionDetector>().Send((FingerMotionEvent)touch);
				else puzzle.GetComponent<FingerUpDetector>().Send((FingerUpEvent)touch);
				return;
			}
			SimpleMessagePopup popup = ScreenController.Instance == null ? null : ScreenController.Instance.TopPopup as SimpleMessagePopup;
			if (popup != null)
			{
				if (popup.enabled && popup.middleButton != null) Tap(popup.middleButton.GetComponentInChildren<SimpleButton>());
				return;
			}
			ChabanController chaban = (ChabanController)FindObjectOfType(typeof(ChabanController));
			if (chaban != null && chaban.nextButton != null && chaban.nextButton.gameObject.activeInHierarchy)
			{
				Tap(chaban.nextButton);
				return;
			}
			if (puzzle == null || !puzzle.IsInitialized || !puzzle.GetComponent<FingerDownDetector>().enabled) return;
			// No chain between battles: only while an enemy lives.
			BattleController battle = (BattleController)FindObjectOfType(typeof(BattleController));
			if (battle == null || battle.Enemies == null || !battle.Enemies.IsAlive) return;
			List<UIPuzzleCell> chain = Chain(puzzle.PuzzleCells);
			if (chain == null) return;
			global::Finger finger = new global::Finger();
			for (int i = 0; i < chain.Count; i++)
			{
				Vector3 p = Camera.main.WorldToScreenPoint(chain[i].transform.position);
				Vector2 position = new Vector2(p.x, p.y);
				touches.Enqueue(i == 0 ? (object)new FingerDownEvent { Finger = finger, Position = position } : new FingerMotionEvent { Finger = finger, Position = position });
			}
			touches.Enqueue(new FingerUpEvent { Finger = finger });
			chains++;
		}

		// Three touchable neighbouring cells of one value, each next to the one before.
		static List<UIPuzzleCell> Chain(UIPuzzleCell[] cells)
		{
			if (cells == null) return null;
			foreach (UIPuzzleCell a in cells)
				foreach (UIPuzzleCell b in cells)
					foreach (UIPuzzleCell c in cells)
						if (Touchable(a) && Touchable(b) && Touchable(c) && a != c && a.Cell.Value == b.Cell.Value && b.Cell.Value == c.Cell.Value
							&& a.Cell.HasNeighbour(b.Cell) && b.Cell.HasNeighbour(c.Cell))
							return new List<UIPuzzleCell> { a, b, c };
			return null;
		}

		static bool Touchable(UIPuzzleCell cell)
		{
			return cell != null && cell.Cell != null && cell.Cell.Value > 0 && cell.collider.enabled && cell.gameObject.activeInHierarchy;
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
