/*
 * Runs one Klondike solitaire round in a Unity scene: it builds the session model and card views,
 * deals, handles taps, drags and draws, scores every move, keeps a single undo step and ends the
 * round with a score summary. Awake sets the singleton, binds global signals, writes inspector
 * overrides into the session and creates the solver and simulator; Start sizes the cards, spawns
 * every card view into the draw stack and then either opens instructions or schedules a deal.
 * Dealing first reshuffles until the simulator and solver accept the deck, then animates cards out
 * to the table stacks. Player actions (pickupCard/dropCard, tapCard, requestDrawCards) end in
 * updateSolver, which starts auto-solving once the solver reports completion. Input and the
 * inherited timer are paused and resumed together by dialogs, signals and focus changes, and
 * confirmEndGame uses gameDone so the summary is shown only once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
   
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using Sirenix.OdinInspector;
  
public class SolitaireGameController : TimedGameController, ICardGameDelegate, IInstructionViewDelegate, IGameControllerDelegate, IPauseViewDelegate
{
    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awoken controller.
    /// </summary>
    public static SolitaireGameController instance;    //Data singleton.

    #region Editor Settings
    [FoldoutGroup("Refs")]
    public InstructionsView helpView;         //Ref for the help popup.
    [FoldoutGroup("Refs")]
    public ScoreSummaryView scoreSummaryView;  //Ref for score summary popup.
    [FoldoutGroup("Refs")]
    public SolitairePauseView endGameDialog;   //Ref for end game popup.
    [FoldoutGroup("Refs")]
    public AlertDialog pauseGameDialog;        //Ref for the pause game popup.
    [FoldoutGroup("Refs")]
    public SolitaireGameSession game;        //Container for current game.

    /// <summary>
    /// Created in Awake and given the foundation, table, draw and waste stacks; it rejects dead
    /// layouts, detects a finished game and checks for locked games.
    /// </summary>
    private SolitaireSolver solver;         //Game solving helper.
    /// <summary>
    /// predealAndReshuffleOnDead asks it how many moves and solved cards the current deck order
    /// allows for the session's draw count.
    /// </summary>
    private GameSimModelKlondike simulator; //Game simulation for prediciting valid and quality games.
    [FoldoutGroup("Refs")]
    public SolitaireAudioModel audioModel;    //Container for all audio resources.
    [FoldoutGroup("Refs")]
    public AudioPanel audioPanel;            //Audio settings panel.

    [FoldoutGroup("Settings")]
    public float celebrationDelay = 0.03f;    //Delay between card placement on foundation stack and play of celebration FX.
    [FoldoutGroup("Settings")]
    public float solveCardDelay = 0.05f;  //Delay between automatically moving cards into foundation stack during game solving.
    [FoldoutGroup("Settings")]
    public float drawCardDelay = 0.05f;  //Delay between cards being drawn or dealt.
    [FoldoutGroup("Settings")]
    public float dropCardDelay = 0.025f;  //Delay between cards being dropped.

    //Card size controls.
    [FoldoutGroup("Settings")]
    public float stackWidthPct = 95.0f;      //How much of the screen width to fill with card stacks.
    [FoldoutGroup("Settings")]
    public float stackHeightPct = 95.0f;
    [FoldoutGroup("Settings")]
    public float stackWidthPctWide = 95.0f;  //How much of the screen width to fill with card stacks.
    [FoldoutGroup("Settings")]
    public float stackHeightPctWide = 22.0f; //How much of the screen width to fill with card stacks.
    /// <summary>
    /// computeCardSize divides the usable width by this count to get cardW and splits the unused
    /// width into count + 1 gaps; e.g. a 1000-wide frame at 95% gives 950 / 7 ≈ 135.7 per card and
    /// 50 / 8 = 6.25 spacing.
    /// </summary>
    [FoldoutGroup("Settings")]
    public float fitCardStackCount = 7.0f;   //Changes the stack width calculation to fit at least N cards on screen.

    //Animation settings.
    [FoldoutGroup("Settings")]
    public Anims.Modes cardFlipMode = Anims.Modes.EaseInOut; //Movement interp method for card flip.
    [FoldoutGroup("Settings")]
    public float cardFlipSpeed = 0.25f;    //Speed of card flip.
    /// <summary>
    /// getGameParameters recomputes it in Start from the FTUE_seen counter, so the inspector value
    /// only matters until then; viewHelp clears it.
    /// </summary>
    [FoldoutGroup("Settings")]
    public bool showInstructions = true;    //Toggle showing the instructions popup once on start.

    //Scoring.
    [FoldoutGroup("Refs")]
    public RectTransform scorePanel;       //Floating score panel for animations.
    /// <summary>
    /// undoLastAction floats the restored score from this position.
    /// </summary>
    [FoldoutGroup("Refs")]
    public Transform scoreLabelTransform;  //Container transform for score for animations.

    //Undo support.
    private enum UndoAction { None=0, MoveStack=1, RedrawWaste=2, DrawCards=3 };
    /// <summary>
    /// Selects the branch undoLastAction runs; only one action is remembered, each newly tracked
    /// action replaces it and an undo resets it to None.
    /// </summary>
    private UndoAction lastAction = UndoAction.None;  //Tracks last action for undo.
    /// <summary>
    /// Captured when the action is tracked, which for moves and waste recycling comes before the
    /// action's scoring, so game.undoScore rolls that scoring back.
    /// </summary>
    private float undoScore;     //Tracks score of last game action.
    [FoldoutGroup("Refs")]
    public CardStack undoStack;      //Card stack for undo card capture.
    private CardStack undoMoveFrom;  //Tracks from stack of last undo move.
    private CardStack undoMoveTo;    //Tracks to stack of last undo move.
    /// <summary>
    /// When set, undoMoveStack turns the source's top card back down before returning the cards, so
    /// the card the move uncovered is hidden again.
    /// </summary>
    private bool undoMoveFlippedCard;//Tracks if last undo move flipped card at move from.
    /// <summary>
    /// Redraw count before the waste was recycled; undoRedraw hands it back to game.setRedraws.
    /// </summary>
    private int undoRedraws;         //Track last redraw value for undo.
    /// <summary>
    /// The number drawCards actually moved, which is lower than game.drawCards when the draw stack
    /// runs short.
    /// </summary>
    private int undoDrawCardCount;    //Tracks number of cards drawn to undo.
    [FoldoutGroup("Refs")]
    public Button undoBtn;           //Ref for undo button.
    [FoldoutGroup("Refs")]
    public GameObject inPlayPanel;   //Referece to the overlay transform for dragging cards in front.
    #endregion

    #region Instance Data
    /// <summary>
    /// Time of the last countdown signal; float.MaxValue makes the first check in updateTimer fire
    /// at once, and delayedDeal resets it for each deal.
    /// </summary>
    private float lastCountDownTime = float.MaxValue;


    //Computed card size from the screen for display.
    [FoldoutGroup("Settings")]
    public float cardW;        //Computed stack card width.
    /// <summary>
    /// computeCardSize writes it as cardW divided by 0.72015655, unless the height cap applies and
    /// cardW is derived from it instead.
    /// </summary>
    [FoldoutGroup("Settings")]
    public float cardH;        //Computed stack card height.
    [FoldoutGroup("Refs")]
    public GridLayoutGroup tableStackGrid;  //Ref for grid layout for stacks.
    [FoldoutGroup("Refs")]
    public GridLayoutGroup foundationStackGridH; //Ref for grid layout for stacks.
    /// <summary>
    /// Created by prepareDeck when unset; spawnCards deals every model from it once, and sortToDeck
    /// later reorders the draw stack's views to match its order.
    /// </summary>
    [FoldoutGroup("Refs")]
    public CardDeck deck;                   //Model for undrawn cards.
    /// <summary>
    /// Receives foundation cards thrown during the celebration; confirmEndGame counts its cards
    /// together with foundation cards for the bonus.
    /// </summary>
    [FoldoutGroup("Refs")]
    public CardStack doneStack = null;       //Container for vanished cards.
    [FoldoutGroup("Refs")]
    public CardStack drawStack = null;       //Container for undrawn cards.
    [FoldoutGroup("Refs")]
    public CardStack wasteStack = null;      //Container for drawn cards.
    /// <summary>
    /// Holds the group split off by pickupCard; each drop path calls removeAll on it so
    /// isDraggingCard turns false afterwards.
    /// </summary>
    [FoldoutGroup("Refs")]
    public CardStack dragStack = null;       //Container for cards being moved.
    [FoldoutGroup("Refs")]
    public CardStack[] foundationStacks;     //Array of 4 stacks.
    /// <summary>
    /// dealFromDrawStack gives stack x one face-up card and one face-down card to every stack after
    /// it, so stack x ends with x + 1 cards; with 7 stacks that is 1 + 2 + ... + 7 = 28 cards.
    /// </summary>
    [FoldoutGroup("Refs")]
    public CardStack[] tableStacks;          //Array of 7 stacks.
      
    //DrawStack GlowingActionText support.
    [FoldoutGroup("Refs")]
    public Image drawStackGlow;
    /// <summary>
    /// updateDrawStackGlow fills drawStackCost and its label with either the free draws left or the
    /// point cost of the next waste recycle.
    /// </summary>
    [FoldoutGroup("Refs")]
    public TMP_Text drawStackCost;
    [FoldoutGroup("Refs")]
    public TMP_Text drawStackCostLabel;

    //Game State.
    [FoldoutGroup("Settings")]
    public bool cardsDealt = false;
    /// <summary>
    /// Set when the solver first reports completion so updateSolver starts solveToFoundation only
    /// once.
    /// </summary>
    [FoldoutGroup("Settings")]
    public bool gameSolving = false;
    /// <summary>
    /// Set by confirmEndGame to ignore repeated end-game calls; appPaused also leaves play running
    /// while it is set.
    /// </summary>
    [FoldoutGroup("Settings")]
    public bool gameDone = false;
  
    /************ DEV settings *******************/
    [FoldoutGroup("Settings")]
    public Color transitionColor = Colors.green();
    /// <summary>
    /// prepareDeck passes this to deck.shuffle only in single player; multiplayer matches shuffle
    /// without it.
    /// </summary>
    [FoldoutGroup("Settings")]
    public int forcedDeckSeed = -1;
    /// <summary>
    /// Seconds timeout waits after the times-up effect before ending the round.
    /// </summary>
    [FoldoutGroup("Settings")]
    public float gameEndDelay = 2.0f;
    /// <summary>
    /// When positive, Awake writes it into the session's default draw count before setDefaultParams
    /// runs.
    /// </summary>
    [FoldoutGroup("Settings")]
    public int cardsToDrawOverride = 0;
    /// <summary>
    /// When positive, sets both the session's default round time and the inherited timeMax.
    /// </summary>
    [FoldoutGroup("Settings")]
    public int timeOverride = 0;
    /// <summary>
    /// Zero is a valid override here; only negative values leave the session default alone.
    /// </summary>
    [FoldoutGroup("Settings")]
    public int freeRedrawsOverride = -1;
    /// <summary>
    /// Makes Awake register the OneSolitaire signals when GlobalContext is not yet initialized, and
    /// makes updateTimer send a countdown signal each elapsed second.
    /// </summary>
    [FoldoutGroup("Settings")]
    public bool isOneSoliatireOverride = false;

    //Scoring info.
    private int topScoreToday;
    /// <summary>
    /// False from each deal until the first pickup or tap; while false, Update keeps the inherited
    /// timeBuffer at two frames of delta time.
    /// </summary>
    private bool firstInput;
    #endregion

    #region Engine
    /// <summary>
    /// Override values must be written into the session before game.setDefaultParams, and the
    /// solver gets the stack references before prepareView shuffles the deck; card views are only
    /// created later in Start.
    /// </summary>
    private void Awake()
    {
        instance = this;
       
        // Signals are registered only when GlobalContext is not yet initialized; BindSignals then
        // wires this controller's ListenTo handlers, and OnDestroy unbinds them.
        if (isOneSoliatireOverride && !GlobalContext.IsInitialized) {
            GlobalContext.RegisterSignals(new OneSolitaire.OneSolitaireSignals());
        }
        GlobalContext.BindSignals(this);  //The common dialogs' signals pause and resume play.

        Input.multiTouchEnabled = false;  //Don't catch multiple touch.
        Ads.Instance.reset();
        TransitionView.PrepareForGame();  //Keeps legacy transition view from flashing.

        //Create the game model based on settings model.
        if (SolitaireGameSession.ActiveGame == null) {
          // A session left in ActiveGame, as submitGame and saveGame leave it, is reused; a new
          // one is made only when none exists.
          SolitaireGameSession.ActiveGame = new SolitaireGameSession();
        }
        game = SolitaireGameSession.ActiveGame;
    
        if (cardsToDrawOverride > 0) {
            game.drawCardsDefault = cardsToDrawOverride;
            VisibleCards.customCardBack = 1;  //So the ui doesn't accidentally switch it back after picking the option earlier.
        }

        if (timeOverride > 0) {
            game.roundTimeDefault = timeOverride;
            timeMax = timeOverride;
        }

        if (freeRedrawsOverride >= 0) {
            game.freeRedrawsDefault = freeRedrawsOverride;
        }
    
        // Runs after the overrides so the defaults they changed flow into the session's active
        // parameters.
        game.setDefaultParams();


        AudioModel.loadSettings();  //Always start after all other models initalized.
        audioPanel.init(null, true);

        solver = new SolitaireSolver();
        solver.setupStacks(foundationStacks, tableStacks, drawStack, wasteStack);

        simulator = new GameSimModelKlondike();
        Analytics.track("game Start", "mode", "klondike");

        // Shuffles the deck model, hides the help view and zeroes score, timer and undo state
        // before any card view exists.
        prepareView();
    }
           
    /// <summary>
    /// getGameParameters runs before the layout since it can change the round time and
    /// showInstructions, and computeCardSize must run before spawnCards so dealCard scales each new
    /// view to cardW by cardH.
    /// </summary>
    private void Start()
    {
        //First frame rendering to remove stuttering.
        timerView.warmup();
        endGameDialog.init(this, audioModel);
        getGameParameters();
        computeCardSize();

        //Fill up the UI for the session if needed, if not it should already exist.
        spawnCards();  
        undoTrackClear();

        //Launch instructions.
        if (showInstructions) {
            viewHelp(true);       //Force open.
        } else {
            hideHelp(false);      //Avoid dealing twice from launch to completion.
            // Input stays off through the one-second wait; delayedDeal turns input and timer on
            // only once the deal animation has finished.
            inputPause();
            StartCoroutine(delayedDeal(1.0f));
        }
    }

    /// <summary>
    /// Space calls Debug.Break, which pauses the editor, and D triggers a draw; requestDrawCards
    /// still ignores the key while input is inactive.
    /// </summary>
    private void Update()
    {
        if (!firstInput) {
            timeBuffer = Time.deltaTime * 2.0f;
        }

        // timeFlowing belongs to the base timer controller; the timer only advances while it is
        // set.
        if (timeFlowing) {
            updateTimer();
        }

        if (Input.GetKeyDown("space")) {
            Debug.Break();
        }

        if (Input.GetKeyDown(KeyCode.D)) {
            requestDrawCards(game.drawCards);
        }
    }

    /// <summary>
    /// Example: with lastCountDownTime at 60.7 and timeNow at 59.6 the gap is 1.1, so the signal is
    /// sent with 59 (the int cast truncates) and 59.6 is stored; the next signal needs timeNow at
    /// 58.6 or less.
    /// </summary>
    protected override void updateTimer()
    {
        base.updateTimer();

        //Signal the countdown once per elapsed second.
        if(isOneSoliatireOverride && lastCountDownTime - timeNow >= 1.0f) {
            int timeInSec = (int)timeNow;
            GlobalContext.Invoke<OneSolitaire.TimerCountdownSignal>(timeInSec);
            lastCountDownTime = timeNow;
        }
    }

    /// <summary>
    /// Requests an unanimated relayout of the foundation, table and waste stacks; the draw stack is
    /// left as it is.
    /// </summary>
    private void updateCardStacks()
    {
        foreach (CardStack stack in foundationStacks) {
            stack.updateCards(0, false); 
        }
        foreach (CardStack stack in tableStacks) {
            stack.updateCards(0, false);
        }
        wasteStack.updateCards(0, false);
    }

    /// <summary>
    /// Uses the current cardW and cardH, so it must follow computeCardSize when the layout changes.
    /// </summary>
    private void rescaleCardStack(CardStack stack)
    {
        Vector2 sz = new Vector2(cardW, cardH);
        foreach (PlayingCard card in stack.cards) {
            card.scaleToSize(sz);
        }
    }

    /// <summary>
    /// Covers foundation, table, waste and draw stacks but not the done, drag or undo stacks.
    /// </summary>
    private void rescaleAllCards() {
        foreach (CardStack stack in foundationStacks) {
            rescaleCardStack(stack);
        }
        foreach (CardStack stack in tableStacks) {
            rescaleCardStack(stack);
        }
        rescaleCardStack(wasteStack);
        rescaleCardStack(drawStack);
    }

    /// <summary>
    /// The end waits gameEndDelay so the times-up effect can play; if the round ended meanwhile,
    /// the gameDone check in confirmEndGame ignores this call.
    /// </summary>
    protected override void timeout()
    {
        timerView.spawnTimesUp();
        StartCoroutine(Anims.delay(gameEndDelay, () =>
        {
            confirmEndGame(0);  //confirmEndGame codes: 0 Timeout (the enum value would be NoMoves).
        }));
    }
       
    //Pause from a background event (loss of focus).
    protected override void appPaused()
    {
        if (gameDone) {
            return; //Let the summary play away even if we're in the background (needed to sync score to server).
        }

        if (Ads.Instance.adVisible) {
            return; //Ignore pause events when ads are there.
        }

        // After the base handling, music is paused and, when AppModel.SkillzEnabled is set and
        // neither the summary nor help is showing, the pause dialog opens so play resumes only
        // through unpauseGame.
        base.appPaused();
        audioModel.PauseMusic(false);

        //Open pause popup for skillz.
        if (AppModel.SkillzEnabled && !scoreSummaryView.gameObject.activeInHierarchy && !helpView.gameObject.activeInHierarchy) {
          pauseGameDialog.gameObject.SetActive(true);
          pauseGameDialog.show(false);
        }
    }

    protected override void appResumed()
    {
        if (helpView.gameObject.activeInHierarchy) {
            return;  //Ignore resume events when help screen is visible.
        }

        //Avoid auto resume for skillz, because it would enable timer and input during the pause game dialog.
        if (AppModel.SkillzEnabled) {
            // Cleared before base.appResumed runs, so timer and input stay paused until the player
            // closes the pause dialog.
            timeResumeOnForeground = false;
            inputResumeOnForeground = false;
        }

        base.appResumed();
    }

    /// <summary>
    /// Does nothing while input is already paused, so a tap during another dialog cannot stack a
    /// second pause; unpauseGame reverses each step.
    /// </summary>
    public void pauseGame()
    {
        if (!isInputActive()) {
            return;
        }

        inputPause();
        timerPause();
        audioModel.PauseMusic(false);
        pauseGameDialog.gameObject.SetActive(true);
        pauseGameDialog.show(true);
    }

    /// <summary>
    /// Restarts input and timer without checking, and also hides an open end-game dialog so both
    /// popups close together.
    /// </summary>
    public void unpauseGame()
    {
      inputStart();
      timerStart();
      audioModel.ResumeMusic(true);

      if (endGameDialog.gameObject.activeInHierarchy) {
          endGameDialog.hide(false);
      }
      pauseGameDialog.hide(true);
    }

    //Signal buttons: a request pauses play while its dialog is up (only if play was running), resume restarts it.
    [SimpleSignals.ListenTo(typeof(PauseGameSignal))]
    public void OnPauseGameSignal() { signalPause(); }

    [SimpleSignals.ListenTo(typeof(RequestSettingsSignal))]
    public void OnRequestSettingsSignal() { signalPause(); }

    [SimpleSignals.ListenTo(typeof(RequestHelpStepsSignal))]
    public void OnRequestHelpStepsSignal() { signalPause(); }

    [SimpleSignals.ListenTo(typeof(RequestEndGameSignal))]
    public void OnRequestEndGameSignal() { signalPause(); }

    /// <summary>
    /// Records that a signal pause actually stopped play, so OnResumeGameSignal only restarts what
    /// such a pause stopped.
    /// </summary>
    private bool signalPaused;
    /// <summary>
    /// Example: a settings request mid-game sets the flag and pauses; a help request arriving while
    /// play is already paused changes nothing, so its later resume signal does not unpause.
    /// </summary>
    private void signalPause()
    {
        if (isInputActive()) {
            signalPaused = true;
            inputPause();
            timerPause();
        }
    }

    [SimpleSignals.ListenTo(typeof(ResumeGameSignal))]
    public void OnResumeGameSignal()
    {
        if (signalPaused) {
            signalPaused = false;
            inputStart();
            timerStart();
        }
    }

    /// <summary>
    /// Clearing the flag keeps a later resume signal from restarting input after the round has
    /// ended.
    /// </summary>
    [SimpleSignals.ListenTo(typeof(EndGameSignal))]
    public void OnEndGameSignal()
    {
        signalPaused = false;
        confirmEndGame(2);  //Given up.
    }

    private void OnDestroy()
    {
        GlobalContext.UnbindSignals(this);  //The signals outlive the scene.
    }

    /// <summary>
    /// cardsDealt is set before the wait, so instructionsDone during the wait fades cards in rather
    /// than dealing again; after the wait the undo, end flags, timer, score and countdown are reset
    /// for the new deal.
    /// </summary>
    private IEnumerator delayedDeal(float time)
    {
        firstInput = false;

        audioModel.PlayMusic(audioModel.music, true, true, 0.0f);
        cardsDealt = true;

        if (time > 0) {
            yield return new WaitForSeconds(time);
        }

        undoTrackClear();
        gameDone = false;
        gameSolving = false;
        timerReset();
        game.resetScore();
        timerView.setScore(game.score);
        lastCountDownTime = float.MaxValue;
        // Yielding the enumerator runs dealFromDrawStack as a nested coroutine, so input and timer
        // start only after the last card is placed.
        yield return dealFromDrawStack();

        inputStart();
        timerStart();
    }
    #endregion

    #region Deck
    /// <summary>
    /// Multiplayer matches call deck.shuffle() with no arguments; single player passes 1 and
    /// forcedDeckSeed, which defaults to -1 in the inspector.
    /// </summary>
    public void prepareDeck()
    {
        if (deck == null) {
            deck = new CardDeck();
        }

        if (deck != null)
        {
            if (MultiplayerModel.IsMatchInProgress()) {
                deck.shuffle();
            } else {
                deck.shuffle(1, forcedDeckSeed);  // seed only for single player.
            }
        }
    }

    /// <summary>
    /// Fetches a view for the model from VisibleCards, reparents it to inPlayPanel and scales it to
    /// the current card size; returns null when the model, the object or its PlayingCard component
    /// is missing.
    /// </summary>
    private PlayingCard dealCard(Card card)
    {
        if (card == null)
        {
            return null;
        }

        Vector2 sz = new Vector2(cardW, cardH);
        GameObject obj = VisibleCards.instance.getCard(this, card);
        if (obj != null) {
            PlayingCard pcard = obj.GetComponent<PlayingCard>();
            if (pcard != null)
            {
                pcard.mTransform.SetParent(inPlayPanel.transform);
                pcard.setBaseSize();
                pcard.scaleToSize(sz);
                return pcard;
            }
        }
        return null;
    }
       
    /// <summary>
    /// The deck model is shuffled first because resetAllCards ends by sorting the gathered views
    /// into the deck's new order; the deal then starts with no delay.
    /// </summary>
    public void shuffleAndDeal() {
        deck.shuffle();
        resetAllCards();
        StartCoroutine(delayedDeal(0));
    }

    /// <summary>
    /// Pulls models from deck.deal() until it returns null, placing one face-down view per model in
    /// the draw stack; a view that cannot be created also ends the loop.
    /// </summary>
    public void spawnCards()
    {
        bool finished = false;
        do
        {
            Card model = deck.deal();
            if (model == null) {
                finished = true;
                break;
            }

            PlayingCard card = dealCard(model);
            if (card == null) {
                finished = true;
                break;
            }

            card.hideFace(false, false);
            drawStack.addCard(card);
            card.pickup(inPlayPanel.transform);
            card.drop(drawStack, false, 0.0f);  //Immediate drop to correct stack.
        }
        while (!finished);
    }

    /// <summary>
    /// Returns how many reshuffles were needed. Each pass asks the simulator first and reshuffles
    /// when moves or solved cards fall below the session minimums; otherwise it lays the cards out
    /// instantly as the real deal would and lets solver.checkDeadDeck judge that layout,
    /// reshuffling on a dead result. Every pass then gathers the table cards back face down and
    /// sorts the draw stack to the deck order. It repeats until a deck passes both checks.
    /// </summary>
    private int predealAndReshuffleOnDead()
    {
        //Check if the deck requires a reshuffle and move on until one is found.
        bool deadDeck = true;
        int deals = 0;
        while(deadDeck)
        {
            int moves = 0;
            int solved = 0;
            // Example: with minDeckMoves 10 the deck is rejected when the simulator reports 8
            // moves, even if enough cards were solved.
            simulator.checkDeckSolvable(game.drawCards, deck, out moves, out solved);

            if (moves < game.minDeckMoves || solved < game.minCardsSolved) {
                deadDeck = true;
                deck.shuffle();
                deals++;
                Debug.LogFormat("Rejecting moves {0}:{1}, solved {2}/{3}", moves, game.minDeckMoves, solved, game.minCardsSolved);
            } else { //Sequence and check for valid start layout.
                // Same pattern as dealFromDrawStack without animation: stack x gets a face-up
                // card, then every later stack a face-down one.
                for (int x = 0; x < tableStacks.Length; x++) {
                    PlayingCard topCard = drawStack.topCard();
                    if (topCard != null) {
                        topCard.showFace(false, false, false);
                        tableStacks[x].addCard(topCard, true, true);
                    }
                    for (int y = x+1; y < tableStacks.Length; y++) {
                        topCard = drawStack.topCard();
                        if (topCard != null) {
                            topCard.hideFace(false, false);
                            tableStacks[y].addCard(topCard, true, true);
                        }
                    }
                }
                deadDeck = solver.checkDeadDeck(game.drawCards);
                if (deadDeck) {
                    deck.shuffle();
                    deals++;
                    Debug.LogFormat("Dead Decks!!! {0}  Go again", deals);
                }
            }

            //Reset after simulation for a valid new deck order.
            foreach (CardStack stack in tableStacks) {
                // Splitting at index 0 hands all of each table stack's cards back to the draw
                // stack.
                stack.split(0, drawStack, true, true);
            }
            foreach(PlayingCard card in drawStack.cards) {
                card.hideFace(false, false);
            }
            // Restores the draw stack to the deck's order so the real deal uses exactly the order
            // the checks just accepted.
            drawStack.sortToDeck(deck);
        }

        return deals;
    }

    /// <summary>
    /// The glow shows only when one of draw and waste is empty and the other is not: faint (50/255
    /// white) when only the waste has cards, stronger (75/255) when only the draw pile does. The
    /// cost text shows free draws left, else the rounded recycle cost in points, else nothing; e.g.
    /// 1 free draw gives "1 free draw", and none with a cost of 49.6 gives "50 points".
    /// </summary>
    private void updateDrawStackGlow()
    {
        if (drawStack.cards.Count <= 0 && wasteStack.cards.Count > 0) {
            drawStackGlow.gameObject.SetActive(true);
            drawStackGlow.color = Colors.white(50.0f / 255.0f);
        } else if (drawStack.cards.Count > 0 && wasteStack.cards.Count <= 0) {
            drawStackGlow.gameObject.SetActive(true);
            drawStackGlow.color = Colors.white(75.0f / 255.0f);
        } else {
            drawStackGlow.gameObject.SetActive(false);
        }

        var freeDraws = game.freeDrawsLeft();
        if (freeDraws > 0) {
            drawStackCost.text = Formatter.commaSep(freeDraws) + " free";
            if (freeDraws > 1) {
                drawStackCostLabel.text = "draws";
            } else {
                drawStackCostLabel.text = "draw";
            }
        } else {
            float score = game.redrawCost();
            if (score > 0) {
                drawStackCost.text = Formatter.commaSep(Mathf.RoundToInt(score));
                drawStackCostLabel.text = "points";
            } else {
                drawStackCost.text = "";
                drawStackCostLabel.text = "";
            }
        }
    }

    /// <summary>
    /// Validates and reorders the deck before anything moves. Each card taken from the draw top is
    /// added to its table stack, lifted into inPlayPanel and dropped with animation, with one
    /// drawCardDelay wait per card; null top cards are skipped without a wait.
    /// </summary>
    public IEnumerator dealFromDrawStack()
    {
        audioModel.Play (audioModel.deckDealt);    
        predealAndReshuffleOnDead();
        updateDrawStackGlow();

        WaitForSeconds drawWait = new WaitForSeconds(drawCardDelay);
        for (int x = 0; x < tableStacks.Length; x++) {
            PlayingCard firstCard = drawStack.topCard(true);
            if (firstCard != null) {
                firstCard.showFace(true, true, true);
                tableStacks[x].addCard(firstCard, true);
                firstCard.pickup(inPlayPanel.transform);
                firstCard.drop(tableStacks[x], true, 0, null, false); 
                firstCard.allowRaycasts(true);
                yield return drawWait;
            }
            for (int y = x+1; y < tableStacks.Length; y++) {
                PlayingCard topCard = drawStack.topCard(true);
                if (topCard != null) {
                    topCard.hideFace(false, false);
                    tableStacks[y].addCard(topCard, true);
                    topCard.pickup(inPlayPanel.transform);
                    topCard.drop(tableStacks[y], true, 0, null, false); 
                    topCard.allowRaycasts(true);
                    yield return drawWait;
                }
            }
        }
        
    }
    #endregion
    #region Stacks

    /// <summary>
    /// Searches draw, waste and table stacks in that order, and foundations only when
    /// checkFoundation is set; returns the first match or null.
    /// </summary>
    private PlayingCard findCard(Card.Suit suit, Card.Value val, bool checkFoundation = false)
    {
        PlayingCard card = drawStack.findCard(suit, val);
        if (card != null) {
            return card;
        }
        card = wasteStack.findCard(suit, val);
        if (card != null) {
            return card;
        }
        foreach (CardStack stack in tableStacks) {
            card = stack.findCard(suit, val);
            if (card != null) {
                return card;
            }
        }
        if (checkFoundation) {
            foreach (CardStack stack in foundationStacks) {
                card = stack.findCard(suit, val);
                if (card != null) {
                    return card;
                }
            }
        }
        return null;
    }

  
    /// <summary>
    /// Uses a forced pickupCard so it works while input is paused, then sends the card to doneStack
    /// with a throw animation and empties the drag stack the pickup filled.
    /// </summary>
    private void throwCardToDoneStack(PlayingCard card)
    {
        audioModel.PlayRandomPitch (audioModel.throwCard);
        pickupCard(card, true);
        doneStack.addCard(card, true, true);
        card.dropThrow(doneStack, true, 0.0f, inPlayPanel.transform);
        dragStack.removeAll();
        card.childStack = null;
    }

    /// <summary>
    /// Passes over the foundations repeatedly, throwing the top card of each non-empty stack with a
    /// celebrationDelay wait after each, until a pass finds every foundation empty.
    /// </summary>
    private IEnumerator throwCardCelebration()
    {
        WaitForSeconds celebWait = new WaitForSeconds(celebrationDelay);

        bool loop = true;
        while (loop)
        {
            loop = false;
            foreach (CardStack stack in foundationStacks) {
                PlayingCard card = stack.topCard();
                if (card != null) {
                    throwCardToDoneStack(card);
                    loop = true;
                    yield return celebWait;
                }
            }
        }
    }

    /// <summary>
    /// Walks card values in Card.Value declaration order; for each value it collects the cards of
    /// every suit not yet on a foundation and sends face-up top cards from that set with
    /// sendCardToFoundation, waiting solveCardDelay per card. When none of the remaining cards can
    /// move, remain becomes -1 and the walk stops without ending the game; only a full walk calls
    /// confirmEndGame(3). The celebration starts in both cases. Example: a two still under a
    /// face-down card ends the walk at the twos.
    /// </summary>
    private IEnumerator solveToFoundation()
    {
        bool finished = true;
        List<PlayingCard> moveCards = new List<PlayingCard>(4);
        var values = Enum.GetValues(typeof(Card.Value));
        var allSuits = Enum.GetValues(typeof(Card.Suit));
        WaitForSeconds drawWait = new WaitForSeconds(solveCardDelay);
        foreach (Card.Value val in values)
        {
            moveCards.Clear();
            foreach (Card.Suit suit in allSuits) {
                PlayingCard card = findCard(suit, val, true);
                if (card != null && card.parentStack.type != CardStack.StackType.Foundation) {
                    moveCards.Add(card);
                }
            }
            int remain = moveCards.Count;
            while (remain > 0)
            {          
                bool found = false;
                // The scan restarts after each move because RemoveAt shifts the indices and a move
                // can uncover another card of the set.
                for (int i = 0; i < moveCards.Count; i++) {
                    PlayingCard card = moveCards[i];
                    if (card.faceUp && card.parentStack.isTop(card) && sendCardToFoundation(card, true)) {
                        moveCards.RemoveAt(i);
                        found = true;
                        break;
                    }
                }
                if (found) {
                    remain--;
                    yield return drawWait;
                }
                else {
                    remain = -1;
                }
            }
            if (remain < 0) {
                finished = false;
                break;
            }
        }

        //Play FX
        StartCoroutine(throwCardCelebration());

        //End game
        if (finished) {
            confirmEndGame(3);  //3: Complete.
        }
    }

    /// <summary>
    /// A drag in progress is dropped first so its cards do not stay split off. A num of zero or
    /// less means the session's draw count. An empty draw stack with a non-empty waste recycles the
    /// waste, with undo state saved before scoreWasteToHand so undo restores the earlier score;
    /// with both empty nothing moves. Otherwise up to num cards are drawn and the actual count is
    /// tracked for undo.
    /// </summary>
    public void requestDrawCards(int num)
    {
        if (!isInputActive()) {
            return;
        }
        if (dragStack.numCards() > 0) {
            dropCard(dragStack.topCard(false));
        }

        if (num <= 0) {
            num = game.drawCards;
        }

        if (drawStack.numCards() <= 0) {
            if (wasteStack.numCards() > 0) {
                undoTrackRedraw();
                game.scoreWasteToHand();
                timerView.setScoreAndFloatUpEffect(game.score,
                                   drawStack.transform.worldRect());
                redrawWasteCards(true);
            }
        }
        else {
            int cards = drawCards(num);
            undoTrackDraw(cards);
        }

        updateDrawStackGlow();
        updateSolver();
    }

    /// <summary>
    /// Moves up to num cards from the draw top onto the waste and returns how many moved; e.g. num
    /// 3 with 2 cards left returns 2.
    /// </summary>
    private int drawCards(int num)
    {
        int cards = 0;
        float delay = 0;
        for (int i = 0; i < num; i++)  //One at a time until the mode dictated number, or no more cards are available.
        {
            PlayingCard card  = drawStack.topCard(true);
            if (card == null) {
                break;
            }
            wasteStack.addCard(card, true, false, true);
            card.allowRaycasts(true);
            cards++;
        }
        if (cards > 0)
        {
            if (game.drawCards == 3) {
                audioModel.PlayRandomPitch (audioModel.draw3);
            } else {
                audioModel.PlayRandomPitch (audioModel.draw3);
            }
        }

        //First handle early drop finish.
        int waste = wasteStack.cards.Count;

        // Only waste cards below the newly drawn ones are checked; any still dropping from an
        // earlier draw are finished at once so quick repeated draws do not leave them mid-flight.
        if (cards < waste) //Skip if we have a earlier card to finish.
        {
            for (int i = 0; i < waste - cards; i++) //Process all cards but the ones at the end.
            {
                if (wasteStack.cards[i].state == PlayingCard.CardState.DroppingToStack) //Bypass flipping from early actions.
                {
                    wasteStack.cards[i].finishDrop();
                }
            }
        }
        
        //Handle current actions.
        for (int i = waste - cards; i < waste; i++) {
            // Each new card flips as it drops, starting drawCardDelay after the previous one; with
            // three cards and the default 0.05 they start at 0, 0.05 and 0.1 seconds, leaving
            // delay at 0.15 for inputDelay.
            PlayingCard card = wasteStack.cards[i];
            card.pickup(inPlayPanel.transform);
            card.dropAndFlip(wasteStack, delay, true, false);
            delay += drawCardDelay;
        }

        //Reorder the stack cards to properly draw card (last card draw is first in the render).
        for (int i = waste -1; i >= waste-cards; i--) {
            // The loop runs from the newest card down, so the earliest drawn card is moved last,
            // ends as the last sibling and renders above the others.
            wasteStack.cards[i].mTransform.SetAsLastSibling();
        }

        // Input is held for the summed stagger so taps do not land while the drawn cards are still
        // animating.
        inputDelay(delay);
        wasteStack.requestPositionUpdate();
        return cards;
    }

    /// <summary>
    /// Moves up to num cards from the waste top back to the draw stack, which reverses them: after
    /// drawing A, B, C, C goes back first and A ends as the draw stack's top again. The returned
    /// cards flip face down with the same stagger as drawCards, then the waste is relaid out with
    /// animation.
    /// </summary>
    private void undoDrawCards(int num)
    {
        int cards = 0;
        float delay = 0.0f;
        for (int i = 0; i < num; i++)  //One at a time until the mode dictated number, or no more cards are available.
        {
            PlayingCard card  = wasteStack.topCard(true);
            if (card == null) {
                break;
            }
            drawStack.addCard(card, false);
            cards++;
        }
        if (cards > 0)
        {
            if (game.drawCards == 3) {
                audioModel.PlayRandomPitch (audioModel.draw3Undo);
            } else {
                audioModel.PlayRandomPitch (audioModel.draw3Undo);
            }
        }
        
        //Cycle through the cards.
        int stack = drawStack.cards.Count;
        for (int i = (stack - cards); i < stack; i++) {
            PlayingCard card = drawStack.cards[i];
            card.pickup(inPlayPanel.transform);
            card.dropAndFlip(drawStack, delay, false, false);
            delay += drawCardDelay;
        }

        inputDelay(delay);
        wasteStack.updateCards(0, true); //Format the remaining hand.
        
    }
    
    /// <summary>
    /// Takes the waste top repeatedly, so the recycled cards land in reverse order and the first
    /// card drawn is again on the draw top. Without animation each card drops at once; with it each
    /// flips face down with a dropCardDelay stagger.
    /// </summary>
    public void redrawWasteCards(bool animated = false)
    {
        audioModel.Play (audioModel.redrawWaste);
        PlayingCard card;
        int num = 0;
        bool finished = false;
        do
        {   
            card = wasteStack.topCard(true);
            if (card == null) {
                finished = true;
                break;
            }
            drawStack.addCard(card, true);
            card.allowRaycasts(false);
            num++;
        }
        while(!finished);


        // Here waste counts the draw stack after the move and done the cards it held before, so
        // indices done to waste - 1 are the recycled cards.
        int waste = drawStack.cards.Count;
        int done = waste - num;

        if (!animated)
        {
            for (int i = done; i < waste; i++) {
                card = drawStack.cards[i];
                card.pickup(inPlayPanel.transform);
                card.drop(drawStack, false, 0, null, false);
            }
        } else {
            float delay = 0.0f; 
            float inc = animated ? dropCardDelay : 0.0f;
            for (int i = done; i < waste; i++) {
                card = drawStack.cards[i];
                card.pickup(inPlayPanel.transform);
                card.dropAndFlip(drawStack, delay, false, false, true, true);
                delay += inc;
            }
        }
    }

    /// <summary>
    /// Restores the redraw counter, then moves every draw stack card back to the waste face up
    /// without animation, taking the draw top each time so the order reverses back. Moving the
    /// whole draw stack matches the recycled cards because recycling only runs on an empty draw
    /// stack and undo only covers the latest action.
    /// </summary>
    private void undoRedraw()
    {
        audioModel.Play (audioModel.redrawWaste);
        game.setRedraws(undoRedraws);
    
        PlayingCard card;
        bool finished = false;
        do
        {   
            card = drawStack.topCard();
            if (card == null) {
                finished = true;
                break;
            }
            card.showFace(false, false, false);
            wasteStack.addCard(card, false);
            card.pickup(inPlayPanel.transform);
            card.drop(wasteStack, false, 0, null, false);
            card.allowRaycasts(true);
        }
        while(!finished);

        updateDrawStackGlow();
    }

    /// <summary>
    /// Empties a stack into the draw stack one top card at a time, each face down, droppable
    /// without animation and with raycasts enabled.
    /// </summary>
    private void resetStackCards(CardStack stack)
    {
        bool done = false;
        do
        {
            PlayingCard card = stack.topCard();
            if (card == null) {
                done = true;
                break;
            }
            card.hideFace(false, false);
            card.allowRaycasts(true);
            drawStack.addCard(card);
            card.pickup(inPlayPanel.transform);
            card.drop(drawStack, false, 0, null, false); 
        }
        while(!done);
    }

    /// <summary>
    /// Gathers every card from waste, table, foundation and done stacks into the draw stack, then
    /// sorts it to the deck's current order, so any shuffle must come before this call.
    /// </summary>
    public void resetAllCards() {

        redrawWasteCards(false);

        foreach (CardStack stack in tableStacks) {
            resetStackCards(stack);
        }
        
        foreach (CardStack stack in foundationStacks) {
            resetStackCards(stack);
        }

        resetStackCards(doneStack);
        drawStack.sortToDeck(deck);
    }

    #endregion
    #region Layout
    /// <summary>
    /// Derives one card size for all stacks from the controller rect's width, then caps it by
    /// stackWidthPct of the foundation grid rect: a too-wide card is capped in width with the
    /// height following the 0.72015655 ratio, and a too-tall card is capped in height with the
    /// width following. Example: a 1000-wide frame at 95% with a count of 7 gives cardW ≈ 135.7 and
    /// cardH ≈ 188.4 before caps.
    /// </summary>
    private void computeCardSize()
    {
        Rect frame = (transform as RectTransform).rect;

        float fW = Screen.width;
        float fH = Screen.height;
        Rect frameArea = (foundationStackGridH.transform as RectTransform).rect;

        fH = Mathf.Clamp01(stackWidthPct / 100.0f) * frameArea.height;
        fW = Mathf.Clamp01(stackWidthPct / 100.0f) * frameArea.width;
        
        float pR = 0.72015655f;
        float baseW = Mathf.Clamp01(stackWidthPct / 100.0f) * frame.width;
        float baseGap = frame.width - baseW;
        cardW = baseW / fitCardStackCount;
        cardH = cardW / pR;

        if (cardW > fW) {
            cardW = fW;
            cardH = cardW / pR;
            baseW = cardW * fitCardStackCount;
        }

        if (cardH > fH) {
            cardH = fH;
            cardW = cardH * pR;
            baseW = cardW * fitCardStackCount;
        }

        Vector2 size = new Vector2(cardW, cardH);
        // Horizontal spacing spreads the width the stacks leave unused; vertical spacing is fixed
        // at 5.
        Vector2 spacer = new Vector2(baseGap / (fitCardStackCount + 1), 5.0f);
        tableStackGrid.cellSize = size;
        foundationStackGridH.cellSize = size;
        tableStackGrid.spacing = spacer;
        foundationStackGridH.spacing = spacer;

        Rect tableTransformRect = tableStackGrid.transform.worldRect();   //Debugging the stacked position.

        drawStack.updateCardSize(size);
        wasteStack.updateCardSize(size);
        doneStack.updateCardSize(size);
      
        foreach (CardStack stack in foundationStacks)
        {
            stack.updateCardSize(size);
        }
        foreach (CardStack stack in tableStacks)
        {
            stack.updateCardSize(size, tableTransformRect);
        }

        //Fix the offsets for the drag stack to stay in frame during a move.
        RectTransform trans = (dragStack.mTransform as RectTransform);
        // Centers a card-sized box on the stack's anchors; e.g. a 136 by 188 card gives offsets of
        // plus or minus 68 and 94.
        trans.offsetMax = size * 0.5f;
        trans.offsetMin = -trans.offsetMax;

        //Fix the offsets for the undo stack since similar.
        trans = (undoStack.mTransform as RectTransform);
        trans.offsetMax = size * 0.5f;
        trans.offsetMin = -trans.offsetMax;
    }

    /// <summary>
    /// Only the top edge moves; offsetMin is not touched, and offsetMax of zero puts the top edge
    /// back.
    /// </summary>
    private void adjustLayoutForBanner(bool enabled)
    {
        float bannerOffset = Ads.Instance.getBannerOffset();

        RectTransform trans = transform as RectTransform;
        if (enabled) {
            trans.offsetMax = new Vector2(0.0f, -bannerOffset);  //bottom border fixed, top edge leaves room for the banner.
        } else {
            //For normal sizing.
            trans.offsetMax = Vector2.zero;
        }
        
    }
    #endregion
    #region Card Management

    /// <summary>
    /// Runs from Awake before any card view exists, so it only touches the deck model, the help
    /// view, the score label, the timer and undo state.
    /// </summary>
    private void prepareView()
    {
        prepareDeck();
        if (helpView != null) {
            helpView.gameObject.SetActive(false);
        }
        timerView.setScore(0);
        timerReset();
        undoTrackClear();
    }

    /// <summary>
    /// Always allows drags; pickupCard makes the input-active check instead.
    /// </summary>
    public bool dragAllowed() 
    {
        return true;
    }

    public bool isDraggingCard()
    {
        return dragStack.numCards () > 0;
    }

    /// <summary>
    /// Returns the first card of the drag stack, or null when nothing is being dragged.
    /// </summary>
    public PlayingCard getDragCard()
    {
        if (dragStack.numCards () > 0) {
            return dragStack.cards [0];
        }
        return null;
    }
    
    public void cardFinishedDrop(PlayingCard card) 
    {

    }
    
    /// <summary>
    /// Pickups and drops both reparent through inPlayPanel so moving cards draw above the stacks.
    /// </summary>
    public Transform pickupStack(CardStack stack)
    {
        return inPlayPanel.transform;
    }
    
    /// <summary>
    /// Plays the stack drop sound each time the drop parent is requested.
    /// </summary>
    public Transform dropStack(CardStack stack)
    {
        audioModel.PlayRandomPitch (audioModel.dropStack);
        return inPlayPanel.transform;
    }
    
    /// <summary>
    /// Returns false while input is paused unless forced, which throwCardToDoneStack uses during
    /// the celebration. An existing drag is dropped first so only one group moves at a time. A card
    /// inside a stack is split off with the cards after it into dragStack, which is moved to the
    /// card's position, and each card is reparented under it; a card with no stack is just lifted
    /// into inPlayPanel.
    /// </summary>
    public bool pickupCard(PlayingCard card, bool forced = false)
    {
        if (!isInputActive() && !forced) {
            return false;
        }
        firstInput = true;
        if (dragStack.numCards() > 0) {
            PlayingCard sendCard = dragStack.cards[0];
            Debug.Log("Dropping drag stack to pickup a new one");
            dropCard(sendCard);
        }

        audioModel.PlayRandomPitch (audioModel.pickupCard);

        if (card.parentStack != null) //Can grab cards already in a table stack.
        {
            if (card.mTransform.parent != dragStack.mTransform) {
                dragStack.copyStackOffsets(card.parentStack);
                dragStack.mTransform.position = new Vector3(card.mTransform.position.x, card.mTransform.position.y, 0); //Prepare for multi-card clearout.
            }
            
            card.parentStack.split(card, dragStack, false);
            card.childStack = dragStack;
            foreach (PlayingCard curr in dragStack.cards) {
                curr.pickup(dragStack.mTransform, 1);  //Set as child of all cards for similar clearout-and-drag of all cards.
            }
            dragStack.requestReorder(2);
            dragStack.updateCards(0);
        }
        else //Must be a draw return card with no parent.
        {
            card.childStack = null; //Clear for return drops.
            card.pickup(inPlayPanel.transform); //Draw stack must have flattened hand or is a return card.
        }
        
        return true; //Handled grab.
    }
    
    /// <summary>
    /// Moves the card and refreshes the drag stack's shadow when it has one.
    /// </summary>
    public void dragCard(PlayingCard card)
    {
        card.drag();
        
        if (dragStack.stackShadow != null) {
            dragStack.updateShadow();
        }
    }

    /// <summary>
    /// Maps each from/to stack type pair to one session scoring call; pairs not listed, such as
    /// table to table, score nothing, yet the label still updates. It runs once per moved card, so
    /// a stack move scores every card it carries. toStack has just received the card, so its top
    /// card exists for the float position.
    /// </summary>
    private void scoreCardDrop(Card card, CardStack fromStack, CardStack toStack)
    {
        switch (fromStack.type)
        {
            case CardStack.StackType.Table:
                switch (toStack.type)
                {
                    case CardStack.StackType.Waste:
                        game.scoreCardTableToWaste(card);
                        break;
                    case CardStack.StackType.Foundation:
                        game.scoreCardTableToFoundation(card);
                        break;
                }
                break;
            case CardStack.StackType.Foundation:
                switch (toStack.type)
                {
                    case CardStack.StackType.Waste:
                        game.scoreCardFoundationToWaste(card);
                        break;
                    case CardStack.StackType.Table:
                        game.scoreCardFoundationToTable(card);
                        break;
                }
                break;
            case CardStack.StackType.Waste:
                switch (toStack.type) 
                {
                    case CardStack.StackType.Foundation:
                        game.scoreCardWasteToFoundation(card);
                        break;
                    case CardStack.StackType.Table:
                        game.scoreCardWasteToTable(card);
                        break;
                }
                break;
        }

        timerView.setScore(game.score, true, toStack.topCard(false).mTransform.position);
    }
    
    /// <summary>
    /// Uses the drag stack's rect when the card leads a group, else the card's own rect.
    /// Foundations are tried only for a single top card, then table stacks; among stacks that
    /// accept the card and overlap it (RectOverlap of 0 or more), the center nearest by squared
    /// distance wins. dist of -1 marks no candidate yet, and null means no valid target.
    /// </summary>
    private CardStack bestDropStack(PlayingCard card)
    {
        Rect rect = card.mTransform.worldRect();
        if (card.childStack != null) {
            rect = card.childStack.worldRect();
        }
        float dist = -1;
        CardStack closest = null;

        //Only try on the current card.
        if (dragStack.isTop(card) || card.parentStack.isTop(card)) {
            for (int i = 0; i < foundationStacks.Length; i++)
            {
                CardStack stack = foundationStacks[i];
                if (stack.canAdd(card)) {
                    Rect sRect = stack.worldRect();
                    if (Tools.RectOverlap(rect, sRect) >= 0) {
                        float sDist = (rect.center - sRect.center).sqrMagnitude;
                        if (dist < 0 || dist > sDist) {
                            dist = sDist;
                            closest = stack;
                        }
                    }
                }
            }
        }

        for (int i = 0; i < tableStacks.Length; i++)
        {
            CardStack stack = tableStacks[i];
            if (stack.canAdd (card)) {
                Rect sRect = stack.worldRect();
                if (Tools.RectOverlap(rect, sRect) >= 0) {
                    float sDist = (rect.center - sRect.center).sqrMagnitude;
                    if (dist < 0 || dist > sDist) {
                        dist = sDist;
                        closest = stack;
                    }
                }
            }
        }

        return closest;
    }

    /// <summary>
    /// With onlyToParent set no target is searched, so the cards always go home. A new valid target
    /// plays sounds, records undo before moving, scores through moveStack, empties the drag stack
    /// and flips the card uncovered in the source. Otherwise the group is added back to its parent
    /// and each card animates home with a dropCardDelay stagger and no scoring. Both paths refresh
    /// the glow and the solver.
    /// </summary>
    public void dropCard(PlayingCard card, bool onlyToParent = false)
    {
        CardStack dropStack = null;
        if (!onlyToParent) {
            dropStack = bestDropStack(card);   //Find stack card should drop to.
        }

        if (dropStack != null && dropStack != card.parentStack)
        {
            if (dragStack.numCards() > 1) { //Big swooping drop, play multiple card sound.
                audioModel.Play (audioModel.placeStack);
                AudioModel.TriggerImpact(AudioModel.Impact.Medium, 0.0f);
            } else {
                if (dropStack.type == CardStack.StackType.Foundation) {
                    // The number of cards already on the foundations is passed along with the
                    // foundation sound.
                    int foundationCards = 0;
                    for (int i = 0; i < foundationStacks.Length; i++) {
                        foundationCards += foundationStacks[i].numCards();
                    }
                    audioModel.Play (audioModel.moveToFoundation, foundationCards);
                    timerView.spawnCelebrationPrefab(dropStack.getPosition());
                }
                audioModel.Play (audioModel.placeCard);
                AudioModel.TriggerImpact(AudioModel.Impact.Light, 0.0f);
            }

            CardStack fromStack = card.parentStack;
            // Asked before the move, while the card still sits in its source, so undo knows
            // whether to turn the uncovered card back down.
            bool shouldFlip = fromStack.willFlipAfter(card);
            undoTrackMoveStack(dragStack, fromStack, dropStack, shouldFlip); //Set successful drop undo state before drop.
            moveStack(dragStack, fromStack, dropStack);
            dragStack.removeAll();
            card.childStack = null;
            if (shouldFlip) {
                flipTopOnStack(fromStack);
            }
        }
        else
        {
            if (dragStack.numCards() > 1) { //Big swooping drop, play multiple card sound.
                audioModel.PlayRandomPitch (audioModel.dropStack);
            } else {
                audioModel.PlayRandomPitch (audioModel.dropCard);
            }
            card.parentStack.addStack(dragStack, false);
            float delay = 0;
            foreach(PlayingCard dCard in dragStack.cards) {
                dCard.drop(null, true, delay, inPlayPanel.transform, false);
                delay += dropCardDelay;
            }
            dragStack.removeAll();
            card.childStack = null;
        }
        updateDrawStackGlow();
        updateSolver();
    }

    /// <summary>
    /// Single-card counterpart of moveStack: models are updated first, then the drop is animated
    /// and the pair scored.
    /// </summary>
    private void moveCard(PlayingCard card, CardStack fromStack, CardStack toStack, float delay = 0) {
        fromStack.removeCard(card);
        toStack.addCard(card, false);
        card.drop(toStack, true, delay, null, false);
        scoreCardDrop(card.model, fromStack, toStack);
    }

    /// <summary>
    /// Removes the group from the source, appends it to the target, then animates each card
    /// dropCardDelay apart and scores each one for the stack pair.
    /// </summary>
    private void moveStack(CardStack moveStack, CardStack fromStack, CardStack toStack) {
        fromStack.removeStack(moveStack);
        toStack.addStack(moveStack, false);
        float delay = 0;
        foreach (PlayingCard card in moveStack.cards) {
            card.drop(toStack, true, delay, inPlayPanel.transform, false);
            delay += dropCardDelay;
            scoreCardDrop(card.model, fromStack, toStack);
        }
    }

    /// <summary>
    /// The flip is undone first, while the moved cards are still on the target, so the source's top
    /// card is the one the move uncovered; then the cards leave the target and drop back with a
    /// stagger. The score is restored separately by undoLastAction.
    /// </summary>
    private void undoMoveStack(CardStack moveStack, CardStack fromStack, CardStack toStack, bool flipTop) {
        if (moveStack.numCards() > 1) { //Big swooping drop, play multiple card sound.
            audioModel.Play (audioModel.moveStack);
        } else {
            audioModel.Play (audioModel.moveCard);
        }

        if (flipTop) {
            fromStack.undoFlipTop();
        }
        toStack.removeStack(moveStack);
        fromStack.addStack(moveStack, false);
        float delay = 0;
        foreach (PlayingCard card in moveStack.cards) {
            card.pickup(inPlayPanel.transform);
            card.drop(fromStack, true, delay, null);
            delay += dropCardDelay;
        }
        fromStack.updateCards(0, true); 
    }

    /// <summary>
    /// Table flips earn scoreCardTableFlip and float the score at the flipped card; flips on other
    /// stack types only play the sound.
    /// </summary>
    private void flipTopOnStack(CardStack stack) {
        bool flipped = stack.flipTop();
        if (flipped)  //Play sound if card actually flipped.
        {
            audioModel.Play(audioModel.flipCard);
        }

        if (flipped && stack.type == CardStack.StackType.Table) {
            PlayingCard card = stack.topCard(false);
            if (card != null) {
                game.scoreCardTableFlip(card.model);
                timerView.setScore(game.score, true, card.mTransform.position);
            }
        }
    }

    //Automatically sends the card if the foundations allow it.
    public bool sendCardToFoundation(PlayingCard card, bool solving = false)
    {
        // The count is taken before the move and passed to the foundation sound. The first
        // foundation whose canAdd accepts the card wins: the move is tracked for undo, applied and
        // scored, and the uncovered source card flipped. Returns false when no foundation accepts
        // the card.
        int foundationCards = 0;
        for (int i = 0; i < foundationStacks.Length; i++) {
            foundationCards += foundationStacks[i].numCards();
        }

        for (int i = 0; i < foundationStacks.Length; i++)
        {
            CardStack stack = foundationStacks[i];
            if (stack.canAdd(card))
            {
                CardStack fromStack = card.parentStack;
                bool shouldFlip = fromStack.willFlipAfter(card);
                audioModel.Play(audioModel.moveToFoundation, foundationCards);
                AudioModel.TriggerImpact(AudioModel.Impact.Light, 0.0f);
                timerView.spawnCelebrationPrefab(stack.getPosition());
                card.pickup(inPlayPanel.transform);
                undoTrackMoveCard(card, fromStack, stack, shouldFlip);
                moveCard(card, fromStack, stack, 0.0f);
                if (shouldFlip) {
                    flipTopOnStack(fromStack);
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true only when a face-up top card moved. A face-down tap draws when the card is in
    /// the draw stack, or flips it when it is a top card elsewhere, which clears undo and scores a
    /// table flip. A face-up top card goes to a foundation when possible, then a king may go to an
    /// empty table stack; anything else shakes.
    /// </summary>
    public bool tapCard(PlayingCard card)
    {
        if (!isInputActive()) {
          return false;
        }
        firstInput = true;
        bool topCard = card.parentStack.isTop(card);       //Ignore stack hidden cards.

        if (!card.faceUp)
        {
            if (card.parentStack == drawStack) { //Allow a tap to draw on unupturned cards in draw stack.
                if (card.parentStack.numCards() > 0) {
                    requestDrawCards(game.drawCards);
                }
            }  else if (topCard) {
                audioModel.Play(audioModel.flipCard);
                card.showFace(true, true, true);
                undoTrackClear();

                if (card.parentStack.type == CardStack.StackType.Table) {
                    game.scoreCardTableFlip(card.model);
                    timerView.setScore(game.score, true, card.mTransform.position);
                }
                updateSolver();
            }
        }
        else if (topCard)
        {
            //Movement tests.
            if (sendCardToFoundation(card)) {
                updateDrawStackGlow();
                updateSolver();
                return true; //Processed tap;
            }

            //Toggle movement tests.
            if (card.model.val == Card.Value.King) {
                // Kings with cards beneath them, or on the waste, qualify; the first empty table
                // stack that accepts the king receives it.
                if (!card.parentStack.isBot(card) || card.parentStack.type == CardStack.StackType.Waste) {
                    //Kings can be flipped to top.
                    for (int i = 0; i < tableStacks.Length; i++) {
                        CardStack potential = tableStacks[i];
                        if (potential.numCards() == 0 && potential.canAdd(card)) {
                            CardStack fromStack = card.parentStack;
                            bool shouldFlip = fromStack.willFlipAfter(card);
                            audioModel.Play(audioModel.moveCard);
                            AudioModel.TriggerImpact(AudioModel.Impact.Light, 0.0f);
                            card.pickup(inPlayPanel.transform);
                            undoTrackMoveCard(card, fromStack, potential, shouldFlip);
                            moveCard(card, fromStack, potential, 0.0f);
                            if (shouldFlip) {
                                flipTopOnStack(fromStack);
                            }
                            updateDrawStackGlow();
                            updateSolver();
                            return true; //Processed tap;
                        }
                    }
                }
            }
            
            audioModel.PlayRandomPitch(audioModel.shakeCard);
            card.shake();
        }

        return false;
    }

    #endregion
  
    #region Undo Support
      
    /// <summary>
    /// Runs after drawCards, so the saved score is the score after the draw.
    /// </summary>
    private void undoTrackDraw(int cards)
    {
        lastAction = UndoAction.DrawCards;
        undoBtn.interactable = true;
        undoScore = game.score;
        undoDrawCardCount = cards;
    }

    /// <summary>
    /// Runs before scoreWasteToHand, so both the saved score and redraw count are from before the
    /// recycle.
    /// </summary>
    private void undoTrackRedraw()
    {
        lastAction = UndoAction.RedrawWaste;
        undoRedraws = game.getRedraws();
        undoBtn.interactable = true;
        undoScore = game.score;
    }

    /// <summary>
    /// Copies the dragged cards into undoStack before moveStack runs, since dropCard empties
    /// dragStack right after the move.
    /// </summary>
    private void undoTrackMoveStack(CardStack moveStack, CardStack fromStack, CardStack toStack, bool flippedCard)
    {
        lastAction = UndoAction.MoveStack;
        undoBtn.interactable = true;
        undoScore = game.score;
        undoStack.cards.Clear();

        foreach (PlayingCard card in moveStack.cards) {
            undoStack.addCard(card);
        }

        undoMoveFrom = fromStack;
        undoMoveTo = toStack;
        undoMoveFlippedCard = flippedCard;
    }

    /// <summary>
    /// Uses the same MoveStack kind with a one-card group, so undoMoveStack reverses tapped and
    /// dragged moves alike.
    /// </summary>
    private void undoTrackMoveCard(PlayingCard moveCard, CardStack fromStack, CardStack toStack, bool flippedCard)
    {
        lastAction = UndoAction.MoveStack;
        undoScore = game.score;
        undoBtn.interactable = true;
        undoStack.cards.Clear();
        undoStack.addCard(moveCard);

        undoMoveFrom = fromStack;
        undoMoveTo = toStack;
        undoMoveFlippedCard = flippedCard;
    }

    /// <summary>
    /// The other undo fields keep their values; with lastAction None they are not read.
    /// </summary>
    private void undoTrackClear()
    {
        lastAction = UndoAction.None;
        undoBtn.interactable = false;
    }

    /// <summary>
    /// Each case restores the saved score before moving cards back. The score label refreshes even
    /// when nothing was tracked, and the undo state is cleared afterwards so the same action cannot
    /// be undone twice.
    /// </summary>
    public void undoLastAction()
    {
        if (!isInputActive()) {
            return;
        }
        switch (lastAction)
        {
            case UndoAction.DrawCards:
                game.undoScore(undoScore);
                undoDrawCards(undoDrawCardCount);
                break;
            case UndoAction.RedrawWaste:
                game.undoScore(undoScore);
                undoRedraw();
                break;
            case UndoAction.MoveStack:
                game.undoScore(undoScore);
                undoMoveStack(undoStack, undoMoveFrom, undoMoveTo, undoMoveFlippedCard);
                break;
        }
        timerView.setScore(game.score, true, scoreLabelTransform.position);
        lastAction = UndoAction.None;
        undoBtn.interactable = false;  //Only undo once.
    }

    #endregion

    #region UI Actions
    public void hideHelp(bool animated) {
        if (helpView != null) {
            helpView.hideInstructions();
        }
    }

    /// <summary>
    /// Fades foundation, table and waste cards (not the draw stack) between visible and hidden over
    /// 0.1 seconds through each card's CanvasGroup while holding input for 0.2 seconds; cards
    /// without a CanvasGroup are skipped.
    /// </summary>
    private void toggleActiveCards(bool visible)
    {
        inputDelay(0.2f);
        float alphaEnd = visible ? 1.0f : 0.0f;
        float alphaStart = 1.0f - alphaEnd;
    
        StartCoroutine(Anims.interp(0.1f, 0.0f, Anims.Modes.EaseIn, (float pct) =>
            {
                float alpha = Mathf.Lerp(alphaStart, alphaEnd, pct);
                foreach (CardStack stack in foundationStacks) {
                    foreach (PlayingCard card in stack.cards) {
                        CanvasGroup cGroup = card.gameObject.GetComponent<CanvasGroup>();
                        if (cGroup != null) {
                            cGroup.alpha = alpha;
                        }
                    }
                }
                foreach (CardStack stack in tableStacks) {
                    foreach (PlayingCard card in stack.cards) {
                        CanvasGroup cGroup = card.gameObject.GetComponent<CanvasGroup>();
                        if (cGroup != null) {
                            cGroup.alpha = alpha;
                        }
                    }
                }
                foreach (PlayingCard card in wasteStack.cards) {
                    CanvasGroup cGroup = card.gameObject.GetComponent<CanvasGroup>();
                    if (cGroup != null) {
                        cGroup.alpha = alpha;
                    }
                }   
            }));
    }

    /// <summary>
    /// Opens only when forced or when input is active. It pauses input and timer, hides dealt cards
    /// and increments FTUE_seen in PlayerPrefs, which getGameParameters reads so instructions stop
    /// showing on their own later.
    /// </summary>
    public void viewHelp(bool forced = false)
    {
        if (helpView == null || (!isInputActive() && !forced)) {
            return;
        }
        inputPause();
        timerPause();
        if (cardsDealt) {
            toggleActiveCards(false);
        }
        LoadingScreenView.Hide(true);

        int seen = PlayerPrefs.GetInt("FTUE_seen", 0);
        PlayerPrefs.SetInt("FTUE_seen", seen + 1);

        showInstructions = false; //Disable hints in settings until the settings view toggles them on again.
        helpView.showInstructions(this);
    }

    /// <summary>
    /// Before the first deal it gathers the cards and deals at once; afterwards it fades the cards
    /// back in and restarts input and timer.
    /// </summary>
    public void instructionsDone() {
        if (!cardsDealt) {
            resetAllCards();
            StartCoroutine(delayedDeal(0));
        } else {
            if (cardsDealt) {
                toggleActiveCards(true);
            }
            inputStart();
            timerStart();
        }
    }

    /// <summary>
    /// Switches to the home scene through the transition view; no end-game handling runs here.
    /// </summary>
    public void goBack()
    {
        TransitionView.LoadScene(false, (string)AppModel.HomeScene);
    }
    #endregion
    #region Game Control
    /// <summary>
    /// The first completion report pauses input and timer and starts auto-solving, and gameSolving
    /// stops later calls from starting a second run; any other state asks the solver to check for a
    /// locked game.
    /// </summary>
    private void updateSolver()
    {
        if (solver.checkGameComplete()) {

            if (!gameSolving) {
                gameSolving = true;
                inputPause();
                timerPause();
                timerView.spawnGameComplete();
                StartCoroutine(solveToFoundation());
            }
        } else {
            solver.checkGameLocked();
        }

    }

    /// <summary>
    /// Ignored while input is paused so the dialog cannot open over another; cancelEndGame or
    /// hidePauseView reverses it.
    /// </summary>
    public void requestEndGame()
    {
        if (!isInputActive()) {
            return;
        }
        inputPause();
        timerPause();
        audioModel.Play(audioModel.endgameShow);
        endGameDialog.gameObject.SetActive(true);
        endGameDialog.show();
    }

    public void cancelEndGame()
    {
        inputStart();
        timerStart();
        audioModel.Play(audioModel.endgameHide);
        endGameDialog.hide(true);
    }

    public void hidePauseView()
    {
        cancelEndGame();
    }

    /// <summary>
    /// Returns the all-time best after comparing it with the rounded score, and updates
    /// topScoreToday. The day's best is stored with its day of year and year; if either differs
    /// from now, the stored value is ignored and the day starts at 0. Example: 1200 saved yesterday
    /// and 900 now gives topScoreToday 900, saved with today's date.
    /// </summary>
    private int recordHiScore()
    {
        int highScore = PlayerPrefs.GetInt("HIGHSCORE_klondike", 0);
        int currScore = Mathf.RoundToInt(game.score);
        if (highScore < currScore) {
            highScore = currScore;
            PlayerPrefs.SetInt("HIGHSCORE_klondike", currScore);
        }

        //Update local day top score.
        DateTime date = System.DateTime.Now;
        int dayTopScore = PlayerPrefs.GetInt("KLONDIKE_TopScoreTodayDay", -1);
        int yearTopScore = PlayerPrefs.GetInt("KLONDIKE_TopScoreTodayYear", -1);

        if (date.DayOfYear != dayTopScore || date.Year != yearTopScore) {
            //New day, reset score.
            topScoreToday = 0;
        } else {
            //Still same day as last score, grab the top score.
            topScoreToday = PlayerPrefs.GetInt("KLONDIKE_TopScoreToday");
        }

        if (topScoreToday < currScore) {
            topScoreToday = currScore;
            PlayerPrefs.SetInt("KLONDIKE_TopScoreToday", topScoreToday);
            PlayerPrefs.SetInt("KLONDIKE_TopScoreTodayDay", date.DayOfYear);
            PlayerPrefs.SetInt("KLONDIKE_TopScoreTodayYear", date.Year);            
        }

        return highScore;
    }
   
    /// <summary>
    /// Reason codes: 0 timeout, 1 no moves, 2 manual, 3 complete; any other code plays the manual
    /// sound and reports Unknown. The time bonus uses the remaining time and the cards on
    /// foundations and in the done stack.
    /// </summary>
    public void confirmEndGame(int reasonCode)
    {
        if (gameDone) {
            return; //Ignore if event has been called more than once for end game.
        }
        gameDone = true; //Don't unlock along with gameSolving above, it is used for difference in game over events.

        inputPause();
        timerPause();
        if (endGameDialog.gameObject.activeSelf) {
            endGameDialog.hide(true);
        }

        //Compuite score from time remaining and cards to foundation.
        int cards = 0;
        // doneStack is counted because throwCardCelebration may already have thrown foundation
        // cards there when auto-solving ends the round.
        for (int i = 0; i < foundationStacks.Length; i++) {
            cards += foundationStacks[i].numCards();
        }
        cards += doneStack.numCards();
        game.scoreBonusTime(timeNow, timeMax, cards);
        timerView.setScore(game.score, true, timerView.getTimerPosition());

        //Show end game screen.
        ScoreSummaryView.EndGameReason reason;
        switch (reasonCode)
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
        // Arguments are evaluated left to right, so recordHiScore updates topScoreToday before its
        // value is read for the summary.
        scoreSummaryView.show(this, reason, Mathf.RoundToInt(game.score), Mathf.RoundToInt(game.scoreFromTime), 0, recordHiScore(), topScoreToday);

        // The entry fee is scaled by 100 and truncated for analytics, e.g. an entry of 0.5 is sent
        // as "50"; missing match info or null fields leave it at 0.
        bool isCashGame = false;
        float entryFee = 0;
        if (TetherSkillzDelegateCommon.lastMatchInfo != null)
        {
            if (TetherSkillzDelegateCommon.lastMatchInfo.IsCash != null) {
                isCashGame = (bool)TetherSkillzDelegateCommon.lastMatchInfo.IsCash;
            }
            if (isCashGame)
            {
                if (TetherSkillzDelegateCommon.lastMatchInfo.EntryCash != null) {
                    entryFee = 100 * (float)TetherSkillzDelegateCommon.lastMatchInfo.EntryCash;
                }
            }
            else
            {
                if (TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints != null) {
                    entryFee = 100 * (float)TetherSkillzDelegateCommon.lastMatchInfo.EntryPoints;
                }
            }
        }

        Analytics.track("game Done", "score", Mathf.RoundToInt(game.score), "isCash", isCashGame, "entryFee", ((int)entryFee).ToString());
    }

    /// <summary>
    /// Stops coroutines, music and the banner, hides the summary and stores the session in both
    /// ActiveGame slots; a match reports the rounded score behind a blocker, otherwise the home
    /// scene loads.
    /// </summary>
    public void submitGame()
    {
        StopAllCoroutines();
        audioModel.StopMusic(false);
        Ads.Instance.releaseBanner();
        scoreSummaryView.hide(false);
        SolitaireGameSession saveSession = game;
        SolitaireGameSession.ActiveGame = saveSession;
        GameSession.ActiveGame = saveSession;

        if (MultiplayerModel.IsMatchInProgress()) {
            TransitionView.ShowBlocker(transitionColor, ()=> 
            {
                MultiplayerModel.ReportScore(Mathf.RoundToInt(game.score));
            }, false);
        } else {
            TransitionView.LoadScene(true, (string)AppModel.HomeScene, Colors.black());
        }
    }

    /// <summary>
    /// Same steps as submitGame except that the summary is not hidden and ShowBlocker receives
    /// true.
    /// </summary>
    public void saveGame()
    {
        StopAllCoroutines();
        audioModel.StopMusic(false);
        Ads.Instance.releaseBanner();
        SolitaireGameSession saveSession = game;
        SolitaireGameSession.ActiveGame = saveSession;
        GameSession.ActiveGame = saveSession;

        if (MultiplayerModel.IsMatchInProgress()) {
            TransitionView.ShowBlocker(transitionColor, ()=> 
            {
                MultiplayerModel.ReportScore(Mathf.RoundToInt(game.score));
            }, true);
        } else {
            TransitionView.LoadScene(true, (string)AppModel.HomeScene, Colors.black());
        }
    }

    /// <summary>
    /// Stopping coroutines first cancels any deal, solve or celebration still running before the
    /// reshuffle and redeal.
    /// </summary>
    public void startNewGame()
    {
        StopAllCoroutines();
        shuffleAndDeal();
    }

    /// <summary>
    /// Only multiplayer match rules override the session here; each missing rule reads as -1 and is
    /// passed on to addSolitaireParams. setRoundTime then applies the session's round time to the
    /// timer, and instructions show on their own only while FTUE_seen is 0 or less.
    /// </summary>
    private void getGameParameters()
    {
        //Check for remote game overrides.  This is done after the instance staging
        //so that we can call this each time we go to a play screen to get the updated values.
        if (MultiplayerModel.IsMatchInProgress())
        {
            Dictionary<string, string> rules = MultiplayerModel.GetMatchRules();
            if (rules != null)
            {
                int drawCards = Tools.getInt("DrawCards", rules, -1);
                float roundTime = Tools.getFloat("RoundTime", rules, -1.0f);
                float scoreFoundationPerValue = Tools.getFloat("ScoreFoundationPerValue", rules, -1.0f);
                float scoreFoundationPerFace = Tools.getFloat("ScoreFoundationPerFace", rules, -1.0f);
                float scoreTableToFoundation = Tools.getFloat("ScoreTableToFoundation", rules, -1.0f);
                float scoreWasteToFoundation = Tools.getFloat("ScoreWasteToFoundation", rules, -1.0f);
                float scoreWasteToTable = Tools.getFloat("ScoreWasteToTable", rules, -1.0f);
                float scoreTableFlip = Tools.getFloat("ScoreTableFlip", rules, -1.0f);
                float scoreRedraw = Tools.getFloat("ScoreRedraw", rules, -1.0f);
                float scoreTimeRemain = Tools.getFloat("ScoreTimeRemain", rules, -1.0f);
                int freeRedraws = Tools.getInt("FreeRedraws", rules, -1);
                int minSolvedCards = Tools.getInt("MinSolvedCards", rules, -1);
                int minMoves = Tools.getInt("MinMoves", rules, -1);

                game.addSolitaireParams(drawCards, roundTime, scoreFoundationPerValue, scoreFoundationPerFace, scoreTableToFoundation, 
                    scoreWasteToFoundation, scoreWasteToTable, scoreTableFlip, scoreRedraw, scoreTimeRemain, freeRedraws, minSolvedCards, minMoves);
            }
        }

        //Force timer updates.
        setRoundTime(game.roundTime);

        int seen = PlayerPrefs.GetInt("FTUE_seen", 0);
        showInstructions = seen <= 0;

    }
    #endregion

}
