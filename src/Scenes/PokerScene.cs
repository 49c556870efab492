/*
 * Builds the Poker solitaire scene in code. Build gets the PokerGameController and its canvas from
 * GameKit's Game, then places every stack, label, button and dialog at a fixed pixel position and
 * stores each one in a controller field so the controller can drive it. Helper methods build the
 * timer view with its stage and bonus prefabs, the pregame tip and the summary view. The prefabs
 * come from SceneKit's Template, so they stay asleep until cloned. The art is placeholder: Picture
 * makes blank sprites that carry only a name, and SpriteName writes that name on screen every
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;
using static Scenes.GameKit;
using static Scenes.SceneKit;
using Rule = CardStack.Rule;
using Style = CardStack.StackStyle;
using HandType = PokerGameSession.HandType;

namespace Scenes
{
    /// <summary>
    /// Poker solitaire: the 5 shared cards on top, the 4 table stacks (each a Button that places the
    /// next play card on it), the 2 play cards, the draw and done piles below; the timer with its
    /// stage markers, stage banner and hand-bonus prefabs, the best possible hand of each stage, the
    /// pregame tip, the end and pause dialogs, the Poker summary with its hand rows and best hands,
    /// the help and the Buttons Undo, EndGame and Pause.
    /// </summary>
    public static class PokerScene
    {
        // The card size the controller computes for the full screen: 6 across, 10 down, kept in ratio.
        const float H = 1824f / 10f, W = H * VisibleCards.DefaultAspect;

        public static void Build()
        {
            // Game hands back the canvas through its out parameter, and every object below is
            // parented to it or to one of its children.
            PokerGameController c = Game<PokerGameController>("Poker", out Transform canvas);
            // The cast throws if the controller's transform is not a RectTransform.
            c.cardFillSpace = (RectTransform)c.transform;
            c.audioModel = Sounds<PokerAudioModel>("PokerAudio", canvas);
            c.audioPanel = Audio(canvas, c.audioModel);
            // One view goes into both the generic and the Poker-specific field, so code that uses
            // either field reaches the same object.
            c.timerView = c.pokerTimerView = TimerView(canvas);
            Cards(canvas, W, H);
            c.inPlayPanel = Obj("InPlay", canvas, 0, 0, 1080, 1920).transform;

            c.sharedStacks = new CardStack[5];
            // Five slots 180 apart at y 480: i = 0..4 gives x = -360, -180, 0, 180, 360.
            for (int i = 0; i < 5; i++) c.sharedStacks[i] = Stack("shared" + i, canvas, -360 + 180 * i, 480, Rule.Random, w: W, h: H);
            c.tableStacks = new CardStack[4];
            c.tableStackViews = new PokerStackView[4];
            for (int i = 0; i < 4; i++) {
                // A for loop shares one variable across its iterations, so a lambda that captured
                // i would see 4 on every tap. The copy n gives each Button its own index.
                int n = i;
                // The stacks sit at x = -405, -135, 135 and 405. They are twice the card height so
                // a vertical stack can show both of its cards.
                CardStack s = c.tableStacks[i] = Stack("table" + i, canvas, -405 + 270 * i, 150, Rule.Poker, style: Style.Vertical, w: W, h: 2 * H);
                // The Image gives the stack a graphic that can receive the taps the Button listens
                // for.
                s.gameObject.AddComponent<Image>();
                s.gameObject.AddComponent<Button>().onClick.AddListener(() => c.tapStack(n));
                c.tableStackViews[i] = View(s);
            }
            c.playStacks = new CardStack[2];
            c.playStackViews = new PokerStackView[2];
            // The play cards sit at x = -110 and 110, y = -400, and only these stacks are
            // moveable. The pregame tip starts its pointer from the same points.
            for (int i = 0; i < 2; i++) c.playStackViews[i] = View(c.playStacks[i] = Stack("play" + i, canvas, -110 + 220 * i, -400, Rule.Poker, moveable: true, w: W, h: H));
            // The draw and deal stacks share the point (-400, -400).
            c.drawStack = Stack("draw", canvas, -400, -400, Rule.Random, w: W, h: H);
            c.dealStack = Stack("deal", canvas, -400, -400, Rule.Random, w: W, h: H);
            c.doneStack = Stack("done", canvas, 400, -400, Rule.Random, w: W, h: H);
            c.dragStack = Stack("drag", canvas, 0, 0, Rule.Random, w: W, h: H);
            // Sits 130 px below the draw pile.
            c.drawStackRemain = Label("DrawRemain", canvas, "", -400, -530);
            // Scoring fades the title on a hit even without the text, so both are held.
            c.optimalHandParent = Obj("OptimalHand", canvas, 0, -200, 800, 100);
            c.optimalHandTitle = Label("OptimalHandTitle", c.optimalHandParent.transform, "Best possible hand", 0, 30);
            c.optimalHandText = Label("OptimalHandText", c.optimalHandParent.transform, "", 0, -20);
            // The hit marker is offset 300 px to the right of the title.
            c.optimalHandHitParent = Label("OptimalHandHit", c.optimalHandParent.transform, "Hit!", 300, 0).gameObject;
            c.optimalHandColorDefault = Colors.white();
            c.optimalHandColorHit = Colors.green();
            c.optimalHandColorMissed = Colors.red();

            c.undoBtn = Btn("Undo", canvas, c.undoLastAction, -130, -880);
            Btn("EndGame", canvas, c.requestEndGame, 130, -880);
            c.tipView = TipView(canvas);
            c.endGameDialog = EndDialog(canvas, () => c.confirmEndGame(2), c.cancelEndGame);
            c.pauseGameDialog = PauseMenu(canvas, c.pauseGame, c.unpauseGame, c.goBack, -450, 880);
            c.scoreSummaryView = SummaryView(canvas);
            // Each help string is one page of text. The help Button sits at the bottom left, next
            // to Undo and EndGame at x = -130 and 130.
            c.helpView = Help(canvas, () => c.viewHelp(), new[] {
                "Place each play card on one of the 4 stacks: tap the stack, or drag the card. A stack takes 2 cards.",
                "The shared cards turn up as you play. After 8 cards each stack scores its best poker hand with the 5 shared cards; later stages score more.",
            }, -400, -880);
        }

        static PokerStackView View(CardStack s)
        {
            // The view is added to the stack's own object, and it gets a reference back to the
            // stack.
            PokerStackView v = s.gameObject.AddComponent<PokerStackView>();
            v.stack = s;
            return v;
        }

        /// <summary>The timer with 4 stage markers, the stage banner, and the hand-bonus and kicker prefabs (one hand picture each).</summary>
        static PokerTimerView TimerView(Transform canvas)
        {
            PokerTimerView t = Timer<PokerTimerView>(canvas, 0, 880);
            t.stageParents = new GameObject[4];
            t.stageChildren = new GameObject[4];
            for (int i = 0; i < 4; i++) {
                // The slots are 50 px squares at x = -90, -30, 30 and 90, y = 800. They are
                // parented to the canvas, not to the timer.
                t.stageParents[i] = Img("StageSlot" + i, canvas, -90 + 60 * i, 800, 50, 50).gameObject;
                t.stageChildren[i] = Label("StageMarker" + i, t.stageParents[i].transform, (i + 1).ToString()).gameObject;
            }
            t.stagePanel = Obj("StagePanel", canvas, 0, 650, 800, 200).transform;
            // The banner is a template, so its clones start awake. Its two texts sit 30 px above
            // and below its center.
            GameObject stage = Template("StageBanner", 800, 200);
            PokerStageView sv = stage.AddComponent<PokerStageView>();
            sv.stageText = Label("StageText", stage.transform, "", 0, 30);
            sv.bonusText = Label("StageBonus", stage.transform, "", 0, -30);
            t.stagePrefab = stage;
            t.bonusPrefab = Template("HandBonus", 300, 200);
            PokerStreakBonusView b = t.bonusPrefab.AddComponent<PokerStreakBonusView>();
            b.label = Label("HandScore", b.transform);
            // Art writes its sprite's name as text, so the hand picture shows the hand's name 60
            // px above the score.
            b.streakImg = Art("Hand", b.transform, 0, 60, 300, 60);
            t.kickerPrefab = Template("Kicker", 200, 60);
            t.kickerPrefab.AddComponent<Text>().text = "Kicker";
            t.comboSprites = new Sprite[10];
            // Index i holds the sprite named after (HandType)i, so comboSprites[(int)type]
            // pictures that hand.
            for (int i = 0; i < 10; i++) t.comboSprites[i] = Picture(PokerGameSession.ToString((HandType)i));
            return t;
        }

        /// <summary>The pregame tip, active at load (its Awake hides it): a hand moving play cards to stacks, and three texts.</summary>
        static PokerPregameTipView TipView(Transform canvas)
        {
            PokerPregameTipView v = Add<PokerPregameTipView>("PregameTip", canvas, 0, 0, 1080, 1920);
            Transform t = v.transform;
            v.pointerMover = Obj("PointerMover", t).transform;
            // The spinner is nested under the mover, so it follows the mover's position.
            v.pointerSpinner = Obj("PointerSpinner", v.pointerMover).transform;
            v.pointer = Img("Pointer", v.pointerSpinner, 0, 0, 80, 80);
            v.pointerPressed = Img("PointerPressed", v.pointerSpinner, 0, 0, 80, 80);
            // The entries come in from/to pairs. Play card 0 at (-110, -400) goes to table stack 0
            // at (-405, 150), and play card 1 at (110, -400) goes to table stack 3 at (405, 150),
            // matching the positions in Build.
            v.pointerPositions = new[] {
                Obj("PointerFrom0", t, -110, -400).transform, Obj("PointerTo0", t, -405, 150).transform,
                Obj("PointerFrom1", t, 110, -400).transform, Obj("PointerTo1", t, 405, 150).transform,
            };
            // All three texts sit at the same point, (0, -250).
            v.tapText = Label("TipTap", t, "Tap a stack or drag the card to it", 0, -250).gameObject;
            v.scoreText = Label("TipScore", t, "Each stack scores its best hand with the shared cards", 0, -250).gameObject;
            v.sharedText = Label("TipShared", t, "Shared cards turn up as you play", 0, -250).gameObject;
            return v;
        }

        /// <summary>
        /// The summary: its 10 hand rows (count, points, a chip per hand; Royal Flush first) beside the stats
        /// window, and the best hand of the game, the day and all time (type, score, 5 cards).
        /// </summary>
        static PokerScoreSummaryView SummaryView(Transform canvas)
        {
            PokerScoreSummaryView v = Summary<PokerScoreSummaryView>(canvas);
            Transform t = v.transform;
            v.statsWindow = Img("StatsWindow", t, 0, 720, 900, 380).gameObject;
            v.scoreWindow = Img("ScoreWindow", t, 0, 50, 900, 700).gameObject;
            v.handViews = new PokerSummaryHandView[10];
            v.handViewRows = new GameObject[10];
            // One chip template serves as the pip prefab for all ten rows.
            PokerSummaryChipView chip = Template("Chip", 10, 30).AddComponent<PokerSummaryChipView>();
            chip.chipParent = Img("ChipFace", chip.transform, 0, 0, 10, 30).gameObject;
            for (int i = 0; i < 10; i++) {
                // Row i shows HandType 9 - i, so row 0 holds type 9 and row 9 holds type 0.
                string hand = PokerGameSession.ToString((HandType)(9 - i));
                // The row name is the hand name without spaces plus "Row". Rows are 34 px tall and
                // 35 apart, from y = 885 for row 0 down to y = 570 for row 9.
                PokerSummaryHandView h = v.handViews[i] = Add<PokerSummaryHandView>(hand.Replace(" ", "") + "Row", t, 0, 885 - 35 * i, 900, 34);
                v.handViewRows[i] = h.gameObject;
                h.title = Label(h.name.Replace("Row", "Title"), h.transform, hand, -300, 0);
                h.valueCount = Label(h.name.Replace("Row", "Count"), h.transform, "", -50, 0);
                h.valueScore = Label(h.name.Replace("Row", "Points"), h.transform, "", 100, 0);
                h.cardPipParent = Obj("Chips", h.transform, 330, 0, 200, 30).transform;
                h.cardPipPrefab = chip.gameObject;
            }
            PokerSummaryBestHandView b = v.bestHandView = Add<PokerSummaryBestHandView>("BestHands", t, 0, -700, 1000, 400);
            b.spriteC = Pictures(Card.Suit.Clubs);
            b.spriteD = Pictures(Card.Suit.Diamonds);
            b.spriteH = Pictures(Card.Suit.Hearts);
            b.spriteS = Pictures(Card.Suit.Spades);
            b.spriteBack = Picture("##");
            // Only the end positions are set here: x = -120, -60, 0, 60, 120 at y = -60. The start
            // angles, end angles and start positions stay at zero.
            b.cardStartAng = new float[5];
            b.cardEndAng = new float[5];
            b.cardStartPos = new Vector2[5];
            b.cardEndPos = new Vector2[5];
            for (int i = 0; i < 5; i++) b.cardEndPos[i] = new Vector2(-120 + 60 * i, -60);
            // The three panels sit at x = -330, 0 and 330. BestHand fills each panel's type, score
            // and card fields through its out parameters.
            b.bestGameParent = BestHand("Game", b, -330, out b.bestTypeGame, out b.bestScoreGame, out b.bestCardsGame);
            b.bestTodayParent = BestHand("Today", b, 0, out b.bestTypeToday, out b.bestScoreToday, out b.bestCardsToday);
            b.bestAlltimeParent = BestHand("Alltime", b, 330, out b.bestTypeAlltime, out b.bestScoreAlltime, out b.bestCardsAlltime);
            return v;
        }

        static GameObject BestHand(string name, PokerSummaryBestHandView b, float x, out Text type, out Text score, out Image[] cards)
        {
            GameObject go = Obj("Best" + name, b.transform, x, 0, 320, 400);
            Label("BestTitle" + name, go.transform, "Best " + name, 0, 150);
            type = Label("BestHand" + name, go.transform, "", 0, 100);
            score = Label("BestScore" + name, go.transform, "", 0, 50);
            cards = new Image[5];
            // All five card images are placed at the same point, (0, -60).
            for (int i = 0; i < 5; i++) cards[i] = Art("Best" + name + "Card" + i, go.transform, 0, -60, 56, 80);
            return go;
        }

        static Sprite[] Pictures(Card.Suit suit)
        {
            // Index i holds card value i + 1, so s[0] is value 1 and s[12] is value 13.
            Sprite[] s = new Sprite[13];
            for (int i = 0; i < 13; i++) {
                Card card = new Card((Card.Value)(i + 1), suit);
                s[i] = Picture(card.ToString() + card.SuitString());
            }
            return s;
        }

        /// <summary>Blank art named after what it pictures.</summary>
        static Sprite Picture(string name)
        {
            // There is no texture behind this sprite; only its name matters, and SpriteName shows
            // it.
            Sprite s = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
            s.name = name;
            return s;
        }

        /// <summary>An Image whose blank sprite's name is written on it, in a Text child.</summary>
        static Image Art(string name, Transform parent, float x, float y, float w, float h)
        {
            Image img = Img(name, parent, x, y, w, h);
            SpriteName n = img.gameObject.AddComponent<SpriteName>();
            n.image = img;
            n.text = Label(name + "Name", img.transform);
            return img;
        }
    }

    /// <summary>Placeholder art: writes the name of its Image's sprite (the hand or card it pictures).</summary>
    public class SpriteName : MonoBehaviour
    {
        public Image image;
        public Text text;

        void LateUpdate()
        {
            // LateUpdate runs after every Update, so the text follows whichever sprite was
            // assigned earlier in the frame. A null sprite gives empty text.
            text.text = image.sprite != null ? image.sprite.name : "";
        }
    }
}
