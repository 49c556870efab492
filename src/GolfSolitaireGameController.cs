/*
 * Runs one timed round of golf solitaire in a Unity scene. Awake sets up the shared session, the
 * solver and the view. Start sizes the cards, spawns every deck card face down into dealStack, and
 * then either shows the instructions or starts delayedDeal. Taps become draws, waste/free swaps or
 * table-to-waste solves; each is scored through the session and followed by updateCardsMoved,
 * which refreshes tappable cards and asks the solver whether the round is complete or stuck. A
 * one-step undo remembers the last draw or solve. The round ends through timeout, no moves,
 * completion or the end dialog, and all of these end in showGameSummary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Awake stores the most recently awoken controller in the static instance field.
/// </summary>
public class GolfSolitaireGameController : TimedGameController, ICardGameDelegate, IInstructionViewDelegate, IGameControllerDelegate {

	public static GolfSolitaireGameController instance;

	/// <summary>
	/// Stagger between cards in the deal, draw and undo animations, and the wait between dealt
	/// cards.
	/// </summary>
	public float drawCardDelay = 0.05f;
	public float dropCardDelay = 0.025f;
	public float throwCardDelay = 0.1f;
	/// <summary>
	/// Both percentages are clamped to 0..100 in computeCardSize; fitCardStackCount is how many
	/// card widths are fitted across the used width.
	/// </summary>
	public float stackWidthPct = 95f;
	public float stackHeightPct = 95f;
	public float fitCardStackCount = 8f;
	/// <summary>
	/// When a table stack is cleared, its flare moves along local up from flareDist.x to
	/// flareDist.y over flareTime.
	/// </summary>
	public Vector2 flareDist = new Vector2(-300f, 300f);
	public float flareTime = 0.5f;
	public Anims.Modes flareMode = Anims.Modes.Linear;

	public InstructionsView helpView;
	public ScoreSummaryView scoreSummaryView;
	public AlertDialog endGameDialog;
	public AlertDialog pauseGameDialog;

	/// <summary>
	/// Reuses GolfSolitaireGameSession.ActiveGame when one exists, so saveGame can hand the same
	/// session back.
	/// </summary>
	public GolfSolitaireGameSession game = null;
	private GolfSolitaireSolitaireSolver solver = null;

	/// <summary>
	/// Set from the first-time-seen counter in getGameParameters and cleared once viewHelp runs.
	/// </summary>
	public bool showInstructions = true;
	public Color transitionColor = Colors.green(1f);

	public GolfTimerView golfTimerView;
	public GolfStreakView streakView;
	public float gameEndDelay = 2f;
	public float gameCompleteDelay = 1f;
	public float cardRemainDelay = 0.1f;

	public SolitaireAudioModel audioModel;
	public AudioPanel audioPanel;

	// undo
	private UndoAction lastAction;
	/// <summary>
	/// Only the last action is remembered; moves between waste and free cell clear it rather than
	/// being undoable.
	/// </summary>
	enum UndoAction {
		None = 0,
		SolveCard,
		DrawCards
	}
	/// <summary>
	/// Score captured just before the tracked action, restored through game.undoScore.
	/// </summary>
	private float undoScore;
	/// <summary>
	/// Set by undoTrackSolveStack when the tracked solve emptied its table stack, so undo also
	/// reverts the stack-clear count.
	/// </summary>
	private bool undoStackCleared;
	private PlayingCard undoCard;
	private CardStack undoMoveFrom;
	/// <summary>
	/// requestDrawCards overwrites this with the number actually drawn, so undo returns exactly
	/// that many.
	/// </summary>
	private int undoDrawCardCount;
	private int undoStreakCount;
	public Button undoBtn;
	public Button endBtn;

	// inputs
	private Vector2 touchPos;

	// card layout
	public Transform inPlayPanel;
	/// <summary>
	/// Filled by computeCardSize and used by dealCard to scale every spawned card.
	/// </summary>
	public float cardW;
	public float cardH;

	public GridLayoutGroup[] tableStackGrids;
	public GridLayoutGroup drawStackGridV;

	// card stacks
	public CardDeck deck;
	public CardStack drawStack;
	public CardStack wasteStack;
	public CardStack freeStack;
	public CardStack dealStack;
	public CardStack doneStack;
	public CardStack[] tableStacks;

	// effects
	public Transform[] tableFlares;

	// score effects
	public RectTransform scorePanel;
	public RectTransform scoreLabelTransform;

	// state
	public bool cardsDealt = false;
	public bool gameDone = false;
	private int topScoreToday = 0;
	/// <summary>
	/// Until the first tap, Update keeps refreshing the base timeBuffer to two frames' delta.
	/// </summary>
	private bool firstInput = false;

	void Awake() {
		instance = this;

		Input.multiTouchEnabled = false; // force single-touches, as bug fix for Kindle Fire HD 6 / Android 5.1.1, crashes when board is rotated while multi-touch is occurring
		Ads.Instance.reset();

		audioModel.ResumeListener();

		// An existing session is kept, but setDefaultParams runs either way; match rules are
		// layered on later in getGameParameters.
		if (GolfSolitaireGameSession.ActiveGame == null) {
			GolfSolitaireGameSession.ActiveGame = new GolfSolitaireGameSession();
		}
		game = GolfSolitaireGameSession.ActiveGame;
		game.setDefaultParams();

		AudioModel.loadSettings();
		audioPanel.init(null, true);

		// The solver receives the same stack objects the view uses, so its checks read live card
		// positions.
		solver = new GolfSolitaireSolitaireSolver ();
		solver.setupStacks (tableStacks, drawStack, wasteStack, freeStack);

		Analytics.track("game Start", "mode", "golfSolitaire");

		// Creates and shuffles the deck and resets the timer before Start spawns cards from it.
		prepareView();
	}

	void Start() {
		golfTimerView.warmup();
		streakView.reset(false);

		// Must run before the showInstructions check below, since it recomputes that flag.
		getGameParameters();

		// Card size must be known before spawning because dealCard scales each card to cardW by
		// cardH.
		computeCardSize();
		spawnCards();
		undoTrackClear ();

		gameDone = false;

		// First-time players see the instructions, and instructionsDone then deals; otherwise
		// input stays paused and the deal starts after one second.
		if (showInstructions) {
			viewHelp (true);
		} else {
			hideHelp (false);
			inputPause ();
			StartCoroutine (delayedDeal (1f));
		}
	}

	void Update() {
		if (!firstInput) {
			timeBuffer = Time.deltaTime * 2f;
		}
		if (timeFlowing) {
			updateTimer ();
		}

		// Space pauses the editor for debugging.
		if (Input.GetKeyDown("space")) {
			Debug.Break ();
		}
	}

	/// <summary>
	/// Stops input and timer, shows the times-up effect, then after gameEndDelay ends the round
	/// with reason code 0 (Timeout).
	/// </summary>
	protected override void timeout() {
		inputPause ();
		timerPause ();

		audioModel.Play(audioModel.outOfTime, 0);
		AudioModel.TriggerImpact (AudioModel.Impact.Heavy, 0);
		golfTimerView.spawnTimesUp();

		StartCoroutine (Anims.delay(gameEndDelay, () => {
			confirmEndGame(0);
		}));
	}

	#region app lifecycle

	protected override void appPaused() {
		// Ignored once the round is over or while an ad is on screen.
		if(gameDone || Ads.Instance.adVisible) {
			return;
		}
		base.appPaused();

		// Under Skillz a pause dialog is shown, unless the summary or help view already covers the
		// board.
		if(AppModel.SkillzEnabled) {
			if(!scoreSummaryView.gameObject.activeInHierarchy && !helpView.gameObject.activeInHierarchy) {
				pauseGameDialog.gameObject.SetActive(true);
				pauseGameDialog.show(false);
			}
		}

		audioModel.PauseMusic(false);
	}

	protected override void appResumed() {
		// While help is open the resume is skipped, so time stays stopped until instructionsDone.
		if(helpView.gameObject.activeInHierarchy) {
			return;
		}

		// Under Skillz both resume-on-foreground flags are cleared before the base handler runs;
		// the pause dialog shown by appPaused then leads back through unpauseGame.
		if(AppModel.SkillzEnabled) {
			timeResumeOnForeground = false;
			inputResumeOnForeground = false;
		}

		base.appResumed();
	}

	#endregion

	#region pause

	public void pauseGame() {
		// Ignored when input is already inactive, as during dealing, dialogs or after the round
		// ends.
		if(!isInputActive()) {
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

		// Also closes the end-game dialog if it was left open under the pause dialog.
		if(endGameDialog.gameObject.activeInHierarchy) {
			endGameDialog.hide(false);
		}

		pauseGameDialog.hide(true);
	}
	#endregion

	#region deal mechanics

	/// <summary>
	/// Coroutine that resets the round and deals; time is the optional wait before resetting.
	/// </summary>
	IEnumerator delayedDeal(float time) {
		audioModel.PlayMusic(audioModel.music, true, true);

		cardsDealt = true;
		firstInput = false;
		if(time > 0f) {
			yield return new WaitForSeconds(time);
		}

		streakView.reset(false);
		undoTrackClear();
		gameDone = false;

		timerReset();
		game.resetScore();
		golfTimerView.setScore(game.score, false);

		// Yielding the nested enumerator makes the deal animation finish before the first waste
		// card is drawn.
		yield return dealFromDrawStack();
		// Turns one card onto the waste to start play; undo is cleared afterwards so this opening
		// draw cannot be undone.
		requestDrawCards(1);
		undoTrackClear();

		// Input and timer start only after every deal yield has completed.
		inputStart();
		timerStart();
	}

	public void prepareDeck() {
		if(deck == null) {
			deck = new CardDeck();
		}
		if(deck != null) {
			deck.shuffle(1, -1);
		}
	}

	/// <summary>
	/// Returns null for a null card or when no PlayingCard view is obtained; spawnCards treats null
	/// as the end of the deck.
	/// </summary>
	private PlayingCard dealCard(Card card) {
		if(card == null) return null;
		Vector2 cardSize = new Vector2(cardW, cardH);

		GameObject go = VisibleCards.instance.getCard(this, card);
		if(go != null) {
			go.transform.SetParent(inPlayPanel);
			PlayingCard cardView = go.GetComponent<PlayingCard>();
			if(cardView != null) {
				cardView.setBaseSize();
				cardView.scaleToSize(cardSize);
				return cardView;
			}
		}
		return null;
	}

	/// <summary>
	/// Pulls cards until deck.deal yields nothing or no view comes back, placing each face down in
	/// dealStack without animation.
	/// </summary>
	private void spawnCards() {
		bool out_of_cards = false;
		do {
			Card card = deck.deal();
			PlayingCard pc = dealCard(card);	
			if(pc == null) {
				out_of_cards = true;
			} else {
				pc.hideFace(false, false);
				dealStack.addCard(pc, true);
				pc.pickup(inPlayPanel);
				pc.drop(dealStack, false);
			}
		} while(!out_of_cards);
	}

	/// <summary>
	/// Reshuffles, gathers every card back into dealStack in deck order, and deals at once with no
	/// wait.
	/// </summary>
	public void shuffleAndDeal() {
		deck.shuffle(1, -1);
		resetAllCards();

		StartCoroutine(delayedDeal(0f));
	}

	/// <summary>
	/// Deals five rows across the table stacks in turn; with seven stacks that is 35 cards, and the
	/// rest go face down to the draw pile.
	/// </summary>
	public IEnumerator dealFromDrawStack() {
		audioModel.Play(audioModel.deckDealt);

		// Every card starts untappable; updateCardsMoved at the end enables only the current top
		// cards.
		foreach(PlayingCard pc in dealStack.cards) {
			pc.setMoveable(false, true);
		}

		WaitForSeconds drawWait = new WaitForSeconds(drawCardDelay);
		for(var r=0; r<5 ; r++) {
			for(var c=0; c<tableStacks.Length; c++) {
				PlayingCard pc = dealStack.topCard();
				if(pc != null) {
					tableStacks[c].addCard(pc, true);
					pc.pickup(inPlayPanel);
					pc.dropAndFlip(tableStacks[c], 0f, true, true, true, false);
					yield return drawWait;
				}
			}
		}
		PlayingCard card;
		while((card = dealStack.topCard()) != null) {
			card.hideFace(false, false);
			drawStack.addCard(card, true, true);
			card.pickup(inPlayPanel);
			card.drop(drawStack, true);
			yield return drawWait;
		}

		updateCardsMoved();
	}

	/// <summary>
	/// The free cell has priority: an occupied cell sends its card back to the waste; only an empty
	/// cell takes the waste top.
	/// </summary>
	public void requestToggleWasteFree() {
		PlayingCard card = freeStack.topCard(false);
		if(card != null) {
			moveFreeCardToWaste(card);
			return;
		}

		card = wasteStack.topCard(false);
		if(card != null) {
			moveWasteCardToFree(card);
		}
	}

	/// <summary>
	/// Draws exactly one card; because the pile is non-empty, the undo count of 1 set here is
	/// already correct.
	/// </summary>
	public void requestDrawCardButton() {
		if(isInputActive() && drawStack.numCards() > 0) {
			undoTrackDraw(1);
			drawCards(1);
			updateCardsMoved();
		}
	}

	/// <summary>
	/// A num of zero or less falls back to game.drawCards. Returns false on an empty pile, which
	/// makes tapCard return false.
	/// </summary>
	public bool requestDrawCards(int num) {
		if (num <= 0) {
			num = game.drawCards;
		}
		if(drawStack.numCards() > 0) {
			undoTrackDraw(num);
			// For example, asking for 3 with 2 left records 2.
			undoDrawCardCount = drawCards(num);
			updateCardsMoved();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the count actually moved, which can be less than num when the pile runs out.
	/// </summary>
	private int drawCards(int num) {
		int drawn = 0;
		for (int i = 0; i < num; i++) {
			PlayingCard newCard = drawStack.topCard(true);
			if (newCard == null) break;
			wasteStack.addCard(newCard, true);
			drawn++;
		}
		if(drawn > 0) {
			audioModel.PlayRandomPitch(audioModel.draw3);
		}

		float delay = 0f;
		int cardCount = wasteStack.cards.Count;
		if(drawn < cardCount) {
			// there can be a weird case when we're animating cards, and they get updated again,
			// this will force all old cards to finish dropping before introducing new cards.
			// causes cards to display instantly, but only in weird cases
			for(int i=0;i<cardCount-drawn;i++) {
				if(wasteStack.cards[i].state == PlayingCard.CardState.DroppingToStack) {
					wasteStack.cards[i].finishDrop();
				}
			}
		}
		// The new cards hold the last drawn indices; with three drawn they flip at delays 0, 0.05
		// and 0.10, and input waits for the final 0.15.
		for (int i = cardCount - drawn; i < cardCount; i++) {
			PlayingCard card = wasteStack.cards[i];
			card.pickup(inPlayPanel);
			card.dropAndFlip(wasteStack, delay, true, false, false, false);
			card.allowRaycasts(true);
			delay += drawCardDelay;
		}
		// Moves each new card after the older waste cards in the hierarchy so they render above
		// them.
		for(int i = cardCount - 1; i >= (cardCount - drawn); i--) {
			wasteStack.cards[i].mTransform.SetAsLastSibling();
		}
		inputDelay(delay);

		wasteStack.requestPositionUpdate();

		// Any draw breaks the streak; undoDrawCards restores it from undoStreakCount.
		game.resetStreak();
		streakView.reset(true);

		return drawn;
	}

	/// <summary>
	/// Reverses drawCards by popping up to num waste cards back onto the draw pile with staggered
	/// animations.
	/// </summary>
	private void undoDrawCards(int num) {
		int undrawn = 0;
		for (int i = 0; i < num; i++) {
			PlayingCard newCard = wasteStack.topCard(true);
			if (newCard == null) break;
			drawStack.addCard(newCard, false);
			undrawn++;
		}

		if(undrawn > 0) {
			audioModel.PlayRandomPitch(audioModel.draw3Undo);
		}
		
		float delay = 0f;
		int cardCount = drawStack.cards.Count;
		for (int i = cardCount - undrawn; i < cardCount; i++) {
			PlayingCard card = drawStack.cards[i];
			card.pickup(inPlayPanel);
			card.dropAndFlip(drawStack, delay, false, false, false, true);
			delay += drawCardDelay;
		}
		inputDelay(delay);
		wasteStack.updateCards(0, true, null);

		updateCardsMoveable();

		// Restores the streak saved by undoTrackDraw, since drawCards reset it.
		game.streak = undoStreakCount;
		streakView.setStreak(game.streak, true);
	}

	/// <summary>
	/// Empties one stack into dealStack, turning each card face down and re-enabling raycasts,
	/// without animation.
	/// </summary>
	private void resetStackCards(CardStack stack) {
		bool out_of_cards = false;
		do {
			PlayingCard card = stack.topCard();
			if(card == null) {
				out_of_cards = true;
			} else {
				card.setMoveable(true, false);
				card.hideFace(false, false);
				card.allowRaycasts(true);

				card.parentStack.removeCard(card);
				dealStack.addCard(card, true);
				card.pickup(inPlayPanel);
				card.drop(dealStack, false);
			}
		} while(!out_of_cards);
	}

	public void resetAllCards() {
		foreach(CardStack stack in tableStacks) {
			resetStackCards(stack);
		}
		resetStackCards(drawStack);
		resetStackCards(wasteStack);
		resetStackCards(freeStack);
		resetStackCards(doneStack);

		// Reorders the gathered cards by the deck, which the caller reshuffled first.
		dealStack.sortToDeck(deck);
	}

	/// <summary>
	/// Sizes cards from the controller's width, limited by the first table grid's panel. Example:
	/// width 1000 at 95% gives usedW 950 and extraW 50, so cardW 118.75 and cardH about 164.9; with
	/// a panel height of 150, cardH clamps to 142.5 and cardW becomes about 102.6.
	/// </summary>
	private void computeCardSize() {
		Rect screen = ((RectTransform)this.transform).rect;
		float screen_width = Screen.width;
		float screen_height = Screen.height;

		Rect stackpanel = ((RectTransform)tableStackGrids[0].transform).rect;
		screen_height = Mathf.Clamp01(stackHeightPct / 100f) * stackpanel.height;
		screen_width = Mathf.Clamp01(stackWidthPct / 100f) * stackpanel.width;

		// Width-to-height ratio; height is always derived by dividing width by it.
		float cardRatio = 0.72015655f;
		float usedW = Mathf.Clamp01(stackWidthPct / 100f) * screen.width;
		float extraW = screen.width - usedW;
		cardW = usedW / (fitCardStackCount + 0);
		cardH = cardW / cardRatio;

		if(cardW > screen_width) {
			cardW = screen_width;
			cardH = cardW / cardRatio;
			usedW = cardW * (fitCardStackCount);
		}
		if(cardH > screen_height) {
			cardH = screen_height;
			cardW = cardH * cardRatio;
			usedW = cardW * (fitCardStackCount);
		}

		Vector2 cardSize_v = new Vector2(cardW, cardH);
		// The unused width is split into fitCardStackCount+1 gaps; 50 over 9 gives about 5.56
		// between columns.
		Vector2 cellSpacing_v = new Vector2(extraW / (1.0f + fitCardStackCount), 5f);

		foreach(GridLayoutGroup grid in tableStackGrids) {
			grid.cellSize = cardSize_v;
			grid.spacing = cellSpacing_v;
		}
		drawStackGridV.cellSize = cardSize_v;

		Rect panel = tableStackGrids[0].transform.worldRect();
		foreach(CardStack stack in tableStacks) {
			stack.updateCardSize(cardSize_v, panel);
		}
		drawStack.updateCardSize(cardSize_v);
		wasteStack.updateCardSize(cardSize_v);
		freeStack.updateCardSize(cardSize_v);
		doneStack.updateCardSize(cardSize_v);

		// Offsets of plus and minus half the card size make the deal stack one card large around
		// its anchors.
		RectTransform dealRect = (RectTransform)dealStack.mTransform;
		dealRect.offsetMax = cardSize_v * 0.5f;
		dealRect.offsetMin = -dealRect.offsetMax;
	}
	#endregion

	private void prepareView() {
		prepareDeck();

		if(helpView != null) {
			helpView.gameObject.SetActive(false);
		}

		golfTimerView.setScore(0);
		setRoundTime(game.roundTime);
		timerReset();
	}

	#region drag/drop/tap input
	/// <summary>
	/// Dragging is not used; only taps move cards, so these delegate members are inert.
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

	/// <summary>
	/// Suits are ignored: ranks one apart pair, as do Ace and King through the explicit wrap check.
	/// Null, such as an empty waste, never pairs.
	/// </summary>
	public bool canPairCards(PlayingCard c1, PlayingCard c2) {
		if(c1 == null || c2 == null) return false;

		Card.Value v1 = c1.model.val, v2 = c2.model.val;
		int val_diff = (int)Mathf.Abs((int)v1 - (int)v2);
		if(val_diff == 1
			|| (c1.model.val == Card.Value.Ace && c2.model.val == Card.Value.King)
			|| (c2.model.val == Card.Value.Ace && c1.model.val == Card.Value.King)) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Returns true only for a successful draw or solve; a tap on an empty draw pile or on a
	/// non-top table card does nothing.
	/// </summary>
	public bool tapCard(PlayingCard card) {
		if(!isInputActive()) {
			return false;
		}

		firstInput = true;

		if(card.parentStack == drawStack) {
			if(requestDrawCards(game.drawCards)) {
				return true;
			}
		} else if(card.parentStack.type == CardStack.StackType.Waste) {
			// The single free cell takes a waste card only when empty; otherwise the card shakes.
			if(freeStack.numCards() <= 0) {
				moveWasteCardToFree(card);
			} else {
				audioModel.PlayRandomPitch(audioModel.shakeCard);
				card.shake();
			}
		} else if(card.parentStack.type == CardStack.StackType.Free) {
			moveFreeCardToWaste(card);
		} else if(card.parentStack.type == CardStack.StackType.Table) {
			if(card.parentStack.isTop(card)) {
				PlayingCard wasteTop = wasteStack.topCard(false);
				if(canPairCards(card, wasteTop)) {
					solveCard(card);
					updateCardsMoved();
					return true;
				} else {
					audioModel.PlayRandomPitch(audioModel.shakeCard);
					card.shake();
				}
			}
		} else {
			audioModel.PlayRandomPitch(audioModel.shakeCard);
			card.shake();
		}

		return false;
	}

	/// <summary>
	/// Clears undo first because free-cell moves cannot be undone.
	/// </summary>
	private void moveFreeCardToWaste(PlayingCard card) {
		undoTrackClear ();

		audioModel.PlayRandomPitch(audioModel.throwCard);
		AudioModel.TriggerImpact (AudioModel.Impact.Light, 0);

		card.parentStack.removeCard(card);
		wasteStack.addCard(card, true, true);

		card.pickup(inPlayPanel.transform, 0);
		card.drop(wasteStack, true, 0f, inPlayPanel, false, true);
		card.allowRaycasts(true);
	}

	private void moveWasteCardToFree(PlayingCard card) {
		undoTrackClear ();

		audioModel.PlayRandomPitch(audioModel.throwCard);
		AudioModel.TriggerImpact (AudioModel.Impact.Light, 0);

		card.parentStack.removeCard(card);
		freeStack.addCard(card, true, true);

		card.pickup(inPlayPanel.transform, 0);
		card.drop(freeStack, true, 0f, inPlayPanel, false, true);
		card.allowRaycasts(true);
	}

	/// <summary>
	/// Throws a leftover draw-pile card to doneStack and adds the per-card remain score.
	/// </summary>
	private void solveCardRemain(PlayingCard card) {
		audioModel.Play(audioModel.moveToFoundation);
		audioModel.PlayRandomPitch(audioModel.throwCard);
		AudioModel.TriggerImpact (AudioModel.Impact.Light, 0);

		pickupCard(card, true);

		drawStack.removeCard(card);
		doneStack.addCard(card, true, true);

		card.dropThrow(doneStack, true, 0f, inPlayPanel.transform);

		game.scoreCardRemain();
		timerView.setScore(game.score, true, card.mTransform.position, "");
	}

	/// <summary>
	/// Undo is tracked before the move, so undoMoveFrom records the source table stack.
	/// </summary>
	private void solveCard(PlayingCard card) {
		undoTrackSolveCard(card);

		audioModel.Play(audioModel.moveToFoundation, game.streak);
		audioModel.PlayRandomPitch(audioModel.throwCard);
		AudioModel.TriggerImpact (AudioModel.Impact.Light, 0);

		CardStack parent = card.parentStack;
		parent.removeCard(card);
		wasteStack.addCard(card, true, true);
		card.tearDropThrow(wasteStack, 0f, inPlayPanel.transform);

		// Emptying the source stack scores the stack clear before the card itself; isEnd marks the
		// first and last columns, e.g. indices 0 and 6 with seven stacks.
		if(parent.numCards() <= 0) {
			audioModel.Play(audioModel.clearStack, game.solvedStacks);
			AudioModel.TriggerImpact (AudioModel.Impact.Medium, 0);

			undoTrackSolveStack();
			game.scoreStackClear();

			for(int i=0;i<tableStacks.Length;i++) {
				if(parent == tableStacks[i]) {
					bool isEnd = i == 0 || i == tableStacks.Length - 1;

					golfTimerView.setScoreWithStackBonus(game.score, card.mTransform.position, game.solvedStacks - 1, isEnd);
					// tableFlares is indexed in parallel with tableStacks.
					StartCoroutine(Anims.localMove(tableFlares[i], Vector3.up * flareDist.x, Vector3.up * flareDist.y, flareTime, 0, flareMode));
					break;
				}
			}
		}
		game.scoreCard ();
		golfTimerView.setScore(game.score, true, card.mTransform.position, "");

		float bonus = 0;
		int steps = 0;
		// Streak scoring reports how many bonus steps were earned; the streak banner appears only
		// when steps is positive.
		game.scoreStreak (out bonus, out steps);
		if (steps > 0) {
			golfTimerView.setScoreWithStreakBonus (game.score, streakView.transform.position, steps, 1f);
		}

		streakView.setStreak (game.streak, true);
	}

	/// <summary>
	/// The score was already restored by undoLastAction; this reverts the card score and streak,
	/// then puts the card back.
	/// </summary>
	void undoSolveCard() {
		game.undoScoreCard();
		streakView.setStreak(game.streak, true);

		undoCard.parentStack.removeCard(undoCard, true);
		// The source's current top is made untappable before the undone card returns above it;
		// updateCardsMoved then enables the new top.
		PlayingCard newTop = undoMoveFrom.topCard(false);
		if(newTop != null) {
			newTop.setMoveable(false, true);
		}
		undoMoveFrom.addCard(undoCard, false);
		undoCard.drop(undoMoveFrom, true, 0f, null, false, true);

		if(undoStackCleared) {
			game.undoStackClear();
		}
	}

	private void undoTrackDraw(int cards) {
		lastAction = UndoAction.DrawCards;
		undoBtn.interactable = true;

		undoScore = game.score;
		undoDrawCardCount = cards;

		undoStreakCount = game.streak;
	}

	private void undoTrackSolveCard(PlayingCard card) {
		lastAction = UndoAction.SolveCard;

		undoMoveFrom = card.parentStack;
		undoCard = card;
		undoBtn.interactable = true;

		undoScore = game.score;
		// Reset here so only a solve that empties its stack sets it again.
		undoStackCleared = false;
	}

	private void undoTrackSolveStack() {
		undoStackCleared = true;
	}

	private void undoTrackClear() {
		lastAction = UndoAction.None;
		undoBtn.interactable = false;
	}

	/// <summary>
	/// After one undo lastAction is None, so only a single step can be undone.
	/// </summary>
	public void undoLastAction() {
		if(!isInputActive()) {
			return;
		}

		switch(lastAction) {
		case UndoAction.SolveCard:
			game.undoScore(undoScore);
			undoSolveCard();
			break;
		case UndoAction.DrawCards:
			game.undoScore(undoScore);
			undoDrawCards (undoDrawCardCount);
			break;
		}

		updateCardsMoved();
		golfTimerView.setScore(game.score, true, scoreLabelTransform.position, "");

		lastAction = UndoAction.None;
		undoBtn.interactable = false;
	}
	#endregion

	#region instructions
	public void hideHelp(bool animated) {
		if(this.helpView == null) {
			return;
		}
		this.helpView.hideInstructions();	
	}

	/// <summary>
	/// Fades only table and waste cards over 0.1 seconds; input is held for 0.2 seconds to cover
	/// the fade.
	/// </summary>
	void toggleActiveCards(bool visible) {
		inputDelay(0.2f);
		float alphaEnd = (visible)?(1f):(0f);
		float alphaStart = 1f - alphaEnd;
		StartCoroutine(Anims.interp(0.1f, 0, Anims.Modes.EaseIn, (pct) => {
			float alpha = Mathf.Lerp(alphaStart, alphaEnd, pct);

			foreach(CardStack stack in tableStacks) {
				foreach(PlayingCard card in stack.cards) {
					CanvasGroup cg = card.gameObject.GetComponent<CanvasGroup>();
					if(cg != null) {
						cg.alpha = alpha;
					}
				}
			}
			foreach(PlayingCard card in wasteStack.cards) {
				CanvasGroup cg = card.gameObject.GetComponent<CanvasGroup>();
				if(cg != null) {
					cg.alpha = alpha;
				}
			}
		}));
	}

	/// <summary>
	/// forced skips the input check, which Start needs because input has not started yet.
	/// </summary>
	public void viewHelp(bool forced=false) {
		if(this.helpView == null ||
			(!isInputActive() && !forced)) {
			return;
		}
		inputPause();
		timerPause();

		if(this.cardsDealt) {
			toggleActiveCards(false);
		}
		LoadingScreenView.Hide(true);

		// Each showing increments this counter; getGameParameters shows instructions automatically
		// only while it is zero.
		int ftue_seen = PlayerPrefs.GetInt("FTUE_seen_GolfSolitaire", 0);
		PlayerPrefs.SetInt("FTUE_seen_GolfSolitaire", (ftue_seen+1));

		showInstructions = false;
		this.helpView.showInstructions(this);
	}

	/// <summary>
	/// On a first run nothing is dealt yet, so cards are reset and dealt immediately; otherwise
	/// cards fade back in and play resumes.
	/// </summary>
	public void instructionsDone() {
		if(!cardsDealt) {
			resetAllCards();
			StartCoroutine(delayedDeal(0f));
		} else {
			if(cardsDealt) {
				toggleActiveCards(true);
			}
			inputStart();
			timerStart();
		}
	}
	#endregion

	#region button actions
	public void goBack() {
		TransitionView.LoadScene(false, AppModel.HomeScene);
	}
	#endregion
	
	#region cleanup and solver
	/// <summary>
	/// Called after every card-moving action so tappability and end-of-game checks stay current.
	/// </summary>
	private void updateCardsMoved() {
		updateCardsMoveable();
		updateSolver();
	}

	private void updateCardsMoveable() {
		foreach(PlayingCard card in drawStack.cards) {
			card.setMoveable(true, true);
		}
		foreach(CardStack cs in tableStacks) {
			PlayingCard card = cs.topCard(false);
			if(card != null) {
				card.setMoveable(true, false);
			}
		}
	}

	/// <summary>
	/// The gameDone guard makes the end sequence start once; completion goes to reason 3 and being
	/// stuck goes to reason 1 after gameEndDelay.
	/// </summary>
	private void updateSolver() {
		if(gameDone){
			return;
		}

		if(solver.checkGameComplete()) {
			gameDone = true;
			inputPause();
			timerPause();

			undoTrackClear();
			StartCoroutine(solveRemainCards());
			return;
		}

		if(solver.checkGameOutOfMoves()) {
			gameDone = true;
			inputPause();
			timerPause();

			audioModel.Play(audioModel.outOfMoves, 0);
			AudioModel.TriggerImpact (AudioModel.Impact.Heavy, 0);

			undoTrackClear();
			golfTimerView.spawnOutOfMoves();

			StartCoroutine(Anims.delay(gameEndDelay, () => {
				showGameSummary(1);
			}));
			return;
		}
	}

	/// <summary>
	/// After gameCompleteDelay, the draw-pile cards are scored one by one, cardRemainDelay apart,
	/// before the summary.
	/// </summary>
	IEnumerator solveRemainCards() {
		audioModel.Play(audioModel.matchSolved, 0);
		golfTimerView.spawnGameComplete();

		yield return new WaitForSeconds(gameCompleteDelay);

		PlayingCard card = null;
		while((card = drawStack.topCard(false)) != null) {
			solveCardRemain(card);
			yield return new WaitForSeconds (cardRemainDelay);
		}

		showGameSummary(3);
	}

	public void requestEndGame() {
		if(!isInputActive()) {
			return;
		}
		inputPause();
		timerPause();

		audioModel.Play(audioModel.endgameShow);

		endGameDialog.gameObject.SetActive(true);
		endGameDialog.show(true);
	}

	public void cancelEndGame() {
		inputStart();
		timerStart();

		audioModel.Play(audioModel.endgameHide);

		endGameDialog.hide(true);
	}

	/// <summary>
	/// The gameDone check keeps a second caller from showing the summary again.
	/// </summary>
	public void confirmEndGame(int reasonCode) {
		if(endGameDialog.gameObject.activeSelf) {
			endGameDialog.hide(true);
		}
		inputPause();
		timerPause();

		if(!gameDone) {
			gameDone = true;
			showGameSummary(reasonCode);
		}
	}

	/// <summary>
	/// Rounds the score, updates the all-time best, and fills topScoreToday. The daily best
	/// restarts at zero when the stored day-of-year or year differs from now, and it is written
	/// only when beaten, so a score of 0 writes nothing.
	/// </summary>
	private int recordHiScore() {
		int hiscore = PlayerPrefs.GetInt("HIGHSCORE_GolfSolitaire", 0);
		int this_score = Mathf.RoundToInt(game.score);
		if(hiscore < this_score) {
			hiscore = this_score;
			PlayerPrefs.SetInt("HIGHSCORE_GolfSolitaire", this_score);
		}

		System.DateTime now = System.DateTime.Now;
		int day = PlayerPrefs.GetInt("GolfSolitaire_TopScoreTodayDay", -1);
		int year = PlayerPrefs.GetInt("GolfSolitaire_TopScoreTodayYear", -1);
		if(now.DayOfYear != day || now.Year != year) {
			topScoreToday = 0;
		} else {
			topScoreToday = PlayerPrefs.GetInt("GolfSolitaire_TopScoreToday");
		}

		if(topScoreToday < this_score) {
			topScoreToday = this_score;
			PlayerPrefs.SetInt("GolfSolitaire_TopScoreToday", topScoreToday);
			PlayerPrefs.SetInt("GolfSolitaire_TopScoreTodayDay", now.DayOfYear);
			PlayerPrefs.SetInt("GolfSolitaire_TopScoreTodayYear", now.Year);
		}

		return hiscore;
	}

	/// <summary>
	/// Adds the remaining-time bonus before the summary. Codes 0 to 3 map to Timeout, NoMoves,
	/// Manual and Complete; anything else is Unknown.
	/// </summary>
	private void showGameSummary(int reasonCode) {
		// tally bonus score
		game.scoreBonusTime(timeNow, timeMax);
		golfTimerView.setScore(game.score, true, golfTimerView.getTimerPosition(), "");

		gameDone = true;

		ScoreSummaryView.EndGameReason reason = ScoreSummaryView.EndGameReason.Unknown;
		switch(reasonCode) {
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
		// Arguments are evaluated left to right, so recordHiScore updates topScoreToday before
		// that field is read.
		scoreSummaryView.show(
			this, 
			reason,
			Mathf.RoundToInt(game.score), 
			Mathf.RoundToInt(game.scoreFromTime), 
			Mathf.RoundToInt(game.scoreFromCards),
			recordHiScore(), topScoreToday);

		bool isCash = false;
		float entryFee = 0;
		if(TetherSkillzDelegateCommon.lastMatchInfo != null) {
			if(TetherSkillzDelegateCommon.lastMatchInfo.IsCash != null) {
				isCash = (bool)TetherSkillzDelegateCommon.lastMatchInfo.IsCash;
			}

			if(isCash) {
				if(TetherSkillzDelegateCommon.lastMatchInfo.EntryCash != null) {
					// Entry amounts are scaled by 100 and truncated; an EntryCash of 1.5 reports
					// 150.
					entryFee = ((float)TetherSkillzDelegateCommon.lastMatchInfo.EntryCash) * 100f;
				}
			} else {
				if(TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints != null) {
					entryFee = ((float)TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints) * 100f;
				}
			}
		}

		Analytics.track("game Done",
			"score", Mathf.RoundToInt(game.score),
			"isCash", isCash,
			"entryFee", ((int)entryFee).ToString());
	}
	#endregion

	#region navigation out of game
	/// <summary>
	/// Stops running coroutines so deal or end animations do not continue during the transition,
	/// then stores the session in both static slots.
	/// </summary>
	public void saveGame() {
		StopAllCoroutines();
		audioModel.StopMusic();

		var game = this.game;
		GolfSolitaireGameSession.ActiveGame = game;
		GameSession.ActiveGame = game;

		// In a match the rounded score is reported behind a blocker; otherwise the home scene
		// loads.
		if(MultiplayerModel.IsMatchInProgress()) {
			TransitionView.ShowBlocker(transitionColor, () => {
				audioModel.StopTrailingSounds();
				MultiplayerModel.ReportScore(Mathf.RoundToInt(game.score));
			}, true);
		} else {
			audioModel.StopTrailingSounds();
			TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black());
		}
	}
	#endregion

	/// <summary>
	/// Stops any deal or end coroutine still running before reshuffling and dealing again.
	/// </summary>
	public new void startNewGame() {
		StopAllCoroutines();
		shuffleAndDeal();
	}

	void getGameParameters() {
		if(MultiplayerModel.IsMatchInProgress()) {
			var optionsMap = MultiplayerModel.GetMatchRules();
			if(optionsMap != null) {
				// Missing rule entries are passed as -1.
				int numCards = Tools.getInt("DrawCards", optionsMap, -1);
				float roundTime = Tools.getFloat("RoundTime", optionsMap, -1f);
				float scoreGameDone = Tools.getFloat("ScoreGameDone", optionsMap, -1f);
				float scorePairWaste = Tools.getFloat("ScorePairWaste", optionsMap, -1f);
				float scoreTimeRemain = Tools.getFloat("ScoreTimeRemain", optionsMap, -1f);
				float scoreCardsRemain = Tools.getFloat("ScoreCardsRemain", optionsMap, -1f);
				float scoreStackBase = Tools.getFloat("ScoreStackBase", optionsMap, -1f);
				float scoreStackEach = Tools.getFloat("ScoreStackEach", optionsMap, -1f);
				float scoreStackFinal = Tools.getFloat("ScoreStackFinal", optionsMap, -1f);
				float scoreStreakStep = Tools.getFloat("ScoreStreakStep", optionsMap, -1f);
				game.addSolitaireParams(numCards, roundTime, scoreGameDone, scorePairWaste, scoreTimeRemain, scoreCardsRemain, scoreStackBase, scoreStackEach, scoreStackFinal, scoreStreakStep);
			}
		}
		// Applied after the optional rule override so a match round time takes effect.
		setRoundTime(game.roundTime);

		int ftue_seen = PlayerPrefs.GetInt("FTUE_seen_GolfSolitaire", 0);
		showInstructions = (ftue_seen <= 0);
	}
}
