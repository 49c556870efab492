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
    /// Klondike: the stock, waste and 4 foundations on top, 7 table columns below (the grids place
    /// them a card apart), the timer, the pause/end view, the score summary, the help, and the
    /// Buttons Draw, Undo, EndGame and Pause (with its pause dialog).
    /// </summary>
    public static class KlondikeScene
    {
        // The card size and column pitch the controller computes for a 1080-wide frame: 95% over 7
        // columns, the rest shared by 8 gaps.
        const float W = 1026f / 7f, H = W / VisibleCards.DefaultAspect, P = W + 54f / 8f;

        public static void Build()
        {
            SolitaireGameController c = Board("Klondike");
            Transform canvas = c.transform.parent;
            Btn("EndGame", canvas, c.requestEndGame, 300, -880);
            c.helpView = Help(canvas, () => c.viewHelp(), Rules, -450, -880);
            c.pauseGameDialog = PauseMenu(canvas, c.pauseGame, c.unpauseGame, c.goBack, -450, 880);
        }

        public static readonly string[] Rules = {
            "Build the columns down in alternating colours; only a King goes to an empty column.",
            "Build each foundation up by suit from the Ace. Tap the stock to draw three; tap a card to send it home.",
        };

        /// <summary>
        /// The game both Klondike variants share: the controller (named after the scene), its audio,
        /// timer, cards and stacks, the Buttons Draw and Undo, the pause/end view and the score summary.
        /// </summary>
        public static SolitaireGameController Board(string name)
        {
            SolitaireGameController c = Game<SolitaireGameController>(name, out Transform canvas);
            c.audioModel = Sounds<SolitaireAudioModel>("SolitaireAudio", canvas);
            c.audioPanel = Audio(canvas, c.audioModel);
            c.timerView = Timer<GameTimerView>(canvas, 0, 880);
            c.scoreLabelTransform = c.timerView.score.transform;
            Cards(canvas);

            c.foundationStackGridH = Add<GridLayoutGroup>("FoundationGrid", canvas, -540 + 3 * P + 306, 700, 612, 220);
            c.tableStackGrid = Add<GridLayoutGroup>("TableGrid", canvas, 0, -150, 1080, 1300);
            c.drawStack = Stack("draw", canvas, -540 + W / 2, 700, Rule.Random, w: W, h: H);
            c.wasteStack = Stack("waste", canvas, -540 + W / 2 + P, 700, Rule.Random, Type.Waste, true, style: Style.Horizontal, w: W, h: H);
            c.wasteStack.maxVisibleCards = 3;
            c.foundationStacks = new CardStack[4];
            for (int i = 0; i < 4; i++)
                c.foundationStacks[i] = Stack("foundation" + i, c.foundationStackGridH.transform, 0, 0, Rule.SuitInOrderAK, Type.Foundation, true, w: W, h: H);
            c.tableStacks = new CardStack[7];
            for (int i = 0; i < 7; i++)
                c.tableStacks[i] = Stack("table" + i, c.tableStackGrid.transform, 0, 0, Rule.AlternatingColors, Type.Table, true, style: Style.Vertical, w: W, h: H);
            c.doneStack = Stack("done", canvas, 0, 1100, Rule.Random, w: W, h: H);
            c.undoStack = Stack("undo", canvas, 0, 1100, Rule.Random, w: W, h: H);
            c.dragStack = Stack("drag", canvas, 0, 0, Rule.Random, w: W, h: H);
            c.inPlayPanel = Obj("InPlay", canvas, 0, 0, 1080, 1920);

            c.drawStackGlow = Img("DrawGlow", c.drawStack.transform, 0, 0, W, H);
            c.drawStackCost = TmpLabel("DrawCost", canvas, "", -460, 570);
            c.drawStackCostLabel = TmpLabel("DrawCostLabel", canvas, "", -460, 530);
            Btn("Draw", canvas, () => c.requestDrawCards(0), -300, -880);
            c.undoBtn = Btn("Undo", canvas, c.undoLastAction, 0, -880);

            AlertDialog end = EndDialog(canvas, () => c.confirmEndGame(2), c.cancelEndGame); // 2: given up
            c.endGameDialog = end.gameObject.AddComponent<SolitairePauseView>();
            c.endGameDialog.alertDialog = end;
            c.endGameDialog.panelMain = end.dialogTransform.gameObject;
            c.endGameDialog.panelSettings = Obj("EndGameSettings", end.transform);
            c.scoreSummaryView = Summary<ScoreSummaryView>(canvas);
            return c;
        }

        /// <summary>The pause dialog, shown on PauseGameSignal, with the Button Continue (ResumeGameSignal).</summary>
        public static CommonPauseGameDialog PauseDialog(Transform parent)
        {
            GameObject go = Obj("PauseDialog", parent, 0, 0, 1080, 1920);
            CommonPauseGameDialog d = go.AddComponent<CommonPauseGameDialog>();
            d.CanvasGroup = go.AddComponent<CanvasGroup>();
            d.DialogTransform = Img("PauseWindow", go.transform, 0, 0, 800, 600).transform;
            Label("PauseTitle", d.DialogTransform, "Paused", 0, 150);
            WithSignal(Btn("Continue", d.DialogTransform, null, 0, -150), "ResumeGameSignal");
            return d;
        }
    }
}
