/*
 * Runs two scripted battle tutorials, numbered 0 and 1 by Index, as a state machine over a step
 * and sub-step counter kept in the tutorial record of the current quest participation. The quest
 * controller calls the On... hooks at battle events. Each hook matches the current index, step and
 * sub-step, usually advances the sub-step, and calls a Show... method that places an arrow and a
 * popup. Popup callbacks chain to the next Show... method, and the last sub-step of a step resets
 * SubStepIndex to 0 and increments StepIndex. Initialize must run before any hook, because every
 * progress property reads the record. GoToNextBattle marks that a won battle should move on to the
 * next battle, and NextPendingBattle consumes that mark.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class QuestTutorialController : TutorialController
{
	/// <summary>
	/// Progress record assigned in Initialize; Index, StepIndex, SubStepIndex, GoToNextBattle and
	/// IsComplete all read and write it.
	/// </summary>
	protected SG2.UserQuestTutorialData _state;

	// MARK: - Properties

	public override int Index
	{
		get { return _state.index; }
		protected set
		{
			base.Index = value;
			_state.index = value;
		}
	}

	public override uint StepIndex
	{
		get { return _state.stepIndex; }
		protected set
		{
			base.StepIndex = value;
			_state.stepIndex = value;
		}
	}

	public override uint SubStepIndex
	{
		get { return _state.subStepIndex; }
		protected set
		{
			base.SubStepIndex = value;
			_state.subStepIndex = value;
		}
	}

	/// <summary>
	/// Tutorial 0 is done once it is past step 5 sub-step 2, so (5,3) or (6,0) counts but (5,2)
	/// does not. Tutorial 1 is done past step 4 sub-step 13, as after the reset to (5,0) in
	/// ShowTutorial1Step4Sub13. Any other index, including the -1 set by Initialize, counts as
	/// complete.
	/// </summary>
	public bool IsComplete
	{
		get
		{
			if (_state.index == 0)
			{
				return _state.stepIndex > 5 || (_state.stepIndex == 5 && _state.subStepIndex > 2);
			}
			else if (_state.index == 1)
			{
				return _state.stepIndex > 4 || (_state.stepIndex == 4 && _state.subStepIndex > 13);
			}
			return true;
		}
	}

	// MARK: - Battle Properties

	protected bool GoToNextBattle
	{
		get { return _state.goToNextBattle; }
		set { _state.goToNextBattle = value; }
	}

	// MARK: - Methods

	public void Initialize(SG2.IUserCurrentQuestParticipationData participation)
	{
		Construct();

		_state = participation.battleStateData.tutorialData;

		// Only indexes 0 and 1 have scripts. Any other value disables the controller and writes -1
		// into the record through the Index setter, which IsComplete then treats as complete.
		_isEnabled = (Index >= 0 && Index <= 1);
		if (!_isEnabled)
		{
			Index = -1;
			return;
		}

		GoToNextBattle = _state.goToNextBattle;

	}

	/// <summary>
	/// On the tutorial 1 super chain step, once count reaches totalCount, the state moves to
	/// sub-step 1, whose Show method only turns off the skill UI. Earlier battles leave the state
	/// at sub-step 0.
	/// </summary>
	public void OnWillStartBattle(QuestController questController, int count, int totalCount)
	{
		if (Index == 1 && StepIndex == 4)
		{
			if (SubStepIndex == 0 && count >= totalCount)
			{
				SubStepIndex++;
				ShowTutorial1Step4Sub1(questController);
			}
		}
	}

	/// <summary>
	/// The first chain decides puzzle input. In the states where the player plays freely, namely
	/// (1,4,0), (1,4,12) and (1,4,3) while the super chain is not yet full, it enables the puzzle
	/// and returns before any popup. Every other state disables the puzzle, so the popups shown
	/// below control the pacing.
	/// </summary>
	public void OnDidStartBattleTurn(QuestController questController)
	{
		if (Index == 1 && StepIndex == 4 && SubStepIndex == 0)
		{
			questController.TutorialEnablePuzzle();
			return;
		}
		else if (Index == 1 && StepIndex == 4 && SubStepIndex == 3)
		{
			// With a full charge this case disables the puzzle and falls through to the second
			// chain, where sub-step 3 advances to 4 and shows the super chain tap prompt.
			if (!questController.TutorialIsSuperChainFullyCharged())
			{
				questController.TutorialEnablePuzzle();
				return;
			}
			else
			{
				questController.TutorialDisablePuzzle();
			}
		}
		else if (Index == 1 && StepIndex == 4 && SubStepIndex == 12)
		{
			questController.TutorialEnablePuzzle();
			return;
		}
		else
		{
			questController.TutorialDisablePuzzle();
		}

		// Stored sub-steps do not always match the Show method names. At (0,1,1) this advances to
		// (0,1,2) and shows ShowTutorial0Step1Sub2, while (0,0,0) shows the intro without
		// advancing and leaves the incrementing to the popup callbacks of step 0.
		if (Index == 0 && StepIndex == 0)
		{
			if (SubStepIndex == 0)
			{
				ShowTutorial0Step0Sub0(questController);
			}
		}
		else if (Index == 0 && StepIndex == 1)
		{
			if (SubStepIndex == 1)
			{
				SubStepIndex++;
				ShowTutorial0Step1Sub2(questController);
			}
		}
		else if (Index == 0 && StepIndex == 2)
		{
			if (SubStepIndex == 1)
			{
				SubStepIndex++;
				ShowTutorial0Step2Sub3(questController);
			}
		}
		else if (Index == 0 && StepIndex == 4)
		{
			if (SubStepIndex == 2)
			{
				SubStepIndex++;
				ShowTutorial0Step4Sub3(questController);
			}
		}
		else if (Index == 0 && StepIndex == 5)
		{
			// Here the puzzle is only re-enabled; the coin lesson of this step starts from
			// OnDidDefeatEnemy when an enemy drops a pod.
			if (SubStepIndex == 1)
			{
				questController.TutorialEnablePuzzle();
			}
		}
		else if (Index == 1 && StepIndex == 2)
		{
			if (SubStepIndex == 0)
			{
				ShowTutorial1Step2Sub0(questController);
			}
			else if (SubStepIndex == 5)
			{
				SubStepIndex++;
				ShowTutorial1Step2Sub6(questController);
			}
		}
		else if (Index == 1 && StepIndex == 4)
		{
			if (SubStepIndex == 1)
			{
				SubStepIndex++;
				ShowTutorial1Step4Sub2(questController);
			}
			else if (SubStepIndex == 3)
			{
				SubStepIndex++;
				ShowTutorial1Step4Sub4(questController);
			}
			else if (SubStepIndex == 10)
			{
				SubStepIndex++;
				ShowTutorial1Step4Sub11(questController);
			}
		}
	}

	/// <summary>
	/// The enemy attack that follows ShowTutorial0Step3Sub2 moves (0,3,2) to (0,3,3) and shows the
	/// result popup.
	/// </summary>
	public void OnDidEnemiesAttack(QuestController questController)
	{
		if (Index == 0 && StepIndex == 3 && SubStepIndex == 2)
		{
			SubStepIndex++;
			ShowTutorial0Step3Sub3(questController);
		}
	}

	public void OnDidDefeatEnemy(QuestController questController, EnemyController enemy, uint coins, Pod pod)
	{
		if (Index == 0 && StepIndex == 5 && SubStepIndex == 1)
		{
			// Defeats without a pod leave the state at sub-step 1, so the lesson waits for a later
			// defeat that drops one.
			if (pod != null)
			{
				SubStepIndex++;
				ShowTutorial0Step5Sub2(questController, pod);
			}
		}
	}

	/// <summary>
	/// Returns false in the four states where the tutorial takes over after a win, and true
	/// otherwise. Each of those states sets GoToNextBattle, so a later NextPendingBattle starts the
	/// next battle.
	/// </summary>
	public bool OnDidWinBattle(QuestController questController)
	{
		if (Index == 0 && StepIndex == 5 && SubStepIndex == 2)
		{
			GoToNextBattle = true;
			return false;
		}
		else if (Index == 1 && StepIndex == 3 && SubStepIndex == 2)
		{
			GoToNextBattle = true;
			return false;
		}
		else if (Index == 1 && StepIndex == 4 && SubStepIndex == 10)
		{
			// The flag is set before ShowTutorial1Step4Sub11 so that its popup callback takes the
			// branch to Sub13. The state goes from 10 to 11 here, to 12 in the callback, then to
			// (1,5,0) when Sub13 closes.
			GoToNextBattle = true;
			SubStepIndex++;
			ShowTutorial1Step4Sub11(questController);

			return false;
		}
		else if (Index == 1 && StepIndex == 4 && SubStepIndex == 12)
		{
			// From 12 the state goes to 13, and Sub13's popup resets it to (1,5,0), which
			// IsComplete treats as finished.
			SubStepIndex++;
			GoToNextBattle = true;
			ShowTutorial1Step4Sub13(questController);

			return false;
		}

		return true;
	}


	public void OnPuzzleWillStartChain(QuestController questController, Puzzle.Chain chain)
	{

	}

	/// <summary>
	/// Clears or moves the guidance when the player completes the requested chain; for most of
	/// these states the sub-step advance happens at the next turn start instead.
	/// </summary>
	public void OnPuzzleWillSucceedChain(QuestController questController, Puzzle.Chain chain)
	{
		if (Index == 0 && StepIndex == 1 && SubStepIndex == 1)
		{
			DestroyPopup();
			DestroyArrow();
		}
		else if (Index == 0 && StepIndex == 2 && SubStepIndex == 1)
		{
			DestroyPopup();
			DestroyArrow();
		}
		else if (Index == 0 && StepIndex == 3 && SubStepIndex == 2)
		{
			// Move arrow over to enemy bar.

			Vector3 position = questController.TutorialGetEnemyTurnCountPosition();
			ShowArrow(position, TutorialArrow.Direction.Left);
		}
		else if (Index == 0 && StepIndex == 4 && SubStepIndex == 2)
		{
			DestroyArrow();
		}
		// This starts a new if rather than continuing the else chain, but the tutorial 0 and
		// tutorial 1 cases differ in Index, so at most one branch across both chains runs.
		if (Index == 1 && StepIndex == 2 && SubStepIndex == 5)
		{
			DestroyPopup();
			DestroyArrow();
		}
		else if (Index == 1 && StepIndex == 4 && SubStepIndex == 1)
		{
			DestroyArrow();
		}
		else if (Index == 1 && StepIndex == 4 && SubStepIndex == 3)
		{
			// Filling the super chain here makes the next OnDidStartBattleTurn find it charged,
			// disable the puzzle and show the tap prompt.
			questController.TutorialFullChargeSuperChain();
		}
		else if (Index == 1 && StepIndex == 4 && SubStepIndex == 6)
		{
			// Advancing to 7 starts the coroutine that slows and then freezes time near the end of
			// the super chain countdown.
			SubStepIndex++;
			ShowTutorial1Step4Sub7(questController);
		}
	}

	/// <summary>
	/// Returns 1.0 only during the enemy-turn lesson at (0,3,2), and -1.0 in every other state.
	/// </summary>
	public float OnWillExecuteEnemiesTurn(QuestController questController)
	{
		if (Index == 0 && StepIndex == 3 && SubStepIndex == 2)
		{
			return 1.0f;
		}

		return -1.0f;
	}

	public void OnPuzzleWillFailChain(QuestController questController, Puzzle.Chain chain)
	{

	}

	public void OnBeforeSkillPopup(SkillFirePopup popup)
	{
		if (Index == 1 && StepIndex == 3 && SubStepIndex == 1)
		{
			DestroyPopup();
			DestroyArrow();

			// The handler is declared as null first so the lambda can refer to itself and
			// unsubscribe after its first call; clearing del also makes any repeat call a no-op.
			SimpleScreen.OnDidShowHandler del = null;
			del = screen =>
			{
				if (del != null)
				{
					popup.OnDidShow -= del;
					del = null;

					// The state is checked again because it may have moved on before the popup
					// finished showing, and the arrow is drawn only if the OK button is enabled.
					if (StateMatches(1, 3, 1) && popup.okButton.enabled)
					{
						ShowArrow(popup.okButton.transform, TutorialArrow.Direction.Left, 0.5f, 0.15f);
					}
				}
			};
			popup.OnDidShow += del;
		}
	}

	/// <summary>
	/// At (1,3,1) an unconfirmed request shows the skill highlight and returns false, so the skill
	/// does not fire yet. The confirmed request clears the guidance, locks skill input and returns
	/// true. All other states return true unchanged.
	/// </summary>
	public bool OnWillExecuteSkill(QuestController questController, bool isConfirmed, AllyController ally)
	{
		if (Index == 1 && StepIndex == 3 && SubStepIndex == 1)
		{
			if (!isConfirmed)
			{
				// Highlight skill button.
				ShowTutorial1Step3Sub1(questController);

				return false;
			}

			DestroyPopup();
			DestroyArrow();

			// Disable player input while skill is being fired.
			questController.IsEnableSkillUI = false;
			questController.battle.Allies.HideSimpleSkillPointsView();

			return true;
		}

		return true;
	}

	/// <summary>
	/// Outside (1,3,1) every finished skill re-enables the puzzle. At (1,3,1) the puzzle stays off
	/// while the result popup shows, and its callback re-enables it unless a next battle is
	/// pending.
	/// </summary>
	public void OnDidExecuteSkill(QuestController questController, bool enemiesAlive)
	{
		if (Index == 1 && StepIndex == 3 && SubStepIndex == 1)
		{
			SubStepIndex++;
			ShowTutorial1Step3Sub2(questController);
		}
		else
		{
			questController.TutorialEnablePuzzle();
		}
	}

	/// <summary>
	/// Reached after ShowTutorial1Step4Sub4 forced the super chain tap on; activating the mode at
	/// (1,4,4) advances to 5 and explains the button.
	/// </summary>
	public void OnWillActivateSuperChainMode(QuestController questController)
	{
		if (Index == 1 && StepIndex == 4 && SubStepIndex == 4)
		{
			DestroyArrow();
			DestroyPopup();

			SubStepIndex++;
			ShowTutorial1Step4Sub5(questController);
		}
	}

	/// <summary>
	/// Holding the turn at (1,4,9) returns false; ShowTutorial1Step4Sub10's popup callback later
	/// resumes it through TutorialResumeExecuteTurn.
	/// </summary>
	public bool OnWillExecuteTurn(QuestController questController)
	{
		if (Index == 1 && StepIndex == 4 && SubStepIndex == 9)
		{
			SubStepIndex++;
			ShowTutorial1Step4Sub10(questController);
			return false;
		}

		return true;
	}

	// MARK: Battle

	protected void ShowTutorial0Step0Sub0(QuestController questController)
	{
		// The intro sequence ends in ShowTutorial0Step0Sub2. That starts a chain of popups in
		// which each close increments SubStepIndex and opens the next lesson, reaching 3 before
		// ShowTutorial0Step0Sub5 resets it.
		ShowPopupSequence(2, () =>
		{
			ShowTutorial0Step0Sub2(questController);
		}, TutorialPopup.Side.Bottom);
	}

	protected void ShowTutorial0Step0Sub2(QuestController questController)
	{
		// Display leader & ally HP bar.

		Vector3 position = questController.TutorialGetAlliesPosition();
		ShowArrow(position, TutorialArrow.Direction.Right);
		ShowPopup(() =>
		{
			DestroyArrow();
			SubStepIndex++;
			ShowTutorial0Step0Sub3(questController);
		});
	}

	protected void ShowTutorial0Step0Sub3(QuestController questController)
	{
		// Display HP bar.

		Vector3 position = questController.TutorialGetHPBarPosition();
		ShowArrow(position, TutorialArrow.Direction.Down);
		ShowPopup(() =>
		{
			DestroyArrow();
			SubStepIndex++;
			ShowTutorial0Step0Sub4(questController);
		});
	}

	protected void ShowTutorial0Step0Sub4(QuestController questController)
	{
		// Display coin & leader.

		Vector3 position = questController.TutorialGetCoinsPosition() + questController.TutorialGetCharactersPosition();
		// This is the midpoint between the coin display and the characters: the two positions are
		// added and halved, so (0,4) and (2,2) give (1,3).
		position *= 0.5f;
		ShowArrow(position, TutorialArrow.Direction.Up);
		ShowPopup(() =>
		{
			DestroyArrow();
			SubStepIndex++;
			ShowTutorial0Step0Sub5(questController);
		});
	}

	protected void ShowTutorial0Step0Sub5(QuestController questController)
	{
		// Display enemies.

		Vector3 position = questController.TutorialGetEnemiesPosition();
		ShowArrow(position, TutorialArrow.Direction.Left);
		EmitStepAnalytics("finish_battle_intro");
		ShowPopup(() =>
		{
			DestroyArrow();

			// SubStepIndex is reset before StepIndex is incremented, so the state becomes (0,1,0)
			// rather than carrying sub-step 3 into step 1.
			SubStepIndex = 0;
			StepIndex++;
			ShowTutorial0Step1Sub0(questController);
		});
	}

	protected void ShowTutorial0Step1Sub0(QuestController questController)
	{
		ShowPopupSequence(1, () =>
		{
			ShowTutorial0Step1Sub1(questController);
		}, TutorialPopup.Side.Center);
	}

	protected void ShowTutorial0Step1Sub1(QuestController questController)
	{
		// Display top row.

		questController.TutorialNextEnableCellMap();

		// The arrow sits at the horizontal centre of the bottom edge of the newly enabled cells
		// and points up. The empty popup callback means progress waits for the player's chain,
		// which OnPuzzleWillSucceedChain and the next OnDidStartBattleTurn handle.
		Bounds bounds = questController.TutorialGetEnableCellMapBounds();
		Vector3 position = new Vector3(bounds.center.x, bounds.min.y, 0.0f);
		ShowArrow(position, TutorialArrow.Direction.Up);
		ShowPopup(() => {}, TutorialPopup.Side.Top);
	}

	protected void ShowTutorial0Step1Sub2(QuestController questController)
	{
		// Display leader bar.

		Vector3 position = questController.TutorialGetLeaderPanelPosition();
		ShowArrow(position, TutorialArrow.Direction.Up);
		ShowPopup(() =>
		{
			DestroyArrow();
			SubStepIndex++;
			ShowTutorial0Step1Sub3(questController);
		});
	}

	protected void ShowTutorial0Step1Sub3(QuestController questController)
	{
		// The analytics event is emitted before the closing popup of the step is shown.
		EmitStepAnalytics("finish_clear_three");
		ShowPopup(() =>
		{
			SubStepIndex = 0;
			StepIndex++;
			ShowTutorial0Step2Sub0(questController);
		}, TutorialPopup.Side.Center);
	}

	protected void ShowTutorial0Step2Sub0(QuestController questController)
	{
		ShowPopupSequence(1, () =>
		{
			ShowTutorial0Step2Sub1(questController);
		}, TutorialPopup.Side.Center);
	}

	protected void ShowTutorial0Step2Sub1(QuestController questController)
	{
		// Display top liquid cell map.

		questController.TutorialNextEnableCellMap();

		Bounds bounds = questController.TutorialGetEnableCellMapBounds();
		// Unlike the first cell lesson, the arrow points left at the centre of the enabled cells.
		Vector3 position = new Vector3(bounds.center.x, bounds.center.y, 0.0f);
		ShowArrow(position, TutorialArrow.Direction.Left);
		ShowPopup(() => {}, TutorialPopup.Side.Top);
	}

	protected void ShowTutorial0Step2Sub3(QuestController questController)
	{
		EmitStepAnalytics("finish_clear_many");
		ShowPopup(() =>
		{
			SubStepIndex = 0;
			StepIndex++;
			ShowTutorial0Step3Sub0(questController);
		}, TutorialPopup.Side.Center);
	}

	protected void ShowTutorial0Step3Sub0(QuestController questController)
	{
		ShowPopupSequence(1, () =>
		{
			ShowTutorial0Step3Sub1(questController);
		}, TutorialPopup.Side.Center);
	}

	protected void ShowTutorial0Step3Sub1(QuestController questController)
	{
		// Display enemy bar.

		Vector3 position = questController.TutorialGetEnemyTurnCountPosition();
		ShowArrow(position, TutorialArrow.Direction.Left);
		ShowPopup(() =>
		{
			SubStepIndex++;
			ShowTutorial0Step3Sub2(questController);
		});
	}

	protected void ShowTutorial0Step3Sub2(QuestController questController)
	{
		// Display left column.

		questController.TutorialNextEnableCellMap();

		// No popup is shown here. The arrow stays until OnPuzzleWillSucceedChain moves it to the
		// enemy turn counter, and OnDidEnemiesAttack later calls ShowTutorial0Step3Sub3.
		Bounds bounds = questController.TutorialGetEnableCellMapBounds();
		Vector3 position = new Vector3(bounds.center.x, bounds.center.y, 0.0f);
		ShowArrow(position, TutorialArrow.Direction.Down);

		// Wait for enemies to attack.
	}

	protected void ShowTutorial0Step3Sub3(QuestController questController)
	{
		EmitStepAnalytics("finish_enemy_turn");

		// Remove arrow.

		DestroyArrow();
		ShowPopup(() =>
		{
			SubStepIndex = 0;
			StepIndex++;
			ShowTutorial0Step4Sub0(questController);
		}, TutorialPopup.Side.Center);
	}

	protected void ShowTutorial0Step4Sub0(QuestController questController)
	{
		ShowPopupSequence(1, () =>
		{
			ShowTutorial0Step4Sub1(questController);
		}, TutorialPopup.Side.Center);
	}

	protected void ShowTutorial0Step4Sub1(QuestController questController)
	{
		// Display HP bar.

		Vector3 position = questController.TutorialGetHPBarPosition();
		ShowArrow(position, TutorialArrow.Direction.Down);
		ShowPopup(() =>
		{
			DestroyArrow();
			SubStepIndex++;
			ShowTutorial0Step4Sub2(questController);
		});
	}

	protected void ShowTutorial0Step4Sub2(QuestController questController)
	{
		// Display top row.

		questController.TutorialNextEnableCellMap();

		Bounds bounds = questController.TutorialGetEnableCellMapBounds();
		// The arrow points down at the top edge of the enabled row. OnPuzzleWillSucceedChain
		// removes it, and the next turn start shows the HP recovery result.
		Vector3 position = new Vector3(bounds.center.x, bounds.max.y, 0.0f);
		ShowArrow(position, TutorialArrow.Direction.Down);
	}

	protected void ShowTutorial0Step4Sub3(QuestController questController)
	{
		EmitStepAnalytics("finish_recover_hp");

		// Remove arrow.

		DestroyArrow();
		ShowPopup(() =>
		{
			SubStepIndex = 0;
			StepIndex++;
			ShowTutorial0Step5Sub0(questController);
		}, TutorialPopup.Side.Center);
	}

	protected void ShowTutorial0Step5Sub0(QuestController questController)
	{
		// Only the puzzle is re-enabled after the popups; the rest of step 5 runs from
		// OnDidStartBattleTurn, OnDidDefeatEnemy and OnDidWinBattle.
		ShowPopupSequence(1, () =>
		{
			questController.TutorialEnablePuzzle();
		}, TutorialPopup.Side.Center);
	}

	protected void ShowTutorial0Step5Sub2(QuestController questController, Pod pod)
	{
		// Display coins.

		Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds(pod.transform);
		Vector3 position = new Vector3(bounds.center.x, bounds.center.y, 0.0f);
		ShowArrow(position, TutorialArrow.Direction.Down);
		ShowPopup(() =>
		{
			// Resetting to (0,6,0) finishes tutorial 0 for IsComplete. If a won battle set
			// GoToNextBattle, the next battle starts; otherwise the puzzle is re-enabled so the
			// current battle continues.
			SubStepIndex = 0;
			StepIndex++;

			if (!NextPendingBattle(questController))
			{
				questController.TutorialEnablePuzzle();
			}

			DestroyArrow();
		});
	}

	// MARK: Battle 2

	protected void ShowTutorial1Step2Sub0(QuestController questController)
	{
		ShowPopupSequence(1, () =>
		{
			ShowTutorial1Step2Sub1(questController);
		}, TutorialPopup.Side.Center);
	}

	protected void ShowTutorial1Step2Sub1(QuestController questController)
	{
		// Highlight the HP bar of an enemy weaker than the leader.

		EnemyController enemy = questController.TutorialGetEnemyWeakerThanLeader();
		// Both this lesson and ShowTutorial1Step2Sub3 ask the quest controller for the enemy
		// weaker than the leader; the arrow marks that enemy's HP bar.
		Vector3 position = questController.TutorialGetEnemyHPBarPosition(enemy);
		ShowArrow(position, TutorialArrow.Direction.Up);
		ShowPopupSequence(1, () =>
		{
			ShowTutorial1Step2Sub2(questController);
		}, TutorialPopup.Side.Bottom);
	}

	protected void ShowTutorial1Step2Sub2(QuestController questController)
	{
		Vector3 position = questController.TutorialGetElementsAffinityGuide();
		ShowArrow(position, TutorialArrow.Direction.Left);
		ShowPopupSequence(1, () =>
		{
			ShowTutorial1Step2Sub3(questController);
		}, TutorialPopup.Side.Bottom);
	}

	protected void ShowTutorial1Step2Sub3(QuestController questController)
	{
		// Highlight the weaker enemy for the player to select.

		EnemyController enemy = questController.TutorialGetEnemyWeakerThanLeader();
		Vector3 position = questController.TutorialGetEnemyTargettingPosition(enemy);
		ShowArrow(position, TutorialArrow.Direction.Up);
		ShowPopup(() =>
		{
			// Wait for player input.
		}, TutorialPopup.Side.Bottom, false);
		// This one-shot handler removes itself, as in OnBeforeSkillPopup: the first targeting
		// event on this enemy turns targeting off and advances the sub-step.
		EnemyController.OnWillHandler del = null;
		del = target =>
		{
			if (del != null)
			{
				enemy.OnUITargetting -= del;
				del = null;

				// Disable further input.
				questController.IsEnableUITargetting = false;

				SubStepIndex++;
				ShowTutorial1Step2Sub4(questController);
			}
		};
		enemy.OnUITargetting += del;

		// Targeting is limited to this enemy before the targeting UI is switched on, so the player
		// cannot pick another one.
		questController.TutorialEnableTargettingOnEnemyOnly(enemy);
		questController.IsEnableUITargetting = true;
	}

	protected void ShowTutorial1Step2Sub4(QuestController questController)
	{
		Vector3 position = questController.TutorialGetElementsAffinityGuide();
		ShowArrow(position, TutorialArrow.Direction.Left);
		ShowPopupSequence(1, () =>
		{
			ShowTutorial1Step2Sub5(questController);
		}, TutorialPopup.Side.Bottom);
	}

	protected void ShowTutorial1Step2Sub5(QuestController questController)
	{
		// Display top liquid cell map.

		questController.TutorialNextEnableCellMap();

		Bounds bounds = questController.TutorialGetEnableCellMapBounds();
		Vector3 position = new Vector3(bounds.center.x, bounds.min.y, 0.0f);
		ShowArrow(position, TutorialArrow.Direction.Up);
		ShowPopup(() => {}, TutorialPopup.Side.Top);
	}

	protected void ShowTutorial1Step2Sub6(QuestController questController)
	{
		ShowPopupSequence(1, () =>
		{
			ShowTutorial1Step2Sub7(questController);
		}, TutorialPopup.Side.Bottom);
	}

	protected void ShowTutorial1Step2Sub7(QuestController questController)
	{
		EmitStepAnalytics("finish_enemy_weakness");

		ShowPopupSequence(1, () =>
		{
			SubStepIndex = 0;
			StepIndex++;
			ShowTutorial1Step3Sub0(questController);
		}, TutorialPopup.Side.Center);
	}

	protected void ShowTutorial1Step3Sub0(QuestController questController)
	{
		ShowPopupSequence(1, () =>
		{
			ShowTutorial1Step3Sub1(questController);
		}, TutorialPopup.Side.Center);
	}

	protected void ShowTutorial1Step3Sub1(QuestController questController)
	{
		// Display leader skill button.

		Vector3 position = questController.TutorialGetLeaderPosition();
		ShowArrow(position, TutorialArrow.Direction.Up);
		// Only the leader's skill is charged and enabled; OnWillExecuteSkill then handles the
		// press.
		questController.TutorialChargeAndEnableSkillOnLeaderOnly();
		questController.IsEnableSkillUI = true;

		// Wait for player input.

		ShowPopup(() => {}, TutorialPopup.Side.Bottom, false);
	}

	protected void ShowTutorial1Step3Sub2(QuestController questController)
	{
		EmitStepAnalytics("finish_execute_skill");

		ShowPopup(() =>
		{
			SubStepIndex = 0;
			StepIndex++;

			// This follows the same end-of-step pattern as the pod lesson. Afterwards targeting,
			// skill UI and skill charge are switched on and every enemy can be targeted again,
			// undoing the single-enemy limit of ShowTutorial1Step2Sub3.
			if (!NextPendingBattle(questController))
			{
				questController.TutorialEnablePuzzle();
			}

			questController.IsEnableUITargetting = true;
			questController.IsEnableSkillUI = true;
			questController.IsEnableSkillCharge = true;

			questController.TutorialEnableTargettingOnAllEnemies();
		}, TutorialPopup.Side.Center);
	}

	protected void ShowTutorial1Step4Sub0(QuestController questController)
	{

	}

	protected void ShowTutorial1Step4Sub1(QuestController questController)
	{
		// Disable skill UI.

		questController.IsEnableSkillUI = false;
	}

	protected void ShowTutorial1Step4Sub2(QuestController questController)
	{
		ShowPopupSequence(1, () =>
		{
			ShowTutorial1Step4Sub3(questController);
		}, TutorialPopup.Side.Center);
	}

	protected void ShowTutorial1Step4Sub3(QuestController questController)
	{
		DestroyArrow();

		ShowPopup(() =>
		{
			questController.TutorialEnablePuzzle();

			// Jarring, but needs this for the chain to be charged above 100%.
			questController.TutorialEnableEasySuperChain(1);
		}, TutorialPopup.Side.Bottom);
	}

	protected void ShowTutorial1Step4Sub4(QuestController questController)
	{
		// No callback advances here; progress waits for OnWillActivateSuperChainMode at (1,4,4)
		// after the forced tap.
		Vector3 position = questController.TutorialGetSuperChainPosition(0.0f);
		ShowArrow(position, TutorialArrow.Direction.Right);
		questController.IsEnableSuperChainModeUI = true;
		questController.TutorialForceEnableSuperChainTap();

		ShowPopup(() => {}, TutorialPopup.Side.Bottom, false);
	}

	protected void ShowTutorial1Step4Sub5(QuestController questController)
	{
		// Display super chain button.

		Vector3 position = questController.TutorialGetSuperChainPosition(0.0f);
		ShowArrow(position, TutorialArrow.Direction.Right);
		ShowPopupSequence(1, () =>
		{
			DestroyArrow();
			ShowTutorial1Step4Sub6(questController);
		}, TutorialPopup.Side.Bottom);
	}

	protected void ShowTutorial1Step4Sub6(QuestController questController)
	{
		ShowPopup(() =>
		{
			questController.TutorialEnablePuzzle();
		}, TutorialPopup.Side.Bottom);
	}

	protected void ShowTutorial1Step4Sub7(QuestController questController)
	{
		StartCoroutine(SlowDownTutorial1Step4Sub7(questController));
	}

	protected IEnumerator SlowDownTutorial1Step4Sub7(QuestController questController)
	{
		// The time scale in effect before the slow-down is saved so the final popup callback can
		// restore it.
		float previousTimeScale = Time.timeScale;

		// Disable input of puzzles to not trigger the super chain early.

		questController.TutorialDisablePuzzleInput();

		// InverseLerp clamps to 0..1 and maps a falling countdown onto the time scale. Progress
		// 1.0 gives 1, 0.975 gives 0.5, and anything at or under about 0.9505 gives at most 0.01
		// and ends the loop. If progress is already that low on the first pass, time freezes at
		// once.
		float targetProgress = 0.95f;
		while (true)
		{
			float progress = questController.TutorialGetSuperChainCountDownProgress();
			Time.timeScale = Mathf.InverseLerp(targetProgress, 1.0f, progress);
			if (Time.timeScale <= 0.01f)
			{
				break;
			}

			// WaitForEndOfFrame is not scaled by Time.timeScale, so the loop keeps polling as time
			// slows.
			yield return new WaitForEndOfFrame();
		}

		// Time is fully stopped while the explanation popups are shown; the callback restores the
		// saved scale and puzzle input.
		Time.timeScale = 0.0f;

		Vector3 arrowTarget = questController.TutorialGetSuperChainPosition(-0.5f);
		ShowArrow(arrowTarget, TutorialArrow.Direction.Up);
		ShowPopupSequence(3, () =>
		{
			DestroyArrow();
			Time.timeScale = previousTimeScale;

			questController.TutorialEnablePuzzleInput();
			questController.TutorialEnablePuzzle();

		}, TutorialPopup.Side.Bottom, "go");
	}

	protected void ShowTutorial1Step4Sub10(QuestController questController)
	{
		Vector3 arrowTarget = questController.TutorialGetSuperChainPosition(0.5f);
		ShowArrow(arrowTarget, TutorialArrow.Direction.Down);
		ShowPopup(() =>
		{
			DestroyArrow();
			// Clearing GoToNextBattle here means ShowTutorial1Step4Sub11 later re-enables the
			// puzzle and skill UI, unless OnDidWinBattle sets the flag again first.
			GoToNextBattle = false;
			questController.TutorialResumeExecuteTurn();
		}, TutorialPopup.Side.Bottom);
	}

	protected void ShowTutorial1Step4Sub11(QuestController questController)
	{
		EmitStepAnalytics("finish_super_chain");
		ShowPopupSequence(1, () =>
		{
			// GoToNextBattle is true only when OnDidWinBattle led here; otherwise the same battle
			// continues with the puzzle and skills enabled.
			if (!GoToNextBattle)
			{
				questController.TutorialEnablePuzzle();
				questController.IsEnableSkillUI = true;
			}
			else
			{
				SubStepIndex++;
				ShowTutorial1Step4Sub13(questController);
			}
		}, TutorialPopup.Side.Center);
	}

	protected void ShowTutorial1Step4Sub13(QuestController questController)
	{
		ShowPopupSequence(1, () =>
		{
			SubStepIndex = 0;
			StepIndex++;

			// The result is ignored: without a pending battle, nothing else happens here.
			NextPendingBattle(questController);
		}, TutorialPopup.Side.Center);
	}

	// MARK: - Utility

	protected bool NextPendingBattle(QuestController questController)
	{
		// Consumes the flag and reports whether a battle was started. Because the flag is cleared
		// before TutorialNextBattle, a repeated call returns false and does not start another
		// battle.
		if (!GoToNextBattle)
		{
			return false;
		}

		GoToNextBattle = false;
		questController.TutorialNextBattle();

		return true;
	}
}
