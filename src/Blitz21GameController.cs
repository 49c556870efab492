/*
 * Runs one timed Blitz 21 round on Unity UI objects. It sizes and spawns a card object per deck
 * card, deals them face down into the draw stack, and flips draw cards onto the waste stack. A tap
 * moves the waste top onto a table stack, and moveCard scores the move into the shared
 * Blitz21GameSession, clearing or busting the stack. The undoTrack* methods snapshot session
 * counters into fields that the matching undo method restores, and only the last action can be
 * undone. After each draw, move or undo, updateCardsMoved refreshes hints and calls updateSolver,
 * which can end the round through showGameSummary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Blitz21GameController : TimedGameController, ICardGameDelegate, IInstructionViewDelegate, IGameControllerDelegate {

/// <summary>
/// Assigned in Awake, so it refers to the most recently awakened controller.
/// </summary>
public static Blitz21GameController instance;

public InstructionsView helpView;
public Blitz21ScoreSummaryView scoreSummaryView;
public AlertDialog endGameDialog;
public AlertDialog pauseGameDialog;
/// <summary>
/// Reused from Blitz21GameSession.ActiveGame when one exists, otherwise created in Awake; saveGame
/// writes it back to both static ActiveGame slots.
/// </summary>
public Blitz21GameSession game;
private Blitz21SolitaireSolver solver;
public Blitz21TimerView blitzTimerView;
public SolitaireAudioModel audioModel;
public AudioPanel audioPanel;
public Blitz21PregameTipView tipView;

/// <summary>
/// Only one level of undo exists: undoLastAction switches on lastAction and then resets it to None.
/// </summary>
enum UndoAction : int {
	None		= 0,
	SolveStack	= 1,
	MoveCard	= 2,
	DrawCards	= 3
}
private UndoAction lastAction = UndoAction.None;
/// <summary>
/// Snapshots taken by the undoTrack* methods. Each undo path restores only what its tracker saved;
/// a draw, for example, records score, streak and discards but not strikes.
/// </summary>
private float undoScore;
private int undoStackCards;
private PlayingCard undoCard;
private CardStack undoMoveFrom;
private int undoStackCount;
private int undoStreakCount;
private int undoBustCount;
private int undoBustStackCount;
private int undoStrikeCount;
private int undoDiscardCount;

public Button undoBtn;
public Button endBtn;
public float drawCardDelay = 0.05f;
public float dropCardDelay = 0.025f;
public float throwCardDelay = 0.1f;
/// <summary>
/// World position of the stack most recently cleared or busted, used as the origin of score popups,
/// including the end-of-game bonus in solveRemainCards.
/// </summary>
private Vector3 lastStackPos;

public Transform inPlayPanel;
/// <summary>
/// Percentages of cardFillSpace; computeCardSize clamps them to 0..1 after dividing by 100.
/// </summary>
public float stackWidthPct = 95f;
public float stackHeightPct = 95f;
public float cardW;
public float cardH;
/// <summary>
/// Number of card widths and card heights the usable area is divided into before the aspect ratio
/// is applied.
/// </summary>
public float fitCardHCount = 5;
public float fitCardVCount = 10;
public float stackHeightTarget = 250f;
public RectTransform cardFillSpace;
public GridLayoutGroup[] tableStackGrids;
public GridLayoutGroup drawStackGridV;
public CardDeck deck;
public CardStack drawStack;
public CardStack wasteStack;
public CardStack dealStack;
public CardStack doneStack;
public Blitz21StackView[] tableStackViews;
public CardStack[] tableStacks;
public GameObject drawStackGlow;
public Text drawStackRemain;
public Transform scoreLabelTransform;

public bool showInstructions = false;
public Color transitionColor = Colors.green(1f);
public float gameEndDelay = 2f;
public float gameCompleteDelay = 1f;
public float cardRemainDelay = 0.1f;
/// <summary>
/// Set by dealFromDrawStack; instructionsDone uses it to choose between dealing and just resuming.
/// </summary>
public bool cardsDealt = false;
public bool gameDone = false;
private int topScoreToday;
/// <summary>
/// Until the first tap, Update keeps timeBuffer at two frames' worth of time.
/// </summary>
private bool firstInput = false;

/// <summary>
/// When true, a draw sends the covered waste card to doneStack; when false, the covered card stays
/// on the waste stack but is locked.
/// </summary>
public bool discardWasteCards = false;
public bool allowBusts = false;

/// <summary>
/// When false, tapping the draw stack shakes the card instead of drawing, and the draw-stack glow
/// stays hidden.
/// </summary>
public bool canDiscard = true;

/// <summary>
/// The order matters here. The session must exist before setDefaultParams. The solver is bound to
/// the stack arrays before any cards exist. prepareView then shuffles the deck and sets the round
/// time.
/// </summary>
void Awake() {
	instance = this;
	Input.multiTouchEnabled = false;
	Ads.Instance.reset();
	TransitionView.PrepareForGame();

	audioModel.ResumeListener();
	if (Blitz21GameSession.ActiveGame == null) {
		Blitz21GameSession.ActiveGame = new Blitz21GameSession();
	}
	game = Blitz21GameSession.ActiveGame;
	game.setDefaultParams();
	AudioModel.loadSettings();
	audioPanel.init();

	solver = new Blitz21SolitaireSolver();
	solver.setupStacks(tableStacks, drawStack, wasteStack);
	
	Analytics.track("game Start", "mode", "Blitz21");
	
	prepareView();
}
/// <summary>
/// computeCardSize must run before spawnCards, because dealCard scales each new card to cardW by
/// cardH. getGameParameters sets showInstructions, which picks between opening help first and
/// dealing after a one-second delay.
/// </summary>
void Start() {
	blitzTimerView.warmup();
	getGameParameters();
	computeCardSize();
	spawnCards();

	if (showInstructions) {
		viewHelp(true);
	} else {
		hideHelp(false);
		inputPause();
		StartCoroutine(delayedDeal(1f));
	}
}

/// <summary>
/// Space calls Debug.Break, which pauses play in the editor.
/// </summary>
void Update() {
	if (!firstInput) {
		timeBuffer = Time.deltaTime * 2f;
	}
	if (timeFlowing) {
		updateTimer();
	}
	
	if (Input.GetKeyDown(KeyCode.Space)) {
		Debug.Break();
	}
}

/// <summary>
/// Reason code 0 maps to Timeout in showGameSummary. confirmEndGame skips the summary if gameDone
/// was set in the meantime.
/// </summary>
override protected void timeout() {
	inputPause();
	timerPause();
	audioModel.Play(audioModel.outOfTime);
	blitzTimerView.spawnTimesUp(null);
	StartCoroutine(Anims.delay(gameEndDelay, delegate { confirmEndGame(0); }));
}

/// <summary>
/// Does nothing once the round is over or while an ad is shown. The pause dialog appears only when
/// the app flag checked here is set and neither the summary nor the help view is open.
/// </summary>
override protected void appPaused() {
	if (gameDone || Ads.Instance.adVisible) {
		return;
	}

	base.appPaused();
	if (AppModel.SkillzEnabled && !scoreSummaryView.gameObject.activeInHierarchy && !helpView.gameObject.activeInHierarchy) {
		pauseGameDialog.gameObject.SetActive(true);
		pauseGameDialog.show(false);
	}

	audioModel.PauseMusic(false);
}
/// <summary>
/// While help is open nothing resumes. With the app flag set, the base class's resume-on-foreground
/// flags are cleared before the base call, so resuming goes through the pause dialog and
/// unpauseGame.
/// </summary>
override protected void appResumed() {
	if (helpView.gameObject.activeInHierarchy) {
		return;
	}
	if (AppModel.SkillzEnabled) {
		timeResumeOnForeground = false;
		inputResumeOnForeground = false;
	}
	base.appResumed();
}

/// <summary>
/// Ignored while input is inactive, so it cannot open over another dialog or during a move
/// animation.
/// </summary>
public void pauseGame() {
	if (!isInputActive()) {
		return;
	}
	inputPause();
	timerPause();
	audioModel.PauseMusic(false);

	pauseGameDialog.gameObject.SetActive(true);
	pauseGameDialog.show(true);
}

public void unpauseGame() {
	inputStart();
	timerStart();
	audioModel.ResumeMusic(true);

	if (endGameDialog.gameObject.activeInHierarchy) {
		endGameDialog.hide(false);
	}

	pauseGameDialog.hide(true);
}

/// <summary>
/// Resets session score, timer, undo and HUD only; card objects are returned to dealStack
/// separately by resetAllCards.
/// </summary>
private void resetGame() {
	firstInput = false;
	undoTrackClear();
	gameDone = false;
	timerReset();
	game.resetScore();
	blitzTimerView.setScore(game.score, false, "");
	blitzTimerView.hideWild(false);
	blitzTimerView.setMaxStrikes(game.strikeMax);
	blitzTimerView.setStrikes(0);
	audioModel.PlayMusic(audioModel.music, true, true);

	drawStackRemain.text = string.Empty;

	foreach (Blitz21StackView stackView in tableStackViews) {
		stackView.updateHint(false, false);
		stackView.updateScore(false);
	}
}

/// <summary>
/// Deals every card into the draw stack, then flips the first card onto the waste stack without
/// undo tracking, and only then enables input and the timer.
/// </summary>
IEnumerator delayedDeal(float time) {
	resetGame();

	if (time > 0f) {
		yield return new WaitForSeconds(time);
	}

	yield return dealFromDrawStack();
	requestDrawCards(false);

	inputStart();
	timerStart();
	tipView.show();
}

void forceDeck() {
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
		forceDeck();
	}
}

/// <summary>
/// Returns null when there is no card or no visible object for it; spawnCards stops on that null.
/// </summary>
PlayingCard dealCard(Card card) {
	if (card == null) { return null; }

	Vector2 cardSize = new Vector2(cardW, cardH);
	GameObject newCard = VisibleCards.instance.getCard(this, card);
	if(newCard != null) {
		newCard.transform.SetParent(inPlayPanel);
		PlayingCard playingCard = newCard.GetComponent<PlayingCard>();
		if(playingCard != null) {
			playingCard.setBaseSize();
			playingCard.scaleToSize(cardSize);
			return playingCard;
		}
	}
	return null;
}

/**
 * Walk the deck, and build a list of visible cards for each one.
 * Each card will move to the proper stack after its created.
 */
void spawnCards() { 
	// Each card is placed face down in dealStack; the loop ends once deck.deal yields nothing.
	bool done = false;
	do {
		var card = deck.deal();
		var newCard = dealCard(card);
		if(newCard == null) {
			done = true;
			break;
		}

		newCard.hideFace(false, false, false, 0);
		dealStack.addCard(newCard, true);
		newCard.pickup(inPlayPanel);
		newCard.drop(dealStack, false, 0);
	} while( !done);
}

/// <summary>
/// Swaps the first wild card found into the deck's last slot; later wilds keep their places.
/// </summary>
private void forceLastWild() {
	for (int i = 0; i < deck.numCards(); ++i) {
		if (isWild(deck.cardAt(i))) {
			deck.exchange(i, deck.numCards() - 1);
			break;
		}
	}
}

/// <summary>
/// Logs the deck order as one space-separated line.
/// </summary>
private void peekDeck() {
	Debug.Log(string.Join(" ", Enumerable.Range(0, deck.numCards()).Select(i => deck.cardAt(i).ToString()).ToArray()));
}

/// <summary>
/// Every card object goes back to dealStack, sorted against the freshly shuffled deck, before the
/// deal restarts with no delay.
/// </summary>
public void shuffleAndDeal() {
	deck.shuffle();
	forceDeck();
	resetAllCards();
	StartCoroutine(delayedDeal(0f));
}

/// <summary>
/// Cards are locked, then moved from the top of dealStack to drawStack one per drawCardDelay; with
/// the default 0.05 s, 52 cards take about 2.6 s.
/// </summary>
public IEnumerator dealFromDrawStack() {
	cardsDealt = true;

	audioModel.Play(audioModel.deckDealt);
	foreach (PlayingCard card in dealStack.cards) {
		card.setMoveable(false, true);
	}

	WaitForSeconds drawWait = new WaitForSeconds(drawCardDelay);
	PlayingCard dealCard;
	while ((dealCard = dealStack.topCard()) != null) {
		// Move the card to the "top" so it flips over when dropped
		dealCard.hideFace(false, false, false, 0);
		drawStack.addCard(dealCard, true, true);
		dealCard.pickup(inPlayPanel);
		dealCard.drop(drawStack, true, 0f);

		yield return drawWait;
	}
}

/// <summary>
/// Always records an undo snapshot, and does nothing when the draw stack is empty.
/// </summary>
public void requestDrawCardButton() {
	if (drawStack.numCards() <= 0) {
	}
	else {
		undoTrackDraw();
		blitzTimerView.hideWild();
		drawCards();
		updateCardsMoved();
	}
}
/// <summary>
/// Returns false on an empty draw stack. Callers pass false after a move or the initial deal, so
/// undo stays on the preceding action and undoing a move also returns this drawn card.
/// </summary>
public bool requestDrawCards(bool trackUndo) {
	if (drawStack.numCards() <= 0) {
		return false;
	}
	else {
		if (trackUndo) {
			undoTrackDraw();
		}
		blitzTimerView.hideWild();
		drawCards();
		updateCardsMoved();
		return true;
	}
}
/// <summary>
/// Returns 1 if a card was drawn and 0 if the draw stack was empty. The old waste top is handled
/// first, then the new card is added, pending drops beneath it are finished, and it is flipped face
/// up and unlocked.
/// </summary>
private int drawCards() {
	float throwAngle = 0;

	PlayingCard drawCard = drawStack.topCard();
	if (drawCard == null) {
		return 0;
	}
	else {
		// The previous waste top is either sent to the done stack or left under the new card but
		// locked; both count as a discard, a locked card only the first time it is covered.
		if (discardWasteCards) {
			PlayingCard discardCard = wasteStack.topCard();
			if (discardCard != null) {
				discardCard.pickup(inPlayPanel);
				doneStack.addCard(discardCard, true, true);
				discardCard.drop(doneStack, true, 0, inPlayPanel.transform);
				game.discards++;
			}
		}
		else {
			PlayingCard wasteCard = wasteStack.topCard(false);
			if (wasteCard != null && wasteCard.moveable) {
				wasteCard.setMoveable(false, true);
				game.discards++;
			}
		}
	}

	wasteStack.addCard(drawCard);
	audioModel.PlayRandomPitch(audioModel.draw3);

	// Stop any in-progress drops
	int dropCount = wasteStack.cards.Count;
	// Stops at Count - 1 so the card just added keeps its own drop animation.
	for (int i = 0; i < dropCount - 1; i++) {
		if (wasteStack.cards[i].state == PlayingCard.CardState.DroppingToStack) {
			wasteStack.cards[i].finishDrop();
		}
	}

	drawCard.pickup(inPlayPanel);
	drawCard.dropAndFlip(wasteStack, throwAngle, true, false, false, false);
	drawCard.allowRaycasts(true);
	drawCard.setMoveable(true);
	drawCard.mTransform.SetAsLastSibling();
	inputDelay(drawCardDelay);

	// Updates the label that shows how many cards are left in the draw stack.
	drawStackRemain.text = Formatter.commaSep(drawStack.numCards());

	return 1;
}
/// <summary>
/// Returns the waste top to the draw stack face down, then restores the card that the draw covered
/// or discarded.
/// </summary>
private void undoDrawCards() {
	PlayingCard discardCard = wasteStack.topCard();
	if (discardCard == null) {
		return;
	}

	inputDelay(drawCardDelay);

	drawStack.addCard(discardCard, false);
	audioModel.PlayRandomPitch(audioModel.draw3Undo);
	discardCard.pickup(inPlayPanel);
	discardCard.dropAndFlip(drawStack, 0, false);

	// In discard mode, the top of doneStack is the card this draw threw away, so it goes back onto
	// the waste stack unlocked.
	if (discardWasteCards) {
		discardCard = doneStack.topCard();
		if (discardCard != null) {
			discardCard.pickup(inPlayPanel);
			wasteStack.addCard(discardCard, true);
			discardCard.drop(wasteStack, true, 0f, inPlayPanel.transform);
			discardCard.setMoveable(true);
			game.discards--;
		}
	}
	else {
		// Relayout of the waste stack happens before its new top is unlocked, reversing the lock
		// this draw set when it covered it.
		wasteStack.updateCards(0, true);
		discardCard = wasteStack.topCard(false);
		// Unlocks only if this draw raised the discard count. For example, with a snapshot of 3
		// and a current count of 4, the card is unlocked and the count returns to 3; a card that
		// was already locked keeps its lock.
		if (discardCard != null && game.discards > undoDiscardCount) {
			discardCard.setMoveable(true);
			game.discards--;
		}
	}
	game.streak = undoStreakCount;
}

/// <summary>
/// Empties the stack into dealStack, turning each card face down and unlocked so the next deal
/// starts clean.
/// </summary>
private void resetStackCards(CardStack stack) {
	bool done = false;
	do {
		var discardCard = stack.topCard();
		if (discardCard == null) {
			done = true;
			break;
		}
		discardCard.setMoveable(true);
		discardCard.hideFace();
		discardCard.allowRaycasts(true);
		discardCard.parentStack.removeCard(discardCard, false);
		dealStack.addCard(discardCard);
		discardCard.pickup(inPlayPanel);
		discardCard.drop(dealStack, false, 0);
	} while (!done);
}

/// <summary>
/// After all stacks are emptied, dealStack is sorted against the deck so the next deal follows its
/// order.
/// </summary>
public void resetAllCards() {
	foreach (var tableStack in tableStacks) {
		resetStackCards(tableStack);
	}
	resetStackCards(wasteStack);
	resetStackCards(drawStack);
	resetStackCards(doneStack);

	dealStack.sortToDeck(deck);
}

/// <summary>
/// For example, a 1000x2000 area at 95% gives 950x1900, so each cell is 190x190. Width over
/// 0.72015655 would give a height of about 263.8, which exceeds 190, so the width shrinks to about
/// 136.8 and the height stays 190.
/// </summary>
void computeCardSize() {
	Rect areaRect = cardFillSpace.rect;
	float cardW = Mathf.Clamp01(stackWidthPct / 100f) * areaRect.width;
	float cardH = Mathf.Clamp01(stackHeightPct / 100f) * areaRect.height;

	this.cardW = cardW / fitCardHCount;
	this.cardH = cardH / fitCardVCount;

	float cardRatio = 0.72015655f;
	float hCardH = this.cardW / cardRatio;
	if (hCardH > this.cardH) {
		this.cardW = this.cardH * cardRatio;
	}
	else {
		this.cardH = hCardH;
	}

	Vector2 cardSize = new Vector2(this.cardW, this.cardH);
	if (drawStackGridV != null) {
		drawStackGridV.cellSize = cardSize;
	}

	// The first table stack's anchors and offsets stand in for every table stack's height, so at
	// least one table stack is required.
	RectTransform stackRT = (RectTransform)tableStacks[0].mTransform;
	Rect stackArea = areaRect;
	stackArea.height = (stackRT.anchorMax.y - stackRT.anchorMin.y) * stackArea.height;
	stackArea.height += (stackRT.offsetMax.y - stackRT.offsetMin.y);

	// Each card in a table stack sits 55% of a card height below the one under it.
	Vector3 stackOffsetV = new Vector3(0f, -cardSize.y * 0.55f, 0f);
	foreach (var stack in tableStacks) {
		stack.baseOffsetV = stackOffsetV;
		stack.updateCardSize(cardSize, stackArea);
	}

	drawStack.updateCardSize(cardSize);
	wasteStack.updateCardSize(cardSize);
	doneStack.updateCardSize(cardSize);

	// Sizes dealStack to one card, centred on its anchor.
	RectTransform dealTR = (RectTransform)dealStack.mTransform;
	dealTR.offsetMax = cardSize * 0.5f;
	dealTR.offsetMin = -dealTR.offsetMax;
}

/// <summary>
/// Shuffles the deck, hides help and resets the score display and the timer to the session's round
/// time.
/// </summary>
void prepareView() {
	prepareDeck();

	if (helpView != null) {
		helpView.gameObject.SetActive(false);
	}
	blitzTimerView.setScore(0, false, "");
	setRoundTime(game.roundTime);
	timerReset();
}

/// <summary>
/// The drag hooks of ICardGameDelegate are inert; all play goes through tapCard and tapStack.
/// </summary>
public bool dragAllowed() {
	return false;
}

public bool isDraggingCard() {
	return false;
}

public PlayingCard getDragCard() {
	return null;
}

public void cardFinishedDrop(PlayingCard card) {
}
public bool pickupCard(PlayingCard card, bool force=false) {
	return false;
}

public void dragCard(PlayingCard card) {
}

public void dropCard(PlayingCard card, bool onlyToParent=false) {
}

public bool isWild(PlayingCard card) {
	return isWild(card.model);
}
/// <summary>
/// Only jacks of a black suit are wild.
/// </summary>
public bool isWild(Card card) {
	if (card.val == Card.Value.Jack && card.suitColor == Card.SuitColor.Black) {
		return true;
	}
	return false;
}

/// <summary>
/// Table stack index from the UI; an index out of range, or a tap while input is inactive, is
/// ignored.
/// </summary>
public void tapStack(int which) {
	if (!isInputActive()) {
		return;
	}

	if (which < 0 || which >= tableStacks.Length) {
		return;
	}

	firstInput = true;
	tapStack(tableStackViews[which]);
}

/// <summary>
/// A locked or missing waste top is ignored. The move goes ahead for a wild card, when busts are
/// allowed, or when the stack accepts the card; otherwise the target's top card shakes.
/// </summary>
private void tapStack(Blitz21StackView stackView) {
	PlayingCard card = wasteStack.topCard(false);
	if (card == null || !card.moveable) {
		return;
	}
	firstInput = true;
	tipView.hide();

	if (isWild(card) || allowBusts || stackView.stack.canAdd(card)) {
		StartCoroutine(moveCard(card, stackView));
	}
	else {
		audioModel.PlayRandomPitch(audioModel.shakeCard);
		card = stackView.stack.topCard(false);
		if (card != null) {
			card.shake();
		}
	}
}

/// <summary>
/// Returns true only when a draw took place. A tap on a table card acts as a tap on the stack
/// holding it; a tap on any other non-table card shakes it.
/// </summary>
public bool tapCard(PlayingCard card) {
	if (!isInputActive()) {
		return false;
	}

	firstInput = true;
	if (card.parentStack == drawStack) {
		if (canDiscard) {
			return requestDrawCards(true);
		}
		else {
			audioModel.PlayRandomPitch(audioModel.shakeCard);
			card.shake();
		}
	}
	else if (card.parentStack.type != CardStack.StackType.Table) {
		audioModel.PlayRandomPitch(audioModel.shakeCard);
		card.shake();
	}
	else {
		for (int i = 0; i < tableStackViews.Length; i++) {
			if (card.parentStack == tableStackViews[i].stack) {
				tapStack(tableStackViews[i]);
			}
		}
	}
	return false;
}

/// <summary>
/// Clears undo first so an undo pressed during the move has nothing to act on, then waits until the
/// card is static so it is not taken in the middle of a drop.
/// </summary>
IEnumerator moveCardToStack(PlayingCard card, CardStack stack) {
	undoTrackClear();
	while (card.state != PlayingCard.CardState.Static) {
		yield return null;
	}

	audioModel.PlayRandomPitch(audioModel.throwCard);
	card.parentStack.removeCard(card, false);
	stack.addCard(card, true);
	card.pickup(inPlayPanel.transform);
	card.drop(stack, true, 0, inPlayPanel);
	card.allowRaycasts(true);
}

/// <summary>
/// Throws every card to doneStack, with the delay value growing by throwCardDelay per card. The
/// sibling loop then runs from the newest done card down, so the first card moved ends up drawn on
/// top.
/// </summary>
void moveStackDone(CardStack fromStack, bool playSounds = true) {
	int moveCount = fromStack.numCards();

	float throwAngle = 0;
	int soundIndex = 0;
	PlayingCard card;
	while( (card = fromStack.topCard(true, true)) != null) {
		if (playSounds) {
			audioModel.PlayDelayed(audioModel.moveToFoundation, soundIndex, throwAngle);
		}
		soundIndex++;
		card.pickup(inPlayPanel);
		doneStack.addCard(card, true, true);
		card.dropThrow(doneStack, true, throwAngle, inPlayPanel.transform);
		throwAngle += throwCardDelay;
	}
	int doneCount = doneStack.numCards();
	for (int i = doneCount - 1; i >= (doneCount - moveCount); i--) {
		doneStack.cards[i].mTransform.SetAsLastSibling();
	}
}
/// <summary>
/// The undo snapshot is taken before any card leaves, so undoStackCards counts the card just
/// placed. isSolved false plays no per-card sounds.
/// </summary>
private void solveStack(Blitz21StackView stackView, bool isSolved = true) {
	undoTrackSolveStack(stackView.stack);
	moveStackDone(stackView.stack, isSolved);
	stackView.showFlare(isSolved);
}

/// <summary>
/// Used at game end to throw leftover draw-stack cards onto doneStack.
/// </summary>
void solveCardRemain(PlayingCard card) {
	audioModel.Play(audioModel.moveToFoundation);
	audioModel.PlayRandomPitch(audioModel.throwCard);
	pickupCard(card, true);
	drawStack.removeCard(card, false);
	doneStack.addCard(card, true, true);
	card.dropThrow(doneStack, true, 0f, inPlayPanel.transform);
}

/// <summary>
/// Handles one placed card. The 0.28 s wait lets it land before scoring. The move then busts the
/// stack, leaves it as a plain move, or clears it with one bonus popup per matched rule, and
/// finally draws the next card and rechecks the game state.
/// </summary>
IEnumerator moveCard(PlayingCard card, Blitz21StackView stackView) {
	inputPause();

	yield return moveCardToStack(card, stackView.stack);

	blitzTimerView.hideWild();
	int whichStack = 0;
	for (int j = 0; j < tableStackViews.Length; j++) {
		if (stackView == tableStackViews[j]) {
			whichStack = j;
		}
		tableStackViews[j].updateHint(false, false);
	}

	float scoreDelay = 0.28f;
	yield return new WaitForSeconds(scoreDelay);

	stackView.updateScore(true);

	bool bust = false;
	bool score = false;
	bool scoreWild = false;
	bool scoreFull = false;
	bool scoreExact = false;
	bool scoreSevens = false;
	int speed = 0;
	// speed counts how many rules the move satisfied and is passed to every popup.
	if (isWild(card)) {
		score = true;
		scoreWild = true;
		speed++;
	}
	// Exactly 21 is checked before busting, so 21 never busts. Three sevens with allowLucky7 on
	// also set scoreSevens.
	int blackJackSum = stackView.stack.blackjackSum();
	if (blackJackSum == 21) {
		score = true;
		scoreExact = true;
		speed++;

		if (game.allowLucky7 && stackView.stack.cards.Count == 3) {
			scoreSevens = true;
			for (int i = 0; i < 3; i++) {
				if (stackView.stack.cards[i].model.val != Card.Value.Seven) {
					scoreSevens = false;
					break;
				}
			}
		}
	} else if (allowBusts && !scoreWild && blackJackSum > 21) {
		bust = true;
	}

	int count = stackView.stack.numCards();
	// Five or more cards clear the stack: five summing to 19 score only Full, while five summing
	// to 21 score both Exact and Full, giving speed 2.
	if (!bust && count >= 5) {
		score = true;
		scoreFull = true;
		speed++;
	}
	// A bust sends the cards to doneStack without solve sounds, adds a strike and resets the
	// streak. solveStack still records a SolveStack undo, so a bust can be undone.
	if (bust) {
		AudioModel.TriggerImpact(AudioModel.Impact.Heavy);

		int cardCount = stackView.stack.numCards();
		solveStack(stackView, false);
		game.bustedCards += cardCount;
		game.bustedStacks++;
		game.scoreStrike();
		blitzTimerView.setStrikes(game.strikes);
		audioModel.PlayDelayed(audioModel.bustedStack, 0f);
		game.resetStreak();

		stackView.updateScore(false);

		lastStackPos = stackView.stack.mTransform.position;
		blitzTimerView.spawnBustEffect(lastStackPos);
	}
	else if (!score) {
		undoTrackMoveCard(card);
		game.resetStreak();
	}
	else {
		AudioModel.TriggerImpact(AudioModel.Impact.Medium);

		audioModel.PlayRandomPitch(audioModel.solvedStack);
		solveStack(stackView, true);
		scoreDelay = 0.2f;
		lastStackPos = stackView.stack.mTransform.position;
		// A current streak above 1 adds one more step of speed to the popups.
		if (game.streak > 1) {
			speed++;
		}
		// Bonuses post in the order sevens, exact, wild, full, using popup slots 3, 2, 0 and 1,
		// with scoreDelay (now 0.2 s) between them.
		if (scoreSevens) {
			game.scoreStackClear(Blitz21GameSession.StackClearType.AllSevens);
			float alertDelay = blitzTimerView.setScoreWithStackBonus(game.score, lastStackPos, 3, speed, whichStack);
			audioModel.PlayDelayed(audioModel.clearStack, 3, alertDelay);

			yield return new WaitForSeconds(scoreDelay);
		}
		if (scoreExact) {
			game.scoreStackClear(Blitz21GameSession.StackClearType.ExactValue);
			float alertDelay = blitzTimerView.setScoreWithStackBonus(game.score, lastStackPos, 2, speed, whichStack);
			audioModel.PlayDelayed(audioModel.clearStack, 2, alertDelay);

			yield return new WaitForSeconds(scoreDelay);
		}
		if (scoreWild) {
			game.scoreStackClear(Blitz21GameSession.StackClearType.Wild);
			float alertDelay = blitzTimerView.setScoreWithStackBonus(game.score, lastStackPos, 0, speed, whichStack);
			audioModel.PlayDelayed(audioModel.clearStack, 0, alertDelay);

			yield return new WaitForSeconds(scoreDelay);
		}
		if (scoreFull) {
			game.scoreStackClear(Blitz21GameSession.StackClearType.FullCount);
			float alertDelay = blitzTimerView.setScoreWithStackBonus(game.score, lastStackPos, 1, speed, whichStack);
			audioModel.PlayDelayed(audioModel.clearStack, 1, alertDelay);

			yield return new WaitForSeconds(scoreDelay);
		}

		game.solvedStacks++;
		float streakOutResult;
		int streakStep;
		// A streak popup appears only when streakStep is positive, using slot streakStep - 1 and
		// sound index 2 + streakStep.
		game.scoreStreak(out streakOutResult, out streakStep);
		if (streakStep > 0) {
			float streakDelay = blitzTimerView.setScoreWithStreakBonus(game.score, lastStackPos, streakStep - 1, speed);
			audioModel.PlayDelayed(audioModel.clearStack, 2 + streakStep, streakDelay);

			yield return new WaitForSeconds(scoreDelay);
		}

		stackView.updateScore(false);
	}
	// The next card is drawn after every outcome without its own undo entry.
	requestDrawCards(false);

	// Input resumes unless the round ended; updateCardsMoved may still end it and pause input
	// again.
	if (!gameDone) {
		inputStart();
	}
	updateCardsMoved();
}

/// <summary>
/// Restores the session counters, returns the card drawn after the move to the draw stack, then
/// lifts the moved card off its table stack back onto the waste stack.
/// </summary>
private void undoMoveCard() {
	inputDelay(drawCardDelay);

	game.streak = undoStreakCount;
	game.bustedCards = undoBustCount;
	game.bustedStacks = undoBustStackCount;
	game.strikes = undoStrikeCount;
	game.solvedStacks = undoStackCount;
	PlayingCard discardCard = wasteStack.topCard();
	if (discardCard != null) {
		audioModel.PlayRandomPitch(audioModel.draw3Undo);
		discardCard.pickup(inPlayPanel);
		drawStack.addCard(discardCard, false);
		discardCard.dropAndFlip(drawStack, 0, false);
	}

	undoCard.parentStack.removeCard(undoCard);
	undoCard.pickup(inPlayPanel);
	wasteStack.addCard(undoCard, false);
	undoCard.drop(wasteStack, true, 0f);
}

/// <summary>
/// doneStack holds the cleared cards in reverse. For example, table [A,B] plus tapped C were thrown
/// as C, B, A; here A and B return to the table and C returns to the waste stack.
/// </summary>
private void undoSolveStack() {
	PlayingCard discardCard = wasteStack.topCard();
	if (discardCard != null) {
		audioModel.PlayRandomPitch(audioModel.draw3Undo);
		discardCard.pickup(inPlayPanel);
		drawStack.addCard(discardCard, false);
		discardCard.dropAndFlip(drawStack, 0, false);
	}

	for (int i = 0; i < undoStackCards - 1; ++i) {
		discardCard = doneStack.topCard();
		undoMoveFrom.addCard(discardCard, false);
		discardCard.pickup(inPlayPanel);
		discardCard.drop(undoMoveFrom, true, 0f, inPlayPanel);
	}

	discardCard = doneStack.topCard();
	wasteStack.addCard(discardCard, false);
	discardCard.pickup(inPlayPanel);
	discardCard.drop(wasteStack, true, 0, inPlayPanel);
	game.bustedCards = undoBustCount;
	game.bustedStacks = undoBustStackCount;
	game.strikes = undoStrikeCount;
	game.streak = undoStreakCount;
	game.solvedStacks = undoStackCount;
}

/// <summary>
/// Draw snapshot: score, streak and discard count only.
/// </summary>
private void undoTrackDraw() {
	lastAction = UndoAction.DrawCards;
	undoBtn.interactable = true;

	undoScore = game.score;
	undoStreakCount = game.streak;
	undoDiscardCount = game.discards;
}

private void undoTrackMoveCard(PlayingCard card) {
	lastAction = UndoAction.MoveCard;
	undoMoveFrom = card.parentStack;
	undoCard = card;
	undoBtn.interactable = true;

	undoScore = game.score;
	undoStackCount = game.solvedStacks;
	undoStreakCount = game.streak;
	undoBustCount = game.bustedCards;
	undoBustStackCount = game.bustedStacks;
	undoStrikeCount = game.strikes;
}

/// <summary>
/// Shared by clears and busts; records the pre-clear counters and the stack's card count, including
/// the card just added.
/// </summary>
private void undoTrackSolveStack(CardStack stack) {
	lastAction = UndoAction.SolveStack;
	undoMoveFrom = stack;
	undoCard = null;
	undoStackCount = game.solvedStacks;
	undoStreakCount = game.streak;
	undoBustCount = game.bustedCards;
	undoBustStackCount = game.bustedStacks;
	undoStrikeCount = game.strikes;
	undoBtn.interactable = true;

	undoScore = game.score;
	undoStackCards = stack.numCards();
}

private void undoTrackClear() {
	lastAction = UndoAction.None;
	undoBtn.interactable = false;
}

/// <summary>
/// Score is restored through game.undoScore before the card moves. Afterwards the HUD, hints and
/// draw count are refreshed and the single undo slot is emptied.
/// </summary>
public void undoLastAction() {
	if (!isInputActive()) {
		return;
	}

	switch (lastAction) {
	case UndoAction.DrawCards:
		game.undoScore(undoScore);
		undoDrawCards();
		break;
	case UndoAction.MoveCard:
		game.undoScore(undoScore);
		undoMoveCard();
		break;
	case UndoAction.SolveStack:
		game.undoScore(undoScore);
		undoSolveStack();
		break;
	}
	blitzTimerView.hideWild();
	updateCardsMoved();
	foreach (var stackView in tableStackViews) {
		stackView.updateScore(false);
	}
	blitzTimerView.setScore(game.score, true, scoreLabelTransform.position, "");
	blitzTimerView.setStrikes(game.strikes);

	drawStackRemain.text = Formatter.commaSep(drawStack.numCards());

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
/// Fades table and waste cards over 0.1 s; input is delayed 0.2 s to cover the fade.
/// </summary>
void toggleActiveCards(bool visible) {
	inputDelay(0.2f);

	float alphaEnd = visible ? 1f : 0f;
	float alphaStart = 1f - alphaEnd;
	StartCoroutine(Anims.interp(0.1f, 0f, Anims.Modes.EaseIn, delegate(float pct) {
		float alpha = Mathf.Lerp(alphaStart, alphaEnd, pct);
		foreach (var stack in tableStacks) {
			for (int i = 0; i < stack.cards.Count; i++) {
				CanvasGroup visbleCanvasGroup = stack.cards[i].gameObject.GetComponent<CanvasGroup>();
				if (visbleCanvasGroup != null) {
					visbleCanvasGroup.alpha = alpha;
				}
			}
		}
		for (int i = 0; i < wasteStack.cards.Count; i++) {
			CanvasGroup visbleCanvasGroup = wasteStack.cards[i].gameObject.GetComponent<CanvasGroup>();
			if (visbleCanvasGroup != null) {
				visbleCanvasGroup.alpha = alpha;
			}
		}
	}, null, null));
}

/// <summary>
/// forced lets Start open help before input is active. The seen counter grows on every view, and
/// getGameParameters auto-opens help only while it is 0.
/// </summary>
public void viewHelp(bool forced = false) {
	if (helpView == null || (!isInputActive() && !forced)) {
		return;
	}

	inputPause();
	timerPause();
	if (cardsDealt) {
		toggleActiveCards(false);
	}
	LoadingScreenView.Hide(true);

	int viewedCount = PlayerPrefs.GetInt("FTUE_seen_Blitz21", 0);
	PlayerPrefs.SetInt("FTUE_seen_Blitz21", viewedCount + 1);

	showInstructions = false;
	helpView.showInstructions(this);
}

/// <summary>
/// If help was opened before the deal, this starts the round; otherwise it fades the cards back in
/// and resumes input and the timer.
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

// Check to see if any cards can be used to solve a stack
void updateCardsMoved() {
	// Hints are recomputed only when the waste top is movable; a wild card marks every stack and
	// shows the wild banner.
	PlayingCard wasteTop = wasteStack.topCard(false);
	bool wasteCanAdd = false;
	if (wasteTop != null && wasteTop.moveable) {
		bool wasteTopWild = isWild(wasteTop);
		foreach (var stackView in tableStackViews) {
			bool canAdd = false;
			if (wasteTopWild || stackView.stack.canAdd(wasteTop)) {
				wasteCanAdd = true;
				canAdd = true;
			}
			stackView.updateHint(canAdd);
		}

		if (wasteTopWild) {
			blitzTimerView.showWild();
		}
	}
	updateDrawStackGlow(wasteCanAdd);

	updateSolver();
}

/// <summary>
/// The glow, which prompts a draw, shows when no table stack accepts the waste top or when the draw
/// stack is empty; it fades out when a move exists and cards remain to draw.
/// </summary>
private void updateDrawStackGlow(bool canAddAny) {
	if (!canDiscard) {
		if (drawStackGlow.activeInHierarchy) {
			drawStackGlow.Deactivate();
		}
		return;
	}


	if (canAddAny && drawStack.numCards() > 0) {
		if (drawStackGlow.activeInHierarchy) {
			StartCoroutine(Anims.fadeOut(drawStackGlow, delegate {
				drawStackGlow.Deactivate();
			}));
		}
	}
	else if (!drawStackGlow.activeInHierarchy) {
		drawStackGlow.Activate();
		StartCoroutine(Anims.fadeIn(drawStackGlow));
	}
}

/// <summary>
/// Checked in order: reaching strikeMax ends at once with reason 1. A completed board, or one with
/// no moves left, runs solveRemainCards, which ends with reason 3.
/// </summary>
private void updateSolver() {
	if (gameDone) {
		return;
	}

	// Remaining counts every card not cleared or discarded: table stacks, draw stack and the waste
	// cards not locked as discards.
	game.remaining = tableStacks.Sum(stack => stack.numCards()) + drawStack.numCards() + wasteStack.cards.Count(card => card.moveable);
	if (game.strikes >= game.strikeMax) {
		gameDone = true;
		inputPause();
		timerPause();

		audioModel.Play(audioModel.outOfMoves);
		undoTrackClear();
		blitzTimerView.spawnOutOfMoves(null);
		StartCoroutine(Anims.delay(gameEndDelay, delegate {
			showGameSummary(1);
		}));
	}
	else if (solver.checkGameComplete()) {
		gameDone = true;
		inputPause();
		timerPause();
		undoTrackClear();

		StartCoroutine(solveRemainCards());
	}
	else if (solver.checkGameOutOfMoves()) {
		gameDone = true;
		inputPause();
		timerPause();

		audioModel.Play(audioModel.outOfMoves);
		undoTrackClear();
		blitzTimerView.spawnOutOfMoves(null);
		StartCoroutine(solveRemainCards());
	}
}

/// <summary>
/// Remaining now counts table cards only. The bonus needs no discards, no busts and empty draw and
/// waste stacks: with 0 remaining it is perfect and uses slot 6, otherwise it is the no-bust bonus
/// with slot 5.
/// </summary>
IEnumerator solveRemainCards() {
	game.remaining = tableStacks.Sum(stack => stack.numCards());
	if (game.discards <= 0 && game.bustedCards <= 0 && drawStack.numCards() <= 0 && wasteStack.numCards() <= 0) {
		int queryChecks = 5;
		if (game.remaining <= 0) {
			game.scorePerfectGame();
			queryChecks = 6;
		}
		else {
			game.scoreNoBustGame();
		}

		float matchDelay = blitzTimerView.setScoreWithStreakBonus(game.score, lastStackPos, queryChecks);
		audioModel.PlayDelayed(audioModel.clearStack, game.solvedStacks, matchDelay);

		float flareDelay = 2f;
		yield return new WaitForSeconds(matchDelay + flareDelay);
	}

	audioModel.Play(audioModel.matchSolved);
	audioModel.Play(audioModel.gameCompleteBonus);
	blitzTimerView.spawnGameComplete(null);
	yield return new WaitForSeconds(gameCompleteDelay);

	PlayingCard card;
	// Leftover draw cards are thrown out one per cardRemainDelay before the summary appears.
	while ((card = drawStack.topCard(false)) != null) {
		solveCardRemain(card);
		yield return new WaitForSeconds(cardRemainDelay);
	}
	showGameSummary(3);
}

public void requestEndGame() {
	if (!isInputActive()) {
		return;
	}

	inputPause();
	timerPause();
	audioModel.Play(audioModel.endgameShow);

	endGameDialog.gameObject.SetActive(true);
	endGameDialog.show(true);
}
/// <summary>
/// Closes the end-game dialog and restarts input and the timer.
/// </summary>
public void cancelEndGame() {
	inputStart();
	timerStart();
	audioModel.Play(audioModel.endgameHide);

	endGameDialog.hide(true);
}
/// <summary>
/// The gameDone guard keeps a timeout and a manual confirm from both opening the summary.
/// </summary>
public void confirmEndGame(int reasonCode)
{
	if (endGameDialog.gameObject.activeSelf) {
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
/// Saves the all-time best and today's best, keyed by day of year and year, and returns the
/// all-time best. For example, a stored day of 40 and a current day of 41 reset today's best to 0,
/// so any score becomes today's top.
/// </summary>
int recordHiScore() {
	int hiscore = PlayerPrefs.GetInt("HIGHSCORE_Blitz21", 0);
	int scoreInt = Mathf.RoundToInt(game.score);
	if (hiscore < scoreInt) {
		hiscore = scoreInt;
		PlayerPrefs.SetInt("HIGHSCORE_Blitz21", scoreInt);
	}

	DateTime now = DateTime.Now;
	int todayDay = PlayerPrefs.GetInt("Blitz21_TopScoreTodayDay", -1);
	int todayYear = PlayerPrefs.GetInt("Blitz21_TopScoreTodayYear", -1);
	bool newDay = now.DayOfYear != todayDay || now.Year != todayYear;
	if (newDay) {
		topScoreToday = 0;
	}
	else {
		topScoreToday = PlayerPrefs.GetInt("Blitz21_TopScoreToday");
	}
	if (topScoreToday < scoreInt) {
		topScoreToday = scoreInt;
		PlayerPrefs.SetInt("Blitz21_TopScoreToday", topScoreToday);
		PlayerPrefs.SetInt("Blitz21_TopScoreTodayDay", now.DayOfYear);
		PlayerPrefs.SetInt("Blitz21_TopScoreTodayYear", now.Year);
	}

	return hiscore;
}

private void showGameSummary(int reasonCode) {
	// Counts cards that have left the draw stack: with 12 still there, 40 goes to the time bonus.
	int cardsLeft = 52 - drawStack.numCards();
	game.scoreBonusTime(cardsLeft, timeNow, timeMax);
	blitzTimerView.setScore(game.score, true, blitzTimerView.getTimerPosition(), "");
	gameDone = true;

	ScoreSummaryView.EndGameReason reason;
	switch (reasonCode) {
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
	int hiScore = recordHiScore();
	// For example, 4 discards, 6 busted and 3 remaining give 13 not solved and 39 solved.
	int notSolved = game.discards + game.bustedCards + game.remaining;
	int solvedCards = 52 - notSolved;
	scoreSummaryView.showAnimated(this, reason,
		Mathf.RoundToInt(game.score), Mathf.RoundToInt(game.scoreFromTime),
		hiScore, topScoreToday,
		game.solvedStacks, solvedCards, notSolved,
		game.streakMax);

	bool matchIsCash = false;
	float classicEntryFee = 0f;
	// The entry fee comes from the last match info, cash or points, and is scaled by 100 and
	// truncated for analytics; 1.5 becomes 150.
	if (TetherSkillzDelegateCommon.lastMatchInfo != null) {
		if (TetherSkillzDelegateCommon.lastMatchInfo.IsCash != null) {
			matchIsCash = (bool)TetherSkillzDelegateCommon.lastMatchInfo.IsCash;
		}

		if (matchIsCash) {
			if (TetherSkillzDelegateCommon.lastMatchInfo.EntryCash != null) {
				classicEntryFee = 100f * (float)TetherSkillzDelegateCommon.lastMatchInfo.EntryCash;
			}
		}
		else {
			if (TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints != null) {
				classicEntryFee = 100f * (float)TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints;
			}
		}
	}

	Dictionary<string, object> xtraParams = new Dictionary<string, object>();
	xtraParams.Add("multiplayer", game.multiplayer ? 1 : 0);
	xtraParams.Add("score", Mathf.RoundToInt(game.score));
	xtraParams.Add("busts", game.bustedStacks);
	xtraParams.Add("streakmax", game.streakMax);
	xtraParams.Add("solved", game.solvedStacks);
	xtraParams.Add("unused", notSolved);
	xtraParams.Add("reason", reason.ToString());
	xtraParams.Add("isCash", matchIsCash);
	xtraParams.Add("entryFee", ((int)classicEntryFee).ToString());
	Analytics.track("game Done Blitz21", xtraParams);
}

/// <summary>
/// Stops every coroutine and stores the session in both static slots. During a multiplayer match,
/// the rounded score is reported behind a blocker; otherwise the home scene loads.
/// </summary>
public void saveGame() {
	StopAllCoroutines();
	audioModel.StopMusic(false);

	Blitz21GameSession savedGame = game;
	Blitz21GameSession.ActiveGame = savedGame;
	GameSession.ActiveGame = savedGame;

    if (MultiplayerModel.IsMatchInProgress())
    {
        TransitionView.ShowBlocker(transitionColor, delegate()
            {
            audioModel.StopTrailingSounds();
            MultiplayerModel.ReportScore(Mathf.RoundToInt(savedGame.score));
            });
    }
    else
    {
        audioModel.StopTrailingSounds();
        TransitionView.LoadScene(true, AppModel.HomeScene, transitionColor);
    }
}

/// <summary>
/// Stopping coroutines first keeps an in-flight move or end sequence from acting on the re-dealt
/// cards.
/// </summary>
public void startNewGame() {
	StopAllCoroutines();
	shuffleAndDeal();
}

void getGameParameters() {
	// Match rules are read with -1 for missing keys and passed straight to addSolitaireParams; the
	// round time is then taken from the session either way.
	if (MultiplayerModel.IsMatchInProgress()) {
		Dictionary<string, string> rules = MultiplayerModel.GetMatchRules();
		if (rules != null) {
			float roundTime = Tools.getFloat("RoundTime", rules, -1f);
			float scoreTimeRem = Tools.getFloat("ScoreTimeRemain", rules, -1f);
			float scoreStackExact = Tools.getFloat("ScoreStackExact", rules, -1f);
			float scoreStackJack = Tools.getFloat("ScoreStackJack", rules, -1f);
			float scoreStackFull = Tools.getFloat("ScoreStackFull", rules, -1f);
			float scorePerfect = Tools.getFloat("ScorePerfect", rules, -1f);
			float score777 = Tools.getFloat("Score777", rules, -1f);
			float scoreNoBust = Tools.getFloat("ScoreNoBust", rules, -1f);
			float scoreStreakStep = Tools.getFloat("ScoreStreakStep", rules, -1f);
			int strikeMax = Tools.getInt("StrikeMax", rules, -1);
			int allowLucky7 = Tools.getInt("ScoreAllowLucky7", rules, -1);
			game.addSolitaireParams(roundTime, scoreTimeRem, scoreStackExact, scoreStackJack, scoreStackFull, scorePerfect, score777, scoreNoBust, scoreStreakStep, strikeMax, allowLucky7);
		}
	}

	setRoundTime(game.roundTime);

	int seenFTUE = PlayerPrefs.GetInt("FTUE_seen_Blitz21", 0);
	showInstructions = seenFTUE <= 0;
}

}
