// The person at the screen: taps through the first run, each button once it shows and takes touches, as UICamera
// passes a touch (OnPress down, then up): "touch to start", then the new user's party choice (the first leader,
// the detail screen's action, "yes" on the confirmation), then the story's skip (the scroll ends) and its "tap to next".
// In a quest it taps the tutorial's popups and the dialogue's "next", and what quest 2's lessons wait on instead of their
// popup: the enemy to target, the charged leader's skill and its popup's OK, the super chain. It plays the board when it
// takes touches: down on a cell, over the longest chain of neighbouring cells of one kind, up, through the board's finger
// events.
// Back in the menu it taps the won quest's result on, and "later" on the review request; then what the menu tutorial's
// lessons point at: fortify (the party menu's row, the leader, the material, execute and "yes"), the helper choice (the
// dungeon, the quest, the helper, the start) and the nickname (typed into its input), to the dungeon list at the end.
// On a returning user's run it taps through the login bonus and the cumulative login popups, to the play mode select.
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
			if (Tap(LoginBonus())) return;
			if (Nickname()) return;
			if (Tap(QuestChoice())) return;
			// The menu tutorial's lessons past the first quest: a tap a half second.
			SimpleButton lesson = MenuLesson();
			if (lesson != null)
			{
				if (Time.time >= nextTap && Tap(lesson)) nextTap = Time.time + 0.5f;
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

		// The name the finger types in the nickname lesson; an empty one first when asked (the game refuses it).
		public string nickname = "Mika";
		public bool emptyNickname;

		// The nickname lesson's input, under no popup but the game's refusal (tapped away, then the name is typed): the
		// name typed into its field as the keyboard sends it, then its OK.
		bool Nickname()
		{
			UserProfileNameInput input = (UserProfileNameInput)FindObjectOfType(typeof(UserProfileNameInput));
			if (input == null || !input.enabled || ScreenController.Instance == null) return false;
			SimpleMessagePopup refusal = ScreenController.Instance.TopPopup as SimpleMessagePopup;
			if (refusal != null && !(refusal is TutorialPopup))
			{
				if (refusal.enabled && Tap(Middle(refusal))) emptyNickname = false;
				return true;
			}
			if (ScreenController.Instance.TopPopup != null) return false;
			string name = emptyNickname ? string.Empty : nickname;
			if (input.GetNickName() != name)
			{
				UIFormattedSysInput field = input.GetComponentInChildren<UIFormattedSysInput>();
				field.SendMessage("OnSelect", true, SendMessageOptions.DontRequireReceiver);
				field.SendMessage("OnInput", new string('\b', input.GetNickName().Length) + name, SendMessageOptions.DontRequireReceiver);
				field.SendMessage("OnSelect", false, SendMessageOptions.DontRequireReceiver);
			}
			Tap(Middle(input));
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
			if (QuestLesson()) return;
			if (popup != null)
			{
				if (popup.middleButton != null) Tap(Middle(popup));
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
		bool QuestLesson()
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

		// What the menu tutorial's lesson points at: its popup's OK (and the notice's close after it); in the fortify lesson the footer's party button, the
		// fortify row, the leader (the base), the last of the deck (the material), execute and "yes", back from the fortified character's detail; the helper lesson's
		// footer button.
		SimpleButton MenuLesson()
		{
			MenuController menu = MenuController.Instance;
			SimplePopup top = menu == null ? null : menu.TopPopup;
			if (top is TutorialPopup || top is InformationAlertPopup) return top.enabled ? Middle((SimpleMessagePopup)top) : null;
			if (menu == null || menu.tutorial == null || !menu.tutorial.IsEnabled || menu.tutorial.Index < 1) return null;
			MenuTutorialController tutorial = menu.tutorial;
			// The helper lesson's footer button (its lists: QuestChoice).
			if (tutorial.Index == 1 && tutorial.StepIndex == 1 && tutorial.SubStepIndex == 1) return menu.Footer.QuestButton;
			if (tutorial.Index != 1 || tutorial.StepIndex != 0) return null;
			PartyFortifyScreen fortify = (PartyFortifyScreen)FindObjectOfType(typeof(PartyFortifyScreen));
			switch (tutorial.SubStepIndex)
			{
			case 1:
				return menu.Footer.PartyButton;
			case 2:
				PartyMainScreen party = (PartyMainScreen)FindObjectOfType(typeof(PartyMainScreen));
				if (party == null || party.Menus == null) return null;
				foreach (StandardListMenuScreen.Menu row in party.Menus)
					if (row.titleI18nKey == "party.fortify") return row.button;
				return null;
			case 4:
			case 6:
				if (fortify == null || !fortify.enabled || top != null) return null;
				foreach (CharacterThumb thumb in fortify.DeckBox.GetComponentsInChildren<CharacterThumb>())
					if (thumb.Proxy != null && (tutorial.SubStepIndex == 4 ? fortify.IsPartyCharacterThumb(thumb) && fortify.GetPartyCharacterIndex(thumb.Proxy) == 0 : fortify.IsLastDeckCharacterThumb(thumb)))
						return thumb.button;
				return null;
			case 8:
				if (top is SimpleMessageWithDetailPopup) return top.enabled ? ((SimpleMessageWithDetailPopup)top).rightButton.GetComponentInChildren<SimpleButton>() : null;
				return fortify == null || !fortify.enabled ? null : fortify.executeButton;
			case 9:
				CharacterDetailSliderScreen detail = (CharacterDetailSliderScreen)FindObjectOfType(typeof(CharacterDetailSliderScreen));
				return detail == null || !detail.enabled ? null : detail.backButton;
			}
			return null;
		}

		// A returning user's first screens, up to the play mode select: the login bonus's skip once its icons have shown (the
		// leader runs to today's reward), its two reward popups' OK, the cumulative login popups' OK.
		SimpleButton LoginBonus()
		{
			SimplePopup top = ScreenController.Instance == null ? null : ScreenController.Instance.TopPopup;
			if (top is LoginBonusRewardPopup) return top.enabled ? Middle((SimpleMessagePopup)top) : null;
			if (top is CumulativeLoginPopup) return top.enabled ? ((CumulativeLoginPopup)top).okButton : null;
			LoginBonusScreen bonus = (LoginBonusScreen)FindObjectOfType(typeof(LoginBonusScreen));
			return top == null && bonus != null && bonus.enabled && bonus.tapToNextButton.activeSelf ? bonus.skipButton : null;
		}

		// The list the finger looked at last: a list just opened is looked at for a frame before its arrow is followed (an
		// arrow going as it opens is not its own).
		SimpleScreen list;

		// The helper lesson's choice on the list at the top, each once its arrow shows: the dungeon, the quest and the
		// helper (the first row of each), then the confirmation's start.
		SimpleButton QuestChoice()
		{
			SimpleScreen top = (SimpleScreen)(FindObjectOfType(typeof(QuestConfirmationScreen)) ?? FindObjectOfType(typeof(HelperSelectionScreen))
				?? FindObjectOfType(typeof(QuestSelectionScreen)) ?? FindObjectOfType(typeof(DungeonSelectionScreen)));
			bool seen = top == list;
			list = top;
			if (top == null || !seen || !top.enabled || FindObjectOfType(typeof(TutorialArrow)) == null) return null;
			if (top is QuestConfirmationScreen)
			{
				QuestConfirmationRow confirmation = top.GetComponentInChildren<QuestConfirmationRow>();
				return confirmation == null ? null : confirmation.confirmButton;
			}
			if (top is DungeonSelectionScreen)
			{
				DungeonSelectionRow dungeon = top.GetComponentInChildren<DungeonSelectionRow>();
				return dungeon == null ? null : dungeon.button;
			}
			return RowButton(top);
		}

		// The first row's button of a list (its "Background"; a description row has none).
		static SimpleButton RowButton(SimpleScreen screen)
		{
			foreach (UISimpleGridCell row in screen.GetComponentsInChildren<UISimpleGridCell>())
			{
				Transform background = row.gameObject.transform.Find("Background");
				if (background != null) return background.GetComponent<SimpleButton>();
			}
			return null;
		}

		static SimpleButton Middle(SimpleMessagePopup popup)
		{
			return popup.middleButton.GetComponentInChildren<SimpleButton>();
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
