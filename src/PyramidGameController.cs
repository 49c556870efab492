/*
 * Runs one timed round of pyramid solitaire. Awake sets up the shared session, audio and solver.
 * Start sizes the cards and spawns every card into the draw stack, then either shows the
 * instructions or deals one card onto each of the 28 pyramid stacks. The player removes cards
 * whose values add up to 13, either by dragging (pickupCard, bestHoverStack, dropCard) or by
 * tapping two cards (tapCard); a King is removed on its own, and every removed card goes to
 * doneStack. After each move, updateCardsMoved recomputes which cards are free, asks the solver
 * whether the round is complete and drops a stale selection. A single-step undo records the last
 * action. The round ends on timeout, a manual end or completion, and then shows the score summary
 * and stores high scores.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Sirenix.OdinInspector;

using TMPro;

/// <summary>
/// Card views call back into this class through pickupCard, dragCard, dropCard and tapCard. Input
/// and timer gating (inputPause, inputStart, timerStart, isInputActive) come from the
/// TimedGameController base class.
/// </summary>
public class PyramidGameController : TimedGameController, ICardGameDelegate, IInstructionViewDelegate, IGameControllerDelegate
{
	/// <summary>
	/// Assigned in Awake, so the most recently awakened controller is the one other code reaches.
	/// </summary>
	public static PyramidGameController instance;

	//===== PROPERTIES =====

	[FoldoutGroup("Refs")]
	public InstructionsView helpView;
	[FoldoutGroup("Refs")]
	public ScoreSummaryView scoreSummaryView;
	[FoldoutGroup("Refs")]
	public AlertDialog endGameDialog;
	[FoldoutGroup("Refs")]
	public AlertDialog pauseGameDialog;
	[FoldoutGroup("Refs")]
	public PyramidGameSession solGame;
	/// <summary>
	/// Built in Awake around the same stack objects this controller moves cards between;
	/// updateSolver polls it after every move.
	/// </summary>
	private PyramidSolitaireSolver solver;
	[FoldoutGroup("Refs")]
	public SolitaireAudioModel audioModel;
	[FoldoutGroup("Refs")]
	public AudioPanel audioPanel;
    [FoldoutGroup("Refs")]
    public PyramidScoringKeyView scoreKey;

    /// <summary>
    /// Only one action is remembered. Each undoTrack call overwrites the previous one, and
    /// undoLastAction resets it to None, so undo never goes back more than one step.
    /// </summary>
    private enum UndoAction { None, MoveStack, MoveCardDone, RedrawWaste, DrawCards };
	private UndoAction lastAction;
	/// <summary>
	/// Session score captured before the tracked action changes it, and handed back through
	/// solGame.undoScore on undo.
	/// </summary>
	private float undoScore;
	[FoldoutGroup("Refs")]
	public CardStack undoStack;
	/// <summary>
	/// For MoveStack these are the source and target stacks. For MoveCardDone they are the origin
	/// stacks of c1 and c2 respectively, where each card must be returned.
	/// </summary>
	private CardStack undoMoveFrom, undoMoveTo;
    /// <summary>
    /// Number of cards actually moved, which is lower than requested when the draw stack ran short,
    /// so undo returns exactly that many.
    /// </summary>
    private int undoDrawCardCount;
    [FoldoutGroup("Refs")]
    public Button undoBtn, drawBtn, endBtn;

	/// <summary>
	/// Card picked by a first tap, waiting for a partner tap. Clearing it goes through selectCard()
	/// with no argument so its highlight is removed too.
	/// </summary>
	private PlayingCard selectedCard;
	private Vector2 touchPos;

	[FoldoutGroup("Refs")]
	public GameObject inPlayPanel;

	[FoldoutGroup("Settings")]
	public float drawCardDelay = 0.05f;
	[FoldoutGroup("Settings")]
	public float dropCardDelay = 0.025f;
	[FoldoutGroup("Settings")]
	public float solveCardDelay = 0.1f;
	[FoldoutGroup("Settings")]
	public float throwCardDelay = 0.10f;
	[FoldoutGroup("Settings")]
	public float gameEndDelay = 2.0f;

	[FoldoutGroup("Settings")]
	public float cardW;
	[FoldoutGroup("Settings")]
	public float cardH;

	[FoldoutGroup("Settings")]
	public float stackWidthPct = 95f;	// % of screen width to fill with card stacks
	[FoldoutGroup("Settings")]
	public float stackHeightPct = 95f;  // % of screen height to fill with card stacks
    [FoldoutGroup("Settings")]
    public float stackWidthPctWide = 95f;   // % of screen width to fill with card stacks
    [FoldoutGroup("Settings")]
    public float stackHeightPctWide = 22f;  // % of screen height to fill with card stacks
	[FoldoutGroup("Settings")]
	public float fitCardStackCount = 7f;	// Use this many stacks to calculate the width %

	[FoldoutGroup("Settings")]
	public Anims.Modes cardFlipMode = Anims.Modes.EaseInOut;
	[FoldoutGroup("Settings")]
	public float cardFlipSpeed = 0.25f;

	[FoldoutGroup("Refs")]
	public UnityEngine.UI.GridLayoutGroup[] tableStackGrids;
	[FoldoutGroup("Refs")]
	public UnityEngine.UI.GridLayoutGroup drawStackGridV;

	[FoldoutGroup("Refs")]
	public CardDeck deck;
	[FoldoutGroup("Refs")]
	public CardStack doneStack;
	[FoldoutGroup("Refs")]
	public CardStack dragStack;
	[FoldoutGroup("Refs")]
	public CardStack drawStack;
	[FoldoutGroup("Refs")]
	public CardStack wasteStack;
	/// <summary>
	/// Read as seven rows in row-major order, where row i holds i+1 stacks: index 0 is the apex,
	/// indices 1–2 are row 1, and so on. The row loops therefore read 28 entries.
	/// </summary>
	[FoldoutGroup("Refs")]
	public CardStack[] tableStacks;
	/// <summary>
	/// Besides their own canAdd rules, these stacks act as extra targets: a moveable top card here
	/// can be paired with a dropped card.
	/// </summary>
	[FoldoutGroup("Refs")]
	public CardStack[] foundationStacks;
	[FoldoutGroup("Refs")]
	public RectTransform scorePanel;
	[FoldoutGroup("Refs")]
	public Transform scoreLabelTransform;
	[FoldoutGroup("Refs")]
	public UnityEngine.UI.Image drawStackGlow;
	[FoldoutGroup("Refs")]
	public UnityEngine.UI.Text drawStackCost, drawStackCostLabel;

	[FoldoutGroup("Settings")]
	public bool showInstructions = true;
	[FoldoutGroup("Settings")]
	public Color transitionColor = Colors.green();
	[FoldoutGroup("Settings")]
	public bool showHighlight;
	/// <summary>
	/// Set as soon as a deal starts. instructionsDone uses it to choose between dealing and simply
	/// fading the cards back in.
	/// </summary>
	[FoldoutGroup("Settings")]
	public bool cardsDealt;
	/// <summary>
	/// Guards the end of the round: updateSolver and confirmEndGame each act only while it is
	/// false, and appPaused ignores pauses once it is set.
	/// </summary>
	[FoldoutGroup("Settings")]
	public bool gameDone;

	private int topScoreToday;
	/// <summary>
	/// Stays false from each deal until the first pickup or tap. While false, Update keeps
	/// refreshing timeBuffer.
	/// </summary>
	private bool firstInput;

	//===== METHODS =====
	#region GameController Logic

	private void Awake()
	{
		// Singleton
		instance = this;

		// lock to single touch input
		Input.multiTouchEnabled = false;

		// Reset the ad flags
		Ads.Instance.reset();

		// Make sure we have a game session
		if (PyramidGameSession.ActiveGame == null)
		{
			// The session is created only if none exists yet, so a session left in the static slot
			// is reused; setDefaultParams then runs on it either way.
			PyramidGameSession.ActiveGame = new PyramidGameSession();
		}
		solGame = PyramidGameSession.ActiveGame;
		solGame.setDefaultParams();

		// Audio Settings
		AudioModel.loadSettings();
		audioPanel.init();

		// Init the Solver
		solver = new PyramidSolitaireSolver();
		// The solver receives the same stack instances that are moved in play, so
		// checkGameComplete sees the live layout.
		solver.setupStacks(tableStacks, foundationStacks, drawStack, wasteStack);

        // Analytics
        Analytics.track("game Start", "mode", "pyramid");

		// prep the view
		prepareView();
	}

	/// <summary>
	/// Order matters here: computeCardSize must run before spawnCards, because dealCard scales each
	/// new card to cardW and cardH.
	/// </summary>
	private void Start()
	{
		timerView.warmup();

		// Setup the game based on Skillz parameters
		getGameParameters();

		// resize the cards so they look good
		computeCardSize();

		// setup the cards
		spawnCards();

		// reset the undo tracking
		undoTrackClear();

		// Not done yet
		gameDone = false;

		// Instructions
		if (showInstructions)
		{
			// forced is true because input has not been started yet, so the isInputActive check in
			// viewHelp would otherwise refuse.
			viewHelp(true);
		}
		else
		{
			hideHelp(false);
			// Input stays paused through the one-second delay and the deal; delayedDeal calls
			// inputStart only once dealing has finished.
			inputPause();
			StartCoroutine(delayedDeal(1.0f));
		}
	}

	/// <summary>
	/// Clears highlights on the top card of each table and foundation stack, but leaves the
	/// tap-selected card and the card passed in as except lit. That way the current drop target and
	/// the selection survive the sweep.
	/// </summary>
	private void clearAllHighlights(PlayingCard except = null)
	{
		foreach (CardStack stack in tableStacks)
		{
			PlayingCard card = stack.topCard();
			if (card != null &&
				card != selectedCard &&
				card != except)
			{
				card.clearHighlight();
			}
		}

		foreach (CardStack stack in foundationStacks)
		{
			PlayingCard card = stack.topCard();
			if (card != null &&
				card != selectedCard &&
				card != except)
			{
				card.clearHighlight();
			}
		}
	}

	/// <summary>
	/// Runs every frame while a drag is active. It lights the stack the dragged card would drop
	/// onto now, using the same bestHoverStack search dropCard will use, and unlights every other
	/// stack.
	/// </summary>
	private void updateHighlights()
	{
		// An empty drag stack means the drag ended, so highlighting switches off and every
		// highlight except the selection is cleared.
		if (dragStack.numCards() <= 0)
		{
			showHighlight = false;
			clearAllHighlights();
			return;
		}

		PlayingCard card = dragStack.cards[0];

		// Whether any foundation can take the card is passed as allowAdjacentDrop, matching the
		// call made in dropCard.
		bool foundationOpen = foundationStackOpen(card);
		CardStack hoverStack = bestHoverStack(card, true, foundationOpen);
		PlayingCard hoverCard = null;
		if (hoverStack != null)
		{
			hoverCard = hoverStack.topCard();
			if (hoverCard != null)
			{
				// The sound plays only when setHighlight returns true, not on every frame the card
				// stays targeted.
				if (hoverCard.setHighlight())
				{
					audioModel.Play(audioModel.highlightCard);
				}
			}
		}
		clearAllHighlights(hoverCard);
	}

	private void Update()
	{
		if (!firstInput)
		{
			// Until the first pickup or tap, timeBuffer is reset to two frames' worth of deltaTime
			// on every frame.
			timeBuffer = Time.deltaTime * 2;
		}

		// Update Timer
		if (timeFlowing)
		{
			updateTimer();
		}

		if (showHighlight)
		{
			updateHighlights();
		}

		// Debug
		if (Input.GetKeyDown("space"))
		{
			Debug.Break();
		}
	}

	private void updateCardStacks()
	{
		drawStack.updateCards();
		foreach (CardStack stack in tableStacks)
		{
			stack.updateCards();
		}
		foreach (CardStack stack in foundationStacks)
		{
			stack.updateCards();
		}
	}

	private void rescaleCardStack(CardStack stack)
	{
		Vector2 newSize = new Vector2(cardW, cardH);
		foreach (PlayingCard card in stack.cards)
		{
			card.scaleToSize(newSize);
		}
	}

	private void rescaleAllCards()
	{
		rescaleCardStack(drawStack);
		foreach (CardStack stack in tableStacks)
		{
			rescaleCardStack(stack);
		}
		foreach (CardStack stack in foundationStacks)
		{
			rescaleCardStack(stack);
		}
	}

	/// <summary>
	/// Shows the time-up label and then, after gameEndDelay seconds, ends the round with reason
	/// code 0, which showGameSummary maps to Timeout.
	/// </summary>
	protected override void timeout()
	{
		timerView.spawnTimesUp();

		StartCoroutine(Anims.delay(gameEndDelay, delegate ()
		{
			confirmEndGame(0);
		}));
	}

	protected override void appPaused()
	{
		// Backgrounding is ignored once the round is over or while an ad is showing, so neither
		// the base pause nor the dialog happens then.
		if(gameDone || Ads.Instance.adVisible)
		{
			return;
		}
		base.appPaused();

        // The pause dialog is shown only when this app-model flag is set and neither the score
        // summary nor the instructions is on screen.
        if(AppModel.SkillzEnabled &&
            !scoreSummaryView.gameObject.activeInHierarchy &&
            !helpView.gameObject.activeInHierarchy)
        {
            pauseGameDialog.gameObject.SetActive(true);
            pauseGameDialog.show();
        }
		audioModel.PauseMusic();
	}

	protected override void appResumed()
	{
		// While instructions are showing, the resume is ignored so input and timer stay paused
		// until instructionsDone.
		if (helpView.gameObject.activeInHierarchy)
		{
			return;
		}

        if(AppModel.SkillzEnabled)
        {
            // With the flag set, both resume flags are cleared before base.appResumed, so play
            // stays paused until the player dismisses the pause dialog through unpauseGame.
            timeResumeOnForeground = false;
            inputResumeOnForeground = false;
        }

		base.appResumed();
		audioModel.ResumeMusic();
	}

    public void pauseGame()
    {
        // Ignored when input is already inactive, for example behind another dialog or during the
        // deal, so a pause cannot stack on top of them.
        if(!isInputActive())
        {
            return;
        }

        inputPause();
        timerPause();

        audioModel.PauseMusic();
        pauseGameDialog.gameObject.SetActive(true);
        pauseGameDialog.show(true);
    }

    public void unpauseGame()
    {
        inputStart();
        timerStart();
        audioModel.ResumeMusic();

        // Closing the pause also hides an end-game dialog if one is still active, since both pause
        // input and timer.
        if(endGameDialog.gameObject.activeInHierarchy)
        {
            endGameDialog.hide(false);
        }

        pauseGameDialog.hide(true);
    }

	/// <summary>
	/// Starts a deal after an optional delay. cardsDealt is set immediately. Undo, gameDone, the
	/// timer and the score are reset after the wait. Because dealFromDrawStack is yielded as a
	/// nested coroutine, input and timer start only after the last card has been placed.
	/// </summary>
	IEnumerator delayedDeal(float time)
	{
		audioModel.PlayMusic(audioModel.music);

		cardsDealt = true;
		firstInput = false;

		if (time > 0f) { yield return new WaitForSeconds(time); }

		undoTrackClear();

		// Not done yet
		gameDone = false;

		timerReset();
		solGame.resetScore();
		timerView.setScore(solGame.score);

		yield return dealFromDrawStack();

		inputStart();
		timerStart();
	}

	#endregion

	#region Card Logic

	/* Prepare the deck */
	public void prepareDeck()
	{
		// Creates the deck on first use and shuffles it on every call.
		if (deck == null) { deck = new CardDeck(); }
		if (deck != null) { deck.shuffle(); }
	}

	/// <summary>
	/// Turns a card model into a scaled on-screen card under inPlayPanel. A null model, no object
	/// from VisibleCards, or an object without a PlayingCard component all return null, and
	/// spawnCards treats that null as the end of the deck.
	/// </summary>
	private PlayingCard dealCard(Card card)
	{
		if(card == null)
		{
			return null;
		}

		Vector2 cardSize = new Vector2(cardW, cardH);

		GameObject go = VisibleCards.instance.getCard(this, card);
		if(go != null)
		{
			go.transform.SetParent(inPlayPanel.transform);
			PlayingCard playingCard = go.GetComponent<PlayingCard>();
			if(playingCard != null)
			{
				playingCard.setBaseSize();
				playingCard.scaleToSize(cardSize);
				return playingCard;
			}
		}
		return null;
	}

    public void shuffleAndDeal()
    {
        deck.shuffle();
        resetAllCards();

        StartCoroutine(delayedDeal(0.0f));
    }

	/* Deal the cards */
	public void spawnCards()
	{
        // Keeps dealing from the deck until dealCard returns null. Each card is placed face down
        // in the draw stack, with the draw stack recorded as its origin.
        bool done = false;
		do
		{
			Card card = deck.deal();
			PlayingCard playingCard = dealCard(card);
            if(playingCard == null)
            {
                done = true;
            }
            else
            {
				playingCard.hideFace();
				playingCard.setOrigin(drawStack);
				drawStack.addCard(playingCard);
				playingCard.pickup(inPlayPanel.transform);
				playingCard.drop(drawStack, false);
            }
		} while (!done);
	}

	/// <summary>
	/// Moves one card from the draw stack onto each table stack in index order, flipping it, with
	/// drawCardDelay between cards. A single WaitForSeconds instance is reused for every step.
	/// </summary>
	public IEnumerator dealFromDrawStack()
	{
		audioModel.Play(audioModel.deckDealt);

		foreach (PlayingCard card in drawStack.cards)
		{
			// Draw cards are locked while dealing; updateCardsMoved at the end makes them moveable
			// again and computes which pyramid cards are free.
			card.setMoveable(false);
		}

		WaitForSeconds drawWait = new WaitForSeconds(drawCardDelay);
		for (int i = 0; i < tableStacks.Length; i ++ )
		{
			PlayingCard card = drawStack.topCard(true);
			if (card != null)
			{
				tableStacks[i].addCard(card);
				card.setOrigin(tableStacks[i]);
				card.pickup(inPlayPanel.transform);
				card.dropAndFlip(tableStacks[i], 0f, true, true, true, false);
				yield return drawWait;
			}
		}

		updateCardsMoved();
	}

	/* Deal new cards from the draw stack */
	public void requestDrawCards(int num)
	{
		if (!isInputActive()) { return; }
		// A non-positive count falls back to the session's drawCards setting.
		if (num <= 0) { num = solGame.drawCards; }
		if (drawStack.numCards() <= 0)
		{
			// Undo is recorded before scoreWasteToHand runs, so undoScore holds the score from
			// before the recycle.
			undoTrackRedraw();

			solGame.scoreWasteToHand();
			timerView.setScore(solGame.score, true, drawStack.getPosition());

			redrawWasteCards(true);
		}
		else
		{
			int cardsDrawn = drawCards(num);
			undoTrackDraw(cardsDrawn);
		}

		// Drawing or recycling always clears the tap selection.
		selectCard();
		updateCardsMoved();
	}

	/// <summary>
	/// Moves up to num cards from the draw stack to the waste and animates them with a staggered
	/// delay. Returns how many were moved, which is 0 when the draw stack is empty.
	/// </summary>
	private int drawCards(int num)
	{
		int itemCount = 0;
		float delay = 0f;

		for (int i = 0; i < num; i ++ )
		{
			PlayingCard card = drawStack.topCard(true);
			if (card == null) { break; }

			wasteStack.addCard(card);
			itemCount ++;
		}

		if (itemCount > 0) { audioModel.PlayRandomPitch(audioModel.draw3); }

		int allCardsCount = wasteStack.cards.Count;
		// Older waste cards still animating from an earlier draw are snapped into place, so only
		// the new cards animate.
		if (itemCount < allCardsCount)
		{
			for (int i = 0; i < allCardsCount - itemCount; i ++ )
			{
				if (wasteStack.cards[i].state == PlayingCard.CardState.DroppingToStack)
				{
					wasteStack.cards[i].finishDrop();
				}
			}
		}

		// Only the newly added cards, at indices allCardsCount - itemCount and up, are animated,
		// each starting drawCardDelay after the previous one.
		for (int i = allCardsCount - itemCount; i < allCardsCount; i ++ )
		{
			PlayingCard card = wasteStack.cards[i];
			card.pickup(inPlayPanel.transform);
			card.dropAndFlip(wasteStack, delay, true, false, false, false);
			card.allowRaycasts(true);
			delay += drawCardDelay;
		}

		// Because this loop runs downward, the lowest-index new card is moved to the end last and
		// so renders in front. For example, with 5 waste cards and 3 new ones, the sibling order
		// ends 4, 3, 2.
		for (int i = allCardsCount - 1; i >= allCardsCount - itemCount; i -- )
		{
			wasteStack.cards[i].mTransform.SetAsLastSibling();
		}

		// The total stagger goes to inputDelay; for example, 3 cards at 0.05 gives 0.15.
		inputDelay(delay);

		wasteStack.requestPositionUpdate();
		return itemCount;
	}

	/// <summary>
	/// Reverses a draw by moving num cards from the top of the waste back to the draw stack, face
	/// down. Any of them that is selected is deselected first so no highlight stays on a hidden
	/// card.
	/// </summary>
	private void undoDrawCards(int num)
	{
		int itemCount = 0;
		float delay = 0f;

		for (int i = 0; i < num; i ++ )
		{
			PlayingCard card = wasteStack.topCard(true);
			if (card == null) { break; }

			if (card.selected)
			{
				card.clearSelected();
			}

			drawStack.addCard(card, false); // aFromRight
			itemCount ++;
		}

		if (itemCount > 0) { audioModel.PlayRandomPitch(audioModel.draw3Undo); }

		int allCardsCount = drawStack.cards.Count;
		for (int i = allCardsCount - itemCount; i < allCardsCount; i ++ )
		{
			PlayingCard card = drawStack.cards[i];
			card.pickup(inPlayPanel.transform);
			card.dropAndFlip(drawStack, delay, false, false, false, true);
			delay += drawCardDelay;
		}

		inputDelay(delay);

		wasteStack.updateCards(0, true);
	}

	/* Move Stack cards back into the Draw Stack */
	public void redrawWasteCards(bool animated = false)
	{
		// Empties the waste onto the draw stack one top card at a time, which reverses the order.
		// For example, waste A, B, C (C on top) becomes draw C, B, A with A on top.
		audioModel.Play(audioModel.redrawWaste);

		PlayingCard card;
		int numCards = 0;
		bool done = false;
		do
		{
			card = wasteStack.topCard(true);
			if (card == null)
			{
				done = true;
			}
			else
			{
				drawStack.addCard(card);
				card.allowRaycasts(false);
				numCards ++;
			}
		} while(!done);

		int numAllCards = drawStack.cards.Count;
		int firstCardIndex = numAllCards - numCards;

		// Without animation the cards are only re-parented and snapped into place. The animated
		// branch flips them face down with a dropCardDelay stagger between cards.
		if(animated == false)
		{
			// Change parent to game panel and put it on top of the cards
			for (int i = firstCardIndex; i < numAllCards; i ++)
			{
				card = drawStack.cards[i];
				card.pickup(inPlayPanel.transform);
				card.drop(drawStack, false);
			}
		}
		else
		{
			float delay = 0f;
			float delayStep = (animated ? dropCardDelay : 0f);
			for (int i = firstCardIndex; i < numAllCards; i ++)
			{
				card = drawStack.cards[i];
				card.pickup(inPlayPanel.transform);
				card.dropAndFlip(drawStack, delay, false, false, false, true);
				delay += delayStep;
			}
		}
	}

	/// <summary>
	/// Reverses redrawWasteCards by moving every draw card back to the waste face up. Popping draw
	/// C, B, A from the top (A first) gives waste A, B, C again. This holds because a recycle
	/// happens only on an empty draw stack, and any later tracked action replaces RedrawWaste.
	/// </summary>
	private void undoRedraw()
	{
		audioModel.Play(audioModel.redrawWaste);

		PlayingCard card;
		bool done = false;
		do
		{
			card = drawStack.topCard(true);
			if (card == null)
			{
				done = true;
			}
			else
			{
				card.showFace();
				wasteStack.addCard(card, false);

				// Change parent to the game panel and put it on top of the cards
				card.pickup(inPlayPanel.transform);
				card.drop(wasteStack, false);

				card.allowRaycasts(true);
			}
		} while(!done);
	}

	/* Move Stack cards back into the Draw Stack */
	private void resetStackCards(CardStack stack)
	{
		bool done = false;
		do
		{
			PlayingCard card = stack.topCard(true);
			if(card == null)
			{
				done = true;
			}
			else
			{
				card.setMoveable(true, false);
				card.setOrigin(drawStack);
				card.hideFace(false, false);
				card.allowRaycasts(true);

				// returning to the draw stack, so change origin
				drawStack.addCard(card);

				// Change parent to game panel and put it on top of the cards
				card.pickup(inPlayPanel.transform);
				card.drop(drawStack, false);
			}
		} while(!done);
	}

	/* Reset all cards back to the deck */
	public void resetAllCards()
	{
		// The selection is cleared first so no highlight survives on a card being gathered up.
		selectCard();

		foreach(CardStack stack in tableStacks)
		{
			resetStackCards(stack);
		}
		foreach(CardStack stack in foundationStacks)
		{
			resetStackCards(stack);
		}
		resetStackCards(doneStack);
		resetStackCards(wasteStack);

		// After every stack has been emptied into the draw stack, the draw stack is reordered
		// using the deck, which shuffleAndDeal has just shuffled.
		drawStack.sortToDeck(deck);
	}

	#endregion
	#region Layout

	/// <summary>
	/// Derives cardW and cardH from the canvas width, then caps them by the first pyramid grid's
	/// rect. For example, with a 1000-wide canvas, 95% and 7 stacks: cardW = 950 / 7 ≈ 135.7, cardH
	/// ≈ 135.7 / 0.72015655 ≈ 188.5, and the leftover 50 units are split into 8 gaps of 6.25.
	/// </summary>
	private void computeCardSize()
	{
		// % of the whole canvas
		Rect canvasRect = ((RectTransform)transform).rect;
		float maxW = Screen.width;
		float maxH = Screen.height;

		// % for the stack
		Rect stackRect = ((RectTransform)tableStackGrids[0].transform).rect;
		maxH = Mathf.Clamp01(stackWidthPct / 100f) * stackRect.height;
		maxW = Mathf.Clamp01(stackWidthPct / 100f) * stackRect.width;

		// Size the cards
		float aspectRatio = 0.72015655f;
		float cardStackWidth = Mathf.Clamp01(stackWidthPct / 100f) * canvasRect.width;
		float cardStackSpacingX = canvasRect.width - cardStackWidth;

		// Size the cards - fit X number of cards in the width % we have to work with
		cardW = cardStackWidth / fitCardStackCount;
		cardH = cardW / aspectRatio;

		// Fit card size to max width limit
		if (cardW > maxW)
		{
			cardW = maxW;
			cardH = cardW / aspectRatio;
			cardStackWidth = cardW * fitCardStackCount;
		}

		// Fit card size to max height limit
		if (cardH > maxH)
		{
			cardH = maxH;
			cardW = cardH * aspectRatio;
			cardStackWidth = cardW * fitCardStackCount;
		}

		// Figure out the size and spacing
		Vector2 cardSize = new Vector2(cardW, cardH);
		Vector2 cardSpacing = new Vector2(cardStackSpacingX / (fitCardStackCount + 1), 5f);

		// Compute all up the grids
		foreach (GridLayoutGroup grid in tableStackGrids)
		{
			grid.cellSize = cardSize;
			grid.spacing = cardSpacing;
		}
		drawStackGridV.cellSize = cardSize;
		drawStackGridV.spacing = cardSpacing;

		// The same world rect of the first grid is passed to every stack that takes one, so they
		// all size against a common reference.
		Rect gridRect = tableStackGrids[0].transform.worldRect();

		foreach (CardStack stack in tableStacks)
		{
			stack.updateCardSize(cardSize, gridRect);
		}
		foreach (CardStack stack in foundationStacks)
		{
			stack.updateCardSize(cardSize, gridRect);
		}

		drawStack.updateCardSize(cardSize);

		wasteStack.updateCardSize(cardSize);
		doneStack.updateCardSize(cardSize, gridRect);

		// Top stack needs to be the same as a card
		RectTransform rt = (RectTransform)dragStack.mTransform;
		// The drag and undo stacks are resized to exactly one card, centred on their anchor.
		rt.offsetMax = cardSize * 0.5f;
		rt.offsetMin = -rt.offsetMax;

		// Undo stack too
		rt = (RectTransform)undoStack.mTransform;
		rt.offsetMax = cardSize * 0.5f;
		rt.offsetMin = -rt.offsetMax;
	}

	#endregion

	#region ViewController Logic

	private void prepareView()
	{
		prepareDeck();

		// hide stuff
		if (helpView != null) { helpView.gameObject.SetActive(false); }
		timerView.setScore(0f);

		// Set the time limit
		setRoundTime(solGame.roundTime);

		timerReset();
	}

	#endregion

	#region Card Drag/Drop Logic

	/// <summary>
	/// Pickup permission is decided in pickupCard through isInputActive and the card's moveable
	/// flag, so this always returns true.
	/// </summary>
	public bool dragAllowed()
	{
		return true;
	}

	public bool isDraggingCard()
	{
		return dragStack.numCards() > 0;
	}

	public PlayingCard getDragCard()
	{
		if (dragStack.numCards() > 0) { return dragStack.cards[0]; }
		return null;
	}

	public void cardFinishedDrop (PlayingCard card)
	{

	}

	// Card Delegate - Request Pickup Stack
	public Transform pickupStack(CardStack stack)
	{
		return inPlayPanel.transform;
	}

	// Card Delegate - Request Drop Stack
	public Transform dropStack(CardStack stack)
	{
		audioModel.PlayRandomPitch(audioModel.dropStack);
		return inPlayPanel.transform;
	}

	// Card Delegate - Move my stack of cards to the Drag Stack
	public bool pickupCard(PlayingCard card, bool forced = false)
	{
		// If its not a forced pickup, check for locks on input and moveabiltiy state of the card
		if(!forced)
		{
			// A forced pickup skips the input and moveability checks; solveCardToFoundation relies
			// on this after input has been paused.
			if (!isInputActive() || !card.moveable) { return false; }
		}

		firstInput = true;

		// If we're dragging another card - drop it
		if (dragStack.numCards() > 0)
		{
			PlayingCard otherCard = dragStack.cards[0];
			Debug.Log("Dropping drag stack to pickup a new one");
			dropCard(otherCard, true);
		}

		// Make sure the card is at the top of the stack
		if(!card.parentStack.isTop(card))
		{
			return false;
		}

		// Sound
		audioModel.PlayRandomPitch(audioModel.pickupCard);

		// Setup the drag stack offsets if not done already for moving a new stack
		if (card.mTransform.parent != dragStack.mTransform)
		{
			// The drag stack copies the source's offsets and jumps to the card's position only
			// when the card is not already under it. That prevents a jump when a card is picked up
			// again.
			dragStack.copyStackOffsets(card.parentStack);
			dragStack.mTransform.position = new Vector3(card.mTransform.position.x, card.mTransform.position.y, 0f);
		}

		// get the stack for the card
		card.parentStack.split(card, dragStack);
		// setup any childstack for the card
		card.childStack = dragStack;

		// move card to the drag card parent and setup it's initial drag position
		foreach(PlayingCard c in dragStack.cards)
		{
			c.pickup(dragStack.mTransform);
		}
		dragStack.requestReorder();
		dragStack.updateCards();

		showHighlight = true;
        scoreKey.show(card.model);

		return true;
	}

	// Card Delegate - Card being dragged
	public void dragCard(PlayingCard card)
	{
		card.drag();
	}

	/// <summary>
	/// Finds the stack the dragged card would land on: the eligible stack whose rect overlaps the
	/// card (or its child stack) and whose centre is nearest by squared distance. Returns null when
	/// nothing qualifies.
	/// </summary>
	private CardStack bestHoverStack(PlayingCard card,
		bool checkFoundation = false,
		bool allowAdjacentDrop = false)
	{
		Rect rect = card.mTransform.worldRect();
		if(card.childStack != null)
		{
			rect = card.childStack.worldRect();
		}

		float nearestDistance = -1;
		CardStack hoverStack = null;

		int stackIdx = 0;
		for (int i = 0; i < 7; i ++)
		{
			for (int j = 0; j <= i; j ++)
			{
				CardStack stack = tableStacks[stackIdx];
				stackIdx ++;

				if (stack == card.parentStack) { continue; }
				PlayingCard topCard = stack.topCard();
				// A pyramid stack qualifies only if its top card's value plus the dragged card's
				// value is exactly 13.
				if (topCard == null || (int)topCard.model.val + (int)card.model.val != 13)
				{
					continue;
				}

				// A covered target card is normally skipped. allowForAdjacentDrop can re-admit it
				// only for rows 0–5, because row 6 has no cards below it.
				if(!topCard.moveable)
				{
					bool allowForAdjacentDrop = false;
					if(allowAdjacentDrop && i < 6)
					{
						// The two stacks covering row i, position j sit at stackIdx + i and
						// stackIdx + i + 1, where stackIdx is already one past the current index.
						// For example, the apex (index 0) is covered by indices 1 and 2.
						CardStack stackLower = tableStacks[stackIdx+i];
						CardStack stackLower2 = tableStacks[stackIdx+i+1];

						PlayingCard topStackLower = stackLower.topCard();
						PlayingCard topStackLower2 = stackLower2.topCard();

						// A covered card may still be a drop target when the dragged card is
						// itself the only card covering it, since removing the pair uncovers it.
						// The dragged card has left its stack for the drag stack, so one of the two
						// lower stacks must be its parent stack and the other must be empty.
						if((stackLower == card.parentStack && topStackLower2 == null) ||
							(stackLower2 == card.parentStack && topStackLower == null))
						{
							allowForAdjacentDrop = true;
						}
					}

					if(!allowForAdjacentDrop)
					{
						continue;
					}
				}

				Rect stackRect = stack.worldRect();
				// A negative result from RectOverlap means no overlap, so stacks the card is not
				// touching are ignored.
				if (Tools.RectOverlap(rect, stackRect) < 0)
				{
					continue;
				}

				float stackDistance = (rect.center - stackRect.center).sqrMagnitude;
				if (nearestDistance < 0 || nearestDistance > stackDistance)
				{
					nearestDistance = stackDistance;
					hoverStack = stack;
				}
			}
		}

		if (checkFoundation)
		{
			foreach (CardStack stack in foundationStacks)
			{
				if (stack == card.parentStack) { continue; }

				PlayingCard topCard = stack.topCard();
				// A foundation stack is a candidate if it can take the card by its own rule, or if
				// it has a moveable top card that pairs with the dragged card.
				if (!stack.canAdd(card) && (topCard == null || !topCard.moveable || !canPairCards(card, topCard)))
				{
					continue;
				}

				Rect stackRect = stack.worldRect();
				if (Tools.RectOverlap(rect, stackRect) < 0)
				{
					continue;
				}

				float stackDistance = (rect.center - stackRect.center).sqrMagnitude;
				if (nearestDistance < 0 || nearestDistance > stackDistance)
				{
					nearestDistance = stackDistance;
					hoverStack = stack;
				}
			}
		}

		return hoverStack;
	}

	private bool canPairCards(PlayingCard c1, PlayingCard c2)
	{
		if (c1 == null || c2 == null) { return false; }
		// Two cards pair only if their values add to exactly 13. A card can never pair with
		// itself, because twice any integer value is even.
		return ((int)c1.model.val + (int)c2.model.val == 13);
	}

	/// <summary>
	/// Removes c1 and c2 as a pair. The undo record is taken while both still sit on their origin
	/// stacks. The animation is then chosen: a collision for taps, a plain throw when c2 is free or
	/// absent, and otherwise a bounce for a covered c2 that c1 was uncovering. Scoring follows.
	/// </summary>
	private void pairCards(PlayingCard c1, PlayingCard c2, bool collide = false)
	{
		// move c2 to drag stack
		dragStack.addCard(c2, true, true);

		undoTrackMoveCardDone(c1, c2);

		if(collide == true)
		{
			moveCardsDoneCollide(c1, c2);	// collide and return both
		}
		else if(c2 == null || c2.moveable)
		{
			// clearedStacks is passed before it is incremented, so each clear hands audio the
			// count of clears so far.
			audioModel.Play(audioModel.clearStack, solGame.clearedStacks ++);

			audioModel.PlayRandomPitch(audioModel.throwCard);
			AudioModel.TriggerImpact(AudioModel.Impact.Light);

			moveCardsDone(c1, c2);
		}
		else
		{
			moveCardsDoneAdjacent(c1, c2);
		}

		// The drag stack is emptied and the child-stack link dropped, so the next pickup starts
		// fresh.
		dragStack.removeAll();
		c1.childStack = null;

		solGame.scorePair(c1, c2);
		timerView.setScore(solGame.score, true, c1.mTransform.position);
	}

	/// <summary>
	/// True if any foundation stack accepts the card under its own canAdd rule.
	/// </summary>
	private bool foundationStackOpen(PlayingCard card)
	{
		foreach (CardStack stack in foundationStacks)
		{
			if (stack.canAdd(card)) { return true; }
		}
		return false;
	}

	// Card Delegate - Drop Cards
	public void dropCard(PlayingCard card, bool onlyToParent = false)
	{
		scoreKey.reset();
		CardStack hoverStack = null;
		if(!onlyToParent)
		{
			bool foundationOpen = foundationStackOpen(card);
			hoverStack = bestHoverStack(card, true, foundationOpen);
		}

		if (hoverStack != null && hoverStack != card.parentStack)
		{
			// The target's top card is left on its stack; pairCards takes it off only when it pairs.
			PlayingCard topCard = hoverStack.topCard();
			// Pairing is checked before canAdd, so a target that both pairs and accepts is treated
			// as a pair.
			if(canPairCards(card, topCard))
			{
				dragStack.addCard(topCard, true, true);
				pairCards(card, topCard);	// card, top
			}
			// Otherwise, just move the card onto the new stack
			else if(hoverStack.canAdd(card))
			{
				// see if we can do an undo on this move
				undoTrackMoveStack(dragStack, card.parentStack, hoverStack);

				// Animate it into place
				moveStack(dragStack, card.parentStack, hoverStack);

				// Sound
				if(dragStack.numCards() > 1) { audioModel.Play(audioModel.placeStack); }
				else { audioModel.Play(audioModel.placeCard); }

				dragStack.removeAll();
				card.childStack = null;
			}
		}
		else
		{
			// Sound
			if(dragStack.numCards() > 1) { audioModel.Play(audioModel.dropStack); }
			else { audioModel.Play(audioModel.dropCard); }

			// Move back to original parent
			card.parentStack.addStack(dragStack, false);
			// Each card popped from the drag stack starts returning dropCardDelay after the
			// previous one, so a 3-card stack lands over 0.05 seconds.
			float dropDelay = 0f;
			PlayingCard dragCard;
			while ((dragCard = dragStack.topCard(true)))
			{
				dragCard.drop(null, true, dropDelay, inPlayPanel.transform);
				dropDelay += dropCardDelay;
			}
			card.childStack = null;
		}

		// Every drop, whatever its outcome, clears the selection, stops highlighting and refreshes
		// moveability, the solver and the selection check.
		selectCard();
		showHighlight = false;
		updateCardsMoved();
	}

	#endregion

	#region Card Select/Pairing Logic

	/// <summary>
	/// Sets or clears the tap selection. A previously selected card loses its highlight unless it
	/// is the same card. Passing null also resets the scoring key.
	/// </summary>
	private void selectCard(PlayingCard card = null)
	{
		if (selectedCard != null && selectedCard != card)
		{
			selectedCard.clearHighlight();
		}

		selectedCard = card;
		if (card != null)
		{
			card.selected = true;
			card.setHighlight();

			audioModel.PlayRandomPitch(audioModel.selectCard);
            scoreKey.show(card.model);
		}
        else
        {
            scoreKey.reset();
        }
	}

	/// <summary>
	/// Handles a tap. A face-down draw card draws cards. A free top King is removed alone. With no
	/// selection, a free top card becomes selected. Otherwise a pairing top card is removed with
	/// the selection; any other tap shakes both cards and clears the selection. Returns true only
	/// when cards are removed.
	/// </summary>
	public bool tapCard(PlayingCard card)
	{
		if (!isInputActive()) { return false; }

		firstInput = true;

		if (!card.faceUp)
		{
			if (card.parentStack == drawStack && card.parentStack.numCards() > 0)
			{
				requestDrawCards(solGame.drawCards);
				return false;
			}
		}
		else if (card.moveable)
		{
			// A King is removed on its own with a null partner, scored through scorePair(card,
			// null) and recorded for undo as a one-card MoveCardDone.
			if(card.model.val == Card.Value.King && card.parentStack.isTop(card))
			{
				audioModel.Play(audioModel.clearStack, solGame.clearedStacks ++);

				audioModel.PlayRandomPitch(audioModel.throwCard);
				AudioModel.TriggerImpact(AudioModel.Impact.Light);

				card.pickup(inPlayPanel.transform);

				undoTrackMoveCardDone(card, null);
				moveCardsDone(card, null);

				dragStack.removeAll();
				card.childStack = null;

				solGame.scorePair(card, null);
				timerView.setScore(solGame.score, true, card.mTransform.position);

				selectCard();

				updateCardsMoved();
				return true;
			}

			// A first tap on a card that is not the top of its stack falls through to the else
			// branch and shakes, because canPairCards with a null selection returns false.
			if (selectedCard == null && card.parentStack.isTop(card))
			{
				selectCard(card);
			}
			else
			{
				if (canPairCards(card, selectedCard) && card.parentStack.isTop(card))
				{
					// Both cards go into the drag stack before pairCards, and collide is true, so
					// the tapped card bounces into the selected one.
					card.pickup(inPlayPanel.transform);
					selectedCard.pickup(inPlayPanel.transform);
					dragStack.addCard(card, true, true);
					dragStack.addCard(selectedCard, true, true);
					pairCards(selectedCard, card, true);

					updateCardsMoved();
					return true;
				}
				else
				{
					audioModel.PlayRandomPitch(audioModel.shakeCard);
					card.shake();
					if(selectedCard != null)
					{
						selectedCard.shake();
						selectCard();
					}
				}
			}
		}
		return false;
	}

	#endregion

	#region Card Animations

	/// <summary>
	/// Moves stack membership first and then animates each card, using cardDelay when it is
	/// positive and dropCardDelay otherwise.
	/// </summary>
	private void moveStack(CardStack moveStack, CardStack fromStack, CardStack toStack, float cardDelay = -1)
	{
		// Remove from current stack
		fromStack.removeStack(moveStack);
		// Add to new stack
		toStack.addStack(moveStack, false);
		// Animate toward it
		float delayStep = (cardDelay > 0 ? cardDelay : dropCardDelay);
		float delay = 0f;
		foreach(PlayingCard card in moveStack.cards)
		{
			card.drop(toStack, true, delay, inPlayPanel.transform);
			delay += delayStep;
		}
	}

	/// <summary>
	/// Throws c1 and then c2 into doneStack, with throwCardDelay (or a positive cardDelay) between
	/// them. Either card may be null; a selected card is deselected before it leaves.
	/// </summary>
	private void moveCardsDone(PlayingCard c1, PlayingCard c2, float cardDelay = -1)
	{
		float delayStep = (cardDelay > 0 ? cardDelay : throwCardDelay);
		float delay = 0f;

		AudioModel.TriggerImpact(AudioModel.Impact.Light);

		if(c1 != null)
		{
			if(c1 == selectedCard) { selectCard(); }
			c1.parentStack.removeCard(c1);
			doneStack.addCard(c1, true, true);
			c1.dropThrow(doneStack, true, delay, inPlayPanel.transform);

			delay += delayStep;
		}

		if(c2 != null)
		{
			if(c2 == selectedCard) { selectCard(); }
			c2.parentStack.removeCard(c2);
			doneStack.addCard(c2, true, true);
			c2.dropThrow(doneStack, true, delay, inPlayPanel.transform);

			delay += delayStep;
		}
	}

	/// <summary>
	/// Throws c2 first, then bounces c1 off it and throws c1 in the bounce callback. Without both
	/// cards it falls back to moveCardsDone.
	/// </summary>
	private void moveCardsDoneCollide(PlayingCard c1, PlayingCard c2)
	{
		if(c1 == null || c2 == null)
		{
			moveCardsDone(c1, c2);
			return;
		}

		if(c1 == selectedCard) { selectCard(); }
		if(c2 == selectedCard) { selectCard(); }

		// make sure both cards are moveable
		c1.setMoveable(true, false);
		// Both cards are marked moveable before leaving their stacks, since a covered c2 could
		// still be flagged as locked.
		c2.setMoveable(true, false);

		// Remove card from stack
		audioModel.PlayRandomPitch(audioModel.moveCollideReturn);

		c1.parentStack.removeCard(c1);
		doneStack.addCard(c1, true, true);

		// bounce a card against another card on its way back in
		float delay = c1.bounceToCard(c2, delegate ()
		{
			c1.dropThrow(doneStack, true, 0f, inPlayPanel.transform);
			audioModel.Play(audioModel.clearStack, solGame.clearedStacks ++);

			AudioModel.TriggerImpact(AudioModel.Impact.Light);
		});

		c2.parentStack.removeCard(c2);
		doneStack.addCard(c2, true, true);
		c2.dropThrow(doneStack, true, delay, inPlayPanel.transform);
		// c1 is moved to the end of the sibling list so it renders above c2 during the bounce.
		c1.mTransform.SetAsLastSibling();
	}

	/// <summary>
	/// Used when c2 is a covered card. c1 bounces off the first foundation stack that accepts it
	/// before being thrown, while c2 is thrown after the bounce delay. If no foundation accepts c1,
	/// it falls back to moveCardsDone.
	/// </summary>
	private void moveCardsDoneAdjacent(PlayingCard c1, PlayingCard c2)
	{
		float delay = 0f;

		CardStack stack = null;
		foreach(CardStack s in foundationStacks)
		{
			if(s.canAdd(c1))
			{
				stack = s;
				break;
			}
		}

		if(stack == null)
		{
			moveCardsDone(c1, c2);
			return;
		}

		if(c1 != null)
		{
			if(c1 == selectedCard) { selectCard(); }

			// Remove card from stack
			c1.parentStack.removeCard(c1);
			doneStack.addCard(c1, true, true);

			// bounce a card against another card on its way back in
			audioModel.PlayRandomPitch(audioModel.moveCollideStart);

			delay = c1.bounceOffStack(stack, delegate ()
			{
				audioModel.Play(audioModel.clearStack, solGame.clearedStacks ++);
				c1.dropThrow(doneStack, true, 0f, inPlayPanel.transform);

				AudioModel.TriggerImpact(AudioModel.Impact.Light);
			}, delegate ()
			{
				audioModel.PlayRandomPitch(audioModel.moveCollideReturn);
				AudioModel.TriggerImpact(AudioModel.Impact.Light);
			});
		}

		if(c2 != null)
		{
			if(c2 == selectedCard) { selectCard(); }

			// Remove card from stack
			c2.parentStack.removeCard(c2);
			doneStack.addCard(c2, true, true);
			c2.dropThrow(doneStack, true, delay, inPlayPanel.transform);
		}

		if(c1 != null)
		{
			c1.mTransform.SetAsLastSibling();
		}

	}

	#endregion

	#region Undo

	/// <summary>
	/// Restores a removed pair. undoStack.cards[0] returns to stack1 and cards[1] to stack2 after
	/// throwCardDelay. With a single tracked card, such as a King, only the first branch runs.
	/// </summary>
	private void undoMoveCardsDone(CardStack undoStack, CardStack stack1, CardStack stack2)
	{
		// Sound
		audioModel.PlayRandomPitch(audioModel.moveCard);
		// clearedStacks is stepped back by one for the undone clear.
		solGame.clearedStacks --;

		PlayingCard topCard = stack1.topCard();
		if (topCard != null)
		{
			topCard.clearSelected();
		}

		PlayingCard pairCard1 = null;

		int numToUndo = undoStack.numCards();
		if(numToUndo > 0 && stack1 != null)
		{
			// Card 1
			pairCard1 = undoStack.cards[0];
			stack1.addCard(pairCard1, true, true);
			pairCard1.pickup(inPlayPanel.transform);
			pairCard1.drop(stack1, true);

		}

		if(numToUndo > 1 && stack2 != null)
		{
			// Card 2
			PlayingCard pairCard2 = undoStack.cards[1];
			stack2.addCard(pairCard2, true, true);
			pairCard2.pickup(inPlayPanel.transform);
			pairCard2.drop(stack2, true, throwCardDelay);

		}

		// When stack1 sits higher on screen than stack2, the restored first card is moved to the
		// end of the sibling list so it draws in front.
		if(stack1 != null && stack2 != null && stack1.mTransform.position.y > stack2.mTransform.position.y)
		{
			pairCard1.mTransform.SetAsLastSibling();
		}
	}

	/// <summary>
	/// Reverses a stack move by taking the tracked cards off toStack and animating them back onto
	/// fromStack, with a dropCardDelay stagger.
	/// </summary>
	private void undoMoveStack(CardStack moveStack, CardStack fromStack, CardStack toStack)
	{
		// Sound
		audioModel.PlayRandomPitch(audioModel.moveStack);
		solGame.clearedStacks --;

		PlayingCard topCard = fromStack.topCard();
		if (topCard != null)
		{
			topCard.clearSelected();
		}

		// Remove from current stack
		toStack.removeStack(moveStack);
		// Add to new stack
		fromStack.addStack(moveStack, false);
		// Animate it into place
		float delay = 0f;
		foreach (PlayingCard card in moveStack.cards)
		{
			card.pickup(inPlayPanel.transform);
			card.drop(fromStack, true, delay);
			delay += dropCardDelay;
		}

		fromStack.updateCards(0, true);
	}

	/// <summary>
	/// Each undoTrack method records the action kind, snapshots the score and enables the undo
	/// button; the draw variant also keeps the real number of cards moved.
	/// </summary>
	private void undoTrackDraw(int cards)
	{
		lastAction = UndoAction.DrawCards;
		undoBtn.interactable = true;
		undoScore = solGame.score;
		undoDrawCardCount = cards;
	}

	private void undoTrackRedraw()
	{
		lastAction = UndoAction.RedrawWaste;
		undoBtn.interactable = true;
		undoScore = solGame.score;
	}

	private void undoTrackMoveCardDone(PlayingCard c1, PlayingCard c2)
	{
		lastAction = UndoAction.MoveCardDone;
		undoBtn.interactable = true;
		undoScore = solGame.score;
		// The undo stack is cleared before the pair is recorded, so cards[0] is always c1 when c1
		// is non-null.
		undoStack.cards.Clear();
		if(c1 != null)
		{
			undoStack.addCard(c1);
			undoMoveFrom = c1.parentStack;
		}

		if(c2 != null)
		{
			undoStack.addCard(c2);
			undoMoveTo = c2.parentStack;
		}
	}

	private void undoTrackMoveStack(CardStack moveStack, CardStack fromStack, CardStack toStack)
	{
		lastAction = UndoAction.MoveStack;
		undoBtn.interactable = true;
		undoScore = solGame.score;
		undoStack.cards.Clear();
		foreach(PlayingCard card in moveStack.cards)
		{
			undoStack.addCard(card);
		}
		undoMoveFrom = fromStack;
		undoMoveTo = toStack;
	}

	private void undoTrackMoveCard(PlayingCard moveCard, CardStack fromStack, CardStack toStack)
	{
		lastAction = UndoAction.MoveStack;
		undoScore = solGame.score;
		undoBtn.interactable = true;
		undoStack.cards.Clear();
		undoStack.addCard(moveCard);
		undoMoveFrom = fromStack;
		undoMoveTo = toStack;
	}

	/// <summary>
	/// Disables undo, for example at the start of a deal and when the round completes.
	/// </summary>
	private void undoTrackClear()
	{
		lastAction = UndoAction.None;
		undoBtn.interactable = false;
	}

	/// <summary>
	/// Reverts the single recorded action. For every action kind the score is restored first.
	/// Afterwards the record is cleared and the button disabled, so a second press does nothing
	/// until a new action is tracked.
	/// </summary>
	public void undoLastAction()
	{
		// If we're not accepting input, return early
		if(!isInputActive())
		{
			return;
		}

		switch(lastAction)
		{
			case UndoAction.DrawCards:
				solGame.undoScore(undoScore);
				undoDrawCards(undoDrawCardCount);
				break;
			case UndoAction.RedrawWaste:
				solGame.undoScore(undoScore);
				solGame.undoRedraw();
				undoRedraw();
				break;
			case UndoAction.MoveStack:
				solGame.undoScore(undoScore);
				undoMoveStack(undoStack, undoMoveFrom, undoMoveTo);
				break;
			case UndoAction.MoveCardDone:
				solGame.undoScore(undoScore);
				undoMoveCardsDone(undoStack, undoMoveFrom, undoMoveTo);
				break;
		}

		updateCardsMoved();
		selectCard();
		timerView.setScore(solGame.score, true, scoreLabelTransform.position);
		lastAction = UndoAction.None;
		undoBtn.interactable = false;
	}

	#endregion
	#region Context Panels

	public void hideHelp(bool animated)
	{
		if(helpView == null)
		{
			return;
		}

		helpView.hideInstructions();
	}

    private void toggleActiveCards(bool visible)
    {
        inputDelay(0.2f);
        float alphaEnd = (visible ? 1f : 0f);
        float alphaStart = 1f - alphaEnd;
        // Fades foundation, table and waste cards over 0.1 seconds by setting their CanvasGroup
        // alpha; draw stack cards are left untouched. Input is delayed for 0.2 seconds meanwhile.
        StartCoroutine(Anims.interp(0.1f, 0.0f, Anims.Modes.EaseIn, delegate (float pct)
        {
            float alpha = Mathf.Lerp(alphaStart, alphaEnd, pct);
            foreach(CardStack stack in foundationStacks)
            {
                foreach(PlayingCard card in stack.cards)
                {
                    var canvasGroup = card.gameObject.GetComponent<CanvasGroup>();
                    if(canvasGroup != null)
                    {
                        canvasGroup.alpha = alpha;
                    }
                }
            }

            foreach(CardStack stack in tableStacks)
            {
                foreach(PlayingCard card in stack.cards)
                {
                    var canvasGroup = card.gameObject.GetComponent<CanvasGroup>();
                    if(canvasGroup != null)
                    {
                        canvasGroup.alpha = alpha;
                    }
                }
            }

            foreach(PlayingCard card in wasteStack.cards)
            {
                var canvasGroup = card.gameObject.GetComponent<CanvasGroup>();
                if(canvasGroup != null)
                {
                    canvasGroup.alpha = alpha;
                }
            }
        }));
    }

    /// <summary>
    /// Shows the instructions. Outside a forced call it is refused when input is inactive. Play and
    /// timer are paused, and dealt cards are faded out behind the panel.
    /// </summary>
    public void viewHelp(bool forced = false)
	{
		if (helpView == null || (!isInputActive() && !forced))
		{
			return;
		}

        inputPause();
        timerPause();

        if(cardsDealt)
        {
            toggleActiveCards(false);
        }

	    LoadingScreenView.Hide(true);

		// updatePersistentSeen
		int timesSeenTutorial = PlayerPrefs.GetInt("FTUE_seen_pyramid", 0);
		PlayerPrefs.SetInt("FTUE_seen_pyramid", timesSeenTutorial + 1);

		showInstructions = false;
		helpView.showInstructions(this);
	}

	/// <summary>
	/// Called when the instructions close. Before the first deal it gathers the cards and deals,
	/// and delayedDeal starts input and timer when the deal finishes. After a deal it fades the
	/// cards back in and resumes play.
	/// </summary>
	public void instructionsDone()
	{
		if(!cardsDealt)
		{
			resetAllCards();
			StartCoroutine(delayedDeal(0.0f));
			return;
		}
		else if(cardsDealt)
		{
			toggleActiveCards(true);
		}

		inputStart();
		timerStart();
	}

	public void goBack()
	{
		TransitionView.LoadScene(false, AppModel.HomeScene);
	}
	#endregion

	/// <summary>
	/// Order matters: moveability is recomputed first, because both the solver check and
	/// updateSelectedCard depend on the current moveable flags.
	/// </summary>
	private void updateCardsMoved()
	{
		updateCardsMoveable();
		updateSolver();
		updateSelectedCard();
	}

	/// <summary>
	/// Drops the selection if the selected card has become covered or face down.
	/// </summary>
	private void updateSelectedCard()
	{
		if(selectedCard != null)
		{
			if(!selectedCard.moveable || !selectedCard.faceUp)
			{
				selectCard();
			}
		}
	}

	/// <summary>
	/// Draw cards and foundation tops are always moveable. A pyramid card is free only when both
	/// stacks covering it are empty; bottom-row cards are always free. For example, card 0 stays
	/// locked until stacks 1 and 2 are both empty.
	/// </summary>
	private void updateCardsMoveable()
	{
		foreach(PlayingCard card in drawStack.cards)
		{
			card.setMoveable(true);
		}

		foreach(CardStack stack in foundationStacks)
		{
			PlayingCard card = stack.topCard();
			if(card != null)
			{
				card.setMoveable(true, false);
			}
		}

		int stackIdx = 0;
		for (int i = 0; i < 7; i ++)
		{
			for (int j = 0; j <= i; j ++)
			{
				CardStack stack = tableStacks[stackIdx];
				stackIdx ++;
				PlayingCard card = stack.topCard();
				if (card == null) { continue; }
				if(i >= 6)
				{
					card.setMoveable(true, false);
				}
				else
				{
					CardStack stackLower = tableStacks[stackIdx+i];
					CardStack stackLower2 = tableStacks[stackIdx+i+1];

					if(stackLower.topCard() != null || stackLower2.topCard() != null)
					{
						card.setMoveable(false, false);
					}
					else
					{
						card.setMoveable(true, false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Counts empty pyramid stacks, so a fully cleared pyramid gives 28.
	/// </summary>
	private void updateSolvedCards()
	{
		int cardsGone = 0;
		foreach (CardStack stack in tableStacks)
		{
			if (stack.numCards() <= 0) { cardsGone++; }
		}
		solGame.solvedCards = cardsGone;
	}

	/// <summary>
	/// Runs once per round: gameDone blocks a repeat. On completion it scores the finish, freezes
	/// input and timer, and starts solveToFoundation, which ends with the summary.
	/// </summary>
	private void updateSolver()
	{
		if ((solver.checkGameComplete() && !gameDone))
		{
			gameDone = true;

			updateSolvedCards();

			// All cards are done
			solGame.scoreGameDone();
			timerView.setScore(solGame.score, true, tableStacks[0].mTransform.position);

			// stop further drags
			inputPause();
			timerPause();

			// Spawn the cool completion label
			timerView.spawnGameComplete();

			undoTrackClear();

			StartCoroutine(solveToFoundation());
		}
	}

	/// <summary>
	/// Opens the end-game confirmation, but only while input is active. cancelEndGame resumes play
	/// and confirmEndGame ends the round.
	/// </summary>
	public void requestEndGame()
	{
		if (!isInputActive()) { return; }

		inputPause();
		timerPause();

		audioModel.Play(audioModel.endgameShow);
		endGameDialog.gameObject.SetActive(true);
		endGameDialog.show(true);
	}

	public void cancelEndGame()
	{
		inputStart();
		timerStart();

		audioModel.Play(audioModel.endgameHide);
		endGameDialog.hide(true);
	}

	/// <summary>
	/// Closes the dialog if it is open and freezes play. The summary is shown only if the round has
	/// not already ended, so a timeout after a manual end does nothing.
	/// </summary>
	public void confirmEndGame(int reasonCode)
	{
		if(endGameDialog.gameObject.activeSelf)
		{
			endGameDialog.hide(true);
		}

		inputPause();
		timerPause();

		if (!gameDone)
		{
			gameDone = true;
			showGameSummary(reasonCode);
		}
	}

	/// <summary>
	/// Stores the all-time best, and a best for the current day keyed by day-of-year and year. A
	/// stored value from another day counts as 0. Returns the all-time best and leaves
	/// topScoreToday for the summary.
	/// </summary>
	private int recordHiScore()
	{
		// Record All-Time High Score
		int hiScore = PlayerPrefs.GetInt("HIGHSCORE_pyramid", 0);
		int score = Mathf.RoundToInt(solGame.score);
		if (hiScore < score)
		{
			hiScore = score;
			PlayerPrefs.SetInt("HIGHSCORE_pyramid", score);
		}

		// Record Today's High Score
		System.DateTime now = System.DateTime.Now;
		int dayOfYear = PlayerPrefs.GetInt("PYRAMID_TopScoreTodayDay", -1);
		int year = PlayerPrefs.GetInt("PYRAMID_TopScoreTodayYear", -1);
		if(now.DayOfYear != dayOfYear || now.Year != year)
		{
			topScoreToday = 0;
		}
		else
		{
			topScoreToday = PlayerPrefs.GetInt("PYRAMID_TopScoreToday");
		}

		if(topScoreToday < score)
		{
			topScoreToday = score;
			PlayerPrefs.SetInt("PYRAMID_TopScoreToday", topScoreToday);
			PlayerPrefs.SetInt("PYRAMID_TopScoreTodayDay", now.DayOfYear);
			PlayerPrefs.SetInt("PYRAMID_TopScoreTodayYear", now.Year);
		}

		return hiScore;
	}

	/// <summary>
	/// Applies the time bonus, maps reasonCode to a reason (0 Timeout, 1 NoMoves, 2 Manual, 3
	/// Complete, any other Unknown), shows the summary and reports the result to analytics.
	/// </summary>
	private void showGameSummary(int reasonCode)
	{
		// find out how many cards ended up in the foundation
		updateSolvedCards();

		// do a final time bonus calculation and show it
		solGame.scoreBonusTime(timeNow, timeMax);
		timerView.setScore(solGame.score, true, timerView.getTimerPosition());

		gameDone = true;

		ScoreSummaryView.EndGameReason reason;
		switch(reasonCode)
		{
			case 0:
				audioModel.Play(audioModel.gameDoneTimeout);
				reason = ScoreSummaryView.EndGameReason.Timeout;
				break;
			case 1:
				audioModel.Play(audioModel.gameDoneNoMoves);
				reason = ScoreSummaryView.EndGameReason.NoMoves;
				break;
			case 2:
				audioModel.Play(audioModel.gameDoneManual);
				reason = ScoreSummaryView.EndGameReason.Manual;
				break;
			case 3:
				audioModel.Play(audioModel.gameDoneComplete);
				reason = ScoreSummaryView.EndGameReason.Complete;
				break;
			default:
				audioModel.Play(audioModel.gameDoneManual);
				reason = ScoreSummaryView.EndGameReason.Unknown;
				break;
		}

		audioModel.PauseMusic(true);

		scoreSummaryView.gameObject.SetActive(true);
		scoreSummaryView.show
		(
			this,
			reason,
			Mathf.RoundToInt(solGame.score),
			Mathf.RoundToInt(solGame.scoreFromTime),
			Mathf.RoundToInt(solGame.scoreFromCards),
			recordHiScore(),
            topScoreToday
		);

        // The entry fee is read from the last match info as cash or points, depending on IsCash,
        // and scaled by 100 before being truncated to an int. For example, an entry of 1.5 is
        // reported as 150.
        bool isCash = false;
        float fee = 0f;
        if(TetherSkillzDelegateCommon.lastMatchInfo != null)
        {
            if(TetherSkillzDelegateCommon.lastMatchInfo.IsCash != null)
            {
                isCash = (bool)TetherSkillzDelegateCommon.lastMatchInfo.IsCash;
            }

            if(isCash)
            {
                if(TetherSkillzDelegateCommon.lastMatchInfo.EntryCash != null)
                {
                    fee = 100f * (float)TetherSkillzDelegateCommon.lastMatchInfo.EntryCash;
                }
            }
            else
            {
                if(TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints != null)
                {
                    fee = 100f * (float)TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints;
                }
            }
        }

        Analytics.track("game Done", "score", Mathf.RoundToInt(solGame.score),
            "isCash", isCash, "entryFee", ((int)fee).ToString());
	}

	/// <summary>
	/// Throws one leftover card into doneStack with a forced pickup, since input is already paused,
	/// and adds scoreCardRemain for it.
	/// </summary>
	private void solveCardToFoundation(PlayingCard card)
	{
		// Play stuff
		audioModel.Play(audioModel.clearStack, solGame.clearedStacks ++);

		audioModel.PlayRandomPitch(audioModel.throwCard);
		AudioModel.TriggerImpact(AudioModel.Impact.Light);

		pickupCard(card, true);
		drawStack.removeCard(card);
		doneStack.addCard(card, true, true);

		card.dropThrow(doneStack, true, 0f, inPlayPanel.transform);

		dragStack.removeAll();
		card.childStack = null;

		// compute and show the score
		solGame.scoreCardRemain();
		timerView.setScore(solGame.score, true, card.mTransform.position);
	}

	/// <summary>
	/// Clears everything left after completion, one card per solveCardDelay: first the draw stack,
	/// then the waste, then each foundation stack that is active in the hierarchy. Half a second
	/// later it shows the summary as Complete.
	/// </summary>
	IEnumerator solveToFoundation()
	{
		float delayStep = solveCardDelay;

		PlayingCard card;
		while ((card = drawStack.topCard(true)))
		{
			solveCardToFoundation(card);
			yield return new WaitForSeconds(delayStep);
		}

		while ((card = wasteStack.topCard(true)))
		{
			solveCardToFoundation(card);
			yield return new WaitForSeconds(delayStep);
		}

		foreach(CardStack stack in foundationStacks)
		{
			if(!stack.gameObject.activeInHierarchy) { continue; }
			while ((card = stack.topCard(true)))
			{
				solveCardToFoundation(card);
				yield return new WaitForSeconds(delayStep);
			}
		}

		yield return new WaitForSeconds(0.5f);
		showGameSummary(3);
	}

	public void saveGame()
	{
		// Stopping coroutines keeps a running deal, solve sequence or delayed end from continuing
		// after the scene is left.
		StopAllCoroutines();
		audioModel.StopMusic();

		// Save the game
		PyramidGameSession curSession = solGame;
		PyramidGameSession.ActiveGame = curSession;
		// The session is stored in both static slots before leaving the scene.
		GameSession.ActiveGame = curSession;

		// During a multiplayer match the rounded score is reported behind a blocker; otherwise the
		// home scene is loaded.
		if (MultiplayerModel.IsMatchInProgress())
		{
			TransitionView.ShowBlocker(transitionColor, delegate ()
			{
				MultiplayerModel.ReportScore(Mathf.RoundToInt(solGame.score));
			});
		}
		else
		{
			// Load Home
			TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black());
		}
	}

    public void startNewGame()
    {
        // Running coroutines are stopped so that a pending deal or solve cannot run alongside the
        // new deal.
        StopAllCoroutines();
        shuffleAndDeal();
    }

	/// <summary>
	/// Reads match rules when a match is in progress, using -1 for any missing key, and passes them
	/// to the session before the round time is applied. It then decides whether the instructions
	/// open automatically.
	/// </summary>
	private void getGameParameters()
	{
		if (MultiplayerModel.IsMatchInProgress())
		{
			Dictionary<string, string> rules = MultiplayerModel.GetMatchRules();
			if(rules != null)
			{
				int drawCards = Tools.getInt("DrawCards", rules, -1);
				float roundTime = Tools.getFloat("RoundTime", rules, -1);

				float scoreGameDone = Tools.getFloat("ScoreGameDone", rules, -1);
				float scorePairTable = Tools.getFloat("ScorePairTable", rules, -1);
				float scorePairMixed = Tools.getFloat("ScorePairMixed", rules, -1);
				float scorePairWaste = Tools.getFloat("ScorePairWaste", rules, -1);
				float scoreTimeRemain = Tools.getFloat("ScoreTimeRemain", rules, -1);
				float scoreCardsRemain = Tools.getFloat("ScoreCardsRemain", rules, -1);
                float scoreWasteToHand = Tools.getFloat("ScoresWasteToHand", rules, -1);
				int freeRedraws = Tools.getInt("FreeRedraws", rules, -1);

				solGame.addSolitaireParams(drawCards, roundTime, scoreGameDone, scorePairWaste, scorePairMixed,
					scorePairTable, scoreTimeRemain, scoreCardsRemain, scoreWasteToHand, freeRedraws);
			}
		}
		setRoundTime(solGame.roundTime);

		// Instructions
		int timesSeenTutorial = PlayerPrefs.GetInt("FTUE_seen_pyramid", 0);
		showInstructions = (timesSeenTutorial <= 0);
	}
}
