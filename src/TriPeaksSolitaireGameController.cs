/*
 * Runs one Tri Peaks solitaire round in a Unity scene, acting as the card-game, instruction-view
 * and game-controller delegate. Awake binds the shared session, the solver and the deck. Start
 * sizes the cards and spawns every card face down into dealStack, then deals either after the
 * instructions close or after a one-second delay. The deal puts one card on each table stack,
 * moves the rest to the draw stack and turns one card onto the waste. After each move,
 * updateCardsMoved unlocks table cards whose covering cards are gone and asks the solver whether
 * play has ended. A single-step undo record and PlayerPrefs high scores complete the round.
 */
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Table cards are played by tapping, never dragged: a tapped table card goes to the waste when its
/// rank is one away from the waste top card. The timer, input gating and pause flags come from
/// TimedGameController.
/// </summary>
public class TriPeaksSolitaireGameController : TimedGameController, ICardGameDelegate, IInstructionViewDelegate, IGameControllerDelegate
{
    /// <summary>
    /// Set in Awake so other scene objects can reach the running controller; a later Awake in
    /// another instance replaces it.
    /// </summary>
    public static TriPeaksSolitaireGameController instance;

    public InstructionsView helpView;
    public ScoreSummaryView scoreSummaryView;
    public AlertDialog endGameDialog;
    public AlertDialog pauseGameDialog;

    public TriPeaksSolitaireGameSession game;
    TriPeaksSolitaireSolitaireSolver solver;

    public GolfTimerView golfTimerView;
    public GolfStreakView streakView;

    public SolitaireAudioModel audioModel;
    public AudioPanel audioPanel;

    /// <summary>
    /// Kind of move the single undo slot can reverse. None means the undo button is disabled and
    /// undoLastAction only refreshes state.
    /// </summary>
    private enum UndoAction
    {
        None = 0,
        SolveCard = 1,
        DrawCards = 2,
    }

    /// <summary>
    /// The undo fields hold just one step; every new tracked move overwrites them and
    /// undoTrackClear disables the button.
    /// </summary>
    UndoAction lastAction = UndoAction.None;
    /// <summary>
    /// Score captured before the tracked move and restored through game.undoScore.
    /// </summary>
    float undoScore = 0.0f;
    /// <summary>
    /// Set when the tracked solve also cleared one of the three peak stacks, so the stack-clear
    /// score is reversed too.
    /// </summary>
    bool undoStackCleared = false;
    PlayingCard undoCard = null;
    CardStack undoMoveFrom = null;
    /// <summary>
    /// Number of cards the undo moves back from waste to draw; requestDrawCards overwrites it with
    /// the count drawCards actually moved.
    /// </summary>
    int undoDrawCardCount = 0;
    /// <summary>
    /// Streak value before a draw; drawCards resets the streak, so undoDrawCards restores this
    /// value.
    /// </summary>
    int undoStreakCount = 0;
    public Button undoBtn;
    public Button endBtn;

    Vector2 touchPos;

    private void Awake()
    {
        // Single-touch input keeps two simultaneous taps from both reaching tapCard.
        instance = this;
        Input.multiTouchEnabled = false;
        Ads.Instance.reset();

        // An existing ActiveGame session is reused, so values carried in from another scene
        // survive; only a missing one is created.
        if (TriPeaksSolitaireGameSession.ActiveGame == null)
        {
            TriPeaksSolitaireGameSession.ActiveGame = new TriPeaksSolitaireGameSession();
        }

        game = TriPeaksSolitaireGameSession.ActiveGame;
        game.setDefaultParams();

        AudioModel.loadSettings();
        audioPanel.init(null, true);
        solver = new TriPeaksSolitaireSolitaireSolver();
        // The solver receives the same stack objects the controller mutates, so its complete and
        // out-of-moves checks see live state.
        solver.setupStacks(tableStacks, drawStack, wasteStack, freeStack);

        Analytics.track("game Start", "mode", "TriPeaksSolitaire");

        // prepareView runs here rather than in Start so the deck exists and the score and timer
        // show zero before the first frame.
        prepareView();
    }

    void Start()
    {
        golfTimerView.warmup();
        streakView.reset(false);

        getGameParameters();

        // Card size must be known before spawnCards, because dealCard scales each new card view to
        // cardW by cardH.
        computeCardSize();
        spawnCards();

        undoTrackClear();

        gameDone = false;

        // showInstructions is set by getGameParameters just above: true only on the first visit.
        // When true, the deal waits for instructionsDone.
        if (showInstructions)
        {
            viewHelp(true);
        }
        else
        {
            hideHelp(false);
            // Input stays paused until delayedDeal finishes dealing and calls inputStart.
            inputPause();
            StartCoroutine(delayedDeal(1.0f));
        }
    }

    void Update()
    {
        if (timeFlowing)
        {
            updateTimer();
        }

        if (Input.GetKeyDown("space"))
        {
            // The space key pauses the editor player; it has no gameplay role.
            Debug.Break();
        }
    }

    /// <summary>
    /// Timer expiry: input and timer stop, the times-up effect plays, and after gameEndDelay the
    /// summary opens with reason 0 (Timeout).
    /// </summary>
    protected override void timeout()
    {
        inputPause();
        timerPause();

        audioModel.Play(audioModel.outOfTime, 0.0f);
        golfTimerView.spawnTimesUp(null);

        StartCoroutine(Anims.delay(gameEndDelay, () => { confirmEndGame(0); }));
    }

    protected override void appPaused()
    {
        // No pause handling once the round has ended or while an ad covers the app.
        if (gameDone || Ads.Instance.adVisible)
        {
            return;
        }

        base.appPaused();

        // With Skillz on, the pause dialog appears on backgrounding unless the score summary or
        // help view already covers the board.
        if (AppModel.SkillzEnabled && !scoreSummaryView.gameObject.activeInHierarchy && !helpView.gameObject.activeInHierarchy)
        {
            pauseGameDialog.gameObject.SetActive(true);
            pauseGameDialog.show(false);
        }

        audioModel.PauseMusic(false);
    }

    protected override void appResumed()
    {
        // While help is open, the help view owns pausing, so the base resume logic is skipped and
        // timer and input stay paused.
        if (helpView.gameObject.activeInHierarchy)
        {
            return;
        }

        if (AppModel.SkillzEnabled)
        {
            // Clearing both flags before base.appResumed means a Skillz match does not resume time
            // or input on its own; the player resumes through the pause dialog and unpauseGame.
            timeResumeOnForeground = false;
            inputResumeOnForeground = false;
        }

        base.appResumed();
    }

    public void pauseGame()
    {
        // Ignored while input is paused, e.g. during a deal, an open dialog or after the round
        // ends.
        if (!isInputActive())
        {
            return;
        }

        inputPause();
        timerPause();
        audioModel.PauseMusic(false);

        pauseGameDialog.gameObject.SetActive(true);
        pauseGameDialog.show(true);
    }

    public void unpauseGame()
    {
        inputStart();
        timerStart();
        audioModel.ResumeMusic(true);

        // The end-game dialog is closed as well, so resuming from pause never leaves it over a
        // running game.
        if (endGameDialog.gameObject.activeInHierarchy)
        {
            endGameDialog.hide(false);
        }

        pauseGameDialog.hide(true);
    }

    /// <summary>
    /// Deal coroutine used for the first game and for restarts. It resets score, timer and streak,
    /// deals, turns the first card onto the waste, and only then starts input and timer.
    /// </summary>
    IEnumerator delayedDeal(float time)
    {
        audioModel.PlayMusic(audioModel.music, true, true, 0.0f);
        // Set before any wait so instructionsDone and viewHelp treat the cards as dealt even
        // mid-animation.
        cardsDealt = true;

        if (time > 0.0f)
        {
            yield return new WaitForSeconds(time);
        }

        streakView.reset(false);
        undoTrackClear();

        gameDone = false;

        timerReset();
        game.resetScore();
        golfTimerView.setScore(game.score, false);

        yield return dealFromDrawStack();
        // Passing 1 draws exactly one card; the undo record this creates is cleared below so the
        // opening draw cannot be undone.
        requestDrawCards(1);
        
        undoTrackClear();

        inputStart();
        timerStart();
    }

    /// <summary>
    /// The deck is created once and reshuffled; the null check after creation only guards the
    /// shuffle.
    /// </summary>
    public void prepareDeck()
    {
        if (deck == null)
        {
            deck = new CardDeck();
        }

        if (deck != null)
        {
            deck.shuffle(1, -1);
        }
    }

    /// <summary>
    /// Fetches a view for the card model from VisibleCards, parents it to inPlayPanel and scales it
    /// to the computed card size. Null card, missing view or missing PlayingCard all return null,
    /// which spawnCards treats as the end of the deck.
    /// </summary>
    PlayingCard dealCard(Card card)
    {
        if (card == null)
        {
            return null;
        }

        Vector2 cardSize = new Vector2(cardW, cardH);

        GameObject obj = VisibleCards.instance.getCard(this, card);
        if (obj != null)
        {
            obj.transform.SetParent(inPlayPanel);

            PlayingCard pc = obj.GetComponent<PlayingCard>();
            if (pc != null)
            {
                pc.setBaseSize();
                pc.scaleToSize(cardSize);
                return pc;
            }
        }

        return null;
    }

    /// <summary>
    /// Moves every card of the deck into dealStack face down; the loop stops at the first null from
    /// dealCard, i.e. when deck.deal runs out.
    /// </summary>
    void spawnCards()
    {
        bool done = false;
        do
        {
            Card card = deck.deal();
            PlayingCard pc = dealCard(card);
            if (pc == null)
            {
                done = true;
            }
            else
            {
                pc.hideFace(false, false, false, 0.0f);
                dealStack.addCard(pc);

                pc.pickup(inPlayPanel);
                pc.drop(dealStack, false);
            }
        } while (!done);
    }

    public void shuffleAndDeal()
    {
        deck.shuffle(1, -1);
        resetAllCards();
        StartCoroutine(delayedDeal(0.0f));
    }

    /// <summary>
    /// Deals one card to each table stack in array order, then moves all remaining cards from
    /// dealStack to the draw stack, waiting drawCardDelay between cards.
    /// </summary>
    public IEnumerator dealFromDrawStack()
    {
        audioModel.Play(audioModel.deckDealt, 0.0f);

        foreach (PlayingCard pc in dealStack.cards)
        {
            // Cards in the deal stack are locked so taps during the animation cannot act on them.
            pc.setMoveable(false, true);
        }

        WaitForSeconds drawWait = new WaitForSeconds(drawCardDelay);

        int stackIndex = 0;
        // The last ten table stacks form the bottom row and go through dropAndFlip; earlier ones
        // stay face down. With 28 stacks, indices 0 to 17 are hidden and 18 to 27 are flipped.
        int showAfter = this.tableStacks.Length - 10;

        PlayingCard card;
        foreach (CardStack stack in this.tableStacks)
        {
            card = dealStack.topCard(true);
            if (stackIndex < showAfter)
            {
                card.hideFace(false, false, false, 0.0f);

                stack.addCard(card);

                card.pickup(this.inPlayPanel.transform);
                card.drop(stack);

                yield return drawWait;
            }
            else
            {
                stack.addCard(card);

                card.pickup(this.inPlayPanel.transform);
                card.dropAndFlip(stack, 0f, true, true, true);

                yield return drawWait;
            }

            stackIndex++;
        }

        // topCard(true) takes the top card off the deal stack, so this loop ends once it returns
        // null.
        while ((card = dealStack.topCard(true)))
        {
            card.hideFace(false, false, false, 0.0f);

            drawStack.addCard(card, true, true);

            card.pickup(inPlayPanel);
            card.drop(drawStack);

            yield return drawWait;
        }

        // After the deal, updateCardsMoved sets which cards can be played and lets the solver
        // judge the opening position.
        drawStack.updateCards(0);
        updateCardsMoved();
    }

    public void requestToggleWasteFree()
    {
        // A card in the free cell takes priority: it returns to the waste. Only when the free cell
        // is empty does the waste top card move into it.
        PlayingCard card = freeStack.topCard(false);
        if (card != null)
        {
            moveFreeCardToWaste(card);
        }
        else
        {
            card = wasteStack.topCard(false);
            if (card != null)
            {
                moveWasteCardToFree(card);
            }
        }
    }

    public void requestDrawCardButton()
    {
        // Draws exactly one card regardless of game.drawCards, and only when the draw stack is not
        // empty.
        if (isInputActive() && drawStack.numCards() > 0)
        {
            undoTrackDraw(1);
            drawCards(1);
            updateCardsMoved();
        }
    }

    public bool requestDrawCards(int num)
    {
        // Zero or a negative count falls back to the session's drawCards setting.
        if (num <= 0)
        {
            num = game.drawCards;
        }

        if (drawStack.numCards() > 0)
        {
            undoTrackDraw(num);
            undoDrawCardCount = drawCards(num);
            updateCardsMoved();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Moves up to num cards from draw to waste and animates them with staggered delays; returns
    /// the count actually moved, which is smaller when the draw stack runs out. Drawing always
    /// resets the streak.
    /// </summary>
    int drawCards(int num)
    {
        int drawn = 0;

        for (int i = 0; i < num; ++i)
        {
            PlayingCard card = drawStack.topCard(true);
            if (card == null)
            {
                break;
            }

            wasteStack.addCard(card);

            ++drawn;
        }

        if (drawn > 0)
        {
            audioModel.PlayRandomPitch(audioModel.draw3, 0, 0.0f);
        }

        float delay = 0.0f;

        int n = wasteStack.cards.Count;
        // Older waste cards still animating are snapped into place so only the new cards are
        // mid-drop.
        if (drawn < n)
        {
            for (int i = 0; i < n - drawn; ++i)
            {
                if (wasteStack.cards[i].state == PlayingCard.CardState.DroppingToStack)
                {
                    wasteStack.cards[i].finishDrop();
                }
            }
        }

        // Stagger example: drawing 3 with drawCardDelay 0.05 starts the flips at 0, 0.05 and 0.10
        // seconds; delay ends at 0.15, which inputDelay then blocks.
        for (int i = n - drawn; i < n; ++i)
        {
            PlayingCard card = wasteStack.cards[i];
            card.pickup(inPlayPanel);
            card.dropAndFlip(wasteStack, delay, true, false, false);
            card.allowRaycasts(true);

            delay += drawCardDelay;
        }

        // Walking from the top index down leaves the card at index n - drawn as the last sibling;
        // with n = 5 and drawn = 3 the order of calls is 4, 3, 2.
        for (int i = n - 1; i >= n - drawn; --i)
        {
            wasteStack.cards[i].mTransform.SetAsLastSibling();
        }

        inputDelay(delay);

        wasteStack.requestPositionUpdate();
        drawStack.requestPositionUpdate();

        game.resetStreak();

        streakView.reset(true);

        return drawn;
    }

    /// <summary>
    /// Reverse of drawCards: takes up to num cards off the waste back onto the draw stack with
    /// reversed flips, then restores the streak saved by undoTrackDraw.
    /// </summary>
    void undoDrawCards(int num)
    {
        int undid = 0;

        for (int i = 0; i < num; ++i)
        {
            PlayingCard card = wasteStack.topCard(true);
            if (card == null)
            {
                break;
            }

            drawStack.addCard(card, false, false);

            ++undid;
        }

        if (undid > 0)
        {
            audioModel.PlayRandomPitch(audioModel.draw3Undo, 0, 0.0f);
        }

        float delay = 0.0f;

        int n = drawStack.cards.Count;
        for (int i = n - undid; i < n; ++i)
        {
            PlayingCard card = drawStack.cards[i];
            card.pickup(inPlayPanel);
            card.dropAndFlip(drawStack, delay, false, false, false, true);

            delay += drawCardDelay;
        }

        inputDelay(delay);

        wasteStack.updateCards(0);
        drawStack.requestPositionUpdate();

        // Moveability is recomputed because returned draw-stack cards need to become tappable
        // again.
        updateCardsMoveable();

        game.streak = undoStreakCount;
        streakView.setStreak(game.streak);
    }

    /// <summary>
    /// Empties a stack back into dealStack, face down, moveable and hit-testable again, ready for
    /// the next deal. The stack's topCard(true) returning null ends the loop.
    /// </summary>
    void resetStackCards(CardStack stack)
    {
        bool done = false;
        do
        {
            PlayingCard card = stack.topCard(true);
            if (card == null)
            {
                done = true;
            }
            else
            {
                card.setMoveable(true);
                card.hideFace(false, false, false, 0.0f);
                card.allowRaycasts(true);
                card.parentStack.removeCard(card);
                dealStack.addCard(card);

                card.pickup(inPlayPanel);
                card.drop(dealStack, false);
            }
        } while (!done);
    }

    public void resetAllCards()
    {
        foreach (CardStack stack in tableStacks)
        {
            resetStackCards(stack);
        }

        resetStackCards(drawStack);
        resetStackCards(wasteStack);
        resetStackCards(freeStack);
        resetStackCards(doneStack);
        // sortToDeck orders dealStack to match the deck, which shuffleAndDeal has already
        // reshuffled.
        dealStack.sortToDeck(deck);
    }

    /// <summary>
    /// Card width is stackWidthPct percent of this controller's width divided by fitCardStackCount,
    /// then capped by the same percentage of the first table grid's width and height while keeping
    /// the 0.72 width-to-height ratio. Example: width 1000, pct 95, count 8 gives 118.75 by about
    /// 164.9; if 95 percent of the grid height is 150, the card becomes 150 high and 108 wide.
    /// </summary>
    void computeCardSize()
    {
        Rect r = transform.GetComponent<RectTransform>().rect;
        float w = Screen.width;
        float h = Screen.height;
        Rect t = tableStackGrids[0].transform.GetComponent<RectTransform>().rect;
        // Clamp01 keeps the percentage between 0 and 100 percent.
        h = Mathf.Clamp01(stackWidthPct / 100.0f) * t.height;
        w = Mathf.Clamp01(stackWidthPct / 100.0f) * t.width;

        float ar = 0.72015655f;

        float rawW = Mathf.Clamp01(stackWidthPct / 100.0f) * r.width;
        cardW = rawW / fitCardStackCount;
        cardH = cardW / ar;
        float imgCardW = cardW;
        if (cardW > w)
        {
            cardW = w;
            cardH = cardW / ar;
            rawW = cardW * fitCardStackCount;
        }
        if (cardH > h)
        {
            cardH = h;
            cardW = cardH * ar;
            rawW = cardW * fitCardStackCount;
        }

        Vector2 cardSize = new Vector2(cardW, cardH);

        // Spacing uses the uncapped width, e.g. 118.75 / 9 is about 13.2, so clamping the card
        // size does not change the gaps.
        Vector2 cellSpacing = new Vector2(imgCardW / (fitCardStackCount + 1), 5);
        foreach (GridLayoutGroup tableGrid in tableStackGrids)
        {
            tableGrid.cellSize = cardSize;
            tableGrid.spacing = cellSpacing;
        }
        drawStackGridV.cellSize = cardSize;

        Rect tableRect = tableStackGrids[0].transform.worldRect();
        foreach (CardStack tableStack in tableStacks)
        {
            tableStack.updateCardSize(cardSize, tableRect);
        }
        drawStack.updateCardSize(cardSize);
        wasteStack.updateCardSize(cardSize);
        freeStack.updateCardSize(cardSize);
        doneStack.updateCardSize(cardSize);

        RectTransform tf = (RectTransform)dealStack.mTransform;
        // Offsets of half a card on each side add exactly one card size to the span between this
        // rect's anchors.
        tf.offsetMax = (cardSize * 0.5f);
        tf.offsetMin = -tf.offsetMax;
        tf = (RectTransform)drawStack.mTransform;
        tf.offsetMax = (cardSize * 0.5f);
        tf.offsetMin = -tf.offsetMax;
        tf = (RectTransform)freeStack.mTransform;
        tf.offsetMax = (cardSize * 0.5f);
        tf.offsetMin = -tf.offsetMax;
    }

    void prepareView()
    {
        prepareDeck();

        if (helpView != null)
        {
            helpView.gameObject.SetActive(false);
        }

        golfTimerView.setScore(0.0f, false);
        setRoundTime(game.roundTime);
        timerReset();
    }

    // ICardGameDelegate

    public bool dragAllowed()
    {
        // Cards cannot be dragged in this mode; all play goes through tapCard, so the drag
        // callbacks below are no-ops.
        return false;
    }

    public bool isDraggingCard()
    {
        return false;
    }

    public PlayingCard getDragCard()
    {
        return null;
    }

    public void cardFinishedDrop(PlayingCard card)
    {
    }

    public bool pickupCard(PlayingCard card, bool force = false)
    {
        return false;
    }

    public void dragCard(PlayingCard card)
    {
    }

    public void dropCard(PlayingCard card, bool onlyToParent = false)
    {
    }

    /// <summary>
    /// Two cards pair when their ranks are one apart, e.g. Seven and Eight, in either order; Ace
    /// and King also pair, so ranks wrap around. A null card never pairs, which covers an empty
    /// waste.
    /// </summary>
    public bool canPairCards(PlayingCard c1, PlayingCard c2)
    {
        if (c1 == null || c2 == null)
        {
            return false;
        }

        Card.Value v1 = c1.model.val;
        int v2 = (int)c2.model.val;

        if (Mathf.Abs((int)v1 - v2) == 1)
        {
            return true;
        }

        if ((c1.model.val == Card.Value.Ace && c2.model.val == Card.Value.King) ||
            (c2.model.val == Card.Value.Ace && c1.model.val == Card.Value.King))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Routes a tap by the card's stack: draw stack draws, waste card moves to an empty free cell,
    /// free card returns to the waste, and an uncovered table card is played if it pairs with the
    /// waste top. Returns true only when a draw or a table play happened.
    /// </summary>
    public bool tapCard(PlayingCard card)
    {
        if (!isInputActive())
        {
            return false;
        }

        if (card.parentStack == drawStack)
        {
            return requestDrawCards(game.drawCards);
        }
        else if (card.parentStack.type == CardStack.StackType.Waste)
        {
            // The free cell holds one card; a second waste tap while it is occupied only shakes
            // the card.
            if (freeStack.numCards() <= 0)
            {
                moveWasteCardToFree(card);
            }
            else
            {
                audioModel.PlayRandomPitch(audioModel.shakeCard, 0, 0.0f);
                card.shake();
            }
        }
        else if (card.parentStack.type == CardStack.StackType.Free)
        {
            moveFreeCardToWaste(card);
        }
        else if (card.parentStack.type == CardStack.StackType.Table)
        {
            // Only the top card of a table stack can be played, and taps on covered cards are
            // ignored silently. Cards still covered from below are locked (not moveable) by
            // updateCardsMoveable.
            if (card.parentStack.isTop(card) && card.moveable)
            {
                PlayingCard wasteCard = wasteStack.topCard();
                if (canPairCards(card, wasteCard))
                {
                    solveCard(card);
                    updateCardsMoved();
                    return true;
                }
                else
                {
                    audioModel.PlayRandomPitch(audioModel.shakeCard, 0, 0.0f);
                    card.shake();
                }
            }
        }
        else
        {
            audioModel.PlayRandomPitch(audioModel.shakeCard, 0, 0.0f);
            card.shake();
        }

        return false;
    }

    /// <summary>
    /// Free-cell moves are not undoable, and because the waste top changes, the previous undo
    /// record is dropped.
    /// </summary>
    void moveFreeCardToWaste(PlayingCard card)
    {
        undoTrackClear();

        audioModel.PlayRandomPitch(audioModel.throwCard, 0, 0.0f);
        card.parentStack.removeCard(card);
        wasteStack.addCard(card);
        card.pickup(this.inPlayPanel.transform);
        card.drop(wasteStack, true, 0, inPlayPanel);
        card.allowRaycasts(true);
    }

    void moveWasteCardToFree(PlayingCard card)
    {
        undoTrackClear();

        audioModel.PlayRandomPitch(audioModel.throwCard, 0, 0.0f);
        card.parentStack.removeCard(card);
        freeStack.addCard(card);
        card.pickup(this.inPlayPanel.transform);
        card.drop(freeStack, true, 0, inPlayPanel);
        card.allowRaycasts(true);
    }

    /// <summary>
    /// End-of-round bonus: a remaining draw-stack card is thrown to the done stack and scored
    /// through scoreCardRemain.
    /// </summary>
    void solveCardRemain(PlayingCard card)
    {
        audioModel.Play(audioModel.moveToFoundation);
        audioModel.PlayRandomPitch(audioModel.throwCard, 0, 0.0f);
        pickupCard(card, true);
        drawStack.removeCard(card);
        doneStack.addCard(card);
        card.dropThrow(doneStack, true, 0, inPlayPanel.transform);
        game.scoreCardRemain();
        timerView.setScore(game.score, true, card.mTransform.position);
    }

    /// <summary>
    /// Plays a table card onto the waste, recording undo first because undoTrackSolveCard reads the
    /// card's parentStack before it changes.
    /// </summary>
    void solveCard(PlayingCard card)
    {
        undoTrackSolveCard(card);

        audioModel.Play(audioModel.moveToFoundation, game.streak, 0.0f);
        audioModel.PlayRandomPitch(audioModel.throwCard, 0, 0.0f);
        CardStack from = card.parentStack;
        from.removeCard(card);
        wasteStack.addCard(card);
        card.tearDropThrow(wasteStack, 0, inPlayPanel.transform);

        bool isTableStack = false;
        // Table stacks 0 to 2 are the three peaks, the top row; playing a card from one of them
        // counts as clearing that stack.
        if (from == tableStacks[0] ||
            from == tableStacks[1] ||
            from == tableStacks[2])
        {
            isTableStack = true;
        }

        if (isTableStack)
        {
            audioModel.Play(audioModel.clearStack, game.solvedStacks, 0.0f);
            // Marking the clear before scoreStackClear lets undoSolveCard reverse the stack bonus
            // as well.
            undoTrackSolveStack();
            game.scoreStackClear();
            golfTimerView.setScoreWithStackBonus(game.score, card.mTransform.position, game.solvedStacks - 1);
        }

        game.scoreCard();
        golfTimerView.setScore(game.score, true, card.mTransform.position);

        float streakSeconds = 0.0f;
        int streakBonus = 0;
        // scoreStreak updates the score from the current streak; the bonus popup appears only when
        // streakBonus is positive.
        game.scoreStreak(out streakSeconds, out streakBonus);
        if (streakBonus > 0)
        {
            golfTimerView.setScoreWithStreakBonus(game.score, streakView.transform.position, streakBonus, 1.0f);
        }

        streakView.setStreak(game.streak);
    }

    /// <summary>
    /// Restores a played table card to its stack: the card is taken off the waste, the current top
    /// of the origin stack is locked, and the card is dropped back. The score has already been
    /// reset by undoLastAction before this runs.
    /// </summary>
    void undoSolveCard()
    {
        game.undoScoreCard();

        streakView.setStreak(game.streak);

        undoCard.parentStack.removeCard(undoCard, true);
        PlayingCard top = undoMoveFrom.topCard();
        if (top != null)
        {
            top.setMoveable(false);
        }
        undoMoveFrom.addCard(undoCard, false);
        undoCard.drop(undoMoveFrom, true);

        if (undoStackCleared)
        {
            game.undoStackClear();
        }
    }

    /// <summary>
    /// Draw undo captures score, card count and streak before drawCards resets the streak.
    /// </summary>
    void undoTrackDraw(int cards)
    {
        lastAction = UndoAction.DrawCards;
        undoBtn.interactable = true;
        undoScore = game.score;
        undoDrawCardCount = cards;
        undoStreakCount = game.streak;
    }

    void undoTrackSolveCard(PlayingCard card)
    {
        lastAction = UndoAction.SolveCard;
        undoMoveFrom = card.parentStack;
        undoCard = card;
        undoBtn.interactable = true;
        undoScore = game.score;
        undoStackCleared = false;
    }

    void undoTrackSolveStack()
    {
        undoStackCleared = true;
    }

    void undoTrackClear()
    {
        lastAction = UndoAction.None;
        undoBtn.interactable = false;
    }

    /// <summary>
    /// Reverses the single recorded move, then clears the record so undo works only once per move.
    /// Ignored while input is paused.
    /// </summary>
    public void undoLastAction()
    {
        if (!isInputActive())
        {
            return;
        }

        switch (lastAction)
        {
            case UndoAction.SolveCard:
            {
                game.undoScore(undoScore);
                undoSolveCard();
            }
            break;

            case UndoAction.DrawCards:
            {
                game.undoScore(undoScore);
                undoDrawCards(undoDrawCardCount);
            }
            break;
        }

        // Refreshing after either undo re-locks covered table cards and lets the solver re-check
        // the position.
        updateCardsMoved();

        golfTimerView.setScore(game.score, true);

        lastAction = UndoAction.None;
        undoBtn.interactable = false;
    }

    // IInstructionViewDelegate
    public bool showInstructions = true;

    public void hideHelp(bool animated)
    {
        if (helpView == null)
        {
            return;
        }

        helpView.hideInstructions();
    }

    /// <summary>
    /// Fades table and waste cards over 0.1 seconds by CanvasGroup alpha; input is held for 0.2
    /// seconds so taps cannot land mid-fade. Cards without a CanvasGroup are left as they are.
    /// </summary>
    void toggleActiveCards(bool visible)
    {
        inputDelay(0.2f);

        float alphaEnd = visible ? 1.0f : 0.0f;
        float alphaStart = 1.0f - alphaEnd;

        StartCoroutine(Anims.interp(0.1f, 0, Anims.Modes.EaseIn,
            (float pct) =>
            {
                float alpha = Mathf.Lerp(alphaStart, alphaEnd, pct);
                foreach (CardStack stack in tableStacks)
                {
                    foreach (PlayingCard card in stack.cards)
                    {
                        CanvasGroup cg = card.gameObject.GetComponent<CanvasGroup>();
                        if (cg != null)
                        {
                            cg.alpha = alpha;
                        }
                    }
                }
                foreach (PlayingCard card in wasteStack.cards)
                {
                    CanvasGroup cg = card.gameObject.GetComponent<CanvasGroup>();
                    if (cg != null)
                    {
                        cg.alpha = alpha;
                    }
                }
            },
            null));
    }

    /// <summary>
    /// Opens the instructions, pausing input and timer and hiding dealt cards. The forced flag lets
    /// Start open it while input is not yet active.
    /// </summary>
    public void viewHelp(bool forced = false)
    {
        if (helpView == null)
        {
            return;
        }

        if (!isInputActive() && !forced)
        {
            return;
        }

        inputPause();
        timerPause();

        if (cardsDealt)
        {
            toggleActiveCards(false);
        }

        LoadingScreenView.Hide(true);

        //first time seen tracking
        int seenCount = PlayerPrefs.GetInt("FTUE_seen_TriPeaksSolitaire", 0);
        // Increments the view count; getGameParameters shows instructions automatically only while
        // this count is zero.
        PlayerPrefs.SetInt("FTUE_seen_TriPeaksSolitaire", seenCount + 1);

        showInstructions = false;
        helpView.showInstructions(this);
    }

    /// <summary>
    /// Closing help before the first deal starts the deal from a reset pile; otherwise the cards
    /// fade back in and play resumes.
    /// </summary>
    public void instructionsDone()
    {
        if (!cardsDealt)
        {
            resetAllCards();
            StartCoroutine(delayedDeal(0.0f));
            return;
        }

        if (cardsDealt)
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

    void updateCardsMoved()
    {
        updateCardsMoveable();
        updateSolver();
    }

    /// <summary>
    /// Maps a table index in rows 0 to 2 to the first of the two stacks covering it in the next
    /// row; the second is that index plus one. Example: stack 0 is covered by 3 and 4, stack 8 by
    /// 16 and 17, and from 9 upward by which + 9, so stack 17 is covered by 26 and 27.
    /// </summary>
    int getCoverParent(int which)
    {
        switch (which)
        {
            case 0: return 3;
            case 1: return 5;
            case 2: return 7;
            case 3: return 9;
            case 4: return 10;
            case 5: return 12;
            case 6: return 13;
            case 7: return 15;
            case 8: return 16;
        }
        return which + 9;
    }

    /// <summary>
    /// Table rows hold 3, 6, 9 and 10 stacks, 28 in all, indexed row by row. Bottom row cards are
    /// always playable; a card in a higher row is locked while either covering stack still has a
    /// card, and is turned face up once both are empty.
    /// </summary>
    void updateCardsMoveable()
    {
        PlayingCard card;

        foreach (PlayingCard pc in drawStack.cards)
        {
            pc.setMoveable(true);
        }

        int index = 0;
        for (int row = 0; row < 4; ++row)
        {
            int num = 10;
            switch (row)
            {
                case 0: num = 3; break;
                case 1: num = 6; break;
                case 2: num = 9; break;
            }
            for (int i = 0; i < num; ++i)
            {
                card = tableStacks[index].topCard();
                if (card != null)
                {
                    if (row >= 3)
                    {
                        card.setMoveable(true, false);
                    }
                    else
                    {
                        int parentIndex = getCoverParent(index);
                        CardStack ps1 = tableStacks[parentIndex];
                        CardStack ps2 = tableStacks[parentIndex + 1];
                        if (ps1.topCard() != null || ps2.topCard() != null)
                        {
                            card.setMoveable(false);
                        }
                        else
                        {
                            if (!card.faceUp)
                            {
                                card.showFace(true);
                            }
                            card.setMoveable(true, false);
                        }
                    }
                }

                ++index;
            }
        }
    }

    /// <summary>
    /// Runs after each move; the gameDone guard keeps the end sequence from starting twice. A
    /// complete board awards the remaining draw cards and ends with reason 3; being out of moves
    /// ends with reason 1 after gameEndDelay.
    /// </summary>
    void updateSolver()
    {
        if (gameDone)
        {
            return;
        }

        if (solver.checkGameComplete())
        {
            gameDone = true;

            inputPause();
            timerPause();
            undoTrackClear();

            StartCoroutine(solveRemainCards());
        }
        else if (solver.checkGameOutOfMoves())
        {
            gameDone = true;

            inputPause();
            timerPause();

            audioModel.Play(audioModel.outOfMoves);

            undoTrackClear();

            golfTimerView.spawnOutOfMoves(null);
            StartCoroutine(Anims.delay(gameEndDelay, () => { showGameSummary(1); }));
        }
    }

    /// <summary>
    /// Scores each draw-stack card left at the end, one every cardRemainDelay seconds, until the
    /// stack is empty, then opens the summary as complete.
    /// </summary>
    IEnumerator solveRemainCards()
    {
        audioModel.Play(audioModel.matchSolved);

        golfTimerView.spawnGameComplete(null);
        yield return new WaitForSeconds(gameCompleteDelay);

        PlayingCard card = null;
        while (card = drawStack.topCard())
        {
            solveCardRemain(card);
            yield return new WaitForSeconds(cardRemainDelay);
        }

        showGameSummary(3);
    }

    /// <summary>
    /// Opens the end-game confirmation; the round stays paused until cancelEndGame or
    /// confirmEndGame.
    /// </summary>
    public void requestEndGame()
    {
        if (!isInputActive())
        {
            return;
        }

        inputPause();
        timerPause();
        audioModel.PauseMusic(false);

        audioModel.Play(audioModel.endgameShow);

        endGameDialog.gameObject.SetActive(true);
        endGameDialog.show(true);
    }

    public void cancelEndGame()
    {
        inputStart();
        timerStart();

        audioModel.Play(audioModel.endgameHide);
        audioModel.ResumeMusic(true);

        endGameDialog.hide(true);
    }

    /// <summary>
    /// Shared end path for the dialog and the timeout. The gameDone check means a round already
    /// ended by the solver does not open a second summary.
    /// </summary>
    public void confirmEndGame(int reasonCode)
    {
        if (endGameDialog.gameObject.activeSelf)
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
    /// Updates the all-time best and today's best in PlayerPrefs and returns the all-time best.
    /// Today's best resets to zero when the stored day of year or year differs from now; it is left
    /// in topScoreToday.
    /// </summary>
    int recordHiScore()
    {
        int topScoreOverall = PlayerPrefs.GetInt("HIGHSCORE_TriPeaksSolitaire", 0);
        // The float score is rounded before comparison, so 120.5 is stored as 120 under Unity's
        // round-half-to-even rule.
        int thisScore = Mathf.RoundToInt(game.score);
        if (topScoreOverall < thisScore)
        {
            topScoreOverall = thisScore;
            PlayerPrefs.SetInt("HIGHSCORE_TriPeaksSolitaire", thisScore);
        }

        System.DateTime now = System.DateTime.Now;
        int prevDayOfYear = PlayerPrefs.GetInt("TriPeaksSolitaire_TopScoreTodayDay", -1);
        int prevYear = PlayerPrefs.GetInt("TriPeaksSolitaire_TopScoreTodayYear", -1);
        if (now.DayOfYear != prevDayOfYear || now.Year != prevYear)
        {
            topScoreToday = 0;
        }
        else
        {
            topScoreToday = PlayerPrefs.GetInt("TriPeaksSolitaire_TopScoreToday");
        }
        if (topScoreToday < thisScore)
        {
            topScoreToday = thisScore;
            PlayerPrefs.SetInt("TriPeaksSolitaire_TopScoreToday", topScoreToday);
            PlayerPrefs.SetInt("TriPeaksSolitaire_TopScoreTodayDay", now.DayOfYear);
            PlayerPrefs.SetInt("TriPeaksSolitaire_TopScoreTodayYear", now.Year);
        }

        return topScoreOverall;
    }

    /// <summary>
    /// Adds the remaining-time bonus, then plays the sound for the reason code: 0 timeout, 1 no
    /// moves, 2 manual, 3 complete; any other code plays the manual sound and reports Unknown.
    /// </summary>
    void showGameSummary(int reasonCode)
    {
        game.scoreBonusTime(timeNow, timeMax);
        golfTimerView.setScore(game.score, true, golfTimerView.getTimerPosition());

        gameDone = true;

        ScoreSummaryView.EndGameReason endReason;
        switch (reasonCode)
        {
            case 0:
                audioModel.Play(audioModel.gameDoneTimeout);
                endReason = ScoreSummaryView.EndGameReason.Timeout;
                break;
            case 1:
                audioModel.Play(audioModel.gameDoneNoMoves);
                endReason = ScoreSummaryView.EndGameReason.NoMoves;
                break;
            case 2:
                audioModel.Play(audioModel.gameDoneManual);
                endReason = ScoreSummaryView.EndGameReason.Manual;
                break;
            case 3:
                audioModel.Play(audioModel.gameDoneComplete);
                endReason = ScoreSummaryView.EndGameReason.Complete;
                break;
            default:
                audioModel.Play(audioModel.gameDoneManual);
                endReason = ScoreSummaryView.EndGameReason.Unknown;
                break;
        }

        audioModel.PauseMusic(true);

        scoreSummaryView.gameObject.SetActive(true);
        // Arguments are evaluated left to right, so recordHiScore runs before topScoreToday is
        // read and the summary gets the updated daily best.
        scoreSummaryView.show(this, endReason,
            Mathf.RoundToInt(game.score),
            Mathf.RoundToInt(game.scoreFromTime),
            Mathf.RoundToInt(game.scoreFromCards),
            recordHiScore(), topScoreToday);

        Analytics.track("game Done TriPeaksSolitaire", "multiplayer", game.multiplayer ? 1 : 0, "score", Mathf.RoundToInt(game.score), "cards", game.solvedCards);
    }

    /// <summary>
    /// Leaves the round: coroutines and music stop, and the session is stored as the active game.
    /// In a multiplayer match the score is reported behind a blocker; otherwise the home scene
    /// loads.
    /// </summary>
    public void saveGame()
    {
        this.StopAllCoroutines();
        audioModel.StopMusic(false);

        TriPeaksSolitaireGameSession.ActiveGame = game;
        GameSession.ActiveGame = game;
        if (MultiplayerModel.IsMatchInProgress())
        {
            TransitionView.ShowBlocker(transitionColor, () =>
                {
                    audioModel.StopTrailingSounds();
                    MultiplayerModel.ReportScore(Mathf.RoundToInt(game.score));
                }, true);
        }
        else
        {
            audioModel.StopTrailingSounds();
            TransitionView.LoadScene(true, AppModel.HomeScene, Colors.black(1.0f));
        }
    }

    public void startNewGame()
    {
        this.StopAllCoroutines();
        shuffleAndDeal();
    }

    /// <summary>
    /// In a multiplayer match the match rules override the session's scoring and timing; any
    /// missing key is passed as -1 to addSolitaireParams.
    /// </summary>
    void getGameParameters()
    {
        if (MultiplayerModel.IsMatchInProgress())
        {
            Dictionary<string, string> parameters = MultiplayerModel.GetMatchRules();
            if (parameters != null)
            {
                int drawCards = Tools.getInt("DrawCards", parameters, -1);
                float roundTime = Tools.getFloat("RoundTime", parameters, -1.0f);
                float scoreGameDone = Tools.getFloat("ScoreGameDone", parameters, -1.0f);
                float scorePairWaste = Tools.getFloat("ScorePairWaste", parameters, -1.0f);
                float scoreTimeRemain = Tools.getFloat("ScoreTimeRemain", parameters, -1.0f);
                float scoreCardsRemain = Tools.getFloat("ScoreCardsRemain", parameters, -1.0f);
                float scoreClearStackBase = Tools.getFloat("ScoreStackBase", parameters, -1.0f);
                float scoreClearStackEach = Tools.getFloat("ScoreStackEach", parameters, -1.0f);
                float scoreClearStackFinal = Tools.getFloat("ScoreStackFinal", parameters, -1.0f);
                float scoreStreakStep = Tools.getFloat("ScoreStreakStep", parameters, -1.0f);

                game.addSolitaireParams(drawCards, roundTime, scoreGameDone, scorePairWaste, scoreTimeRemain, scoreCardsRemain, scoreClearStackBase, scoreClearStackEach, scoreClearStackFinal, scoreStreakStep);
            }
        }
        setRoundTime(game.roundTime);

        //first time seen tracking
        int seenCount = PlayerPrefs.GetInt("FTUE_seen_TriPeaksSolitaire", 0);
        // Instructions show automatically only until viewHelp has recorded one viewing.
        showInstructions = (seenCount <= 0);
    }

    /// <summary>
    /// Delay in seconds between cards in deal and draw animations; also sets how long drawCards
    /// blocks input.
    /// </summary>
    public float drawCardDelay = 0.05f;
    public float dropCardDelay = 0.025f;
    public float throwCardDelay = 0.1f;

    public Transform inPlayPanel;

    public float stackWidthPct = 95.0f;
    public float stackHeightPct = 95.0f;
    /// <summary>
    /// Number of card widths that must fit across the scaled controller width in computeCardSize.
    /// </summary>
    public float fitCardStackCount = 8.0f;
    public float cardW = 0.0f;
    public float cardH = 0.0f;

    public GridLayoutGroup[] tableStackGrids;
    public GridLayoutGroup drawStackGridV;

    public CardDeck deck = null;

    public CardStack drawStack;
    public CardStack wasteStack;
    public CardStack freeStack;
    public CardStack dealStack;
    public CardStack doneStack;

    public CardStack[] tableStacks;

    public Color transitionColor = Colors.green();

    public RectTransform scorePanel;

    public float gameEndDelay = 2.0f;
    public float gameCompleteDelay = 1.0f;
    public float cardRemainDelay = 0.1f;

    /// <summary>
    /// Set by delayedDeal; tells the help flow whether cards exist to fade or still need dealing.
    /// </summary>
    public bool cardsDealt = false;
    /// <summary>
    /// True once the round has ended by any path; it blocks solver checks, a second summary and
    /// pause handling.
    /// </summary>
    public bool gameDone = false;

    /// <summary>
    /// Today's best score, filled in by recordHiScore and passed to the summary view.
    /// </summary>
    int topScoreToday = 0;
}
