/*
 * Builds the Blitz 21 scene in code: Build makes the controller on a fresh canvas and fills its
 * fields with the views that the private helpers below return. The helpers only create and wire
 * objects, and each one hands its view back to Build for storing on the controller. Layout is in
 * canvas units for a 1080 x 1920 frame, and the card size H (1920 × 0.95 / 10 = 182.4) is passed
 * to every stack so that cards and drop targets match.
 */
using UnityEngine;
using UnityEngine.UI;
using static Scenes.GameKit;
using static Scenes.SceneKit;
using Rule = CardStack.Rule;
using Type = CardStack.StackType;
using Style = CardStack.StackStyle;

namespace Scenes
{
    /// <summary>
    /// Blitz 21: 4 blackjack stacks (each a Button that plays the waste card onto it, with its sum
    /// and hint), the draw pile and the waste below, the timer with its strikes, wild sign and bonus
    /// prefabs, the pregame tip, the end and pause dialogs, the Blitz21 summary, and the Buttons
    /// Draw, Undo, EndGame and Pause.
    /// </summary>
    public static class Blitz21Scene
    {
        // The card size the controller computes for a full 1080 x 1920 fill space: 95% over 10 rows.
        const float H = 1824f / 10f, W = H * VisibleCards.DefaultAspect;

        public static void Build()
        {
            // Game sets up the persistent objects and the canvas before the controller is added,
            // so every later call can parent to canvas.
            Blitz21GameController c = Game<Blitz21GameController>("Blitz21", out Transform canvas);
            c.audioModel = Sounds<SolitaireAudioModel>("SolitaireAudio", canvas);
            c.audioPanel = Audio(canvas, c.audioModel);
            // One view serves both fields, so the common timer logic and the Blitz-specific code
            // drive the same object.
            c.timerView = c.blitzTimerView = TimerView(canvas);
            c.scoreLabelTransform = c.blitzTimerView.score.transform;
            Cards(canvas, W, H);
            c.cardFillSpace = (RectTransform)Obj("CardFill", canvas, 0, 0, 1080, 1920).transform;

            c.tableStacks = new CardStack[4];
            c.tableStackViews = new Blitz21StackView[4];
            // The stacks sit at x = -405 + 270i, giving -405, -135, 135 and 405. The pregame tip's
            // four pointer positions repeat these values, so moving a stack means moving its tip
            // position too.
            for (int i = 0; i < 4; i++) {
                // The copy n keeps each listener's own index; capturing the shared loop variable i
                // would give every Button the value 4 once the loop ends.
                int n = i;
                CardStack s = c.tableStacks[i] = Stack("table" + i, canvas, -405 + 270 * i, 600, Rule.Blackjack, Type.Table,
                    style: Style.Vertical, w: W, h: H);
                // The Image gives the Button a graphic that UI raycasts can hit, so a tap anywhere
                // on the stack's card area counts.
                s.gameObject.AddComponent<Image>();
                s.gameObject.AddComponent<Button>().onClick.AddListener(() => c.tapStack(n));
                // StackView reads the stack's localPosition, so it must run after Stack has placed
                // it.
                c.tableStackViews[i] = StackView(i, s, canvas);
            }
            c.drawStack = Stack("draw", canvas, -150, -500, Rule.Random, w: W, h: H);
            c.wasteStack = Stack("waste", canvas, 150, -500, Rule.Random, Type.Waste, w: W, h: H);
            c.dealStack = Stack("deal", canvas, 0, 0, Rule.Random, w: W, h: H);
            c.doneStack = Stack("done", canvas, 450, -700, Rule.Random, w: W, h: H);
            c.inPlayPanel = Obj("InPlay", canvas, 0, 0, 1080, 1920).transform;
            // The glow is a child of the draw stack, so it stays aligned with the stack at its
            // full card size.
            c.drawStackGlow = Img("DrawGlow", c.drawStack.transform, 0, 0, W, H).gameObject;
            c.drawStackRemain = Label("DrawRemain", canvas, "", -150, -350);

            // The bottom row at y -880 puts Draw, Undo and EndGame at -300, 0 and 300; Help sits
            // above it at -780, and Pause sits in the top bar's row at -450, 880.
            Btn("Draw", canvas, c.requestDrawCardButton, -300, -880);
            c.undoBtn = Btn("Undo", canvas, c.undoLastAction, 0, -880);
            Btn("EndGame", canvas, c.requestEndGame, 300, -880);
            c.tipView = TipView(canvas);
            c.endGameDialog = EndDialog(canvas, () => c.confirmEndGame(2), c.cancelEndGame);
            c.pauseGameDialog = PauseMenu(canvas, c.pauseGame, c.unpauseGame, c.goBack, -450, 880);
            c.scoreSummaryView = SummaryView(canvas);
            c.helpView = Help(canvas, () => c.viewHelp(), new[] {
                "Play the waste card onto a stack; a stack clears at exactly 21, with five cards, or with a black jack.",
                "A card that takes a stack over 21 is refused. Draw to discard the waste card.",
            }, -450, -780);
        }

        /// <summary>The timer in a top bar, with its streak prefab and sprites, the wild sign and 3 strike markers.</summary>
        static Blitz21TimerView TimerView(Transform canvas)
        {
            // Timer first sets fxParent to the top bar; the next line moves it to the canvas, so
            // that effects are not laid out inside the bar.
            Blitz21TimerView t = Timer<Blitz21TimerView>(Obj("TopBar", canvas, 0, 880, 1080, 120).transform, 0, 0);
            t.fxParent = canvas;
            t.comboSprites = new Sprite[1];
            t.streakSprites = new Sprite[1];
            GameObject sp = Template("StreakBonus", 300, 200);
            Blitz21StreakBonusView bonus = sp.AddComponent<Blitz21StreakBonusView>();
            bonus.label = Label("StreakBonusText", sp.transform);
            bonus.streakImg = Img("StreakImage", sp.transform, 0, 60, 200, 60);
            t.streakPrefab = sp;
            t.wildIndicator = Label("Wild", canvas, "Wild card!", 0, 760).gameObject;
            t.strikeParents = new GameObject[3];
            t.strikeChildren = new GameObject[3];
            for (int i = 0; i < 3; i++) {
                // The three slots step 60 units right from x 380, at 380, 440 and 500; each strike
                // mark is a smaller child of its slot, so it can be shown or hidden on its own.
                t.strikeParents[i] = Img("StrikeSlot" + i, canvas, 380 + 60 * i, 790, 50, 50).gameObject;
                t.strikeChildren[i] = Img("Strike" + i, t.strikeParents[i].transform, 0, 0, 40, 40).gameObject;
            }
            return t;
        }

        /// <summary>A stack's view above it: its sum (or both sums with an ace), the flare and the hint arrow.</summary>
        static Blitz21StackView StackView(int i, CardStack stack, Transform canvas)
        {
            Blitz21StackView v = Add<Blitz21StackView>("StackView" + i, canvas, stack.transform.localPosition.x, 600, W, H);
            Transform t = v.transform;
            v.stack = stack;
            // The single sum and the split pair share the point (0, 140), so only one of them
            // should be visible at a time.
            v.scoreLabel = Label("Sum" + i, t, "", 0, 140);
            v.scoreSplitParent = Obj("SplitSum" + i, t, 0, 140);
            v.scoreSplitLow = Label("SumLow" + i, v.scoreSplitParent.transform, "", -40, 0);
            v.scoreSplitHi = Label("SumHigh" + i, v.scoreSplitParent.transform, "", 40, 0);
            v.flare = Img("Flare" + i, t, 0, 0, W, 40).transform;
            v.hintArrow = Img("Hint" + i, t, 0, 200, 60, 60);
            return v;
        }

        /// <summary>The pregame tip, active at load (its Awake hides it): a hand tapping the 4 stacks and two texts.</summary>
        static Blitz21PregameTipView TipView(Transform canvas)
        {
            Blitz21PregameTipView v = Add<Blitz21PregameTipView>("PregameTip", canvas, 0, 0, 1080, 1920);
            Transform t = v.transform;
            v.pointerMover = Obj("PointerMover", t, 0, 300).transform;
            v.pointerSpinner = Obj("PointerSpinner", v.pointerMover).transform;
            v.pointer = Img("Pointer", v.pointerSpinner, 0, 0, 80, 80);
            // Both pointer images sit under the spinner, so swapping between them keeps the hand's
            // current move and turn.
            v.pointerPressed = Img("PointerPressed", v.pointerSpinner, 0, 0, 80, 80);
            v.pointerPos1 = Obj("PointerPos1", t, -405, 300).transform;
            v.pointerPos2 = Obj("PointerPos2", t, -135, 300).transform;
            v.pointerPos3 = Obj("PointerPos3", t, 135, 300).transform;
            v.pointerPos4 = Obj("PointerPos4", t, 405, 300).transform;
            // The two tip texts share y 100, so the view has to show them one at a time.
            v.tapText = Label("TipTap", t, "Tap a stack to play the waste card on it", 0, 100);
            v.scoreText = Label("TipScore", t, "Make 21, play a black jack or 5 cards to clear a stack", 0, 100);
            return v;
        }

        /// <summary>
        /// The summary with its stats rows (cleared, discarded, streak, stacks with their icons) beside
        /// the window; Blitz21 has no cards row, so that one is off.
        /// </summary>
        static Blitz21ScoreSummaryView SummaryView(Transform canvas)
        {
            Blitz21ScoreSummaryView v = Summary<Blitz21ScoreSummaryView>(canvas);
            Transform t = v.transform;
            // Summary creates the cards row, so it is hidden here instead of being left out.
            v.cardsLabel.gameObject.SetActive(false);
            v.cardsValue.gameObject.SetActive(false);
            v.statsWindow = Img("StatsWindow", t, 0, 750, 900, 300).gameObject;
            v.scoreWindow = Img("ScoreWindow", t, 0, 50, 900, 700).gameObject;
            v.clearRow = Row("Cleared", "Cards cleared", t, 850, out v.clearLabel);
            v.discardRow = Row("Discarded", "Cards not cleared", t, 790, out v.discardLabel);
            v.streakRow = Row("Streak", "Best streak", t, 730, out v.streakLabel);
            v.stacksRow = Obj("StacksRow", t, 0, 670, 900, 50);
            v.stackTitle = Label("StacksTitle", v.stacksRow.transform, "Stacks cleared", -200, 0);
            v.stackLabel = Label("Stacks", t, "", 200, 670);
            v.stackIcons = new Image[19];
            // Icons step 45 units from x -420, so the 19th lands at -420 + 45 × 18 = 390, inside
            // the 900-wide row.
            for (int i = 0; i < 19; i++) v.stackIcons[i] = Img("StackIcon" + i, v.stacksRow.transform, -420 + 45 * i, -40, 40, 30);
            v.stackPerfectParent = Label("StacksPerfect", t, "Perfect!", 380, 670).gameObject;
            return v;
        }

        /// <summary>
        /// Builds a label pair 900 wide at height y: the title goes at -200 and is not kept, while
        /// the empty value label at 200 is passed back through value for the caller to fill.
        /// </summary>
        static GameObject Row(string name, string title, Transform parent, float y, out Text value)
        {
            GameObject row = Obj(name + "Row", parent, 0, y, 900, 50);
            Label(name + "Title", row.transform, title, -200, 0);
            value = Label(name, row.transform, "", 200, 0);
            return row;
        }
    }
}
