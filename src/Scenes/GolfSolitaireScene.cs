using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Scenes.GameKit;
using static Scenes.SceneKit;
using Rule = CardStack.Rule;
using Type = CardStack.StackType;
using Style = CardStack.StackStyle;

namespace Scenes
{
    /// <summary>
    /// Golf: 8 columns of 5 face-up cards (the grid places them), the draw pile, the waste and the
    /// free cell below, the timer and the streak, the end and pause dialogs, the score summary, the
    /// help, and the Buttons Draw, ToggleFree, Undo, EndGame and Pause.
    /// </summary>
    public static class GolfSolitaireScene
    {
        // The card size the controller computes for a 1080-wide frame: 95% over 8 columns.
        const float W = 1026f / 8f, H = W / VisibleCards.DefaultAspect;

        public static void Build()
        {
            GolfSolitaireGameController c = Game<GolfSolitaireGameController>("GolfSolitaire", out Transform canvas);
            c.audioModel = Sounds<SolitaireAudioModel>("SolitaireAudio", canvas);
            c.audioPanel = Audio(canvas, c.audioModel);
            c.timerView = c.golfTimerView = GolfViews(canvas, out c.streakView);
            c.scoreLabelTransform = (RectTransform)c.golfTimerView.score.transform;
            Cards(canvas, W, H);

            c.tableStackGrids = new[] { Add<GridLayoutGroup>("TableGrid", canvas, 0, 300, 1080, 700) };
            c.drawStackGridV = Add<GridLayoutGroup>("DrawGrid", canvas, 0, -400, 1080, 220);
            c.tableStacks = new CardStack[8];
            c.tableFlares = new Transform[8];
            for (int i = 0; i < 8; i++) {
                c.tableStacks[i] = Stack("table" + i, c.tableStackGrids[0].transform, 0, 0, Rule.Random, Type.Table, style: Style.Vertical, w: W, h: H);
                c.tableFlares[i] = Img("flare" + i, c.tableStacks[i].transform, 0, -300, 40, 40).transform;
            }
            c.drawStack = Stack("draw", canvas, -300, -400, Rule.Random, w: W, h: H);
            c.wasteStack = Stack("waste", canvas, 0, -400, Rule.Random, Type.Waste, w: W, h: H);
            c.freeStack = Stack("free", canvas, 300, -400, Rule.Random, Type.Free, w: W, h: H);
            c.dealStack = Stack("deal", canvas, 0, 0, Rule.Random, w: W, h: H);
            c.doneStack = Stack("done", canvas, 450, -650, Rule.Random, w: W, h: H);
            c.inPlayPanel = Obj("InPlay", canvas, 0, 0, 1080, 1920).transform;

            c.undoBtn = Buttons(canvas, c.requestDrawCardButton, c.requestToggleWasteFree, c.undoLastAction, c.requestEndGame);
            c.endGameDialog = EndDialog(canvas, () => c.confirmEndGame(2), c.cancelEndGame);
            c.pauseGameDialog = PauseMenu(canvas, c.pauseGame, c.unpauseGame, c.goBack, -450, 880);
            c.scoreSummaryView = Summary<ScoreSummaryView>(canvas);
            c.helpView = Help(canvas, () => c.viewHelp(), new[] {
                "Play the top card of a column onto the waste when it is one rank up or down (Ace and King wrap).",
                "Tap the draw pile for a new waste card; it breaks your streak. Park the waste card in the free cell.",
                "Clear columns for bonuses; play cards in a row to build the streak.",
            }, -450, -880);
        }

        /// <summary>
        /// The views Golf and TriPeaks share: the GolfTimerView (in a top bar, so that its bonus
        /// effects land on the canvas) with its combo and streak prefabs and sprites, and the streak view.
        /// </summary>
        public static GolfTimerView GolfViews(Transform canvas, out GolfStreakView streak)
        {
            GolfTimerView t = Timer<GolfTimerView>(Obj("TopBar", canvas, 0, 880, 1080, 120).transform, 0, 0);
            t.fxParent = canvas;
            Img("BonusImage", t.bonusAddPrefab.transform, 0, 40, 80, 80);
            t.comboSprites = new Sprite[1];
            t.streakSprites = new Sprite[1];
            t.streakSpriteSubtext = new Sprite[1];
            GameObject sp = Template("StreakBonus", 300, 200);
            GolfStreakBonusView bonus = sp.AddComponent<GolfStreakBonusView>();
            bonus.label = Label("StreakBonusText", sp.transform);
            bonus.streakImg = Img("StreakImage", sp.transform, 0, 60, 200, 60);
            bonus.bonusImg = Img("BonusImage", sp.transform, 0, -60, 200, 60);
            t.streakPrefab = sp;
            streak = Add<GolfStreakView>("StreakView", canvas, 0, 760, 300, 100);
            Label("StreakTitle", streak.transform, "Streak", -80, 0);
            streak.streakLabel = Label("Streak", streak.transform, "-", 80, 0);
            return t;
        }

        /// <summary>The Buttons Draw, ToggleFree (waste card to the free cell and back), Undo (returned) and EndGame.</summary>
        public static Button Buttons(Transform canvas, UnityAction draw, UnityAction toggle, UnityAction undo, UnityAction end)
        {
            Btn("Draw", canvas, draw, -225, -880);
            Btn("ToggleFree", canvas, toggle, 0, -880);
            Btn("EndGame", canvas, end, 450, -880);
            return Btn("Undo", canvas, undo, 225, -880);
        }
    }
}
