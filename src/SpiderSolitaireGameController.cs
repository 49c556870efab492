/*
 * Runs a timed Spider Solitaire round in Unity. It builds a model deck of six Spades suits, spawns
 * a visible card for each model card into a deal stack, and deals those cards to the table stacks
 * and a draw pile. Player input arrives through the card delegate callbacks (pickupCard, dragCard,
 * dropCard, tapCard). These move runs through the shared dragStack, keep a one-step undo record,
 * then call updateCardsMoved, which refreshes which cards may move and asks the solver for
 * completed runs to throw to doneStack and score through the shared session. Auto-solve, timeout
 * or the END button all finish in confirmEndGame, which totals the score, stores high scores in
 * PlayerPrefs and shows the summary; input and the timer are paused and resumed as a pair around
 * dialogs, help and dealing.
 */
using UnityEngine;
using System.Collections;
using System;
using Firebase.Analytics;
using UnityEngine.UI;

/// <summary>
/// Serves as the card, instruction-view and game-controller delegate, and takes its timer and input
/// pause/resume machinery from TimedGameController.
/// </summary>
public class SpiderSolitaireGameController : TimedGameController, ICardGameDelegate, IInstructionViewDelegate, IGameControllerDelegate {
	/// <summary>
	/// Set in Awake, so it refers to the most recently awakened controller.
	/// </summary>
	public static SpiderSolitaireGameController instance;

	/// <summary>
	/// Only None and MoveStack are ever assigned in this class, and undoLastAction acts only on
	/// MoveStack.
	/// </summary>
	private enum UndoAction {
		None,
		MoveStack,
		RedrawWaste,
		DrawCards
	}

    public InstructionsView helpView;
    public ScoreSummaryView scoreSummaryView;
    public AlertDialog endGameDialog;
    public AlertDialog pauseGameDialog;

	public SpiderSolitaireGameSession solGame;
    private SpiderSolitaireSolver solver;

    public SpiderGameTimerView spiderTimerView;

    public SolitaireAudioModel audioModel;
    public AudioPanel audioPanel;

    /// <summary>
    /// Chooses which percentage pair computeCardSize applies to the table grid's frame.
    /// </summary>
    public bool layoutTall = true;

    public float drawCardDelay = 0.05f;
    public float dropCardDelay = 0.025f;
    public float solveCardDelay = 0.1f;
    public float throwCardDelay = 0.1f;
    
	/// <summary>
	/// In the tall layout computeCardSize applies this to both the grid height and width. In either
	/// layout it also sets the share of canvas width that the card columns may use.
	/// </summary>
	public float stackWidthPct = 95;
    public float stackHeightPct = 95f;

	public float stackWidthPctWide = 95f;
    public float stackHeightPctWide = 22f;

    /// <summary>
    /// The usable grid width is divided by this to get one card width, and it also sets how many
    /// gaps the spare width is split into.
    /// </summary>
    public float fitCardStackCount = 8;

    public float gameEndDelay = 2f;

    public Anims.Modes cardFlipMode = Anims.Modes.EaseInOut;
    public float cardFlipSpeed = 0.25f;
    
    public bool showInstructions = true;
    public Color transitionColor = Colors.green();

    /// <summary>
    /// One-step undo record. The undoTrack methods write it just before a move, undoLastAction
    /// consumes it, and undoTrackClear disables it whenever an action cannot be reversed.
    /// </summary>
    private UndoAction lastAction;
    private float undoScore;
    /// <summary>
    /// Holds references to the cards of the last recorded move so undoMoveStack knows which cards
    /// to take back. computeCardSize sizes its rect to one card.
    /// </summary>
    public CardStack undoStack;
    private CardStack undoMoveFrom;
    private CardStack undoMoveTo;
    private bool undoMoveFlippedCard;

    public Button undoBtn;
    public Button drawBtn;
    public Button endBtn;

    private Vector2 touchPos;

    public GameObject inPlayPanel;

    public float cardW;
    public float cardH;

    public GridLayoutGroup tableStackGrid;
    public GridLayoutGroup drawStackGridH;
    public GridLayoutGroup drawStackGridV;

    public CardDeck deck;

    public CardStack dealStack;
    public CardStack doneStack;
    /// <summary>
    /// Temporary stack for the run being dragged or auto-moved. Every completed drop or solve
    /// empties it with removeAll.
    /// </summary>
    public CardStack dragStack;

    /// <summary>
    /// Only the first entry receives the undealt remainder of the deck, and only it is counted by
    /// updateDrawsRemaining.
    /// </summary>
    public CardStack[] drawStacks;
    public CardStack[] tableStacks;

    public RectTransform scorePanel;

    public Image drawStackGlow;
    public Text drawStackCost;
    public Text drawStackCostLabel;

    public Text drawsRemainLabel;
    public Text drawsRemainValue;

    /// <summary>
    /// Set at the start of delayedDeal. instructionsDone uses it to choose between dealing a fresh
    /// game and resuming the one in progress.
    /// </summary>
    public bool cardsDealt = false;
    public bool gameDone = false;

    /// <summary>
    /// Written by recordHiScore and read immediately afterwards for the score summary.
    /// </summary>
    private int topScoreToday;

    /// <summary>
    /// False from the start of each deal until the first pickup or tap. While false, Update keeps
    /// refreshing timeBuffer.
    /// </summary>
    private bool firstInput = false;

    //==============================================================
    // Unity methods
    //==============================================================
    private void Awake() {
        instance = this;

        // Unity reports only a single touch from here on.
        Input.multiTouchEnabled = false;

        Ads.Instance.reset();
        // The session object survives between scenes. It is created only when none exists, and
        // setDefaultParams is applied to it either way.
        if (SpiderSolitaireGameSession.ActiveGame == null) {
            SpiderSolitaireGameSession.ActiveGame = new SpiderSolitaireGameSession();
        }
        solGame = SpiderSolitaireGameSession.ActiveGame;
        solGame.setDefaultParams();

        AudioModel.loadSettings();
        audioPanel.init(null, true);

        solver = new SpiderSolitaireSolver();
        // The solver receives the live stack arrays, so its checks always see the current card
        // layout.
        solver.setupStacks(tableStacks, drawStacks);

        Analytics.track("game Start", "mode", "spider");

        // prepareView builds and shuffles the model deck, which Start later turns into visible
        // cards.
        prepareView();
    }

	// Use this for initialization
	void Start () {

        timerView.warmup();
        // Must run before the showInstructions test below, because it may switch instructions on
        // for a first-time player and may take the round time from match rules.
        getGameParameters();

        computeCardSize();

        // Comes after computeCardSize because dealCard scales each new card to cardW and cardH.
        spawnCards();
        undoTrackClear();

        gameDone = false;


		// First-run path. viewHelp is forced because input is not active yet, and dealing waits
		// until instructionsDone.
		if (showInstructions) {
            viewHelp(true);
		} else {
			hideHelp(false);

            // Input stays paused through the one-second wait and the deal; delayedDeal restarts it
            // once the cards are out.
            inputPause();

            StartCoroutine(delayedDeal(1f));

		}
        
	}
	
	// Update is called once per frame
	void Update () {
        if (!firstInput) {
            // Until the player first touches a card, timeBuffer is reset each frame to two frames'
            // worth of time.
            timeBuffer = Time.deltaTime * 2f;
        }


        if (timeFlowing) {
			updateTimer();
		}

		if(Input.GetKeyDown("space")) {
			// Pressing space pauses the player when running in the Unity editor.
			Debug.Break();
		}

	}

    /// <summary>
    /// Refreshes the layout of every draw and table stack.
    /// </summary>
    private void updateCardStacks() {
        foreach (CardStack stack in drawStacks) {
            stack.updateCards();
        }
        foreach (CardStack stack in tableStacks) {
            stack.updateCards();
        }
    }

    /// <summary>
    /// Rescales every card in the stack to the current cardW by cardH.
    /// </summary>
    private void rescaleCardStack(CardStack stack) {
        Vector2 currentCardSize = new Vector2(cardW, cardH);
        foreach (PlayingCard card in stack.cards) {
            card.scaleToSize(currentCardSize);
        }
    }

    private void rescaleAllCards() {
        foreach (CardStack stack in drawStacks) {
            rescaleCardStack(stack);
        }
        foreach (CardStack stack in tableStacks) {
            rescaleCardStack(stack);
        }
    }

    //==============================================================
    // Abstracts
    //==============================================================
    protected override void timeout() {
        // Shows the time-up banner, then ends the round with reason 0 after gameEndDelay seconds.
        timerView.spawnTimesUp();

        StartCoroutine(Anims.delay(gameEndDelay, () => {
            confirmEndGame(0);// 0 == timeout
        }));
        
    }

    protected override void appPaused() {
        // Nothing is paused after the round has ended or while an ad is on screen.
        if (gameDone || Ads.Instance.adVisible) { return; }
        base.appPaused();

        audioModel.PauseMusic();
        // The pause dialog opens only in Skillz mode, and only when neither the score summary nor
        // the help view is showing.
        if (AppModel.SkillzEnabled && !scoreSummaryView.gameObject.activeInHierarchy && !helpView.gameObject.activeInHierarchy) {
            pauseGameDialog.gameObject.SetActive(true);
            pauseGameDialog.show(false);
        }
    }

    protected override void appResumed() {
        // While help is open, the base resume is skipped; instructionsDone restarts input and the
        // timer instead.
        if (helpView.gameObject.activeInHierarchy) {
            return;
        }
        if (AppModel.SkillzEnabled) {
            // Clearing these flags before base.appResumed runs means it sees them as false in
            // Skillz mode.
            timeResumeOnForeground = false;
            inputResumeOnForeground = false;
        }
        base.appResumed();
    }

    public void pauseGame() {
        // Does nothing when input is already paused, for example while another dialog or a deal
        // holds it.
        if (!isInputActive()) {
            return;
        }

        inputPause();
        timerPause();

        audioModel.PauseMusic();

        pauseGameDialog.gameObject.SetActive(true);
        pauseGameDialog.show(true);
    }

    public void unpauseGame() {
        inputStart();
        timerStart();

        audioModel.ResumeMusic(true);

        // Resuming also closes an end-game dialog left open behind the pause dialog.
        if (endGameDialog.gameObject.activeInHierarchy) {
            endGameDialog.hide(false);
        }

        pauseGameDialog.hide(true);
    }


    //==============================================================
    // Main methods
    //==============================================================


    private IEnumerator delayedDeal(float time) {
        // Restarts the timebuffer refresh in Update for the new deal.
        firstInput = false;
        audioModel.PlayMusic(audioModel.music, true, true, 0);
        
        // Set before the wait, so a help view opened during the delay fades the cards and
        // instructionsDone resumes rather than deals again.
        cardsDealt = true;

		if (time > 0) {
            yield return new WaitForSeconds(time);
        }


		// Undo, the end flag, the timer and the score are reset only after the wait, just before
		// the cards move.
		undoTrackClear();
        gameDone = false;
		timerReset();

        solGame.resetScore();
        spiderTimerView.setScore(solGame.score, false);
        spiderTimerView.setStacks(0, false, Vector3.zero);

        // Yielding the nested enumerator makes this coroutine wait until every dealt card has been
        // dropped.
        yield return dealFromDrawStack();

        updateDrawsRemaining();

        inputStart();
		timerStart();
	}

	/// <summary>
	/// Creates the model deck if needed, then appends six Spades suits and shuffles. Each call
	/// appends six more suits to the same deck; prepareView calls it once from Awake.
	/// </summary>
	public void prepareDeck() {
        if (deck == null) {
            deck = new CardDeck();
        }

        if (deck != null) {
            for (int i = 0; i < 6; i++) {
                deck.addSuit(Card.Suit.Spades);
            }
            deck.shuffle(0, -1);
        }
    }

	/// <summary>
	/// Turns a model card into a visible card from VisibleCards, parented to inPlayPanel and scaled
	/// to the current card size. Returns null for a null model card, or when no object or
	/// PlayingCard component comes back.
	/// </summary>
	private PlayingCard dealCard(Card card) {
        if (card == null) {
            return null;
        }

		Vector2 currentCardSize = new Vector2(cardW, cardH);
		GameObject cardObj = VisibleCards.instance.getCard(this, card);
		if (cardObj != null) {
			PlayingCard visCard = cardObj.GetComponent<PlayingCard>();
            if (visCard != null) {
                visCard.mTransform.SetParent(inPlayPanel.transform);
                visCard.setBaseSize();
				visCard.scaleToSize(currentCardSize);
                return visCard;
            }
        }
        return null;
    }

    public void shuffleAndDeal() {
        // Reshuffles the 78-card model deck before the cards are pulled back and sorted to it.
        deck.shuffle(0, -1);
        resetAllCards();
        StartCoroutine(delayedDeal(0));
    }


    /// <summary>
    /// Draws model cards until dealCard returns null, which happens when the deck has nothing left
    /// or a card cannot be spawned.
    /// </summary>
    public void spawnCards() {
		bool cardMade = false;
		do {
			Card modelCard = deck.deal();
			PlayingCard spawnedCard = dealCard(modelCard);

			if (spawnedCard == null) {
				cardMade = true;
				continue;
			}
			// Each card is placed face down on dealStack, and the pickup/drop pair snaps it to its
			// place in that stack.
			spawnedCard.hideFace(false);
			dealStack.addCard(spawnedCard, true, false);

            //reset the card position/move it to it's new stack
            spawnedCard.pickup(inPlayPanel.transform, 0);
            spawnedCard.drop(dealStack, false);
		}
		while (!cardMade);
    }

    /// <summary>
    /// Deals from dealStack and yields drawCardDelay between cards. With ten table stacks and 78
    /// cards, 30 + 6 + 10 = 46 cards go to the table and the other 32 go to the draw pile.
    /// </summary>
    public IEnumerator dealFromDrawStack() {
        // Cards
		PlayingCard spawnedCard;

        audioModel.Play(audioModel.deckDealt);

        foreach (PlayingCard card in dealStack.cards) {
			// Cards are made moveable before they leave the deal stack; updateCardsMoved at the
			// end recomputes this for the table.
			card.setMoveable(true, false);
		}

        WaitForSeconds drawWait = new WaitForSeconds(drawCardDelay);

        // Three face-down rounds, one card per table stack per round.
        for (int c = 0; c < 3; c++) {
            for (int i = 0; i < tableStacks.Length; i++) {
                spawnedCard = dealStack.topCard(true);
                if (spawnedCard != null) {
                    spawnedCard.hideFace(false);
                    tableStacks[i].addCard(spawnedCard, true, false);

                    spawnedCard.pickup(inPlayPanel.transform, 0);
                    spawnedCard.drop(tableStacks[i]);
                    yield return drawWait;
                }  
            }
        }

        // One more face-down card for each of the first six table stacks, so there must be at
        // least six.
        for (int i = 0; i < 6; i++) {
            spawnedCard = dealStack.topCard(true);
            if (spawnedCard != null) {
                spawnedCard.hideFace(false);
                tableStacks[i].addCard(spawnedCard, true, false);

                spawnedCard.pickup(inPlayPanel.transform, 0);
                spawnedCard.drop(tableStacks[i]);
                yield return drawWait;
            }
        }

        // Last round: one face-up card on every table stack.
        for (int i = 0; i < tableStacks.Length; i++) {
            spawnedCard = dealStack.topCard(true);
            if (spawnedCard != null) {
                spawnedCard.showFace();
                tableStacks[i].addCard(spawnedCard, true, false);

                spawnedCard.pickup(inPlayPanel.transform, 0);
                spawnedCard.drop(tableStacks[i]);
                yield return drawWait;
            }
        }


        // Everything left in dealStack goes face down onto the first draw stack.
        while ((spawnedCard = dealStack.topCard(true)) != null) {
            spawnedCard.hideFace(false);
            drawStacks[0].addCard(spawnedCard, true, true);

            spawnedCard.pickup(inPlayPanel.transform, 0);
            spawnedCard.drop(drawStacks[0]);
            yield return drawWait;
        }
        


        // Sets the moveable flags for the fresh layout and lets the solver inspect it.
        updateCardsMoved();
    }

    /// <summary>
    /// Ignored while input is paused. A draw cannot be undone, so any earlier move record is
    /// dropped.
    /// </summary>
    public void requestDrawStack(int stack) {
        if (isInputActive()) {
            drawCards(stack);

            undoTrackClear();
            updateCardsMoved();
        }
    }
    
    /// <summary>
    /// Moves one card from the chosen draw stack onto each table stack in order, stopping early
    /// when the draw stack runs out. Each card flips as it lands, drawCardDelay later than the one
    /// before. Returns the number of cards moved; an out-of-range index moves none.
    /// </summary>
    private int drawCards(int stackIndex) {
        int cardsDrawn = 0;

        if (stackIndex >= 0 && drawStacks.Length > stackIndex) {
            CardStack drawStack = drawStacks[stackIndex];
            float delay = 0;
            foreach (CardStack stack in tableStacks) {
                PlayingCard card = drawStack.topCard(true);
                if (card == null) {
                    break;
                }
                AudioModel.TriggerImpact(AudioModel.Impact.Light);
                stack.addCard(card, true, false);

                card.pickup(inPlayPanel.transform, 0);
                card.dropAndFlip(stack, delay, true);

                delay += drawCardDelay;
                stack.updateCards(0, true);

                cardsDrawn++;
            }


            // Blocks input for the whole stagger. With ten cards and drawCardDelay 0.05, that is
            // 0.5 seconds.
            inputDelay(delay);
            if (cardsDrawn > 0) {
                audioModel.Play(audioModel.draw3);
            }
            }
        updateDrawsRemaining();
        return cardsDrawn;
    }

    /// <summary>
    /// Shows how many draws are left, rounding up. With 32 cards and 10 table stacks, 3.2 rounds up
    /// to 4 (draws of 10, 10, 10 and 2). An empty pile blanks both labels.
    /// </summary>
    private void updateDrawsRemaining() {
        if (drawsRemainValue != null) {
            int drawCards = drawStacks[0].numCards();
            int drawStackCount = tableStacks.Length;
            int drawsRemain = Mathf.CeilToInt((float)drawCards / drawStackCount);
            if (drawsRemain <= 0) {
                drawsRemainLabel.text = "";
                drawsRemainValue.text = "";
            } else {
                drawsRemainLabel.text = "Draws\nRemain";
                drawsRemainValue.text = drawsRemain.ToString();
            }

        }
    }

    /// <summary>
    /// Pops cards off the top of the stack until it is empty, putting each one face down back on
    /// dealStack.
    /// </summary>
    private void resetStackCards(CardStack stack) {
        bool cardMade = false;
        do {
            PlayingCard card = stack.topCard(true);
            if (card == null) {
                cardMade = true;
                continue;
            }
            card.hideFace(false);
            dealStack.addCard(card, true, false);

            card.pickup(inPlayPanel.transform, 0);
            card.drop(dealStack, false);
        }
        while (!cardMade);
    }
    /// <summary>
    /// Empties every table stack, draw stack and the done stack into dealStack, then calls
    /// sortToDeck with the model deck. It is used before every redeal.
    /// </summary>
    public void resetAllCards() {
        int s;
        for (s = 0; s < tableStacks.Length; s++) {
            resetStackCards(tableStacks[s]);
        }

        for (s = 0; s < drawStacks.Length; s++) {
            resetStackCards(drawStacks[s]);
        }
        resetStackCards(doneStack);

        dealStack.sortToDeck(deck);
    }

    /// <summary>
    /// Sizes the cards so fitCardStackCount columns fit in the canvas width, clamped so one card
    /// also fits in the percentage of the table grid frame allowed by the current layout. It then
    /// applies that size and the spacing to the three grids and to every stack.
    /// </summary>
    private void computeCardSize() {
        Rect canvasFrame = ((RectTransform)transform).rect;
        float availW = (float)Screen.width;
        float availH = (float)Screen.height;

		if(layoutTall) {
            Rect tableStackGridFrame = ((RectTransform)tableStackGrid.transform).rect;
            availH = Mathf.Clamp01(stackWidthPct / 100f) * tableStackGridFrame.height;
            availW = Mathf.Clamp01(stackWidthPct / 100f) * tableStackGridFrame.width;
                            
		} else {
            Rect tableStackGridFrame = ((RectTransform)tableStackGrid.transform).rect;
            availH = Mathf.Clamp01(stackHeightPctWide / 100f) * tableStackGridFrame.height;
            availW = Mathf.Clamp01(stackWidthPctWide / 100f) * tableStackGridFrame.width;
        }

        // Aspect ratio of each card frame
        float cardRatioNormal = 0.72015655f;

        // Available space for grid
        float gridSpaceAvail = Mathf.Clamp01(stackWidthPct / 100f) * canvasFrame.width;
        // Canvas width left outside the card columns; it becomes the horizontal spacing below.
        float gridSpaceRemain = canvasFrame.width - gridSpaceAvail;

        // Ideal grid card size
        cardW = gridSpaceAvail / fitCardStackCount;
        // cardRatioNormal is width over height. With a 1000-wide canvas and 95 percent, the avail
        // width is 950 and cardW = 950 / 8 = 118.75, so cardH ≈ 118.75 / 0.72015655 ≈ 164.9.
        cardH = cardW / cardRatioNormal;

        // Clamp the size to max space if needed
        if (cardW > availW) {
            cardW = availW;
            cardH = cardW / cardRatioNormal;
            gridSpaceAvail = cardW * fitCardStackCount;
        }
        if (cardH > availH) {
            cardH = availH;
            cardW = cardH * cardRatioNormal;
            gridSpaceAvail = cardW * fitCardStackCount;
        }

        Vector2 cardSize = new Vector2(cardW, cardH);
        // The spare width is split into one more gap than there are columns. With 50 left over and
        // 8 columns, each gap is 50 / 9 ≈ 5.56; the vertical gap is fixed at 5.
        Vector2 cardSpace = new Vector2(gridSpaceRemain / (fitCardStackCount + 1), 5f);

        tableStackGrid.cellSize = cardSize;
        drawStackGridH.cellSize = cardSize;
        drawStackGridV.cellSize = cardSize;
        tableStackGrid.spacing = cardSpace;
        drawStackGridH.spacing = cardSpace;
        drawStackGridV.spacing = cardSpace;

        // Table, deal and done stacks also receive the grid's world rect along with the card size.
        Rect tableStackGridWorldFrame = tableStackGrid.transform.worldRect();

        for (int i = 0; i < drawStacks.Length; i++) {
            drawStacks[i].updateCardSize(cardSize);
        }

        for (int i = 0; i < tableStacks.Length; i++) {
            tableStacks[i].updateCardSize(cardSize, tableStackGridWorldFrame);
        }

        dealStack.updateCardSize(cardSize, tableStackGridWorldFrame);
        doneStack.updateCardSize(cardSize, tableStackGridWorldFrame);

        // The drag and undo stacks get a rect exactly one card in size, centred on their anchor.
        RectTransform dragTransform = (RectTransform)dragStack.mTransform;
        dragTransform.offsetMax = cardSize * 0.5f;
        dragTransform.offsetMin = -dragTransform.offsetMax;

        RectTransform undoTransform = (RectTransform)undoStack.mTransform;
        undoTransform.offsetMax = cardSize * 0.5f;
        undoTransform.offsetMin = -undoTransform.offsetMax;

    }

	/// <summary>
	/// Builds the deck, hides help, and zeroes the score and stack counters and the timer before
	/// the first frame.
	/// </summary>
	private void prepareView() {
        prepareDeck();
        
        if (helpView != null) {
            helpView.gameObject.SetActive(false);
        }

        spiderTimerView.setScore(0, false);
        spiderTimerView.setStacks(0, false, Vector3.zero);

        timerReset();
	}

    public bool dragAllowed() {
        return isInputActive();
    }

    public bool isDraggingCard() {
        return (dragStack.numCards() > 0);
    }

    /// <summary>
    /// Index 0 is the card the player grabbed, i.e. the lowest card of the dragged run.
    /// </summary>
    public PlayingCard getDragCard() {
        if (dragStack.numCards() > 0) {
            return dragStack.cards[0];
        } 
        return null;
    }

    /// <summary>
    /// Nothing needs to happen when an individual card finishes its drop animation.
    /// </summary>
    public void cardFinishedDrop(PlayingCard card) {}

    public Transform pickupStack(CardStack stack) {
        return inPlayPanel.transform;
    }

    /// <summary>
    /// Every drop plays a randomly pitched sound, and cards are always reparented to the play
    /// panel.
    /// </summary>
    public Transform dropStack(CardStack stack) {
        audioModel.PlayRandomPitch(audioModel.dropStack);
        return inPlayPanel.transform;
    }

    /// <summary>
    /// Splits the touched card and every card above it off its stack into dragStack. Returns false
    /// only when input is paused and the call is not forced; the solve routines force it.
    /// </summary>
    public bool pickupCard(PlayingCard card, bool forced = false) {
        if (!isInputActive() && !forced) {
            return false;
        }

        // Marks that the player has touched the game, which stops Update from refreshing
        // timeBuffer.
        firstInput = true; //for advancing time

        // A run still held from an unfinished drag is dropped first, so dragStack only ever holds
        // one run.
        if (dragStack.numCards() > 0) {
            PlayingCard dragCard = dragStack.cards[0];
            Debug.Log("Dropping drag stack to pickup a new one", card.gameObject);
            dropCard(dragCard);
        }

        audioModel.PlayRandomPitch(audioModel.pickupCard);

        // Add card to drag stack if it has a parent - creates a split to parent from the card and up
        if (card.parentStack != null) {
            // Clear out drag stack if it contains cards leftover from a previous drag and drop attempt
            if(card.mTransform.parent == dragStack.mTransform) {
                if (!dragStack.isBot(card)) {
                }
            } else {
                // A fresh drag copies the source stack's card offsets and moves dragStack onto the
                // grabbed card, so the run keeps its spacing and does not jump.
                dragStack.copyStackOffsets(card.parentStack);
                dragStack.mTransform.position = new Vector3(card.mTransform.position.x, card.mTransform.position.y, 0);

            }
            card.parentStack.split(card, dragStack);
            // childStack links the grabbed card to the run; bestDropStack and dropCard rely on it
            // and reset it after each drop.
            card.childStack = dragStack;

            foreach (PlayingCard chCard in dragStack.cards) {
                chCard.pickup(dragStack.mTransform);
            }
            dragStack.requestReorder();
            dragStack.updateCards(0, false);

        } else {
            // A card with no stack is picked up alone.
            card.childStack = null;
            card.pickup(inPlayPanel.transform);
        }

        return true;
    }

    public void dragCard(PlayingCard card) {
        card.drag();
        if (dragStack.stackShadow != null) {
            dragStack.updateShadow();
        }
    }

    /// <summary>
    /// Picks the table stack that accepts the card and whose rect overlaps the dragged run,
    /// preferring the smallest squared distance between centres. Returns null when no stack
    /// qualifies.
    /// </summary>
    private CardStack bestDropStack(PlayingCard card) {
        Rect parentFrame = card.mTransform.worldRect();
        // When a run is dragged, the whole run's rect is used instead of just the grabbed card's.
        if (card.childStack != null) {
            parentFrame = card.childStack.worldRect();
        }

        float closestDist = -1;
        CardStack bestStack = null;

        for (int i = 0; i < tableStacks.Length; i++) {
            CardStack stack = tableStacks[i];
            if (!stack.canAdd(card)) {
                continue;
            }

            float dist;
            Rect cardFrame = stack.worldRect();
            if (Tools.RectOverlap(parentFrame, cardFrame) >= 0) {
                dist = (parentFrame.center - cardFrame.center).sqrMagnitude;
                if ((closestDist < 0) || closestDist > dist) {
                    closestDist = dist;
                    bestStack = stack;
                }
            }
        }
        return bestStack;
    }

    /// <summary>
    /// Drops the held run on the best table stack, or sends it back to its own stack when there is
    /// none, when it is already over its own stack, or when onlyToParent is set. Either way
    /// dragStack is emptied and the moveable flags and solver are refreshed.
    /// </summary>
    public void dropCard(PlayingCard card, bool onlyToParent = false) {

        CardStack dropStack = null;
        if (!onlyToParent) {
            dropStack = bestDropStack(card); // stack with closest card frame 
        }

        if (dropStack != null && dropStack != card.parentStack) {
            if (dragStack.numCards() > 1) {
                audioModel.Play(audioModel.placeStack);
                AudioModel.TriggerImpact(AudioModel.Impact.Medium);
            } else {
                audioModel.Play(audioModel.placeCard);
                AudioModel.TriggerImpact(AudioModel.Impact.Light);
            }

            CardStack fromStack = card.parentStack;

            // Whether the source will expose a face-down card must be read before the run leaves
            // it.
            bool flippedCard =fromStack.willFlipAfter(card);
            // The undo record is written before the move and before the flip is scored, so it
            // keeps the score from before both.
            undoTrackMoveStack(dragStack, fromStack, dropStack, flippedCard);

            moveStack(dragStack, fromStack, dropStack);
            dragStack.removeAll();
            card.childStack = null;//for proper pickup and drop behavior
            // The exposed card is turned over after the move, and flipTopOnStack scores it.
            if (flippedCard) {
                flipTopOnStack(fromStack);
            }

        } else {
            if (dragStack.numCards() > 1) {
                audioModel.PlayRandomPitch(audioModel.dropStack);
            } else {
                audioModel.PlayRandomPitch(audioModel.dropCard);
            }
            // Reparent all cards to their parent cards
            card.parentStack.addStack(dragStack);
            // Cards returning to their own stack land one after another, dropCardDelay apart.
            float delay = 0;
            foreach (PlayingCard c in dragStack.cards) {
                c.drop(null, true, delay, inPlayPanel.transform);
                delay += dropCardDelay;
            }
            dragStack.removeAll();
            card.childStack = null; //for proper pickup and drop behavior
        }


        // Runs after every drop, successful or not, so flags and solver checks always match the
        // layout.
        updateCardsMoved();
    }


    /// <summary>
    /// Moves a single card between stacks and animates its drop after the given delay; there is no
    /// input or rule check here.
    /// </summary>
    private void moveCard(PlayingCard card, CardStack fromStack, CardStack toStack, float delay = 0) {
        fromStack.removeCard(card);
        toStack.addCard(card, false, false);

        card.drop(toStack, true, delay);
    }

    /// <summary>
    /// Moves a whole run. A positive cardDelay staggers the cards by that amount and schedules a
    /// sound and light haptic per card. Otherwise the cards use dropCardDelay with no extra sound.
    /// With 0.1 and four cards, the drops start at 0, 0.1, 0.2 and 0.3 seconds.
    /// </summary>
    private void moveStack(CardStack moveStack, CardStack fromStack, CardStack toStack, float cardDelay = -1) {
        fromStack.removeStack(moveStack);
        toStack.addStack(moveStack);

        float delay = cardDelay > 0 ? cardDelay : dropCardDelay;
        float startTime = 0;
        foreach (PlayingCard card in moveStack.cards) {
            if (cardDelay > 0) {
                audioModel.PlayDelayed(audioModel.moveCard, startTime);
                StartCoroutine(Anims.delay(startTime, () => {
                    AudioModel.TriggerImpact(AudioModel.Impact.Light);
                }));
            }
            card.drop(toStack, true, startTime, inPlayPanel.transform);
            startTime += delay;
        }
    }

    /// <summary>
    /// Throws a completed run onto the foundation with the timing reversed. With 13 cards and
    /// throwCardDelay 0.1, the first card in the run starts at 1.3 seconds and the last at 0.1, and
    /// the counter passed to PlayDelayed runs from 13 down to 1.
    /// </summary>
    private void moveStackDone(CardStack moveStack, CardStack fromStack, CardStack toStack, float cardDelay = -1) {
        fromStack.removeStack(moveStack);
        toStack.addStack(moveStack);
        int for14 = moveStack.numCards();
        float delay = cardDelay > 0 ? cardDelay : throwCardDelay;
        float startTime = moveStack.numCards() * delay;
        foreach (PlayingCard card in moveStack.cards) {
            audioModel.PlayDelayed(audioModel.moveToFoundation, for14, startTime);
            StartCoroutine(Anims.delay(startTime, () => {
                AudioModel.TriggerImpact(AudioModel.Impact.Light);
            }));
            for14--;
            card.dropThrow(toStack, true, startTime, inPlayPanel.transform, false);
            startTime -= delay;
        }
    }

    /// <summary>
    /// Reverses a recorded move, putting the run back onto the stack it came from.
    /// </summary>
    private void undoMoveStack(CardStack moveStack, CardStack fromStack, CardStack toStack, bool flipTop) {
        if(moveStack.numCards() > 1) { 
            audioModel.Play(audioModel.moveStack);
            AudioModel.TriggerImpact(AudioModel.Impact.Medium);
        } else {
            audioModel.Play(audioModel.moveCard);
            AudioModel.TriggerImpact(AudioModel.Impact.Light);
        }
        // The card that was exposed is turned face down again before the run is laid back over it.
        if (flipTop) {
            fromStack.undoFlipTop();
        }
        toStack.removeStack(moveStack);
        fromStack.addStack(moveStack);

        float delay = 0;
        foreach (PlayingCard card in moveStack.cards) {
            card.pickup(inPlayPanel.transform, 0);
            card.drop(fromStack, true, delay, null, false, true);
            delay += dropCardDelay;
        }
        fromStack.updateCards(0, true);

        updateCardsMoved();
    }

    /// <summary>
    /// Flips the stack's top card if flipTop reports a flip, and scores a table flip only for table
    /// stacks.
    /// </summary>
    private void flipTopOnStack(CardStack stack) {
        bool didFlip = stack.flipTop();
        if (didFlip) {
            audioModel.Play(audioModel.flipCard);
            AudioModel.TriggerImpact(AudioModel.Impact.Light);
        }
        if (didFlip && stack.type == CardStack.StackType.Table) {
            PlayingCard c = stack.topCard();
            if (c != null) {
                solGame.scoreCardTableFlip(c.model);
                spiderTimerView.setScore(solGame.score, true, c.mTransform.position);
            }
        }
    }

    /// <summary>
    /// Handles a tap. A face-down card on a draw stack draws, and a face-down top card elsewhere
    /// flips. A face-up top King jumps to an empty table stack when allowed; any other tapped
    /// face-up top card shakes. Returns true only when a King moved.
    /// </summary>
    public bool tapCard(PlayingCard card) {
        if (!isInputActive()) {
            return false;
        }

		// Only the top card of its stack can be flipped or moved by a tap.
		bool isTop = card.parentStack.isTop(card); //only top should be tappable
        firstInput = true;
        if (!card.faceUp) {
            int drawStackCount = drawStacks.Length;
            for (int i = 0; i < drawStackCount; i++) {
                // Tapping any face-down card of a non-empty draw stack draws from that stack.
                if (card.parentStack == drawStacks[i] && card.parentStack.numCards() > 0) {
                    requestDrawStack(i);
                    return false;
                }
            }


			if (isTop) {
                audioModel.Play(audioModel.flipCard);
                AudioModel.TriggerImpact(AudioModel.Impact.Light);

                card.showFace();

                // A manual flip cannot be undone, so the previous move record is dropped.
                undoTrackClear();

				CardStack.StackType parentType = card.parentStack.type; 
                if (parentType == CardStack.StackType.Table) {
                    solGame.scoreCardTableFlip(card.model);
                    spiderTimerView.setScore(solGame.score, true, card.mTransform.position);
                }

                updateCardsMoved();
            }
        } else if (isTop) {

			if (card.model.val == Card.Value.King) {
                // A King already alone at the bottom of a stack stays put, unless that stack is a
                // Waste stack.
                if (!card.parentStack.isBot(card) || card.parentStack.type == CardStack.StackType.Waste) {
                    var tableStackCount = tableStacks.Length;
                    for (int i = 0; i < tableStackCount; i++) {
                        var stack = tableStacks[i];
                        // Only the first empty table stack that accepts the King is used.
                        if (stack.numCards() == 0 && stack.canAdd(card)) {
                            CardStack fromStack = card.parentStack;
                            bool flippedTop = fromStack.willFlipAfter(card);
                            audioModel.Play(audioModel.moveCard);
                            AudioModel.TriggerImpact(AudioModel.Impact.Light);
                            card.pickup(inPlayPanel.transform);
                            undoTrackMoveCard(card, fromStack, stack, flippedTop);

                            moveCard(card, fromStack, stack);
                            if (flippedTop) {
                                flipTopOnStack(fromStack);
                            }

                            updateCardsMoved();
                            return true;
                        }
                    }
                }
            }
            // Reached for a face-up top card that could not be moved by the tap.
            audioModel.PlayRandomPitch(audioModel.shakeCard);
            card.shake();
        } 
        return false;
	}

    /// <summary>
    /// Records a run move for one-step undo: the score beforehand, references to the moved cards,
    /// both stacks, and whether a card was exposed.
    /// </summary>
    private void undoTrackMoveStack(CardStack moveStack, CardStack fromStack, CardStack toStack, bool flippedCard) {
        lastAction = UndoAction.MoveStack;
        undoBtn.interactable = true;
        
        undoScore = solGame.score;
        // The list is cleared first, so it only ever describes the latest move.
        undoStack.cards.Clear();
        foreach (PlayingCard card in moveStack.cards) {
            undoStack.addCard(card, true, false);
        }

        undoMoveFrom = fromStack;
        undoMoveTo = toStack;
        undoMoveFlippedCard = flippedCard;
    }

    /// <summary>
    /// Same record as undoTrackMoveStack, but for a single card moved by a King tap.
    /// </summary>
    private void undoTrackMoveCard(PlayingCard moveCard, CardStack fromStack, CardStack toStack, bool flippedCard) {
        lastAction = UndoAction.MoveStack;
        undoScore = solGame.score;
        
        undoBtn.interactable = true;
        undoStack.cards.Clear();

        undoStack.addCard(moveCard, true, false);

        undoMoveFrom = fromStack;
        undoMoveTo = toStack;
        undoMoveFlippedCard = flippedCard;
    }

    /// <summary>
    /// Turns off undo until the next tracked move.
    /// </summary>
    private void undoTrackClear() {
        lastAction = UndoAction.None;
        undoBtn.interactable = false;
    }

    /// <summary>
    /// Restores the score, then moves the recorded cards back. Whatever the recorded action, the
    /// button is disabled afterwards, so only one step can be undone.
    /// </summary>
    public void undoLastAction() {
        if (!isInputActive()) {
            return;
        }

        UndoAction undoAction = lastAction;
        switch (undoAction) {
            case UndoAction.MoveStack:
                // The flip flag is passed to the session along with the saved score.
                solGame.undoScore(undoScore, undoMoveFlippedCard);
                // Undo move and flip, if needed
                undoMoveStack(undoStack, undoMoveFrom, undoMoveTo, undoMoveFlippedCard);
                break;
            default:
            break;
        }

        // The score display is refreshed even when there was nothing to undo.
        spiderTimerView.setScore(solGame.score, true, undoBtn.transform.position);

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
    /// Fades every card on the table and draw stacks in or out over 0.1 seconds through each card's
    /// CanvasGroup, and blocks input for 0.2 seconds. Cards without a CanvasGroup are left as they
    /// are.
    /// </summary>
    private void toggleActiveCards(bool visible) {
        inputDelay(0.2f);
        float alphaEnd  = visible ? 1f : 0f;
        float alphaStart = 1f - alphaEnd;

        StartCoroutine(Anims.interp(0.1f, 0f, Anims.Modes.EaseIn, (pct) => {
            float alpha = Mathf.Lerp(alphaStart, alphaEnd, pct);
            foreach (CardStack stack in tableStacks) {
                foreach (PlayingCard c in stack.cards) {
                    CanvasGroup cg = c.gameObject.GetComponent<CanvasGroup>();
                    if (cg != null) {
                        cg.alpha = alpha;
                    }
                }
            }
            foreach (CardStack stack in drawStacks) {
                foreach (PlayingCard c in stack.cards) {
                    CanvasGroup cg = c.gameObject.GetComponent<CanvasGroup>();
                    if (cg != null) {
                        cg.alpha = alpha;
                    }
                }
            }
        }));
    }
    
    /// <summary>
    /// Opens the instructions and pauses input and the timer. Without forced, it does nothing while
    /// input is paused.
    /// </summary>
    public void viewHelp(bool forced = false) {


        if (helpView == null || (!isInputActive() && !forced)) {
            return;
        }
        
        inputPause();
        timerPause();

        // Cards are faded out only once a deal exists.
        if (cardsDealt) {
            toggleActiveCards(false);
        }
        LoadingScreenView.Hide(true);


        // Counts views in PlayerPrefs; getGameParameters skips the automatic instructions once the
        // count is above zero.
        int numTimesSeen = PlayerPrefs.GetInt("FTUE_seen_spider", 0);
        PlayerPrefs.SetInt("FTUE_seen_spider", ++numTimesSeen);

        if (showInstructions) {
            showInstructions = false;
        }
        helpView.showInstructions(this);
    }

    /// <summary>
    /// Before the first deal, closing help empties the stacks and deals, and delayedDeal restarts
    /// input itself. Otherwise the cards fade back in and play resumes.
    /// </summary>
    public void instructionsDone() {
        if (!cardsDealt) {
            resetAllCards();
            StartCoroutine(delayedDeal(0));
            return;
        }
        if (cardsDealt) {
            toggleActiveCards(true);
        }

        inputStart();
        timerStart();
    }

    public void goBack() {
        TransitionView.LoadScene(false, AppModel.HomeScene);
    }

    /// <summary>
    /// Throws the top 13 cards of a stack to doneStack, flips any card left exposed, rescores the
    /// stack's moveable flags, and adds the solved-stack score and count. The stack must hold at
    /// least 13 cards.
    /// </summary>
    private void solveStack(CardStack stack) {
        inputDelay(1);
        PlayingCard card = stack.cards[stack.numCards() - 13];
        
        // Forced so it works while input is paused, for example during auto-solve.
        pickupCard(card, true);

        bool flippedCard = stack.willFlipAfter(card);
        // A completed run cannot be undone, so the move record is cleared.
        undoTrackClear();


        moveStackDone(dragStack, stack, doneStack, -1);

        dragStack.removeAll();
        card.childStack = null;//for proper pickup and drop behavior

        if (flippedCard) {
            flipTopOnStack(stack);
        }
        if (stack.numCards() > 0) {
            udpateStackMoveable(stack);
        }

        solGame.scoreSolvedStack();
        spiderTimerView.setScore(solGame.score, true, stack.mTransform.position);
        spiderTimerView.setStacks(solGame.solvedStacks, true, stack.mTransform.position);
    }
    
    /// <summary>
    /// Moveable flags are refreshed before the solver runs, and the solver may then throw runs and
    /// end or auto-finish the game.
    /// </summary>
    private void updateCardsMoved() {
        updateCardColors();
        updateSolver();

    }

    /// <summary>
    /// Walks down from the top card. Each lower card stays moveable while it is the same suit and
    /// exactly one value higher than the card above it; after the first break, all lower cards are
    /// fixed. For example, 5, 6, 7 then 9 of Spades leaves 5, 6 and 7 moveable and 9 and everything
    /// below fixed.
    /// </summary>
    private void udpateStackMoveable(CardStack stack) {
        int stackCount = stack.numCards();
        if (stackCount > 0) {
            PlayingCard top = stack.cards[stackCount - 1];
            top.setMoveable(true, false);

            bool matchBroken = false;
            Card.Suit lastSuit = top.model.suit;
            Card.Value lastVal = top.model.val;

            for (int i = stackCount - 2; i >= 0; i--) {
                PlayingCard card = stack.cards[i];

                if (!matchBroken) {
                    // Comparing lastVal + 1 depends on Card.Value members having consecutive
                    // underlying values.
                    if (card.model.suit != lastSuit || card.model.val != lastVal + 1) {
                        matchBroken = true;
                    }
                }

                card.setMoveable(!matchBroken, false);

                lastSuit = card.model.suit;
                lastVal = card.model.val;
            }
        }
    }
    /// <summary>
    /// Despite its name, this only recomputes the moveable flags on every table stack.
    /// </summary>
    private void updateCardColors() {
        int tableStackCount = tableStacks.Length;
        //make sure all stacks have their cards moveable
        for (int stackIndex = 0; stackIndex < tableStackCount; stackIndex++) {
            CardStack stack = tableStacks[stackIndex];
            udpateStackMoveable(stack);
        }
    }

    /// <summary>
    /// Auto-finish. It repeatedly takes the table stack with the lowest bottom card and moves the
    /// whole stack onto a stack whose top card is one value higher, then throws any completed run.
    /// It ends the game with reason 3 once no stack qualifies.
    /// </summary>
    private IEnumerator solveToFoundation() {
        undoTrackClear();

        bool finished;
        do {
            finished = true;
            // Starting at King with a strict comparison means a stack whose bottom card is a King
            // is never picked.
            Card.Value lowestVal = Card.Value.King;
            PlayingCard lowestCard = null;
            CardStack lowestStack = null;
            foreach (CardStack stack in tableStacks) {
                if (stack.numCards() == 0) {
                    continue;
                }
                finished = false;

                // cards[0] is the bottom card of the stack.
                PlayingCard tCard = stack.cards[0];
                if ((int)lowestVal > (int)tCard.model.val) {
                    lowestVal = tCard.model.val;
                    lowestCard = tCard;
                    lowestStack = stack;
                }
            }
            if (lowestStack != null) {
                CardStack targetStack = null;
                foreach (CardStack stack in tableStacks) {
                    // The first table stack whose top card is exactly one value higher is used.
                    if (stack.numCards() > 0 && stack.topCard().model.val == lowestVal + 1) {
                        targetStack = stack;
                        break;
                    }
                }
                if (targetStack != null) { // Move to bottom of target stack
                    int moveEach14 = lowestStack.numCards();
                    pickupCard(lowestCard, true);

                    moveStack(dragStack, lowestStack, targetStack, solveCardDelay);
                    dragStack.removeAll();
                    lowestCard.childStack = null;//for proper pickup and drop behavior

                    // Waits long enough for every card of the moved stack to land before checking
                    // the target.
                    yield return new WaitForSeconds(solveCardDelay * moveEach14);


                    if (solver.isStackComplete(targetStack)) {
                        solveStack(targetStack);
                        // Allows time for the 13-card throw and one extra step before the next
                        // pass.
                        yield return new WaitForSeconds(throwCardDelay * 14);
                    }
                    targetStack = null;
                } else {
                    // Breaking here leaves finished false, so the coroutine ends without calling
                    // confirmEndGame.
                    break;
                }
            } else {
                // Either every stack is empty or every remaining bottom card is a King.
                finished = true;
            }
        } while (!finished);
        if (finished) {
            confirmEndGame(3); //3 == finish
            yield break; 
        }

    }


    /// <summary>
    /// Throws every completed run the solver finds, one at a time, until none remain. Then it ends
    /// the game if something was thrown and the solver reports the game complete, or otherwise
    /// starts auto-finish when the solver allows it.
    /// </summary>
    private void updateSolver(bool skipAutoSolve = false) {
        int solvedStack = -1;
        int doSolve = 0;
        do {
            solvedStack = solver.checkStackComplete();
            if (solvedStack >= 0) {
                doSolve++;
                CardStack solvedCards = tableStacks[solvedStack];
                solveStack(solvedCards);
            }

        } while (solvedStack >= 0);
        // The complete-game check runs only when at least one run was thrown during this call.
        if (doSolve > 0 && solver.checkGameComplete()) {
            solGame.scoreGameDone();

            inputPause();
            timerPause();
            timerView.spawnGameComplete();
            confirmEndGame(3);
        } else if (solver.checkGameCanAutoSolve()) {
            inputPause();
            timerPause();
            timerView.spawnGameComplete();
            StartCoroutine(solveToFoundation());
        }
    }

    /// <summary>
    /// Pauses play and opens the END confirmation dialog; cancelEndGame reverses both.
    /// </summary>
    public void requestEndGame() { // only called by UI button "END"
        if (!isInputActive()) {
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
    /// Updates the all-time best and today's best in PlayerPrefs and returns the all-time best. It
    /// also leaves today's best in topScoreToday.
    /// </summary>
    private int recordHiScore() {
        
        int bestScore = PlayerPrefs.GetInt("HIGHSCORE_spider", 0);
        // Scores are stored as rounded integers.
        int newScore = Mathf.RoundToInt(solGame.score);
        if (bestScore < newScore) {
            bestScore = newScore;
            PlayerPrefs.SetInt("HIGHSCORE_spider", newScore);
        }

        // Check top for date
        System.DateTime date = System.DateTime.Now;
        int dayOfYear = PlayerPrefs.GetInt("SPIDER_TopScoreTodayDay", -1);
        int yearNumber = PlayerPrefs.GetInt("SPIDER_TopScoreTodayYear", -1);
        // A stored day or year that differs from today counts as no score yet today.
        if (date.DayOfYear != dayOfYear || date.Year != yearNumber) {
            topScoreToday = 0;
        } else {
            topScoreToday = PlayerPrefs.GetInt("SPIDER_TopScoreToday");
        }
        // Today's best is saved only when beaten. On a new day a score of zero or less saves
        // nothing and shows 0.
        if (topScoreToday < newScore) {
            topScoreToday = newScore;
            // Save
            PlayerPrefs.SetInt("SPIDER_TopScoreToday", topScoreToday);
            PlayerPrefs.SetInt("SPIDER_TopScoreTodayDay", date.DayOfYear);
            PlayerPrefs.SetInt("SPIDER_TopScoreTodayYear", date.Year);
        }

        return bestScore;
    }

    /// <summary>
    /// Reason codes: 0 timeout, 1 no moves, 2 end button, 3 solved (last run cleared or auto-finish);
    /// any other value is shown as unknown.
    /// </summary>
    public void confirmEndGame(int reasonCode) { //called by timeout (0), no moves (1), button (2), solved (3)
        // Timeout, solver and auto-finish paths can all arrive here; only the first call counts.
        if (gameDone) { // already called end game, ignore repeat calls
            return;
        }
        gameDone = true;
        
        inputPause();
        timerPause();

        if (endGameDialog.gameObject.activeInHierarchy) {
            endGameDialog.hide(true);
        }

        // Counts face-down cards from the bottom of each table stack up to its first face-up card.
        // A stack with four hidden cards under a face-up run adds 4.
        int remainingDownCards = 0;
        foreach(CardStack stack in tableStacks) {
            foreach (PlayingCard card in stack.cards) {
                if (card.faceUp) {
                    break;
                }
                remainingDownCards ++;
            }
        }

        ScoreSummaryView.EndGameReason reasonDisplay;
        switch (reasonCode) {
            case 0: // times up
                audioModel.Play(audioModel.gameDoneTimeout);
                reasonDisplay = ScoreSummaryView.EndGameReason.Timeout;
                break;
            case 1: // no moves
                audioModel.Play(audioModel.gameDoneNoMoves);
                reasonDisplay = ScoreSummaryView.EndGameReason.NoMoves;
                break;
            case 2: // end button push
                audioModel.Play(audioModel.gameDoneManual);
                reasonDisplay = ScoreSummaryView.EndGameReason.Manual;
                break;
            case 3: // solved game
                audioModel.Play(audioModel.gameDoneComplete);
                reasonDisplay = ScoreSummaryView.EndGameReason.Complete;
                break;
            default:
                audioModel.Play(audioModel.gameDoneManual);
                reasonDisplay = ScoreSummaryView.EndGameReason.Unknown;
                break;
        }

        audioModel.PauseMusic(true);
        // The bonus is added before the score summary and analytics read the score.
        solGame.scoreBonusTime(timeNow, timeMax, remainingDownCards);
        spiderTimerView.setScore(solGame.score, true, spiderTimerView.getTimerPosition());
        scoreSummaryView.gameObject.SetActive(true);
        // C# evaluates arguments left to right, so recordHiScore has updated topScoreToday before
        // that field is passed.
        scoreSummaryView.show(this, reasonDisplay, 
            Mathf.RoundToInt(solGame.score), 
            Mathf.RoundToInt(solGame.scoreFromTime), 
            0, recordHiScore(), topScoreToday);

        // Entry fee for analytics, scaled by 100 from either cash or points depending on the match
        // type. A cash entry of 1.5 is reported as "150". Missing match info or missing values
        // report 0.
        bool entryIsCash = false;
        float entryFee = 0;
        if (TetherSkillzDelegateCommon.lastMatchInfo != null) {
            if (TetherSkillzDelegateCommon.lastMatchInfo.IsCash != null) {
                entryIsCash = (bool)TetherSkillzDelegateCommon.lastMatchInfo.IsCash;
            }
            if (entryIsCash) {
                if (TetherSkillzDelegateCommon.lastMatchInfo.EntryCash != null) {
                    entryFee = (float)TetherSkillzDelegateCommon.lastMatchInfo.EntryCash * 100;
                }
            } else {
                if (TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints != null) {
                    entryFee = (float)TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints * 100;
                }
            }
        }

        Analytics.track("game Done", 
            "score", (int)Mathf.RoundToInt(solGame.score), 
            "isCash", entryIsCash,
            "entryFee", ((int)entryFee).ToString());
    }

    /// <summary>
    /// Stops all coroutines and music, stores the session as the shared active game, then reports
    /// the score through a blocker in a match, or returns to the home scene otherwise.
    /// </summary>
    public void saveGame() {
        StopAllCoroutines();

		audioModel.StopMusic(false);

		Ads.Instance.releaseBanner();
		GameSession.ActiveGame = solGame;

        if (MultiplayerModel.IsMatchInProgress()) {
            TransitionView.ShowBlocker(transitionColor, () => {
                MultiplayerModel.ReportScore((int)Mathf.RoundToInt(solGame.score));
            });
		} else {
            TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black());
		}
    }

    /// <summary>
    /// Stopping coroutines first ends any deal, delayed timeout or auto-finish still running before
    /// the redeal.
    /// </summary>
    public void startNewGame() {
        StopAllCoroutines();

        shuffleAndDeal();
    }


    /// <summary>
    /// In a multiplayer match, suit count, round time and scoring values come from the match rules;
    /// otherwise the session keeps its defaults. It then sets the round time and decides whether to
    /// show instructions.
    /// </summary>
    private void getGameParameters() {
        if (MultiplayerModel.IsMatchInProgress()) {
            var matchInfo = MultiplayerModel.GetMatchRules();
            if (matchInfo != null) {
                int suits = Tools.getInt("Suits", matchInfo);
                float roundTime = Tools.getFloat("RoundTime", matchInfo);

                float scoreSolvedStack = Tools.getFloat("ScoreSolvedStack", matchInfo);
                float scoreGameDone = Tools.getFloat("ScoreGameDone", matchInfo);
                float scoreTableFlip = Tools.getFloat("ScoreTableFlip", matchInfo);
                float scoreTimeRemain = Tools.getFloat("ScoreTimeRemain", matchInfo);
                float scoreUndoFlipCost = Tools.getFloat("ScoreUndoFlipCost", matchInfo);

                solGame.addSolitaireParams(suits, roundTime, 
                    scoreSolvedStack, scoreGameDone, scoreTableFlip,
                    scoreTimeRemain, scoreUndoFlipCost);
            }
        }

        setRoundTime(solGame.roundTime);

        // Instructions open automatically only when viewHelp has never been recorded.
        int numTimesSeen = PlayerPrefs.GetInt("FTUE_seen_spider", 0);
        showInstructions = (numTimesSeen <= 0);
    }

}
