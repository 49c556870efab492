/*
 * Runs one timed Freecell round on a Unity canvas. It sizes the card grids, spawns and deals the
 * deck, and handles taps, drag pickups and drops, moving cards between table, free-cell and
 * foundation stacks. Every settled move goes through updateCardsMoved, which refreshes which table
 * cards can be dragged and asks the solver whether the game is complete or locked. Score changes
 * go through the shared session object (solGame) and are echoed to timerView. The round ends
 * through confirmEndGame, which runs only once and is reached from a timeout, a completed board or
 * the end-game signal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;

namespace Freecell {
/// <summary>
/// Single scene controller. Card views call back into it through the delegate interfaces to pick
/// up, drag, drop and tap cards.
/// </summary>
public class FreecellSolitaireGameController : TimedGameController, ICardGameDelegate, IInstructionViewDelegate, IGameControllerDelegate {
	/// <summary>
	/// Set in Awake so other scene objects can reach the live controller; the last instance to wake
	/// wins.
	/// </summary>
	public static FreecellSolitaireGameController instance;
	public bool layoutTall = true;
	public InstructionsView helpView;
	public ScoreSummaryView scoreSummaryView;
	public AlertDialog pauseGameDialog;
	public FreecellSolitaireGameSession solGame;
	FreecellSolitaireSolver solver;
	public SolitaireAudioModel audioModel;
	public AudioPanel audioPanel;
	public CommonEndGameDialog endGameDialog;
	public CommonSettingsDialog settingsDialog;
	/// <summary>
	/// Only MoveStack is ever recorded here. Undo holds a single step, and one card moved to a
	/// foundation is also stored as MoveStack.
	/// </summary>
	enum UndoAction { None, MoveStack, DrawCards }
	UndoAction lastAction;
	/// <summary>
	/// Session score captured just before the recorded move; undoLastAction restores it.
	/// </summary>
	float undoScore;
	public CardStack undoStack;
	CardStack undoMoveFrom;
	CardStack undoMoveTo;
	int undoDrawCardCount;
	public Button undoBtn;
	public Button drawBtn;
	public Button endBtn;
	Vector2 touchPos;
	public GameObject inPlayPanel;
	/// <summary>
	/// Seconds between each card thrown off the foundations in the end-of-game celebration.
	/// </summary>
	public float celebrationDelay = 0.05f;
	public float drawCardDelay = 0.05f;
	public float dropCardDelay = 0.025f;
	/// <summary>
	/// moveStackTables lerps its per-card step delay between these two values as the moved card
	/// count goes from solveCardMin to solveCardMax.
	/// </summary>
	public float solveCardDelayMin = 0.0333f;
	public float solveCardDelayMax = 0.2f;
	public float solveCardMin = 1f;
	public float solveCardMax = 10f;
	public float throwCardDelay = 0.1f;
	public float gameEndDelay = 2f;
	/// <summary>
	/// Percentages of the available rect used for card sizing. Each is clamped to 0..1 after
	/// dividing by 100, so 95 gives 0.95 and values above 100 act as 100.
	/// </summary>
	public float stackWidthPct = 95f;
	public float stackHeightPct = 95f;
	public float stackWidthPctWide = 95f;
	public float stackHeightPctWide = 22f;
	/// <summary>
	/// How many card widths must fit across the canvas. computeCardSize divides the usable width by
	/// this value.
	/// </summary>
	public float fitCardStackCount = 8f;
	public bool showInstructions = true;
	public Color transitionColor = Colors.green();
	//re size all our cards to fit
	public float cardW;
	/// <summary>
	/// Set by computeCardSize and read by dealCard and rescaleCardStack, so it must run before any
	/// card is spawned.
	/// </summary>
	public float cardH;
	public GridLayoutGroup tableStackGrid;
	public GridLayoutGroup foundationStackGridH;
	public GridLayoutGroup freeStackGridH;
	public CardDeck deck;
	public CardStack dealStack;
	public CardStack dragStack;
	public CardStack doneStack;
	public CardStack[] freeStacks;
	public CardStack[] foundationStacks;
	public CardStack[] tableStacks;
	public RectTransform scorePanel;
	public RectTransform scoreLabelTransform;
	public bool cardsDealt;
	public bool gameDone;
	public bool gameSolved;
	int topScoreToday;

	void Awake() {
		instance = this;

		// Clear any left over ad
		Ads.Instance.reset();

		// create our inital model
		if (FreecellSolitaireGameSession.ActiveGame == null) {
			// The session survives scene reloads as a static; it is created only on the first load
			// and then reused.
			FreecellSolitaireGameSession.ActiveGame = new FreecellSolitaireGameSession();
		}
		solGame = FreecellSolitaireGameSession.ActiveGame;
		solGame.setDefaultParams();

		Input.multiTouchEnabled = false;

		// attempt to load previous settings
		AudioModel.loadSettings();
		audioPanel.init();

		// now that we potentially have stacks defined, setup our solver
		solver = new FreecellSolitaireSolver();
		// The solver keeps references to the same stack arrays, so it sees every later move
		// without being updated.
		solver.setupStacks(foundationStacks, tableStacks, freeStacks);

		Analytics.track("game Start", "mode", "freecell");

		prepareView();
	}

	void Start () {
		// kick things off
		timerView.warmup();
		// Order matters. Match rules must set the round time first. Card size must be known before
		// spawnCards scales each new card. undoTrackClear needs undoBtn wired up.
		getGameParameters();
		computeCardSize();
		spawnCards();
		undoTrackClear();

		// setup our signals listeners
		if (!GlobalContext.IsInitialized) {
			// Signal registration happens once per process; BindSignals below attaches this
			// instance's ListenTo handlers every time the scene starts.
			GlobalContext.RegisterSignals(new FreecellSignals());
		}
		GlobalContext.BindSignals(this);

		// see if show our help view 
		if (showInstructions) {
			viewHelp(true);
		} else {
			hideHelp(false);
			inputPause();
			StartCoroutine(delayedDeal(1f));
		}
	}

	void Update() {
		if (timeFlowing) {
			updateTimer();
		}

		if (Input.GetKeyDown("space")) {
			// Pressing space pauses the player when running in the Unity editor.
			Debug.Break();
		}
	}

	/// <summary>
	/// Lets each stack reposition its cards from its own layout. Unlike rescaleAllCards, it does
	/// not change card size.
	/// </summary>
	void updateCardStacks() {
		// run through and update our positions
		foreach (var stack in foundationStacks) {
			stack.updateCards();
		}
		foreach (var stack in tableStacks) {
			stack.updateCards();
		}
		foreach (var stack in freeStacks) {
			stack.updateCards();
		}
	}

	void rescaleCardStack(CardStack stack) {
		Vector2 newSize = new Vector2(cardW, cardH);
		foreach(var card in stack.cards) {
			card.scaleToSize(newSize);
		}
	}

	void rescaleAllCards() {
		foreach (var stack in foundationStacks) {
			rescaleCardStack(stack);
		}
		foreach (var stack in tableStacks) {
			rescaleCardStack(stack);
		}
		foreach (var stack in freeStacks) {
			rescaleCardStack(stack);
		}
	}

	/// <summary>
	/// Shows the times-up effect, then after gameEndDelay seconds (2 by default) ends the round
	/// with reason code 0, which confirmEndGame maps to Timeout.
	/// </summary>
	protected override void timeout() {
		timerView.spawnTimesUp();

		StartCoroutine(Anims.delay(gameEndDelay, () => {
			confirmEndGame(0);
		}));

	}

	protected override void appPaused() {
		// A finished, solved or ad-covered game is left alone, so the base pause logic and music
		// pause do not run.
		if (gameDone || gameSolved || Ads.Instance.adVisible) {
			Debug.LogFormat("PAUSE FAIL: done {0}, VIS {1}", gameDone, Ads.Instance.adVisible);
			return;
		}

		base.appPaused();

		// pause audio
		audioModel.PauseMusic();

		if (AppModel.SkillzEnabled) {
			// The pause dialog opens only when neither the score summary nor the help view is
			// already on screen.
			if (!scoreSummaryView.gameObject.activeInHierarchy && !helpView.gameObject.activeInHierarchy) {
				pauseGameDialog.gameObject.SetActive(true);
				pauseGameDialog.show(false);
			}
		}
	}

	protected override void appResumed() {
		// While the help view is open the game stays paused; instructionsDone restarts input and
		// timer instead.
		if (helpView.gameObject.activeInHierarchy) {
			return;
		}

		if (AppModel.SkillzEnabled) {
			// Skillz control the resume
			timeResumeOnForeground = false;
			inputResumeOnForeground = false;
		}

		base.appResumed();
	}

	public void pauseGame() {
		// Ignored while input is already paused, so it cannot stack on a dialog or animation that
		// holds input.
		if (!isInputActive()) {
			return;
		}
		inputPause();
		timerPause();

		// pause audio
		audioModel.PauseMusic();

		pauseGameDialog.gameObject.SetActive(true);
		pauseGameDialog.show(true);
	}

	public void unpauseGame() {
		inputStart();
		timerStart();

		// resume audio
		audioModel.ResumeMusic();

		pauseGameDialog.hide();
	}

	/// <summary>
	/// Starts music, marks cards as dealt, optionally waits, then resets undo, done flags, timer
	/// and score before dealing. Input and timer start only after the deal coroutine finishes, so
	/// the player cannot touch cards mid-deal.
	/// </summary>
	IEnumerator delayedDeal(float time) {
		audioModel.PlayMusic(audioModel.music, true, true, 0f);
		// Set before the wait so a help view opened during the delay fades the cards rather than
		// redealing.
		cardsDealt = true;

		if (time > 0f) {
			yield return new WaitForSeconds(time);
		}

		undoTrackClear();
		gameDone = false;
		gameSolved = false;
		timerReset();
		solGame.resetScore();
		timerView.setScore(solGame.score);

		yield return dealFromDrawStack();

		inputStart();
		timerStart();
	}

	/// <summary>
	/// Creates the deck on first use and shuffles it.
	/// </summary>
	public void prepareDeck() {
		if (deck == null) {
			deck = new CardDeck();
		}
		if (deck != null) {
			deck.shuffle();
		}
	}

	/// <summary>
	/// Returns null for a null card or when no PlayingCard view can be obtained; spawnCards treats
	/// either case as the end of the deck.
	/// </summary>
	PlayingCard dealCard(Card card) {
		if (card == null) {
			return null;
		}

		Vector2 newSize = new Vector2(cardW, cardH);

		GameObject cardObj = VisibleCards.instance.getCard(this, card);
		if (cardObj != null) {
			PlayingCard playCard = cardObj.GetComponent<PlayingCard>();
			if (playCard != null) {
				playCard.mTransform.SetParent(inPlayPanel.transform);

				playCard.setBaseSize();
				playCard.scaleToSize(newSize);

				// Cards start locked; udpateStackMoveable unlocks them once they are on a table.
				playCard.setMoveable(false);

				return playCard;
			}
		}

		return null;
	}

	/// <summary>
	/// Shuffles first, then resetAllCards pulls every card back and reorders the deal stack by the
	/// shuffled deck, and the deal starts with no delay.
	/// </summary>
	public void shuffleAndDeal() {
		deck.shuffle();
		resetAllCards();
		StartCoroutine(delayedDeal(0f));
	}

	/// <summary>
	/// Keeps dealing until deck.deal yields nothing usable. Each card goes face down onto dealStack
	/// through a pickup and drop so its view moves there as well.
	/// </summary>
	public void spawnCards() {
		bool endDeal = false;
		do {
			Card card = deck.deal();
			PlayingCard playCard = dealCard(card);
			if (playCard == null) {
				endDeal = true;
			} else {
				playCard.hideFace(false, false, false, 0f);
				dealStack.addCard(playCard);
				playCard.pickup(inPlayPanel.transform, 0);
				playCard.drop(dealStack, false, 0f);
			}
		} while (!endDeal);
	}

	/// <summary>
	/// Deals round-robin. Six passes put one card on each table stack in turn, then four more cards
	/// go to the first four stacks. With eight table stacks that is 48 + 4 = 52 cards, and the
	/// first four stacks end with seven.
	/// </summary>
	public IEnumerator dealFromDrawStack() {
		audioModel.Play(audioModel.deckDealt);
		WaitForSeconds drawWait = new WaitForSeconds(drawCardDelay);
		foreach(var dCard in dealStack.cards) {
			dCard.setMoveable(false, false);
		}

		PlayingCard pCard;
		for (int x = 0; x < 6; x++) {
			for (int stackIndex = 0; stackIndex < tableStacks.Length; stackIndex++) {
				pCard = dealStack.topCard();
				// An empty deal stack just skips the slot, so a short deck leaves later stacks
				// short instead of failing.
				if (pCard != null) {
					pCard.showFace(true, true, true);
					tableStacks[stackIndex].addCard(pCard, true);
					pCard.pickup(inPlayPanel.transform, 0);
					pCard.drop(tableStacks[stackIndex], true, 0f);
					pCard.allowRaycasts(true);
					yield return drawWait;
				}
			}
		}
		for (int x = 0; x < 4; x++) {
			pCard = dealStack.topCard();
			if (pCard != null) {
				pCard.showFace(true, true, true);
				tableStacks[x].addCard(pCard, true);
				pCard.pickup(inPlayPanel.transform, 0);
				pCard.drop(tableStacks[x], true, 0f);
				pCard.allowRaycasts(true);
				yield return drawWait;
			}
		}

		// Refreshes draggable cards and runs the solver check once the deal is complete.
		updateCardsMoved();
	}

	/// <summary>
	/// Called after every settled move. It refreshes moveable cards first, so score changes from
	/// unlocks happen before the solver may end the game.
	/// </summary>
	void updateCardsMoved() {
		updateCardColors();
		updateSolver();
	}

	/// <summary>
	/// Walks a table stack from the top down. The top card is always moveable, and each card below
	/// stays moveable while it has the other suit colour and a value exactly one higher than the
	/// card above. Example: 9 black, 8 red, 7 black with 7 on top makes all three moveable. Once
	/// one link fails, every card beneath is locked. setMoveable reporting a change counts toward
	/// the unlock score.
	/// </summary>
	void udpateStackMoveable(CardStack stack) {
		int newlyMoveable = 0;
		int cards = stack.numCards();
		if (cards > 0) {
			PlayingCard lastCard = stack.cards[cards - 1];
			if (lastCard.setMoveable(true)) {
				newlyMoveable += 1;
			}
			// now check others
			bool done = false;
			var lastSuit = lastCard.model.suitColor;
			var lastValue = lastCard.model.val;
			for (int i = cards - 2; i >= 0; --i) {
				var card = stack.cards[i];
				if (!done) {
					// are we done because suits no longer follow
					if (card.model.suitColor == lastSuit || card.model.val != lastValue + 1) {
						done = true;
					}
				}
				if (card.setMoveable(!done)) {
					newlyMoveable += 1;
				}
				lastValue = card.model.val;
				lastSuit = card.model.suitColor;
			}
		}
		if (newlyMoveable > 0) {
			solGame.scoreCardUnlocked(newlyMoveable);
			var card = stack.topCard(false);
			Vector3 position;
			Vector3 otherPosition;
			// If the stack cannot report a top position, the score popup falls back to the top
			// card, then to the stack itself.
			if (!stack.topPosition(out position, out otherPosition)) {
				if (card != null) {
					position = card.mTransform.position;
				} else {
					position = stack.mTransform.position;
				}
			}
			timerView.setScore(solGame.score, true, position);
		}
	}

	void updateCardColors() {
		foreach (var stack in tableStacks) {
			udpateStackMoveable(stack);
		}
	}

	/// <summary>
	/// Searches the deal, drag, table and free stacks in that order. Cards already on foundations
	/// or the done stack are not found, which lets solveToFoundation skip them.
	/// </summary>
	PlayingCard findCard(Card.Suit suit, Card.Value val) {
		PlayingCard rCard = dealStack.findCard(suit, val);
		if (rCard != null) {
			return rCard;
		}
		rCard = dragStack.findCard(suit, val);
		if (rCard != null) {
			return rCard;
		}
		for(int x = 0; x < tableStacks.Length; x++) {
			rCard = tableStacks[x].findCard(suit, val);
			if (rCard != null) {
				return rCard;
			}
		}
		for (int x = 0; x < freeStacks.Length; x++) {
			rCard = freeStacks[x].findCard(suit, val);
			if (rCard != null) {
				return rCard;
			}
		}
		return null;
	}

	/// <summary>
	/// Forces a pickup even with input paused, adds the card to doneStack and animates the throw.
	/// It then empties the drag stack so the pickup does not leave a stale card behind.
	/// </summary>
	void throwCardToDoneStack(PlayingCard card) {
		audioModel.PlayRandomPitch(audioModel.throwCard, 0, 0f);

		pickupCard(card, true);
		doneStack.addCard(card, true, true);
		card.dropThrow(doneStack, true, 0f, inPlayPanel.transform);
		dragStack.removeAll();
		card.childStack = null;
	}

	/// <summary>
	/// Sweeps all foundations repeatedly, throwing each top card off, until a full sweep finds
	/// every foundation empty.
	/// </summary>
	IEnumerator throwCardCelebration() {
		WaitForSeconds celebWait = new WaitForSeconds(celebrationDelay);

		bool done = false;
		while (!done) {
			done = true;
			foreach (var stack in foundationStacks) {
				var card = stack.topCard();
				if (card != null) {
					throwCardToDoneStack(card);
					done = false;
					yield return celebWait;
				}
			}
		}
	}

	/// <summary>
	/// Ends a completed game in two passes. The guard makes repeat calls do nothing.
	/// </summary>
	IEnumerator solveToFoundation() {
		if (gameSolved) {
			// already solved, ignore
			yield break;
		}

		gameSolved = true;

		// A card still being dragged is put back first so findCard can reach it in its stack.
		if (dragStack.numCards() > 0) {
			var card = dragStack.cards[0];
			dropCard(card, false);
		}

		// Both loops go value by value, and within each value suit by suit, in enum declaration
		// order.
		var allVals = Enum.GetValues(typeof(Card.Value));
		var allSuits = Enum.GetValues(typeof(Card.Suit));
		var scoreDelay = 0.01f;
		foreach (Card.Value val in allVals) {
			foreach (Card.Suit suit in allSuits) {
				var card = findCard(suit, val);
				if (card != null) {
					// First pass scores every remaining card as if dropped on a foundation. Only
					// the stack types matter to scoreCardDrop, so foundationStacks[0] stands for
					// any foundation.
					scoreCardDrop(card.model, card.parentStack, foundationStacks[0], card.getPosition());
					yield return new WaitForSeconds(scoreDelay);
				}
			}
		}

		foreach (Card.Value val in allVals) {
			foreach (Card.Suit suit in allSuits) {
				var card = findCard(suit, val);
				if (card != null) {
					// Second pass moves the cards with scoring off, since the first pass already
					// scored them.
					sendCardToFoundation(card, false);
					yield return new WaitForSeconds(drawCardDelay);
				}
			}
		}

		StartCoroutine(throwCardCelebration());

		// Reason code 3 maps to Complete in confirmEndGame; the celebration coroutine keeps
		// running alongside.
		confirmEndGame(3);
	}

	/// <summary>
	/// Pulls cards off the top until the stack is empty. The loop ends only when topCard returns
	/// null, so it relies on dealStack.addCard detaching each card from its old stack.
	/// </summary>
	void resetStackCards(CardStack stack) {
		bool endDeal = false;
		do {
			PlayingCard pCard = stack.topCard();
			if (pCard == null) {
				endDeal = true;
			} else {
				pCard.hideFace(false, false, false, 0f);
				dealStack.addCard(pCard);
				pCard.pickup(inPlayPanel.transform, 0);
				pCard.drop(dealStack, false, 0f);
			}
		} while (!endDeal);
	}

	public void resetAllCards() {
		resetStackCards(doneStack);
		foreach (var stack in tableStacks) {
			resetStackCards(stack);
		}
		foreach (var stack in freeStacks) {
			resetStackCards(stack);
		}
		foreach (var stack in foundationStacks) {
			resetStackCards(stack);
		}
		// Reorders the gathered cards to match the deck before each card's state is reset for the
		// next deal.
		dealStack.sortToDeck(deck);
		foreach (var card in dealStack.cards) {
			card.resetCard();
		}
	}

	/// <summary>
	/// Card width starts from the canvas width: stackWidthPct of it split by fitCardStackCount.
	/// Height follows from the fixed aspect ratio, and both shrink if they exceed the grid-based
	/// width or height limits. Example: canvas width 1000, 95%, 8 cards gives 950 / 8 = 118.75 wide
	/// and 118.75 / (368/511) ≈ 164.9 tall. Horizontal spacing is the leftover 50 split into 9
	/// gaps, about 5.56.
	/// </summary>
	void computeCardSize() {
		var canvasRect = ((RectTransform)transform).rect;
		float width;
		float height;

		if (layoutTall) {
			var gridRect = ((RectTransform)tableStackGrid.transform).rect;
			height = Mathf.Clamp01(stackWidthPct / 100f) * gridRect.height;
			width = Mathf.Clamp01(stackWidthPct/ 100f) * gridRect.width;
		} else {
			width = Screen.width;
			height = Screen.height;

			var gridRect = ((RectTransform)tableStackGrid.transform).rect;
			height = Mathf.Clamp01(stackHeightPctWide / 100f) * gridRect.height;
			width = Mathf.Clamp01(stackWidthPctWide / 100f) * gridRect.width;
		}

		var desiredAspect = 368f / 511f;
		var insetCardW = Mathf.Clamp01(stackWidthPct / 100f) * canvasRect.width;
		var outLenW = canvasRect.width - insetCardW;

		cardW = insetCardW / fitCardStackCount;
		cardH = cardW / desiredAspect;
		// Width limit first, then height. Whichever limit is applied last decides the final size,
		// and the aspect ratio is kept.
		if (cardW > width) {
			cardW = width;
			cardH = cardW / desiredAspect;
			insetCardW = cardW * fitCardStackCount;
		}
		if (cardH > height) {
			cardH = height;
			cardW = cardH * desiredAspect;
			insetCardW = cardW * fitCardStackCount;
		}

		Vector2 cardSize = new Vector2(cardW, cardH);
		// Spacing comes from the width left over before any clamping, so shrinking the cards does
		// not widen the gaps.
		Vector2 cardSpacing = new Vector2(outLenW / (fitCardStackCount + 1), 5);

		tableStackGrid.cellSize = cardSize;
		freeStackGridH.cellSize = cardSize;
		foundationStackGridH.cellSize = cardSize;
		tableStackGrid.spacing = cardSpacing;
		freeStackGridH.spacing = cardSpacing;
		foundationStackGridH.spacing = cardSpacing;

		dealStack.updateCardSize(cardSize);
		foreach (var stack in foundationStacks) {
			stack.updateCardSize(cardSize);
		}
		foreach (var stack in tableStacks) {
			stack.updateCardSize(cardSize);
		}
		foreach (var stack in freeStacks) {
			stack.updateCardSize(cardSize);
		}

		// The drag and undo stacks get a rect exactly one card in size, centred on their anchor.
		var rTransform = (RectTransform)dragStack.mTransform;
		rTransform.offsetMax = cardSize * 0.5f;
		rTransform.offsetMin = -rTransform.offsetMax;

		var uTransform = (RectTransform)undoStack.mTransform;
		uTransform.offsetMax = cardSize * 0.5f;
		uTransform.offsetMin = -uTransform.offsetMax;
	}


	void prepareView() {
		prepareDeck();
		timerView.setScore(0);
		timerReset();
	}

	public bool dragAllowed() {
		return isInputActive();
	}

	public bool isDraggingCard() {
		return dragStack.numCards() > 0;
	}

	public PlayingCard getDragCard() {
		if (dragStack.numCards() > 0) {
			return dragStack.cards[0];
		}
		return null;
	}

	public void cardFinishedDrop(PlayingCard card) {
	}

	/// <summary>
	/// Picked-up single cards are parented to the in-play panel so they render above all stacks.
	/// </summary>
	public Transform pickupStack(CardStack stack) {
		return inPlayPanel.transform;
	}

	public Transform dropStack(CardStack stack) {
		audioModel.PlayRandomPitch(audioModel.dropStack, 0, 0f);

		return inPlayPanel.transform;
	}

	/// <summary>
	/// Unless forced, it refuses while input is paused. Any stack already being dragged is dropped
	/// first, so only one drag exists at a time.
	/// </summary>
	public bool pickupCard(PlayingCard card, bool forced = false) {
		if (!forced && !isInputActive()) {
			return false;
		}

		// Back down if possible
		if (dragStack.numCards() > 0) {
			var dCard = dragStack.cards[0];
			Debug.Log("Dropping drag stack to pickup a new one");
			dropCard(dCard, false);
		}

		audioModel.PlayRandomPitch(audioModel.pickupCard, 0, 0f);

		if (card.parentStack != null) {
			// Repositions the drag stack only when the card is not already under it, so
			// re-grabbing a dragged card does not jump.
			if (card.mTransform.parent != dragStack.mTransform) {
				// new card in drag stack start position
				dragStack.copyStackOffsets(card.parentStack);
				dragStack.mTransform.position = new Vector3(card.mTransform.position.x, card.mTransform.position.y, 0);
			}
			// copy view rect from starting stack
			card.parentStack.split(card, dragStack, false);
			card.childStack = dragStack;
			foreach (var c in dragStack.cards) {
				c.pickup(dragStack.mTransform, 0);
			}
			dragStack.requestReorder(2);
			dragStack.updateCards();
		} else {
			card.childStack = null;
			card.pickup(inPlayPanel.transform, 0);
		}

		return true;
	}

	/// <summary>
	/// Once the game is solved, cards are being sent to foundations, so any drag snaps straight
	/// back to its parent.
	/// </summary>
	public void dragCard(PlayingCard card) {
		if (gameSolved) {
			// all our stuff is gone - just putback
			dropCard(card, true);
			return;
		}

		card.drag();
		if ( dragStack.stackShadow != null ) {
			dragStack.updateShadow();
		}
	}

	/// <summary>
	/// Uses the destination stack's position for the score popup.
	/// </summary>
	void scoreCardDrop(Card card, CardStack fromStack, CardStack toStack) {
		scoreCardDrop(card, fromStack, toStack, toStack.getPosition());
	}

	/// <summary>
	/// Only Table to Foundation, Foundation to Table, Foundation to Free and Free to Foundation
	/// change the score; every other pair just refreshes the label at pos.
	/// </summary>
	void scoreCardDrop(Card card, CardStack fromStack, CardStack toStack, Vector3 pos) {
		switch (fromStack.type) {
			case CardStack.StackType.Table:
				switch (toStack.type) {
					case CardStack.StackType.Foundation:
						solGame.scoreCardTableToFoundation(card);
						break;
				}
				break;
			case CardStack.StackType.Foundation:
				switch (toStack.type) {
					case CardStack.StackType.Table:
						// score
						solGame.scoreCardFoundationToTable(card);
						break;
					case CardStack.StackType.Free:
						solGame.scoreCardFoundationToFree(card);
						break;
				}
				break;
			case CardStack.StackType.Free:
				switch (toStack.type) {
					case CardStack.StackType.Foundation:
						solGame.scoreCardFreeToFoundation(card);
						break;
				}
				break;
		}
		timerView.setScore(solGame.score, true, pos);
	}

	/// <summary>
	/// Simulates whether the dragged stack can be relayed with the space available. Each card above
	/// the base (index cards-1 down to 1) needs an accepting non-empty table other than source or
	/// target, otherwise a free cell, otherwise an empty table. Example: 3 cards, 1 free cell, no
	/// empty tables, no other table accepts: index 2 takes the cell, index 1 finds nothing, and the
	/// message reads 2 of 3 cards.
	/// </summary>
	bool canMoveStack(CardStack moveStack, CardStack fromStack, CardStack toStack) {
		int moveCount = 0;

		int freecells = 0;
		foreach (var stack in freeStacks) {
			if (stack.numCards() <= 0) {
				++freecells;
			}
		}
		int freeTmp = freecells;
		int freetables = 0;
		foreach (var stack in tableStacks) {
			// Empty tables count only when they are neither source nor destination, since those
			// cannot hold parked cards.
			if (stack.numCards() <= 0 && stack != toStack && stack != fromStack) {
				++freetables;
			}
		}
		int freeTablesTmp = freetables;

		int cards = moveStack.numCards();
		for (int i = cards - 1; i > 0; --i) {
			var card = moveStack.cards[i];
			bool good = false;
			foreach (var stack in tableStacks) {
				if (stack != fromStack && stack != toStack && stack.numCards() > 0 && stack.canAdd(card)) {
					good = true;
					break;
				}
			}
			if (!good) {
				if (freecells > 0) {
					freecells -= 1;
				} else if (freetables > 0) {
					freetables -= 1;

					// When the empty tables run out, one table is retired and both free cells and
					// the remaining tables are restored from the saved counts before the next
					// card.
					if (freetables < 1) {
						freeTablesTmp -= 1;
						freecells = freeTmp;
						freetables = freeTablesTmp;
					}
				} else {
					string moveString = "Can only move\n" + (moveCount + 1) + " of " + cards + " cards";

					timerView.spawnInfoEffect(moveString);

					audioModel.Play(audioModel.rejectMove);
					AudioModel.TriggerImpact(AudioModel.Impact.Heavy);

					return false;
				}
			}
			++moveCount;
		}

		return true;
	}

	/// <summary>
	/// Picks the stack whose world rect overlaps the dragged card or stack with the nearest centre,
	/// measured by squared distance. Ties keep the stack checked first. Foundations and free cells
	/// are considered only for a single top card, tables always. A multi-card target is rejected
	/// (null) when canMoveStack says the move is too large.
	/// </summary>
	CardStack bestDropStack(PlayingCard card) {
		// if we have a child, use the center of the stack instead of the top one
		Rect cardRect = card.mTransform.worldRect();
		if (card.childStack != null) {
			cardRect = card.childStack.worldRect();
		}
		float bestDist = -1;
		CardStack bestStack = null;
		// For a stack drag the card is at the bottom of dragStack, so isTop fails unless it is the
		// only card; this keeps stacks off foundations and free cells.
		if (dragStack.isTop(card) || card.parentStack.isTop(card)) {
			// check foundation first
			foreach (var stack in foundationStacks) {
				if (stack.canAdd(card)) {
					var stackRect = stack.worldRect();
					float overlap = Tools.RectOverlap(cardRect, stackRect);
					// Any non-negative result from Tools.RectOverlap counts as touching.
					if (overlap >= 0) {
						var cardDist = (cardRect.center - stackRect.center).sqrMagnitude;
						if (bestDist < 0 || bestDist > cardDist) {
							bestDist = cardDist;
							bestStack = stack;
						}
					}
				}
			}
			// check free cells
			foreach (var stack in freeStacks) {
				if (stack.canAdd(card)) {
					var stackRect = stack.worldRect();
					float overlap = Tools.RectOverlap(cardRect, stackRect);
					if (overlap >= 0) {
						var cardDist = (cardRect.center - stackRect.center).sqrMagnitude;
						if (bestDist < 0 || bestDist > cardDist) {
							bestDist = cardDist;
							bestStack = stack;
						}
					}
				}
			}
		}
		// Check our tables
		foreach (var stack in tableStacks) {
			if (stack.canAdd(card)) {
				var stackRect = stack.worldRect();
				float overlap = Tools.RectOverlap(cardRect, stackRect);
				if (overlap >= 0) {
					var cardDist = (cardRect.center - stackRect.center).sqrMagnitude;
					if (bestDist < 0 || bestDist > cardDist) {
						bestDist = cardDist;
						bestStack = stack;
					}
				}
			}
		}

		if (bestStack != null && card.childStack != null) {
			if (!canMoveStack(card.childStack, card.parentStack, bestStack)) {
				return null;
			}
		}

		return bestStack;
	}

	/// <summary>
	/// With onlyToParent the search is skipped and the cards always return home. In both branches
	/// updateCardsMoved runs at the end.
	/// </summary>
	public void dropCard(PlayingCard card, bool onlyToParent = false) {
		var newParent = onlyToParent ? null : bestDropStack(card);
		if (newParent != null && newParent != card.parentStack) {
			// we have a new stack
			var oldStack = card.parentStack;

			// down score is determined in scorecarddrop

			undoTrackMoveStack(dragStack, oldStack, newParent);

			if (dragStack.numCards() > 1) {
				// animate and move
				moveStackAnimated(dragStack, oldStack, newParent);
			} else {
				if (newParent.type == CardStack.StackType.Foundation) {
					// play different sound if we're on the foundation
					int numFoundations = 0;
					for (int i = 0; i < foundationStacks.Length; ++i) {
						numFoundations += foundationStacks[i].numCards();
					}
					audioModel.Play(audioModel.moveToFoundation, numFoundations);
					timerView.spawnCelebrationPrefab(newParent.getPosition());
				}

				audioModel.Play(audioModel.placeCard);
				AudioModel.TriggerImpact(AudioModel.Impact.Light);

				moveStack(dragStack, oldStack, newParent);
			}

			card.childStack = null;
			
		} else {
			// play drop sound for both card and stack
			if (dragStack.numCards() > 1) {
				audioModel.PlayRandomPitch(audioModel.dropStack, 0, 0f);
			} else {
				audioModel.PlayRandomPitch(audioModel.dropCard, 0, 0f);
			}

			// couldn't find a new stack, put back then
			card.parentStack.addStack(dragStack, false);
			float delay = 0;
			float offset = 0;
			float inc = -1;
			foreach (var c in dragStack.cards) {
				c.setDropHeight(offset);
				c.drop(null, true, delay, inPlayPanel.transform);
				c.disableDropHeight();
				offset += inc;
				delay += dropCardDelay;
			}

			dragStack.removeAll();
			card.childStack = null;
		}

		updateCardsMoved();
	}

	/// <summary>
	/// Updates stack membership before the animated drop, then scores if asked.
	/// </summary>
	void moveCard(PlayingCard card, CardStack fromStack, CardStack toStack, float delay = 0f, bool scoreCard = true) {
		fromStack.removeCard(card, false);
		toStack.addCard(card, false);
		card.drop(toStack, true, delay, null);
		if (scoreCard) {
			scoreCardDrop(card.model, fromStack, toStack);
		}
	}

	/// <summary>
	/// Each card drops dropCardDelay later than the one before and is scored one by one, then the
	/// temporary stack is emptied so it can be reused for the next drag.
	/// </summary>
	void moveStack(CardStack moveStack, CardStack fromStack, CardStack toStack, bool scoreCard = true) {
		fromStack.removeStack(moveStack);
		toStack.addStack(moveStack, false);
		float delay = 0;
		foreach (var card in moveStack.cards) {
			card.drop(toStack, true, delay, inPlayPanel.transform);
			delay += dropCardDelay;

			if (scoreCard) {
				scoreCardDrop(card.model, fromStack, toStack);
			}
		}
		moveStack.removeAll();
	}

	/// <summary>
	/// Preference order is an accepting non-empty table, then an accepting free cell, then any
	/// accepting table, which in practice is an empty one. The two skip stacks are never returned.
	/// </summary>
	CardStack bestStackForMove(PlayingCard card, CardStack skipStack1 = null, CardStack skipStack2 = null) {
		foreach (var stack in tableStacks) {
			if (stack != skipStack1 && stack != skipStack2 && stack.numCards() > 0) {
				if (stack.canAdd(card)) {
					return stack;
				}
			}
		}

		foreach (var stack in freeStacks) {
			if (stack != skipStack1 && stack != skipStack2 && stack.canAdd(card)) {
				return stack;
			}
		}

		foreach (var stack in tableStacks) {
			if (stack != skipStack1 && stack != skipStack2 && stack.canAdd(card)) {
				return stack;
			}
		}

		return null;
	}


	/// <summary>
	/// Animates a multi-card move by relaying cards through other stacks. Example delay: 5 cards
	/// with min 1 and max 10 gives lerp 4/9 ≈ 0.444, a step of about 0.107 s and an input lock of
	/// twice that per step. Cards are walked from the top of the moved stack down to index 1 and
	/// parked with bestStackForMove. The second loop then carries each card, from the bottom up,
	/// onto toStack.
	/// </summary>
	IEnumerator moveStackTables(CardStack moveStack, CardStack fromStack, CardStack toStack) {
		// adjust speed by card count 
		int cards = moveStack.numCards();
		var lerpCards = Mathf.Clamp01((cards - solveCardMin) / (solveCardMax - solveCardMin));
		float solveCardDelay = Mathf.Lerp(solveCardDelayMin, solveCardDelayMax, lerpCards);

		float dropVal = 0;
		float dropInc = -1;
		foreach (var card in moveStack.cards) {
			card.setDropHeight(dropVal);
			dropVal += dropInc;
		}
		if (moveStack.stackShadow != null) {
			moveStack.stackShadow.gameObject.Deactivate();
		}

		// Move history is only written to the log when a collapse fails.
		var hists = new List<(CardStack from, CardStack to, PlayingCard card, int act, int i, int i2)>();
		float inputStepDelay = solveCardDelay * 2;
		inputDelay(inputStepDelay);

		int steps = moveStack.numCards();
		bool done = false;
		bool breakNext = false;
		bool ignoreOrder = false;
		int lastCollapse = -1;
		int cardIndex = cards - 1;
		while (!done) {
			var card = moveStack.cards[cardIndex];
			var stack = bestStackForMove(card, fromStack, toStack);

			// No place to park: the parked cards above index cardIndex+1 are collapsed onto that
			// card's stack to free space. A second failure in a row stops the walk and skips the
			// unwinding checks.
			if (stack == null) {
				// hacky way to try and work with 2 stack gaps
				if (breakNext) {
					// ERROR
					Debug.Log("ERROR: Failed to move stack after collapse");
					for (int i = 0; i < hists.Count; ++i) {
						Debug.Log("" + i + "- A[" + hists[i].act + "] C[" + hists[i].card + "] f[" + hists[i].from + "] t[" + hists[i].to + "] i[" + hists[i].i + "]");
					}
					done = true;
					ignoreOrder = true;
					break;
				} else {
					breakNext = true;

					var midCard = moveStack.cards[cardIndex + 1];
					var midStack = midCard.parentStack;
					if (midCard.parentStack.type == CardStack.StackType.Table) {
						for (int i = cardIndex + 2; i < cards; ++i) {
							// After one collapse, a later collapse does not go beyond the index
							// where the previous one happened.
							if (i > lastCollapse && lastCollapse > 0) {
								break;
							}
							var stackCard = moveStack.cards[i];
							hists.Add( (stackCard.parentStack, midStack, stackCard, 2, cardIndex, i));
							midStack.addCard(stackCard, true, true);
							stackCard.pickup(inPlayPanel.transform, 1);
							// suppress sound in drop below
							stackCard.drop(midStack, true, 0, null);
							inputDelay(inputStepDelay);
							yield return new WaitForSeconds(solveCardDelay);
						}
						lastCollapse = cardIndex;
					} else {
						Debug.Log("Collapse card on the wrong type of stack...");
					}
				}
			} else {
				if (breakNext) {
					breakNext = false;
				}
				hists.Add((card.parentStack, stack, card, 1, cardIndex, 0));
				stack.addCard(card);
				card.pickup(inPlayPanel.transform, 1);
				// suppress sound in drop below
				card.drop(stack, true, 0, null);

				cardIndex -= 1;
				audioModel.PlayPitched(audioModel.placeCard, steps);
				AudioModel.TriggerImpact(AudioModel.Impact.Light);
				inputDelay(inputStepDelay);
				yield return new WaitForSeconds(solveCardDelay);
			}
			// Index 0 is never parked; the walk ends once cardIndex reaches it.
			if (cardIndex <= 0) {
				done = true;
			}
		}

		// Play some extra animations if we're out of order
		for (int i = 0; i < cards; ++i) {
			var card = moveStack.cards[i];

			// If other cards were collapsed onto this card, they are moved off first, working down
			// from the top, so it can be lifted.
			if (!ignoreOrder && !card.parentStack.isTop(card)) {
				int cardsAfter = card.parentStack.numCards();
				for (int x = cardsAfter - 1; x > 0; --x) {
					var dstowCard = card.parentStack.cards[x];
					if (dstowCard == card) {
						break;
					}
					// The destination is always skipped, so the unwind never buries the target
					// stack.
					var stack = bestStackForMove(dstowCard, dstowCard.parentStack, toStack);

					if (stack == null) {
						Debug.Log("ERROR: Failed to move stack during unwind");
						yield break;
					} else {
						stack.addCard(dstowCard);
						dstowCard.pickup(inPlayPanel.transform, 1);
						// suppress sound in drop below
						dstowCard.drop(stack, true, 0, null);

						audioModel.PlayPitched(audioModel.placeCard, steps);
						AudioModel.TriggerImpact(AudioModel.Impact.Light);
						inputDelay(inputStepDelay);
						yield return new WaitForSeconds(solveCardDelay);
					}
				}
			}

			toStack.addCard(card, false);
			audioModel.PlayPitched(audioModel.placeCard, steps);
			AudioModel.TriggerImpact(AudioModel.Impact.Light);
			card.pickup(inPlayPanel.transform, 1);
			// suppress sound in drop below
			card.drop(toStack, true, 0, null);

			inputDelay(inputStepDelay);
			yield return new WaitForSeconds(solveCardDelay);
		}

		foreach (var card in moveStack.cards) {
			card.disableDropHeight();
		}
		// Nothing in this coroutine scores the moved cards; it refreshes moveable state and the
		// solver once everything has landed.
		moveStack.removeAll();

		updateCardsMoved();
	}

	void moveStackAnimated(CardStack moveStack, CardStack fromStack, CardStack toStack) {
		StartCoroutine(moveStackTables(moveStack, fromStack, toStack));
	}

	/// <summary>
	/// Reverses a recorded move by taking the saved cards off the destination and dropping them
	/// back onto the source with the usual stagger. Score is restored separately by undoLastAction.
	/// </summary>
	void undoMoveStack(CardStack moveStack, CardStack fromStack, CardStack toStack) {
		if (moveStack.numCards() > 1) {
			audioModel.Play(audioModel.moveStack);
		} else {
			audioModel.Play(audioModel.moveCard);
		}

		toStack.removeStack(moveStack);
		fromStack.addStack(moveStack, false);
		float delay = 0;
		foreach (var card in moveStack.cards) {
			card.pickup(inPlayPanel.transform, 0);
			card.drop(fromStack, true, delay, null);
			delay += dropCardDelay;
		}
		fromStack.updateCards(0, true);

		updateCardsMoved();
	}

	/// <summary>
	/// Tries each foundation in order and uses the first that accepts the card; returns false when
	/// none does. Pass scoreCard false when the points were already counted, as solveToFoundation
	/// does.
	/// </summary>
	public bool sendCardToFoundation(PlayingCard card, bool scoreCard = true) {
		// find the foundation for this card
		int numCards = 0;
		for (int i = 0; i < foundationStacks.Length; ++i) {
			numCards += foundationStacks[i].numCards();
		}
		for (int i = 0; i < foundationStacks.Length; ++i) {
			var stack = foundationStacks[i];
			if (stack.canAdd(card)) {
				// remove card from parent, and transfer to this stack
				var oldStack = card.parentStack;

				// play sound(s)
				audioModel.Play(audioModel.moveToFoundation, numCards);
				AudioModel.TriggerImpact(AudioModel.Impact.Light);
				timerView.spawnCelebrationPrefab(stack.getPosition());

				// see if we unlocked a card
				if (card.setMoveable(true)) {
					solGame.scoreCardUnlocked(1);
				}
				card.pickup(inPlayPanel.transform, 0);

				// Recorded before moveCard so the undo entry names the card's original stack.
				undoTrackMoveCard(card, oldStack, stack);
				moveCard(card, oldStack, stack, 0, scoreCard);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Only a top card not already on a foundation can jump to a foundation. A failed top-card tap
	/// shakes the card, and taps on buried cards do nothing.
	/// </summary>
	public bool tapCard(PlayingCard card) {
		if (!isInputActive()) {
			return false;
		}

		if (card.parentStack.isTop(card)) {
			if (card.parentStack.type != CardStack.StackType.Foundation) {
				if (sendCardToFoundation(card, true)) {
					updateCardsMoved();
					return true;
				}
			}
			audioModel.PlayRandomPitch(audioModel.shakeCard, 0, 0f);
			card.shake();
		}
		return false;
	}

	/// <summary>
	/// Copies the dragged cards into undoStack and snapshots the score; this overwrites any earlier
	/// undo entry.
	/// </summary>
	void undoTrackMoveStack(CardStack moveStack, CardStack fromStack, CardStack toStack) {
		lastAction = UndoAction.MoveStack;
		undoBtn.interactable = true;
		undoScore = solGame.score;
		undoStack.cards.Clear();
		foreach (var card in moveStack.cards) {
			undoStack.addCard(card, true, true);
		}
		undoMoveFrom = fromStack;
		undoMoveTo = toStack;
	}

	void undoTrackMoveCard(PlayingCard moveCard, CardStack fromStack, CardStack toStack) {
		lastAction = UndoAction.MoveStack;
		undoScore = solGame.score;
		undoBtn.interactable = true;
		undoStack.cards.Clear();
		undoStack.addCard(moveCard, true, true);
		undoMoveFrom = fromStack;
		undoMoveTo = toStack;
	}

	/// <summary>
	/// Disables the undo button; undoLastAction then does nothing.
	/// </summary>
	void undoTrackClear() {
		lastAction = UndoAction.None;
		undoBtn.interactable = false;
	}

	/// <summary>
	/// Restores the score snapshot before moving the cards back. Undo clears itself afterwards, so
	/// only one step can be undone.
	/// </summary>
	public void undoLastAction() {
		if (!isInputActive()) {
			return;
		}

		var action = lastAction;
		
		if (action == UndoAction.MoveStack) {
			solGame.undoScore(undoScore);
			undoMoveStack(undoStack, undoMoveFrom, undoMoveTo);
		}

		timerView.setScore(solGame.score, true, scoreLabelTransform.position);
		lastAction = UndoAction.None;
		undoBtn.interactable = false;
	}

	public void hideHelp(bool animated) {
		if (helpView == null) {
			return;
		}
		helpView.hideInstructions();
	}

	/// <summary>
	/// Fades every card on the foundations, tables and free cells over 0.1 s and holds input for
	/// 0.2 s so nothing is grabbed mid-fade.
	/// </summary>
	void toggleActiveCards(bool visible) {
		inputDelay(.2f);

		var alphaEnd = visible ? 1 : 0;
		var alphaStart = 1 - alphaEnd;
		StartCoroutine(Anims.interp(.1f, 0, Anims.Modes.EaseIn, (pct) => {
			var alpha = Mathf.Lerp(alphaStart, alphaEnd, pct);
			foreach (var stack in foundationStacks) {
				foreach (var card in stack.cards) {
					var group = card.gameObject.GetComponent<CanvasGroup>();
					if (group != null) {
						group.alpha = alpha;
					}
				}
			}
			foreach (var stack in tableStacks) {
				foreach (var card in stack.cards) {
					var group = card.gameObject.GetComponent<CanvasGroup>();
					if (group != null) {
						group.alpha = alpha;
					}
				}
			}
			foreach (var stack in freeStacks) {
				foreach (var card in stack.cards) {
					var group = card.gameObject.GetComponent<CanvasGroup>();
					if (group != null) {
						group.alpha = alpha;
					}
				}
			}
		}));
	}

	/// <summary>
	/// Forced calls open help even while input is paused, as Start does on a first run.
	/// </summary>
	public void viewHelp(bool forced = false) {
		if (helpView == null || (!forced && !isInputActive())) {
			return;
		}

		inputPause();
		timerPause();

		if (cardsDealt) {
			toggleActiveCards(false);
		}

		LoadingScreenView.Hide();

		int FTUE = PlayerPrefs.GetInt("FTUE_seen", 0);
		// Each view bumps the seen counter; getGameParameters shows help automatically only while
		// this is still 0.
		PlayerPrefs.SetInt("FTUE_seen", FTUE + 1);

		showInstructions = false;
		helpView.showInstructions(this);
	}

	/// <summary>
	/// If the cards were never dealt, this starts the first deal; otherwise it fades the cards back
	/// in and resumes play.
	/// </summary>
	public void instructionsDone() {
		if (!cardsDealt) {
			resetAllCards();
			StartCoroutine(delayedDeal(0f));
		} else {
			if (cardsDealt) {
				toggleActiveCards(true);
			}
			inputStart();
			timerStart();
		}
	}

	public void goBack() {
		TransitionView.LoadScene(false, AppModel.HomeScene);
	}

	/// <summary>
	/// A complete board pauses play and starts the automatic finish; a locked board only shows the
	/// out-of-moves effect, and the round continues.
	/// </summary>
	void updateSolver() {
		if (solver.checkGameComplete()) {
			inputPause();
			timerPause();

			timerView.spawnGameComplete();
			audioModel.Play(audioModel.gameDoneComplete);
			StartCoroutine(solveToFoundation());
		} else if (solver.checkGameLocked()) {
			timerView.spawnOutOfMoves();
		}
	}

	[SimpleSignals.ListenTo (typeof (RequestEndGameSignal), SimpleSignals.ListenerType.Every)]
	public void requestEndGame () {
		if (!isInputActive()) {
			return;
		}

		endGameDialog.ScoreValueLabel.text = Formatter.commaSep(Mathf.RoundToInt(solGame.score));
		inputPause();
		timerPause();

		audioModel.Play(audioModel.endgameShow);
	}

	[SimpleSignals.ListenTo(typeof(ResumeGameSignal), SimpleSignals.ListenerType.Every)]
	public void cancelEndGame() {
		inputStart();
		timerStart();

		audioModel.Play(audioModel.endgameHide);
	}

	/// <summary>
	/// Returns the all-time best, updating it when the rounded score is higher; for example, 1234.6
	/// rounds to 1235. The daily best resets when the stored day-of-year or year differs from
	/// today. Day and year are saved only when a new daily best is written.
	/// </summary>
	int recordHiScore() {
		// first local high score
		var hiScore = PlayerPrefs.GetInt("HIGHSCORE_freecell", 0);
		int intScore = Mathf.RoundToInt(solGame.score);
		if (hiScore < intScore) {
			hiScore = intScore;
			PlayerPrefs.SetInt("HIGHSCORE_freecell", intScore);
		}

		DateTime now = DateTime.Now;
		{
			// Reset day over day
			int day = PlayerPrefs.GetInt("FREECELL_TopScoreTodayDay", -1);
			int year = PlayerPrefs.GetInt("FREECELL_TopScoreTodayYear", -1);
			if (now.DayOfYear != day || now.Year != year) {
				topScoreToday = 0;
			} else {
				topScoreToday = PlayerPrefs.GetInt("FREECELL_TopScoreToday");
			}

			// get daily high score
			if (topScoreToday < intScore) {
				topScoreToday = intScore;
				PlayerPrefs.SetInt("FREECELL_TopScoreToday", topScoreToday);
				PlayerPrefs.SetInt("FREECELL_TopScoreTodayDay", now.DayOfYear);
				PlayerPrefs.SetInt("FREECELL_TopScoreTodayYear", now.Year);
			}
		}

		return hiScore;
	}


	[SimpleSignals.ListenTo(typeof(RequestSettingsSignal), SimpleSignals.ListenerType.Every)]
	public void OnRequestSettingsSignal() {

		inputPause();
		timerPause();

		audioModel.Play(audioModel.endgameShow);
	}

	[SimpleSignals.ListenTo(typeof(EndGameSignal), SimpleSignals.ListenerType.Every)]
	public void OnEndGameSignal() {
		confirmEndGame(2);
	}

	/// <summary>
	/// Runs once per round: gameDone blocks later calls. It adds the time bonus from the cards on
	/// foundations plus the done stack, maps reasonCode 0 to 3 onto an end reason and its sound,
	/// and shows the summary.
	/// </summary>
	public void confirmEndGame (int reasonCode) {
		if (gameDone) {
			return;
		}
		gameDone = true;

		inputPause();
		timerPause();

		int numFoundations = 0;
		for (int i = 0; i < foundationStacks.Length; ++i) {
			numFoundations += foundationStacks[i].numCards();
		}
		// Cards already thrown to doneStack in the celebration still count toward the bonus.
		numFoundations += doneStack.numCards();
		solGame.scoreBonusTime(timeNow, timeMax, numFoundations);

		timerView.setScore(solGame.score, true, timerView.getTimerPosition());
		ScoreSummaryView.EndGameReason endGameReason;
		switch (reasonCode) {
			case 0:
				audioModel.Play(audioModel.gameDoneTimeout);
				endGameReason = ScoreSummaryView.EndGameReason.Timeout;
				break;
			case 1:
				audioModel.Play(audioModel.gameDoneNoMoves);
				endGameReason = ScoreSummaryView.EndGameReason.NoMoves;
				break;
			case 2:
				audioModel.Play(audioModel.gameDoneManual);
				endGameReason = ScoreSummaryView.EndGameReason.Manual;
				break;
			case 3:
				endGameReason = ScoreSummaryView.EndGameReason.Complete;
				break;
			default:
				audioModel.Play(audioModel.gameDoneManual);
				endGameReason = ScoreSummaryView.EndGameReason.Unknown;
				break;
		}
		audioModel.PauseMusic(true);
		scoreSummaryView.gameObject.SetActive(true);
		// recordHiScore runs here, before topScoreToday is read, so the summary gets the refreshed
		// daily best.
		scoreSummaryView.show(this, endGameReason, Mathf.RoundToInt(solGame.score), Mathf.RoundToInt(solGame.scoreFromTime), 0, recordHiScore(), topScoreToday);


		bool isCash = false;
		float entryFee = 0f;
		// Entry fee comes from the last match info, scaled by 100. Cash and points are read from
		// separate fields, and a missing value leaves 0, so 0.5 becomes 50.
		if (TetherSkillzDelegateCommon.lastMatchInfo != null) {
			if (TetherSkillzDelegateCommon.lastMatchInfo.IsCash != null) {
				isCash = (bool)TetherSkillzDelegateCommon.lastMatchInfo.IsCash;
			}
			if (isCash) {
				if (TetherSkillzDelegateCommon.lastMatchInfo.EntryCash != null) {
					entryFee = 100f * (float)TetherSkillzDelegateCommon.lastMatchInfo.EntryCash;
				}
			} else {
				if (TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints != null) {
					entryFee = 100f * (float)TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints;
				}
			}
		}

		Analytics.track("game Done", "score", Mathf.RoundToInt(solGame.score), "isCash", isCash, "entryFee", ((int)entryFee).ToString());
	}

	/// <summary>
	/// Stops every running animation and coroutine, publishes the session on both static slots,
	/// then either reports the rounded score behind a blocker during a match or loads the home
	/// scene.
	/// </summary>
	public void saveGame() {
		StopAllCoroutines();

		audioModel.StopMusic();

		// save
		var game = solGame;
		FreecellSolitaireGameSession.ActiveGame = game;
		GameSession.ActiveGame = game;

		if (MultiplayerModel.IsMatchInProgress()) {
			TransitionView.ShowBlocker(transitionColor, () => {
				MultiplayerModel.ReportScore(Mathf.RoundToInt(solGame.score));
			}, true);
		} else {
			TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black());
		}
	}

	/// <summary>
	/// Stops pending deals and animations before reshuffling, so two deals never interleave.
	/// </summary>
	public void startNewGame() {
		StopAllCoroutines();
		shuffleAndDeal();
	}


	/// <summary>
	/// During a match the rules dictionary can override round time and the scoring values; any
	/// missing key is passed on as -1. The round time is then applied, and help is shown only if it
	/// has never been seen.
	/// </summary>
	void getGameParameters() {
		if (MultiplayerModel.IsMatchInProgress()) {
			
			var dict = MultiplayerModel.GetMatchRules();
			if (dict != null) {
				float roundTime = Tools.getFloat("RoundTime", dict, -1f);
				
				float scorePer24Foundation = Tools.getFloat("ScoreFoundationPerValue", dict, -1f);
				float scorePer3Foundation = Tools.getFloat("ScoreFoundationPerFace", dict, -1f);
				float scorePer24Table = Tools.getFloat("ScoreTableToFoundation", dict, -1f);
				float scorePer24Waste = Tools.getFloat("ScoreWasteToFoundation", dict, -1f);
				float scorePerUnlock = Tools.getFloat("ScoreCardUnlock", dict, -1f);
				float scorePerSecond = Tools.getFloat("ScoreTimeRemain", dict, -1f);
				
				solGame.addSolitaireParams(roundTime, scorePer24Foundation, scorePer3Foundation, scorePer24Table, scorePer24Waste, scorePerUnlock, scorePerSecond);
			}
		}

		setRoundTime(solGame.roundTime);
		int FTUE = PlayerPrefs.GetInt("FTUE_seen", 0);
		showInstructions = FTUE <= 0;
	}
	
}
}
