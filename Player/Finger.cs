// The person at the screen: taps through the first run, each button once it shows and takes touches, as UICamera
// passes a touch (OnPress down, then up): "touch to start", then the new user's party choice (the first leader,
// the detail screen's action, "yes" on the confirmation), then the story's skip (the scroll ends) and its "tap to next".
// In a quest it taps the tutorial's popups and the dialogue's "next", and what quest 2's lessons wait on instead of their
// popup: the enemy to target, the charged leader's skill and its popup's OK, the super chain. It plays the board when it
// takes touches: down on a cell, over the longest chain of neighbouring cells of one kind, up, through the board's finger
// events.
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
			if (popup != null && !popup.enabled) return;
			if (Lesson()) return;
			if (popup != null)
			{
				if (popup.middleButton != null) Tap(popup.middleButton.GetComponentInChildren<SimpleButton>());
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

		// What quest 2's lessons wait on, tapped instead of the popup that points at it: the enemy the lesson points at (1.2.3),
		// the charged leader's skill and then its popup's OK (3.1), the super chain once the lesson lets it take a tap (4.4).
		bool Lesson()
		{
			QuestController quest = QuestController.Instance;
			QuestTutorialController tutorial = quest == null ? null : quest.tutorial;
			if (tutorial == null || !tutorial.IsEnabled || tutorial.Index != 1 || quest.battle == null) return false;
			if (tutorial.StepIndex == 2 && tutorial.SubStepIndex == 3)
			{
				EnemyController enemy = quest.TutorialGetEnemyWeakerThanLeader();
				return enemy != null && Click(enemy.UITarget.buttonTarget);
			}
			if (tutorial.StepIndex == 3 && tutorial.SubStepIndex == 1)
			{
				SkillFirePopup skill = ScreenController.Instance.TopPopup as SkillFirePopup;
				if (skill != null) return skill.enabled && Tap(skill.okButton);
				return Click(quest.battle.Allies.Units[0].UISkill.GetComponent<UIButtonMessage>());
			}
			if (tutorial.StepIndex == 4 && tutorial.SubStepIndex == 4) return quest.superChain.TapEnabled && Tap(quest.superChain.tapButton);
			return false;
		}

		// A tap on an NGUI button as UICamera passes it: pressed, released, clicked.
		static bool Click(UIButtonMessage button)
		{
			if (button == null || !button.enabled || !button.gameObject.activeInHierarchy) return false;
			button.gameObject.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			button.gameObject.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			button.gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			return true;
		}

		// The longest chain on the board of touchable neighbouring cells of one value, each next to the one before: at least
		// three cells, at most eight (the first of eight found).
		static List<UIPuzzleCell> Chain(UIPuzzleCell[] cells)
		{
			if (cells == null) return null;
			List<UIPuzzleCell> best = null;
			foreach (UIPuzzleCell cell in cells)
				if (Touchable(cell)) best = Longest(cells, new List<UIPuzzleCell> { cell }, best);
			return best;
		}

		static List<UIPuzzleCell> Longest(UIPuzzleCell[] cells, List<UIPuzzleCell> chain, List<UIPuzzleCell> best)
		{
			if (chain.Count >= 3 && (best == null || chain.Count > best.Count)) best = new List<UIPuzzleCell>(chain);
			if (chain.Count == 8 || best != null && best.Count == 8) return best;
			UIPuzzleCell last = chain[chain.Count - 1];
			foreach (UIPuzzleCell next in cells)
				if (Touchable(next) && next.Cell.Value == last.Cell.Value && !chain.Contains(next) && last.Cell.HasNeighbour(next.Cell))
				{
					chain.Add(next);
					best = Longest(cells, chain, best);
					chain.RemoveAt(chain.Count - 1);
				}
			return best;
		}

		static bool Touchable(UIPuzzleCell cell)
		{
			return cell != null && cell.Cell != null && cell.Cell.Value > 0 && cell.Cell.Value != (int)SG2.WeaponType.Mine && cell.collider.enabled && cell.gameObject.activeInHierarchy;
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
