/*
 * Runs one timed poker-solitaire game in Unity. Awake picks up or creates the shared session and
 * the hand solver. Start sizes the cards and spawns the whole deck face down in the deal stack.
 * delayedDeal then moves every card to the draw stack and starts a stage: it refills the shared
 * stacks and deals one face-up card into each play stack. A tap or drag sends a play card onto a
 * table stack through moveCard, which scores it and, once the session reports the stage done, runs
 * scoreStage. scoreStage asks the solver for each table stack's best hand with the shared cards,
 * scores it and throws the stack to the done stack, then either starts the next stage or shows the
 * summary. Input and timer pausing from the base class, the scoringStage flag, the drag stack and
 * a single-step undo record are the state these paths share.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

public class PokerGameController : TimedGameController, ICardGameDelegate, IInstructionViewDelegate, IGameControllerDelegate
{
	/// <summary>
	/// Assigned in Awake, so it refers to the most recently awoken controller.
	/// </summary>
	public static PokerGameController instance;

	// configuration paramters
	public float optimalHandAlpha = 0.5f;
	public float optimalHandFadeTime = 0.5f;
	/// <summary>
	/// Seconds the optimal-hand label waits after a hit or miss is decided before it starts fading
	/// out.
	/// </summary>
	public float optimalHandDelay = 2f;
	/// <summary>
	/// Per-frame movement of the dragged card, set in updateStackHints and added to the drag rect's
	/// center in bestHoverStack so the snap target leads the motion; zeroed on pickup and whenever
	/// nothing is being dragged.
	/// </summary>
	Vector3 dragVel = Vector3.zero;
	/// <summary>
	/// Dragged card's position on the previous hint update, used to derive dragVel.
	/// </summary>
	Vector3 dragPosPrev = Vector3.zero;

	// dialogs
	[Header("Dialogs & Dependencies")]
	public InstructionsView helpView;
	public PokerScoreSummaryView scoreSummaryView;
	public AlertDialog endGameDialog;
	public AlertDialog pauseGameDialog;

	// game state
	public PokerGameSession game;
	/// <summary>
	/// Created in Awake and bound to the shared stacks; scoreStage uses it for each table stack's
	/// best hand and for the optimal hand over all played cards.
	/// </summary>
	PokerSolitaireSolver solver;
	public PokerTimerView pokerTimerView;

	public PokerAudioModel audioModel;
	//audio to play
	//stacks, controls, hints, card movement
	public AudioPanel	audioPanel;

	public PokerPregameTipView tipView;

	/// <summary>
	/// Only one level of undo exists; lastAction is None after a reset, after a move that finished
	/// a stage, and after an undo.
	/// </summary>
	enum UndoAction { None, MoveCard };
	UndoAction lastAction;
	/// <summary>
	/// Game score captured just before the tracked move, handed back to the session when undoing.
	/// </summary>
	float undoScore;
	PlayingCard undoCard;
	/// <summary>
	/// Stack the undone card returns to, captured before the card leaves it.
	/// </summary>
	CardStack undoMoveFrom;

	public Button	undoBtn;
	/// <summary>
	/// Number of play cards dealt after the tracked move, sent back to the draw stack on undo;
	/// nonzero only when that move emptied the play stacks without ending the stage.
	/// </summary>
	public int undoCardsDrawn;
	/// <summary>
	/// Number of shared cards flipped face up after the tracked move, flipped back face down on
	/// undo.
	/// </summary>
	public int undoCardsFlopped;

	[Header("Card Animations")]
	public float postDrawDelay = 0.25f;

	//delay to dealing a card
	public float drawCardDelay = 0.05f;
	/// <summary>
	/// Gap between drawing successive shared cards in drawSharedCards.
	/// </summary>
	public float drawSharedCardDelay = 0.25f;

	/// <summary>
	/// Extra delay added per card when moveStackDone throws a stack to the done stack, e.g. three
	/// cards at 0.1 start at 0, 0.1 and 0.2 seconds.
	/// </summary>
	public float throwCardDelay = 0.1f;

	public Transform		inPlayPanel;
	/// <summary>
	/// Computed by computeCardSize and applied to every card in prepareVisibleCard.
	/// </summary>
	public float			cardW;
	public float			cardH;

	[Header("Card area to fill")]
	public RectTransform 	cardFillSpace;
	/// <summary>
	/// Divided by 100 and clamped to 0..1, so values above 100 act as 100.
	/// </summary>
	public float			stackWidthPct = 95;
	public float			stackHeightPct = 95;
	/// <summary>
	/// Number of card widths (and, below, heights) the fill area is divided into before the
	/// width-to-height ratio is enforced.
	/// </summary>
	public float			fitCardHCount = 6;
	public float			fitCardVCount = 10;


	[Header("Flop Size")]
	public bool				useThreeCardFlop = false;

	//card deck
	public CardDeck deck;

	[Header("Stacks")]
	//stacks
	public CardStack drawStack;
	public CardStack[] playStacks;
	public CardStack[] sharedStacks;
	public CardStack dealStack;
	public CardStack doneStack;
	/// <summary>
	/// Holds the card being dragged; a nonempty drag stack is what isDraggingCard, getDragCard,
	/// updateStackHints and updateTapStacks treat as a drag in progress.
	/// </summary>
	public CardStack dragStack;

	/// <summary>
	/// Index-aligned with tableStacks, as playStackViews is with playStacks; hints, spots and drops
	/// look up views by the same index.
	/// </summary>
	public PokerStackView[] tableStackViews;
	public PokerStackView[] playStackViews;
	public CardStack[] tableStacks;


	//stack card count
	public Text drawStackRemain;

	[Header("Card Colors")]
	public Color cardColorDefault  	= new Color(1f, 1f, 1f);
	public Color cardColorHighlight	= new Color(1f, 1f, 0.95f);
	public Color cardColorImmobile  = new Color(.9f, .95f, 1f);

	/// <summary>
	/// Overwritten by getGameParameters from the saved seen count before Start reads it.
	/// </summary>
	bool				showInstructions = true;
	/// <summary>
	/// LateUpdate recomputes hover hints only while this is set; pickupCard sets it and drops clear
	/// it.
	/// </summary>
	bool 				showStackHint = false;
	/// <summary>
	/// Set as soon as dealing to the draw stack begins; instructionsDone uses it to choose between
	/// dealing a fresh game and restoring card visibility.
	/// </summary>
	bool				cardsDealt = false;
	bool				gameDone = false;
	/// <summary>
	/// True for the whole of scoreStage; timeout is ignored, hover hints are skipped and tap arrows
	/// are hidden while it is set.
	/// </summary>
	bool				scoringStage = false;
	/// <summary>
	/// Until the first tap or pickup, Update keeps the base class's timeBuffer at two frames of
	/// delta time.
	/// </summary>
	bool				firstInput = false;
	int					topScoreToday;
	/// <summary>
	/// The per-game best-hand fields are reset in resetGame and filled in scoreStage. The today and
	/// all-time fields are loaded from and saved to PlayerPrefs by recordBestHands.
	/// </summary>
	private int 		bestHandScoreGame;
	private int 		bestHandSizeGame;
	private int 		bestHandScoreToday;
	private int 		bestHandSizeToday;
	private int 		bestHandScoreAlltime;
	private int 		bestHandSizeAlltime;
	public Color		transitionColor = Colors.green(1f);

	List<Card> bestHandGame = new List<Card>(5);
	List<Card> bestHandToday = new List<Card>(5);
	List<Card> bestHandAlltime = new List<Card>(5);
	private PokerGameSession.HandType bestHandTypeGame;
	private PokerGameSession.HandType bestHandTypeToday;
	private PokerGameSession.HandType bestHandTypeAlltime;

	[Header("Optimal Hand display")]
	public GameObject optimalHandParent;
	public GameObject optimalHandHitParent;
	public Text optimalHandTitle;
	public Text optimalHandText;
	public Color optimalHandColorDefault;
	public Color optimalHandColorHit;
	public Color optimalHandColorMissed;

	public float gameEndDelay = 2f;

	/// <summary>
	/// Scratch lists reused on every scoring pass; each is cleared before it is filled.
	/// </summary>
	List<Card> 			bestHandCards;
	List<Card> 			optimalHandCards;
	List<Card> 			playedHandCards;

	[Header ("Hand based delays")]
	public float			handRankMax = 7f;
	/// <summary>
	/// The x value applies to the weakest hand and y to the strongest; e.g. at strength 0.43 this
	/// range gives a card shift of 0.8 + 0.2 × 0.43 ≈ 0.886.
	/// </summary>
	public Vector2 scoreStackCardShiftRange = new Vector2 (.8f, 1f);
	public Vector2 scoreStackDelayRange = new Vector2 (.6f, .9f);
	public Vector2 scoreStackhighlightWaitRange = new Vector2 (.4f, .7f);

	/// <summary>
	/// Set while a stage is being scored and cleared by inputStart or clearPauseOnlyInput; exposed
	/// through isPauseInputActive.
	/// </summary>
	bool				allowPauseOnly = false;

	void Awake()
	{
		instance = this;

		// Unity then reports a single touch at a time.
		Input.multiTouchEnabled = false;
		audioModel.ResumeListener();

		// The session lives in a static slot across scene loads, so an existing one is reused and
		// saveGame writes it back.
		if (PokerGameSession.ActiveGame == null) {
			PokerGameSession.ActiveGame = new PokerGameSession ();
		}
		game = PokerGameSession.ActiveGame;
		game.setDefaultParams();

		AudioModel.loadSettings();
		audioPanel.init (null, false);

		solver = new PokerSolitaireSolver ();
		// Binding the shared stacks lets getBestHand combine a table stack with the shared cards,
		// as the shared-card loop in scoreStage relies on.
		solver.setupStacks (sharedStacks);

		bestHandCards = new List<Card>(5);
		optimalHandCards = new List<Card>(5);
		playedHandCards = new List<Card>(8);

		Analytics.track ("game Start", "mode", "Poker");

		// prepareView shuffles the deck here, before Start spawns cards from it.
		prepareView();

		TransitionView.HideBlocker (false);
	}

	void Start()
	{
		pokerTimerView.warmup ();

		// Must run before the showInstructions check below, since it sets that flag from the saved
		// seen count.
		getGameParameters();
		computeCardSize();
		// Spawning comes after sizing because prepareVisibleCard scales each card to cardW and
		// cardH.
		spawnCards();

		if (showInstructions) {
			Debug.Log ("Showing FTUE instructions");
			// The first run forces the help view even though input is inactive; dealing then
			// starts from instructionsDone.
			viewHelp (true);
		} else {
			hideHelp (false);
			inputPause ();
			// Later runs pause input and deal after one second.
			StartCoroutine (delayedDeal (1));
		}
	}

	void computeCardSize()
	{
		// Fits the cards into cardFillSpace: the usable area is divided into a grid of cells, then
		// whichever side is too long is shrunk so that width = height × 0.72015655. Example: a
		// 600×1000 area at 95% gives 570×950, cells of 95×95; 95 / 0.72015655 ≈ 131.9 is more than
		// 95, so cardW becomes 95 × 0.72015655 ≈ 68.4 and cardH stays 95.
		Rect	area = cardFillSpace.rect;
		float	maxW = Mathf.Clamp01(stackWidthPct / 100f) * area.width;
		float	maxH = Mathf.Clamp01 (stackHeightPct / 100f) * area.height;

		cardW = maxW / fitCardHCount;
		cardH = maxH / fitCardVCount;

		float ar = 0.72015655f;

		float swapdim_width = cardW / ar;
		if (swapdim_width > cardH)
			cardW = cardH * ar;
		else
			cardH = swapdim_width;

		Vector2 sz = new Vector2 (cardW, cardH);

		RectTransform stack0Trans = (RectTransform)tableStacks [0].mTransform;
		Rect verticalArea = area;
		// The vertical area is the first table stack's height: its anchor span times the fill
		// height, plus its offset difference. Every table and play stack is sized against this
		// same area.
		verticalArea.height = (stack0Trans.anchorMax.y - stack0Trans.anchorMin.y) * verticalArea.height;
		verticalArea.height += stack0Trans.offsetMax.y - stack0Trans.offsetMin.y;

		// Each table stack gets a downward vector of 0.55 card heights as its base vertical
		// offset, e.g. 52.25 for a 95-high card.
		Vector3 vOffsetV = new Vector3 (0f, -sz.y * 0.55f, 0f);

		foreach (CardStack stk in tableStacks) {
			stk.baseOffsetV = vOffsetV;
			stk.updateCardSize (sz, verticalArea);
		}
		foreach (CardStack stk in playStacks) {
			stk.updateCardSize (sz, verticalArea);
		}
		foreach (CardStack stk in sharedStacks) {
			// Shared, draw and done stacks are sized without a vertical area.
			stk.updateCardSize (sz);
		}
		drawStack.updateCardSize (sz);
		doneStack.updateCardSize (sz);

		RectTransform xForm = (RectTransform)dealStack.mTransform;
		// The deal stack's rect is centered on its anchor and exactly one card in size; the drag
		// stack copies it.
		xForm.offsetMax = sz * 0.5f;
		xForm.offsetMin = -xForm.offsetMax;

		RectTransform drag = (RectTransform)dragStack.mTransform;
		drag.offsetMax = xForm.offsetMax;
		drag.offsetMin = xForm.offsetMin;

	}

	void prepareView()
	{
		// The deck is created on first use and reshuffled. The optimal-hand and help views start
		// hidden, and the timer view starts at zero score with the session's round time.
		prepareDeck ();
		optimalHandParent.Deactivate();
		optimalHandHitParent.Deactivate ();
		helpView.gameObject.Deactivate();

		pokerTimerView.setScore (0, false, "");
		setRoundTime (game.roundTime);
		timerReset();
	}

	protected override void timeout()
	{
		// While a stage is being scored the timeout is ignored; moveCard checks timeNow after
		// scoring and ends the game with reason 0 itself.
		if (scoringStage)
			return;

		inputPause ();
		timerPause ();

		audioModel.Play (audioModel.outOfTime);
		pokerTimerView.spawnTimesUp (null);

		// confirmEndGame runs after gameEndDelay; its gameDone guard keeps the summary from
		// opening twice.
		StartCoroutine (Anims.delay (gameEndDelay, () => {
			confirmEndGame (0);
		}));
	}

	protected override void appPaused()
	{
		// Nothing happens once the game is over or while an ad is visible.
		if (gameDone || Ads.Instance.adVisible)
			return;

		base.appPaused ();

		// The pause dialog only appears in match mode, and only when neither the score summary nor
		// the help view is showing.
		if(AppModel.SkillzEnabled == true &&
			scoreSummaryView.gameObject.activeInHierarchy == false &&
			helpView.gameObject.activeInHierarchy == false){
			pauseGameDialog.gameObject.SetActive (true);
			pauseGameDialog.show (false);
		}
		audioModel.PauseMusic(false);
	}

	protected override void appResumed()
	{
		if (helpView.gameObject.activeInHierarchy)
			return;

		// In match mode the resume-on-foreground flags are cleared before the base handler runs.
		if(AppModel.SkillzEnabled == true){
			timeResumeOnForeground = false;
			inputResumeOnForeground = false;
		}

		base.appResumed ();
	}

	public void pauseGame()
	{
		// Ignored while input is already paused, so the dialog cannot open over scoring, help or
		// another dialog.
		if (!isInputActive ())
			return;

		inputPause();
		timerPause ();
		audioModel.PauseMusic (false);

		pauseGameDialog.gameObject.SetActive (true);
		pauseGameDialog.show (true);
	}

	public void unpauseGame()
	{
		inputStart ();
		timerStart ();
		audioModel.ResumeMusic (true);

		// Also closes the end-game dialog if it is open, so both dialogs close together.
		if(endGameDialog.gameObject.activeInHierarchy == true)
			endGameDialog.hide (false);
		pauseGameDialog.hide (true);
	}

	public bool isPauseInputActive()
	{
		return allowPauseOnly;
	}

	public void setPauseOnlyInput()
	{
		allowPauseOnly = true;
	}

	public void clearPauseOnlyInput()
	{
		allowPauseOnly = false;
	}

	protected override void inputStart()
	{
		base.inputStart ();
		allowPauseOnly = false;
	}

	void resetGame()
	{
		undoTrackClear();
		gameDone = false;
		firstInput = false;

		timerReset();
		game.resetScore ();
		pokerTimerView.setScore (game.score, false, "");
		pokerTimerView.setMaxStages (game.stageMax);
		pokerTimerView.setStage (0, 1f, false);

   		audioModel.PlayMusic (audioModel.music, true, true);
		drawStackRemain.text = string.Empty;

		foreach (PokerStackView view in tableStackViews) {
			view.enableActiveArrow (false, false);
		}
		foreach (PokerStackView view in playStackViews) {
			view.enableActiveArrow (false, false);
		}

		bestHandScoreGame = 0;
		bestHandSizeGame = 0;
		bestHandGame.Clear ();
		bestHandTypeGame = PokerGameSession.HandType.HighCard;
	}

	public void prepareDeck()
	{
		//create a randomized deck
		if (deck == null)
			deck = new CardDeck ();
		deck.shuffle (1, -1);
	}

	PlayingCard prepareVisibleCard(Card card)
	{
		// Returns null for a null model card, meaning the deck is exhausted, or when no pooled
		// object or PlayingCard is available; spawnCards stops on null.
		if (card == null)
			return null;

		Vector2 sz = new Vector2 (cardW, cardH);

		//get a pooled appearance to use
		GameObject cardObj = VisibleCards.instance.getCard (this, card);
		if (cardObj != null) {
			cardObj.transform.SetParent (inPlayPanel);

			PlayingCard pCard = cardObj.GetComponent<PlayingCard>();
			if (pCard != null) {
				pCard.setBaseSize();
				pCard.scaleToSize( sz );

				pCard.setColors(cardColorDefault, cardColorImmobile, cardColorHighlight);
				return pCard;
			}
		}
		return null;
	}

	//deal a full game of cards to the deal stack
	void spawnCards()
	{
		bool finished = false;
		// Deals the whole deck into the deal stack face down. Each card is added to the stack
		// before its pickup and drop animation targets that stack.
		do {
			Card modelCard = deck.deal ();
			PlayingCard card = prepareVisibleCard (modelCard);
			if (card == null) {
				finished = true;
				break;
			}

			card.hideFace (false);

			dealStack.addCard (card, true);
			card.pickup (inPlayPanel);
			card.drop (dealStack);

		} while (!finished);
	}

	void resetStackCards( CardStack stack )
	{
		bool finished = false;
		// Empties the stack from the top. Each card is made moveable and face down, detached from
		// whatever stack it claims, and dropped onto the deal stack.
		do {
			PlayingCard card = stack.topCard (true);
			if (card == null) {
				finished = true;
				break;
			}

			card.setMoveable (true, false);

			card.hideFace (false);

			if (card.parentStack != null)
				card.parentStack.removeCard (card);
			dealStack.addCard (card, true);
			card.pickup (inPlayPanel);
			card.drop (dealStack);

		} while (!finished);
	}

	public void resetAllCards()
	{
		// Every stack, including the drag stack, is emptied into the deal stack, and sortToDeck is
		// then given the current deck so the deal stack follows it.
		foreach (CardStack stack in tableStacks) {
			resetStackCards (stack);
		}
		foreach (CardStack stack in playStacks) {
			resetStackCards (stack);
		}
		foreach (CardStack stack in sharedStacks) {
			resetStackCards (stack);
		}
		resetStackCards (dragStack);
		resetStackCards (drawStack);
		resetStackCards (doneStack);
		dealStack.sortToDeck (deck);
	}

	public void shuffleAndDeal()
	{
		// The shuffle comes before gathering the cards, so sortToDeck sees the new order.
		deck.shuffle (1, -1);
		resetAllCards ();
		StartCoroutine (delayedDeal (0));
	}


	IEnumerator delayedDeal( float time )
	{
		// Order matters: reset, optional wait, deal everything to the draw stack, start the first
		// stage, then show the pregame tip.
		resetGame();

		if (time > 0)
			yield return new WaitForSeconds (time);
		yield return dealToDrawStack ();
		yield return beginNextStage ();

		if (tipView != null) {
			tipView.gameObject.Activate();
			tipView.show ();
		}
	}

	//deal the remaining cards in the deal stack to the draw stack
	public IEnumerator dealToDrawStack()
	{
		// Set before the first card moves, so opening help during the deal still counts the cards
		// as dealt.
		cardsDealt = true;
		audioModel.Play(audioModel.deckDealt);
		WaitForSeconds drawWait = new WaitForSeconds (drawCardDelay);

		while (true) {
			PlayingCard card = dealStack.topCard (true);
			if (card == null)
				break;

			card.hideFace (false);
			drawStack.addCard (card, true, true);

			card.pickup (inPlayPanel);
			card.drop (drawStack, true, 0, null, false, true);

			// Cards move one per drawCardDelay, so n cards take n × drawCardDelay seconds, e.g. 40
			// cards at 0.05 take 2 seconds.
			yield return drawWait;
		}
	}

	IEnumerator beginNextStage()
	{
		foreach (PokerStackView view in playStackViews) {
			view.enableActiveArrow (false);
		}
		// The timer and input stay paused while shared and play cards are dealt; they restart only
		// after drawPlayCards finishes.
		timerPause();
		inputPause();

		yield return drawSharedCards ();

		// The stage display is one-based, while the bonus is looked up by the zero-based stage.
		pokerTimerView.setStage(game.stage + 1, game.getBonusForStage( game.stage), true);

		yield return drawPlayCards ();
		timerStart();
		inputStart();
		playStackViews[0].enableActiveArrow (true);
	}

	IEnumerator drawSharedCards()
	{
		//first clear the old shared cards
		WaitForSeconds throwWait = new WaitForSeconds (0.005f);
		// The previous stage's shared cards are thrown to the done stack 0.005 seconds apart
		// before new ones are drawn.
		for (int i = 0; i < sharedStacks.Length; i++) {
			CardStack stack = sharedStacks [i];
			while (stack.numCards () > 0) {
				PlayingCard card = stack.topCard (true);
				card.pickup (inPlayPanel);

				doneStack.addCard (card, true, true);
				card.dropThrow (doneStack, true, 0, inPlayPanel);

				yield return throwWait;
			}
		}

		WaitForSeconds drawWait = new WaitForSeconds (drawSharedCardDelay);
		// Draws one face-down card into each shared stack; this expects the draw stack to hold at
		// least one card per shared stack.
		for (int i = 0; i < sharedStacks.Length; i++) {
			audioModel.PlayRandomPitch(audioModel.dropCard);

			CardStack stack = sharedStacks [i];

			PlayingCard card = drawStack.topCard (true);
			card.hideFace (false);
			stack.addCard (card, true, true);

			card.pickup (inPlayPanel);
			card.drop (stack, true, 0, null, false, true);

			yield return drawWait;
		}
	}

	//deal the play cards to the play stacks
	IEnumerator drawPlayCards()
	{
		WaitForSeconds drawWait = new WaitForSeconds (drawCardDelay);
		// Deals one face-up, moveable card into each play stack in index order, stopping early if
		// the draw stack runs out, and updates the remaining-card label after each card.
		for (int i = 0; i < playStacks.Length; i++) {

			PlayingCard card = drawStack.topCard (true);
			if (card == null)
				break;

			playStacks [i].addCard (card, true);

			audioModel.PlayRandomPitch(audioModel.dropCard);

			card.pickup (inPlayPanel);
			card.dropAndFlip (playStacks [i], 0, true);
			card.setMoveable (true, false);

			inputDelay (drawCardDelay);

			drawStackRemain.text = Formatter.commaSep( drawStack.numCards () );

			yield return drawWait;
		}
		yield return new WaitForSeconds (postDrawDelay);
	}

	void returnPlayCards( int count )
	{
		// Walks the play stacks from index count - 1 down to 0, the reverse of drawPlayCards'
		// order. Each card goes back face down and immovable.
		for (int i = count - 1; i >= 0; i--) {
			PlayingCard card = playStacks [i].topCard (true);
			if (card == null)
				continue;

			drawStack.addCard (card, true);

			audioModel.PlayRandomPitch(audioModel.dropCard);

			card.pickup (inPlayPanel);
			card.dropAndFlip (drawStack, 0, false);

			card.setMoveable (false, false);
		}
		drawStackRemain.text = Formatter.commaSep( drawStack.numCards () );
	}

	IEnumerator revealSharedCard( int revealCount )
	{
		// After a 0.2 second wait, face-down shared cards are flipped in stack order, 0.2 seconds
		// apart, until revealCount are shown. A count of zero would still flip one card, since the
		// check follows the flip; moveCard waits instead of passing zero.
		float sharedWait = 0.2f;
		float revealDelay = 0.2f;
		yield return new WaitForSeconds (sharedWait);

		for (int i = 0; i < sharedStacks.Length; i++) {
			CardStack stack = sharedStacks [i];
			int count = stack.numCards ();
			for (int j = 0; j < count; j++) {
				if (stack.cards [j].faceUp == false) {
					audioModel.PlayRandomPitch(audioModel.flipCard);
					stack.cards [j].showFace (true);
					revealCount--;
					yield return new WaitForSeconds (revealDelay);
					if (revealCount <= 0)
						yield break;
				}
			}
		}
	}

	void hideSharedCard( int count )
	{
		// Undo counterpart of revealSharedCard: starting from the last shared stack, face-up cards
		// are flipped down with no delay until count have been hidden.
		for (int i = sharedStacks.Length - 1; i >= 0; i--) {
			CardStack stack = sharedStacks [i];
			int numCards = stack.numCards ();
			for (int j = 0; j < numCards; j++) {
				if (stack.cards [j].faceUp) {
					audioModel.PlayRandomPitch(audioModel.flipCard);
					stack.cards [j].hideFace (true);
					count--;
					if (count <= 0)
						return;
				}
			}
		}
	}

	public void tapStack( int which )
	{
		if (!isInputActive ())
			return;

		//if the pregame tip is active, hide it
		if (tipView != null)
			tipView.hide ();

		firstInput = true;

		// A table stack that already holds two or more cards refuses the tap; bestHoverStack
		// applies the same limit for drags.
		if (tableStacks [which].numCards () >= 2)
			return;

		//grab the card from whichever playstack has it
		PlayingCard card = null;
		// The card moved is the bottom card of the lowest-index play stack that is not empty.
		for (int i = 0; i < playStacks.Length; i++) {
			if (playStacks [i].numCards () > 0) {
				card = playStacks [i].cards [0];
				break;
			}
		}

		if (card == null)
			return;

		audioModel.Play(audioModel.placeCard);
        AudioModel.TriggerImpact(AudioModel.Impact.Light);

		// Undo is recorded before the move, while parentStack is still the source play stack.
		undoTrackMoveCard (card);
		enableStackHints (false);
		dragStack.removeAll ();

		card.childStack = null;
		StartCoroutine (moveCard (card, tableStackViews [which]));
	}

	public bool tapCard( PlayingCard card ) 
	{
		if (!isInputActive ())
			return false;

		// Tapping a card that sits on a table stack acts as tapping that stack; otherwise false is
		// returned and the tap is not handled here.
		for (int i = 0; i < tableStacks.Length; i++) {
			if (card.parentStack == tableStacks [i]) {
				tapStack (i);
				return true;
			}
		}
		//card is not on a table stack, so do nothing
		return false;
	}

	//colliders blocking drag may stop this from happening
	public bool dragAllowed()
	{
		return true;
	}

	public bool isDraggingCard()
	{
		return dragStack.numCards () > 0;
	}

	public PlayingCard getDragCard()
	{
		if (dragStack.numCards () > 0)
			return dragStack.cards [0];
		return null;
	}

	public void cardFinishedDrop( PlayingCard card )
	{

	}

	//return true if the card can be dragged, or false if it's not allowed to be moved
	public bool pickupCard(PlayingCard card, bool force = false) 	
	{
		// force skips the input and moveable checks.
		if (!force) {
			if (!isInputActive () || !card.moveable)
				return false;
		}
		dragVel = Vector2.zero;
		dragPosPrev = card.mTransform.position;

		if (tipView != null)
			tipView.hide ();

		firstInput = true;

		// A card still held in the drag stack is first sent back to its parent, so only one drag
		// exists at a time.
		if (dragStack.numCards () > 0) {
			PlayingCard dCard = dragStack.cards [0];
			dropCard (dCard, true);
		}

		audioModel.PlayRandomPitch(audioModel.pickupCard);

		// The drag stack copies the source's card offsets and moves to the card's position with z
		// = 0, unless the card is already parented to it.
		if (card.mTransform.parent != dragStack.mTransform) {
			dragStack.copyStackOffsets (card.parentStack);

			dragStack.mTransform.position = new Vector3(card.mTransform.position.x, card.mTransform.position.y, 0);
		}

		card.parentStack.split(card, dragStack);
		card.childStack = dragStack;

		foreach (PlayingCard dCard in dragStack.cards) {
			dCard.pickup (dragStack.mTransform);
		}

		dragStack.updateCards (0, false, null, false);
		enableStackHints (true);
		return true;
	}

	//move a card to wherever the user can release it
	public void dragCard(PlayingCard card)
	{
		card.drag ();
	}

	void dropDragCardToParent( PlayingCard card )
	{
		//move this card back to our originating stack
		if (dragStack.numCards () > 1)
			audioModel.Play (audioModel.dropStack);
		else
			audioModel.Play (audioModel.dropCard);

		// The whole drag stack is appended back to the card's parent, and its cards drop home 0.1
		// seconds apart.
		card.parentStack.addStack (dragStack, false);
		float delay = 0;
		float increment = 0.1f;
		PlayingCard dCard = null;
		while ((dCard = dragStack.topCard (true)) != null) {
			dCard.drop (null, true, delay, inPlayPanel);
			delay += increment;
		}
		card.childStack = null;
	}

	//drop the card exactly where the user released it
	//move the card to the "active" spot if it is close enough
	public void dropCard (PlayingCard card, bool onlyToParent = false)
	{
		enableStackHints (false);

		CardStack best = null;
		if (onlyToParent == false)
			best = bestHoverStack (card);

		//move this card back to our originating stack
		if (best == null || best == card.parentStack) {
			dropDragCardToParent (card);
			return;
		}

		audioModel.Play(audioModel.placeCard);
        AudioModel.TriggerImpact(AudioModel.Impact.Light);

		undoTrackMoveCard (card);
		dragStack.removeAll ();
		card.childStack = null;

		PokerStackView bestPlay = null;
		// The chosen stack is mapped to its view by index; bestHoverStack only returns table
		// stacks.
		for (int i = 0; i < tableStacks.Length; i++) {
			if (best == tableStacks [i]) {
				bestPlay = tableStackViews [i];
				break;
			}
		}
		if (bestPlay == null) {
			Debug.LogFormat ("ERROR - unable to drop card to stack {0}", best);
			return;
		}

		StartCoroutine (moveCard(card, bestPlay));
	}

	void moveStackDone( CardStack fromStack )
	{
		// Throws every card from fromStack to the done stack, throwCardDelay apart, with each
		// sound delayed to match. The loop at the end then walks the newly added done-stack
		// indexes from newest to oldest, calling SetAsLastSibling each time, so index total -
		// numCards ends as the last sibling. For example, with total 10 and numCards 3, indexes 9,
		// 8 and 7 are moved and 7 ends last.
		int numCards = fromStack.numCards ();
		float delay = 0;
		PlayingCard card;
		int count = 0;
		while ((card = fromStack.topCard (true, true)) != null) {
			audioModel.PlayDelayed (audioModel.moveToFoundation, count, delay);
			count++;
			card.pickup (inPlayPanel);
			doneStack.addCard (card, true, true);
			card.dropThrow (doneStack, true, delay, inPlayPanel);

			delay += throwCardDelay;
		}

		int total = doneStack.numCards ();
		for (int i = total - 1; i >= total - numCards; i--) {
			doneStack.cards [i].mTransform.SetAsLastSibling ();
		}
	}

	void solveStack (PokerStackView stackView)
	{
		moveStackDone (stackView.stack);
	}

	//animate the card move
	IEnumerator moveCardToStack( PlayingCard card, CardStack stack )
	{
		audioModel.PlayRandomPitch(audioModel.throwCard);
		// The card is inserted in sorted position, then every card in the target stack is
		// re-dropped so all of them settle into the sorted layout. A card already dropping to this
		// stack is only moved to the end of the sibling order.
		card.parentStack.removeCard (card);
		stack.addCardAndSort (card);
		int count = stack.numCards ();
		for (int i = 0; i < count; i++) {
			PlayingCard dCard = stack.cards [i];
			if (dCard.state == PlayingCard.CardState.DroppingToStack && dCard.parentStack == stack)
				dCard.mTransform.SetAsLastSibling ();
			else {
				dCard.pickup (inPlayPanel);
				dCard.drop (stack, true, 0f, inPlayPanel);
			}
		}
		// Everything above runs synchronously; the iterator ends as soon as it is yielded.
		yield break;
	}

	IEnumerator moveCard (PlayingCard card, PokerStackView stackView)
	{
		// Input stays paused from the move until this coroutine decides whether play continues.
		inputPause ();
		yield return moveCardToStack (card, stackView.stack);

		// The session reports here whether this placement completed the stage.
		bool stageDone = game.scoreCardPlayed();

		int count = 0;
		for (int i = 0; i < playStacks.Length; i++) {
			count += playStacks [i].numCards ();
		}

		// Revealing shared cards and dealing new play cards happen only once every play stack is
		// empty.
		if (count <= 0) {
			//if the round is done, no cards to return, mark for record
			//undo, otherwise cards are revealed and remain part of score
			if (stageDone) {
				undoTrackClear ();
			} else {
				// The undo record mirrors the reveal count used below, so undo hides exactly what
				// was shown. In two-card mode, cardsThisStage == 2 reveals 2 and anything else 1.
				// In three-card mode, 2 reveals 3, under 8 reveals 1, and 8 or more reveals none.
				int revealed = 1;
				if (useThreeCardFlop) {
					if (game.cardsThisStage == 2) //revealing 5th shared card
						revealed = 3;
					else if (game.cardsThisStage < 8) //under 8 "common cards" in play
						revealed = 1;
					else //8th "common card" is an exposed hole card
						revealed = 0;
				} else {
					revealed = game.cardsThisStage == 2 ? 2 : 1;
				}
				// Two drawn cards are recorded; returnPlayCards(2) later takes back the cards in
				// play stacks 1 and 0.
				undoTrackDrawCards (2, revealed);
			}

			//reveal a card of the shared cards
			if (useThreeCardFlop) {
				if (game.cardsThisStage == 2) //revealing 5th shared card
					yield return revealSharedCard (3);
				else if( game.cardsThisStage < 8 ) //under 8 "common cards" in play
					yield return revealSharedCard (1);
				else //8th "common card" is an exposed hole card
					yield return new WaitForSeconds (0.333f);
			} else {
				int revealCount = game.cardsThisStage == 2 ? 2 : 1;
				yield return revealSharedCard (revealCount);
			}

			if (!stageDone) {
				yield return drawPlayCards ();
			}
		}

		if (!stageDone) {
			inputStart ();
			timerStart ();
		} else {
			//the round is done, stop inputs and begin scoring the hand
			setPauseOnlyInput ();
			yield return scoreStage ();
			clearPauseOnlyInput ();

			if (timeNow <= 0) {
				inputPause ();
				timerPause ();
				gameDone = true;
				showGameSummary (0);
			} else {
				game.nextStage ();
				if (game.stage < game.stageMax) {
					yield return beginNextStage ();
				} else {
					inputPause ();
					timerPause ();
					gameDone = true;
					showGameSummary (3);
				}
			}
		}
	}

	int debugHoverStack = -1;

	void OnDrawGizmos()
	{
		if (dragStack.cards.Count > 0) {
			Gizmos.color = Color.green;
			Rect c = dragStack.cards[0].transform.worldRect();
			Gizmos.DrawWireCube (c.center, c.size);

			Gizmos.color = Color.red;
			Gizmos.DrawWireCube (debugHoverRect.center, debugHoverRect.size);
			
			for (int i = 0; i < tableStacks.Length; i++) {
				if (i == debugHoverStack) {
					Gizmos.color = Color.yellow;
				} else {
					Gizmos.color = Color.cyan;
				}
				c = tableStacks [i].transform.worldRect ();
				Gizmos.DrawWireCube (c.center, c.size);
			}
		}
	}

	CardStack bestHoverStack( PlayingCard card )
	{
		//find a stack to snap to as a destination
		//before releasing it, so that it's still a quick
		//operation but still needs some wiggle room

		//we're going to allow many-to-1 snaps within 
		//some proximity radius

		Rect dragRect = card.mTransform.worldRect ();
		dragRect.center += new Vector2 (dragVel.x, dragVel.y);
		debugHoverRect = dragRect;

		float bestOverlap = float.MaxValue;
		CardStack stack = null;
		debugHoverStack = -1;

		for (int i = 0; i < tableStacks.Length; i++) {
			CardStack tStack = tableStacks [i];
			if (tStack == card.parentStack)
				continue;
			if (tStack.numCards () > 1)
				continue;
			Rect hRect = tStack.mTransform.worldRect ();
			float dist = Tools.RectOverlap (dragRect, hRect);
			if (dist >= 0) {
				if (bestOverlap > dist) {
					bestOverlap = dist;
					stack = tStack;
					debugHoverStack = i;
				}
			}
		}

		return stack;
	}

	/// <summary>
	/// score the stage completion before ending a round
	/// check all full hand, nonempty hands in the table for a bonus to the score
	/// </summary>
	/// <returns>The stage.</returns>
	IEnumerator scoreStage()
	{
		// Set first so that timeout and LateUpdate hints stay out of the way for the whole pass.
		scoringStage = true;
		WaitForSeconds handTypeWait = new WaitForSeconds (0.1f);

		// Cards in every table stack after the first are made immovable; the per-stack loop below
		// then sets moveability for each stack's cards in turn.
		for (int i = 1; i < tableStacks.Length; i++) {
			for (int j = 0; j < tableStacks[i].cards.Count; j++) {
				tableStacks [i].cards [j].setMoveable (false, false);
			}
		}

		PokerGameSession.HandType bestHandTypeThisRound = PokerGameSession.HandType.HighCard;
		Card.Value bestHandHighThisRound = Card.Value.Two;

		// All table cards are gathered for the solver's optimal hand, which is shown faded in up
		// to optimalHandAlpha while the stacks are scored.
		playedHandCards.Clear ();
		for (int i = 0; i < tableStacks.Length; i++) {
			CardStack stack = tableStacks [i];
			int count = stack.numCards ();
			for (int j = 0; j < count; j++) {
				playedHandCards.Add (stack.cards [j].model);
			}
		}

		PokerGameSession.HandType optHandType = PokerGameSession.HandType.HighCard;
		Card.Value optHighCard = Card.Value.Two;
		optimalHandCards.Clear ();
		solver.getOptimalHand (playedHandCards, ref optHandType, ref optHighCard, optimalHandCards);

		bool hitOptimal = false;
		if (optimalHandText != null) {
			optimalHandParent.Activate ();
			optimalHandHitParent.Deactivate ();
			optimalHandText.text = PokerGameSession.HandString (optHandType, optHighCard, optimalHandCards);
			optimalHandTitle.color = Colors.alpha (optimalHandColorDefault, 0f);
			optimalHandText.color = optimalHandTitle.color;

			StartCoroutine (Anims.interp (optimalHandFadeTime, 0f, Anims.Modes.EaseInOut, (pct) => {
				optimalHandTitle.color = Colors.alpha (optimalHandColorDefault, pct * optimalHandAlpha);
				optimalHandText.color = Colors.alpha (optimalHandColorDefault, pct * optimalHandAlpha);
			}));
		}

		for (int i = 0; i < tableStacks.Length; i++) {
			CardStack stack = tableStacks [i];

			// Only the stack being scored shows its spot.
			for (int j = 0; j < tableStackViews.Length; j++) {
				tableStackViews[j].enableSpot (j == i);
			}


			PokerGameSession.HandType handType = PokerGameSession.HandType.HighCard;
			Card.Value highCard = Card.Value.Two;
			bestHandCards.Clear();
			solver.getBestHand (stack, ref handType, ref highCard, bestHandCards);
			// The round's best hand is compared by type first, then by high card through
			// Card.CompareValue.
			if (bestHandTypeThisRound < handType) {
				bestHandTypeThisRound = handType;
				bestHandHighThisRound = highCard;
			} else if (bestHandTypeThisRound == handType) {
				if (Card.CompareValue (bestHandHighThisRound, highCard) < 0) {
					bestHandHighThisRound = highCard;
				}
			}

			int handIndex = (int)handType;
			float handPct = Mathf.Clamp01 (handIndex / handRankMax);
			// A kicker applies when the best hand uses fewer than five cards and beats HighCard.
			// For example, a pair uses 2 cards, so the highest PokerValue among the remaining
			// stack and shared cards becomes kickerValue.
			bool hasKicker = bestHandCards.Count < 5 && handIndex > 0;
			int kickerValue = 0;
			Card kickerCard = new Card (Card.Value.Two, Card.Suit.Clubs);
			Transform kickerTransform = null;

			float cardShiftPct = Mathf.Lerp (scoreStackCardShiftRange.x, scoreStackCardShiftRange.y, handPct);
			for (int j = 0; j < stack.cards.Count; j++) {
				PlayingCard card = stack.cards [j];

				// Cards in the best hand are made moveable, brought to the front and shifted by
				// the strength-scaled amount; all other cards are made immovable.
				if (bestHandCards.Contains (card.model)) {
					card.setMoveable (true, false);
					card.mTransform.SetAsLastSibling ();
					card.startShift (cardShiftPct);
				} else {
					if (hasKicker) {
						if (kickerValue < card.model.PokerValue) {
							kickerCard = card.model;
							kickerValue = card.model.PokerValue;
							kickerTransform = card.mTransform;
						}
					}
					card.setMoveable (false, false);
				}
			}

			for (int j = 0; j < sharedStacks.Length; j++) {
				CardStack sstack = sharedStacks [j];
				for (int k = 0; k < sstack.cards.Count; k++) {
					PlayingCard card = sstack.cards [k];
					if (bestHandCards.Contains (card.model)) {
						card.setMoveable (true, false);
						card.startShift (cardShiftPct);
					} else {
						if (hasKicker) {
							if (kickerValue < card.model.PokerValue) {
								kickerCard = card.model;
								kickerValue = card.model.PokerValue;
								kickerTransform = card.mTransform;
							}
						}
						card.setMoveable (false, false);
					}
				}
			}

			yield return handTypeWait;
			// kickerValue stays 0 when there is no kicker.
			float score = game.scoreStackClear (handType, highCard, kickerValue);

			int stackScore = Mathf.RoundToInt(score);
			// The game's best hand compares rounded stack scores and stores a copy of the hand
			// plus the kicker while there is room, so at most five cards for the hands found here.
			if (bestHandScoreGame < stackScore) {
				bestHandScoreGame = stackScore;
				bestHandTypeGame = handType;
				bestHandGame.Clear ();
				for (int j = 0; j < bestHandCards.Count; j++) {
					bestHandGame.Add (bestHandCards [j]);
				}
				if (hasKicker && bestHandGame.Count < 5) {
					bestHandGame.Add (kickerCard);
				}
				bestHandSizeGame = bestHandGame.Count;
			}

			// With a kicker, the stack popup shows the score less kickerValue and a second popup
			// at the kicker card shows the full score.
			if (kickerValue > 0) {
				pokerTimerView.setScoreWithStackBonus (game.score - kickerValue, stack.transform.position, handIndex, i);
				if (kickerTransform != null) {
					pokerTimerView.setScoreForKicker (game.score, kickerTransform.position);
				}
			} else {
				pokerTimerView.setScoreWithStackBonus (game.score, stack.transform.position, handIndex, i);
			}

			switch (handType) {
			case PokerGameSession.HandType.HighCard:
				audioModel.Play (audioModel.clearStackHighCard);
				break;
			case PokerGameSession.HandType.OnePair:
				audioModel.Play (audioModel.clearStackOnePair);
				break;
			case PokerGameSession.HandType.TwoPair:
				audioModel.Play (audioModel.clearStackTwoPair);
				break;
			case PokerGameSession.HandType.ThreeOfAKind:
				audioModel.Play (audioModel.clearStackThreeOfAKind);
				break;
			case PokerGameSession.HandType.Straight:
				audioModel.Play (audioModel.clearStackStraight);
				break;
			case PokerGameSession.HandType.Flush:
				audioModel.Play (audioModel.clearStackFlush);
				break;
			case PokerGameSession.HandType.FullHouse:
				audioModel.Play (audioModel.clearStackFullHouse);
				break;
			case PokerGameSession.HandType.FourOfAKind:
				audioModel.Play (audioModel.clearStackFourOfAKind);
				break;
			case PokerGameSession.HandType.StraightFlush:
				audioModel.Play (audioModel.clearStackStraightFlush);
				break;
			case PokerGameSession.HandType.RoyalFlush:
				audioModel.Play (audioModel.clearStackRoyalFlush);
				break;
			}

			// A hit needs this stack's hand type to be at least the optimal type and the optimal
			// high card not above the round's best high card so far. Only the first hit shows the
			// hit marker and starts the fade; a miss is shown only after the last stack if no
			// stack hit.
			if (handType >= optHandType && Card.CompareValue (optHighCard, bestHandHighThisRound) <= 0) {
				if (hitOptimal == false) {
					hitOptimal = true;
					if (optimalHandHitParent != null)
						optimalHandHitParent.Activate ();
					if (optimalHandText != null) {
						optimalHandTitle.color = Colors.alpha (optimalHandColorHit, optimalHandAlpha);
						optimalHandText.color = optimalHandTitle.color;
					}
					StartCoroutine (Anims.interp (optimalHandFadeTime, optimalHandDelay, Anims.Modes.EaseInOut, (pct) => {
						optimalHandTitle.color = Colors.alpha (optimalHandTitle.color, (1f-pct) * optimalHandAlpha);
						optimalHandText.color = optimalHandTitle.color;
					}, null, ()=>{
						optimalHandParent.Deactivate();
					}));
				}
			} else {
				if (i >= tableStacks.Length - 1 && hitOptimal == false && optimalHandText != null) {
						optimalHandTitle.color = Colors.alpha (optimalHandColorMissed, optimalHandAlpha);
						optimalHandText.color = optimalHandTitle.color;
					StartCoroutine (Anims.interp (optimalHandFadeTime, optimalHandDelay, Anims.Modes.EaseInOut, (pct) => {
						optimalHandTitle.color = Colors.alpha (optimalHandTitle.color, (1f-pct) * optimalHandAlpha);
						optimalHandText.color = optimalHandTitle.color;
					}, null, ()=>{
						optimalHandParent.Deactivate();
					}));					
				}
			}

			// Both waits grow with hand strength, e.g. strength 0.43 gives 0.4 + 0.3 × 0.43 ≈ 0.53
			// seconds of highlight.
			float highlightWaitPct = Mathf.Lerp (scoreStackhighlightWaitRange.x, scoreStackhighlightWaitRange.y, handPct);
			yield return new WaitForSeconds (highlightWaitPct);
			solveStack (tableStackViews [i]);

			float delayPct = Mathf.Lerp (scoreStackDelayRange.x, scoreStackDelayRange.y, handPct);
			yield return new WaitForSeconds (delayPct);
			kickerTransform = null;
		}

		for (int i = 0; i < tableStackViews.Length; i++) {
			tableStackViews[i].enableSpot (false);
		}
		scoringStage = false;
	}

	void enableStackHints( bool enable )
	{
		// Turning hints off also clears every table stack's arrow and spot immediately.
		showStackHint = enable;
		if (!enable)
			clearStackHints ();
	}

	void clearStackHints()
	{
		for (int i = 0; i < tableStackViews.Length; i++) {
			tableStackViews [i].enableActiveArrow (false);
			tableStackViews [i].enableSpot (false);
		}
	}

	void updateStackHints()
	{
		// With nothing dragged, hints switch off and the velocity resets, which ends LateUpdate's
		// calls.
		if (dragStack.numCards () <= 0) {
			enableStackHints (false);
			dragVel = Vector2.zero;
			return;
		}

		PlayingCard card = dragStack.cards [0];
		// Velocity is the card's movement since the last call, flattened to the screen plane.
		dragVel = card.mTransform.position - dragPosPrev;
		dragVel.z = 0;
		dragPosPrev = card.mTransform.position;

		// The chosen stack's arrow and spot are lit and all others cleared, each frame.
		CardStack sel = bestHoverStack (card);
		for (int i = 0; i < tableStacks.Length; i++) {
			bool active = tableStacks [i] == sel;
			tableStackViews [i].enableActiveArrow (active);
			tableStackViews [i].enableSpot (active);
		}
	}

	void Update()
	{

		if (!firstInput) {
			// Until the first tap or pickup, timeBuffer is held at two frames of delta time.
			timeBuffer = Time.deltaTime * 2;
		}

		if (timeFlowing) {
			updateTimer ();
		}
	
		// The space key calls Debug.Break, which pauses the Unity editor.
		if (Input.GetKeyDown("space"))
		{
			Debug.Break();
		}
	}

	void updateTapStacks()
	{
		// Only the first nonempty play stack gets an arrow, and none do while scoring or dragging.
		bool tapsAllowed = !scoringStage && dragStack.numCards () <= 0;
		for (int j = 0; j < playStacks.Length; j++) {
			bool show = false;
			if (tapsAllowed && playStacks [j].numCards () > 0) {
				tapsAllowed = false;
				show = true;
			}
			playStackViews [j].enableActiveArrow (show);
		}
	}

	void LateUpdate()
	{
		// Runs after every Update of the frame.
		if (!scoringStage && showStackHint)
			updateStackHints ();

		updateTapStacks ();
	}

	void undoMoveCard()
	{
		// Undo runs in this order: drawn play cards go back to the draw stack, flipped shared
		// cards turn down, the moved card returns to its source, and the session's card count for
		// the stage drops by one. For example, undoing the move that emptied the play stacks at
		// cardsThisStage 2 in two-card mode returns 2 play cards and hides 2 shared cards.
		inputDelay (drawCardDelay);

		if (undoCardsDrawn > 0) {
			returnPlayCards (undoCardsDrawn);
		}
		if (undoCardsFlopped > 0) {
			hideSharedCard (undoCardsFlopped);
		}

		undoCard.parentStack.removeCard (undoCard);
		undoMoveFrom.addCard (undoCard);
		undoCard.pickup (inPlayPanel);
		undoCard.drop (undoMoveFrom, true);
		game.cardsThisStage--;
	}

	void undoTrackMoveCard( PlayingCard card )
	{
		// Called before a move changes parentStack. It resets the draw and flip counts, which
		// moveCard may set afterwards, and snapshots the score.
		lastAction = UndoAction.MoveCard;
		undoCardsFlopped = 0;
		undoCardsDrawn = 0;
		undoMoveFrom = card.parentStack;
		undoCard = card;
		undoBtn.interactable = true;
		undoScore = game.score;
	}

	void undoTrackDrawCards( int drawn, int flopped )
	{
		undoCardsFlopped = flopped;
		undoCardsDrawn = drawn;
	}

	void undoTrackClear()
	{
		// Used on reset and when a move finishes a stage, since scored cards cannot be brought
		// back.
		lastAction = UndoAction.None;
		undoBtn.interactable = false;
	}

	public void undoLastAction()
	{
		// Only the MoveCard action restores state; in every case the score and remaining-count
		// labels refresh and undo is disabled afterwards.
		if (!isInputActive ())
			return;
		switch (lastAction) {
		case UndoAction.MoveCard:
			game.undoScore (undoScore);
			undoMoveCard ();
			break;
		}

		pokerTimerView.setScore (game.score, true, "");
		drawStackRemain.text = Formatter.commaSep( drawStack.numCards () );
		lastAction = UndoAction.None;
		undoBtn.interactable = false;
	}

	public void hideHelp(bool animated)
	{
		if (helpView == null)
			return;
		helpView.hideInstructions ();
	}

	void toggleActiveCards( bool visible )
	{
		// Fades the CanvasGroup alpha of table, play and shared cards between 0 and 1 over 0.1
		// seconds; cards in the draw and done stacks are left alone.
		inputDelay (0.2f);
		float alphaEnd = visible ? 1f : 0f;
		float alphaStart = 1f - alphaEnd;
		StartCoroutine( Anims.interp(0.1f, 0, Anims.Modes.EaseIn, (pct) => {
			float alpha = Mathf.Lerp(alphaStart, alphaEnd, pct);
			foreach(CardStack stack in tableStacks) {
				foreach(PlayingCard card in stack.cards) {
					CanvasGroup cGroup = card.gameObject.GetComponent<CanvasGroup>();
					if (cGroup != null) {
						cGroup.alpha = alpha;
					}
				}
			}
			foreach(CardStack stack in playStacks) {
				foreach(PlayingCard card in stack.cards) {
					CanvasGroup cGroup = card.gameObject.GetComponent<CanvasGroup>();
					if (cGroup != null) {
						cGroup.alpha = alpha;
					}
				}
			}
			foreach(CardStack stack in sharedStacks) {
				foreach(PlayingCard card in stack.cards) {
					CanvasGroup cGroup = card.gameObject.GetComponent<CanvasGroup>();
					if (cGroup != null) {
						cGroup.alpha = alpha;
					}
				}
			}
		}));
	}

	public void viewHelp( bool forced = false )
	{
		// forced bypasses the input check, as Start needs on the first run.
		if (helpView == null || (!isInputActive() && !forced))
			return;
		inputPause ();
		timerPause ();
		if (cardsDealt) {
			toggleActiveCards (false);
		}
		LoadingScreenView.Hide(true);

		// Bumping the seen count makes getGameParameters skip the automatic instructions on later
		// runs.
		int seenCount = PlayerPrefs.GetInt ("FTUE_seen_Poker", 0);
		PlayerPrefs.SetInt ("FTUE_seen_Poker", seenCount + 1);

		showInstructions = false;
		helpView.showInstructions (this);
	}

	public void instructionsDone()
	{
		// Before the first deal, closing the instructions resets and deals, and delayedDeal starts
		// input itself. Afterwards it restores the card alpha and resumes play.
		if (!cardsDealt) {
			resetAllCards ();
			StartCoroutine (delayedDeal (0));
			return;
		} else if (cardsDealt) {
			toggleActiveCards (true);
		}
		inputStart ();
		timerStart ();
	}

	public void goBack()
	{
		TransitionView.LoadScene (false, AppModel.HomeScene);
	}

	public void requestEndGame()
	{
		// Ignored while input is paused, so the dialog only opens during live play.
		if (!isInputActive ())
			return;

		inputPause ();
		timerPause ();

		audioModel.Play (audioModel.endgameShow);

		endGameDialog.gameObject.SetActive (true);
		endGameDialog.show (true);
	}

	public void cancelEndGame()
	{
		inputStart ();
		timerStart ();
		audioModel.Play (audioModel.endgameHide);
		endGameDialog.hide (true);
	}

	// reasonCodes
	// 0 = timeout
	// 1 = no more moves
	// 2 = manual call to end round
	public void confirmEndGame( int reasonCode )
	{
		if (endGameDialog.gameObject.activeSelf) {
			endGameDialog.hide (true);
		}

		inputPause ();
		timerPause ();

		// gameDone makes the summary open only once, whichever path calls this.
		if (!gameDone) {
			gameDone = true;
			showGameSummary (reasonCode);
		}
	}

	void recordBestHands()
	{
		// The daily record counts only when the stored day of year and year both match today;
		// otherwise it starts from zero.
		DateTime now = DateTime.Now;
		int lastDay = PlayerPrefs.GetInt ("Poker_TopHandScoreTodayDay", -1);
		int lastYear = PlayerPrefs.GetInt ("Poker_TopHandScoreTodayYear", -1);
		if (now.DayOfYear != lastDay || now.Year != lastYear) {
			bestHandScoreToday = 0;
			bestHandSizeToday = 0;
			bestHandToday.Clear ();
			bestHandTypeToday = PokerGameSession.HandType.HighCard;
		} else {
			// Missing keys fall back to the current field values.
			bestHandScoreToday = PlayerPrefs.GetInt ("Poker_TopHandScoreToday", bestHandScoreToday);
			bestHandTypeToday = (PokerGameSession.HandType)PlayerPrefs.GetInt ("Poker_TopHandTypeToday", (int)bestHandTypeToday);
			bestHandSizeToday = PlayerPrefs.GetInt ("Poker_TopHandSizeToday", bestHandSizeToday);
			bestHandToday.Clear ();
			// A hand is stored as a size key plus per-index suit and value keys, e.g. a pair with
			// a kicker uses _S0 to _S2 and _V0 to _V2.
			for (int i = 0; i < bestHandSizeToday; i++) {
				int suit = PlayerPrefs.GetInt ("Poker_TopHandToday_S" + i, (int)Card.Suit.Clubs);
				int value = PlayerPrefs.GetInt ("Poker_TopHandToday_V" + i, (int)Card.Value.Two);
				bestHandToday.Add (new Card ((Card.Value)value, (Card.Suit)suit));
			}
		}

		if (bestHandScoreToday < bestHandScoreGame) {
			bestHandTypeToday = bestHandTypeGame;
			bestHandScoreToday = bestHandScoreGame;
			bestHandSizeToday = bestHandSizeGame;
			bestHandToday.Clear ();
			for (int i = 0; i < bestHandGame.Count; i++) {
				bestHandToday.Add (bestHandGame [i]);
			}
			PlayerPrefs.SetInt ("Poker_TopHandScoreToday", bestHandScoreToday);
			PlayerPrefs.SetInt ("Poker_TopHandTypeToday", (int)bestHandTypeToday);
			PlayerPrefs.SetInt ("Poker_TopHandSizeToday", bestHandSizeToday);
			for (int i = 0; i < bestHandSizeToday; i++) {
				PlayerPrefs.SetInt ("Poker_TopHandToday_S" + i, (int)bestHandToday [i].suit);
				PlayerPrefs.SetInt ("Poker_TopHandToday_V" + i, (int)bestHandToday [i].val);
			}
			PlayerPrefs.SetInt ("Poker_TopHandScoreTodayDay", now.DayOfYear);
			PlayerPrefs.SetInt ("Poker_TopHandScoreTodayYear", now.Year);
		}

		// The all-time record is loaded with no date check and replaced only when this game's best
		// hand scored higher.
		bestHandScoreAlltime = PlayerPrefs.GetInt ("Poker_TopHandScoreAlltime", bestHandScoreAlltime);
		bestHandTypeAlltime = (PokerGameSession.HandType)PlayerPrefs.GetInt ("Poker_TopHandTypeAlltime", (int)bestHandTypeAlltime);
		bestHandSizeAlltime = PlayerPrefs.GetInt ("Poker_TopHandSizeAlltime", bestHandSizeAlltime);
		bestHandAlltime.Clear ();
		for (int i = 0; i < bestHandSizeAlltime; i++) {
			int suit = PlayerPrefs.GetInt ("Poker_TopHandAlltime_S" + i, (int)Card.Suit.Clubs);
			int value = PlayerPrefs.GetInt ("Poker_TopHandAlltime_V" + i, (int)Card.Value.Two);
			bestHandAlltime.Add (new Card ((Card.Value)value, (Card.Suit)suit));
		}

		if (bestHandScoreAlltime < bestHandScoreGame) {
			bestHandTypeAlltime = bestHandTypeGame;
			bestHandScoreAlltime = bestHandScoreGame;
			bestHandSizeAlltime = bestHandSizeGame;
			bestHandAlltime.Clear ();
			for (int i = 0; i < bestHandGame.Count; i++) {
				bestHandAlltime.Add (bestHandGame [i]);
			}
			PlayerPrefs.SetInt ("Poker_TopHandScoreAlltime", bestHandScoreAlltime);
			PlayerPrefs.SetInt ("Poker_TopHandTypeAlltime", (int)bestHandTypeAlltime);
			PlayerPrefs.SetInt ("Poker_TopHandSizeAlltime", bestHandSizeAlltime);
			for (int i = 0; i < bestHandSizeAlltime; i++) {
				PlayerPrefs.SetInt ("Poker_TopHandAlltime_S" + i, (int)bestHandAlltime [i].suit);
				PlayerPrefs.SetInt ("Poker_TopHandAlltime_V" + i, (int)bestHandAlltime [i].val);
			}
		}
	}

	int recordHiScore()
	{
		//track best hand scores and times while breaking down the totals for each game type
		recordBestHands();

		//track score records too
		int topScore = PlayerPrefs.GetInt ("Poker_TopScore", 0);

		int roundScore = Mathf.RoundToInt(game.score);
		if (topScore < roundScore) {
			topScore = roundScore;
			PlayerPrefs.SetInt ("Poker_TopScore", roundScore);
		}

		//get day of year to compare for the daily record
		DateTime now = DateTime.Now;
		int lastDay = PlayerPrefs.GetInt ("Poker_TopScoreTodayDay", -1);
		int lastYear = PlayerPrefs.GetInt ("Poker_TopScoreTodayYear", -1);
		// The daily top resets to zero when the stored day or year differs from today.
		if (now.DayOfYear != lastDay || now.Year != lastYear) {
			topScoreToday = 0;
		} else {
			topScoreToday = PlayerPrefs.GetInt ("Poker_TopScoreToday");
		}

		if (topScoreToday < roundScore) {
			topScoreToday = roundScore;
			PlayerPrefs.SetInt ("Poker_TopScoreToday", topScoreToday);
			PlayerPrefs.SetInt ("Poker_TopScoreTodayDay", now.DayOfYear);
			PlayerPrefs.SetInt ("Poker_TopScoreTodayYear", now.Year);
		}

		return topScore;
	}

	void showGameSummary( int reasonCode )
	{
		if (tipView != null) {
			tipView.hide ();
		}

		int cardsLeft = doneStack.numCards ();
		// The time bonus is applied before the final score is shown, recorded and reported.
		game.scoreBonusTime (cardsLeft, timeNow, timeMax);
		pokerTimerView.setScore (game.score, true, pokerTimerView.getTimerPosition (), "");
		gameDone = true;

		ScoreSummaryView.EndGameReason endReason;
		// Reason codes 0 to 3 map to timeout, no moves, manual and complete; any other value is
		// reported as unknown with the manual sound.
		switch (reasonCode) {
		case 0:
			audioModel.Play (audioModel.gameDoneTimeout);
			endReason = ScoreSummaryView.EndGameReason.Timeout;
			break;
		case 1:
			audioModel.Play (audioModel.gameDoneNoMoves);
			endReason = ScoreSummaryView.EndGameReason.NoMoves;
			break;
		case 2:
			audioModel.Play (audioModel.gameDoneManual);
			endReason = ScoreSummaryView.EndGameReason.Manual;
			break;
		case 3:
			audioModel.Play (audioModel.gameDoneComplete);
			endReason = ScoreSummaryView.EndGameReason.Complete;
			break;
		default:
			audioModel.Play (audioModel.gameDoneManual);
			endReason = ScoreSummaryView.EndGameReason.Unknown;
			break;
		}

		audioModel.PauseMusic (true);

		int topScore = recordHiScore();

		scoreSummaryView.gameObject.SetActive (true);
		scoreSummaryView.setBestHand (bestHandGame, bestHandToday, bestHandAlltime, 
			bestHandScoreGame, bestHandScoreToday, bestHandScoreAlltime, 
			bestHandTypeGame, bestHandTypeToday, bestHandTypeAlltime);
		scoreSummaryView.showAnimated (this, endReason, 
			Mathf.RoundToInt(game.score), Mathf.RoundToInt(game.scoreFromTime), 
			topScore, topScoreToday,
			game.handScores, game.scoredHands);

		bool isCash = false;
		float entryFee = 0f;
		// The entry fee is taken from the last match info and multiplied by 100, using cash for
		// cash matches and points otherwise, e.g. 1.5 becomes 150; it is sent truncated to an int
		// as a string.
		if (TetherSkillzDelegateCommon.lastMatchInfo != null) {
			if (TetherSkillzDelegateCommon.lastMatchInfo.IsCash.HasValue)
				isCash = TetherSkillzDelegateCommon.lastMatchInfo.IsCash.Value;
			if (isCash) {
				if (TetherSkillzDelegateCommon.lastMatchInfo.EntryCash.HasValue)
					entryFee = 100 * (float)TetherSkillzDelegateCommon.lastMatchInfo.EntryCash.Value;
			} else {
				if(TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints.HasValue)
					entryFee = 100 * TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints.Value;
			}
		}


		Dictionary<string, object> gameDoneParams = new Dictionary<string, object> ();
		gameDoneParams.Add ("multiplayer", game.multiplayer ? 1 : 0);
		gameDoneParams.Add ("score", Mathf.RoundToInt (game.score));
		gameDoneParams.Add ("reason", endReason.ToString ());
		gameDoneParams.Add ("isCash", isCash);
		gameDoneParams.Add ("entryFee", ((int)entryFee).ToString());
	
		Analytics.track ("game Done Poker", gameDoneParams);
	}

	public void saveGame()
	{
		// Coroutines stop first, so no scoring or dealing continues during the transition.
		StopAllCoroutines ();

		audioModel.StopMusic (false);

		// The session is written to both static slots so the next scene can read it.
		var toSave = game;
		PokerGameSession.ActiveGame = toSave;
		GameSession.ActiveGame = toSave;

		// During a match, the blocker callback reports the rounded score and no home scene is
		// loaded here.
		if (MultiplayerModel.IsMatchInProgress ()) {
			TransitionView.ShowBlocker (transitionColor, () => {
				audioModel.StopTrailingSounds();
				//we just need to force send it off so it can be provided to the delegate at the end of the match
				MultiplayerModel.ReportScore( Mathf.RoundToInt(game.score) );
			}, true);
			return;
		}

		audioModel.StopTrailingSounds ();
		TransitionView.LoadScene (true, AppModel.HomeScene, transitionColor);
	}

	public void startNewGame()
	{
		StopAllCoroutines ();
		shuffleAndDeal ();
	}

	void getGameParameters()
	{
		// In a multiplayer match, each rule is read by name from the match rules and handed to the
		// session. The round time is applied from the session whether or not rules were found.
		if (MultiplayerModel.IsMatchInProgress ()) {
			Dictionary<string,string> rules = MultiplayerModel.GetMatchRules ();
			if (rules != null) {
				float RoundTime = Tools.getFloat ("RoundTime", rules);
				float ScoreTimeRemain = Tools.getFloat ("ScoreTimeRemain", rules);
				float ScoreMultStage1 = Tools.getFloat ("ScoreMultStage1", rules);
				float ScoreMultStage2 = Tools.getFloat ("ScoreMultStage2", rules);
				float ScoreMultStage3 = Tools.getFloat ("ScoreMultStage3", rules);
				float ScoreMultStage4 = Tools.getFloat ("ScoreMultStage4", rules);
				float ScoreHandOnePair = Tools.getFloat ("ScoreHandOnePair", rules);
				float ScoreHandTwoPair = Tools.getFloat ("ScoreHandTwoPair", rules);
				float ScoreHandThreeOfAKind = Tools.getFloat ("ScoreHandThreeOfAKind", rules);
				float ScoreHandStraight = Tools.getFloat ("ScoreHandStraight", rules);
				float ScoreHandFlush = Tools.getFloat ("ScoreHandFlush", rules);
				float ScoreHandFullHouse = Tools.getFloat ("ScoreHandFullHouse", rules);
				float ScoreHandFourOfAKind = Tools.getFloat ("ScoreHandFourOfAKind", rules);
				float ScoreHandStraightFlush = Tools.getFloat ("ScoreHandStraightFlush", rules);
				float ScoreHandRoyalFlush = Tools.getFloat ("ScoreHandRoyalFlush", rules);
				game.addSolitaireParams (
					RoundTime, 
					ScoreTimeRemain, 
					ScoreMultStage1,
					ScoreMultStage2,
					ScoreMultStage3,
					ScoreMultStage4, 
					ScoreHandOnePair,
					ScoreHandTwoPair,
					ScoreHandThreeOfAKind,
					ScoreHandStraight,
					ScoreHandFlush,
					ScoreHandFullHouse,
					ScoreHandFourOfAKind,
					ScoreHandStraightFlush,
					ScoreHandRoyalFlush
				);
			}
		}
		setRoundTime (game.roundTime);
		int seen = PlayerPrefs.GetInt ("FTUE_seen_Poker", 0);
		// Instructions show automatically only when the saved seen count is zero or less.
		showInstructions = seen <= 0;
	}

	/// <summary>
	/// Written by bestHoverStack and drawn by OnDrawGizmos.
	/// </summary>
	Rect debugHoverRect = new Rect();
}
