/*
 * Builds the Spider scene in code. The controller and canvas come from GameKit's Game, the timer
 * gets a run counter, and the eight table columns are parented to a layout grid. The side piles go
 * beside or off the frame, and the buttons, dialogs and help are added last. Each object is stored
 * in a controller field.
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
    /// Spider (one suit, 78 cards): the stock and the done pile on top, 8 table columns below (the
    /// grid places them), the timer with the run count, the end and pause dialogs, the score
    /// summary, the help, and the Buttons Draw, Undo, EndGame and Pause.
    /// </summary>
    public static class SpiderScene
    {
        // The card size the controller computes for a 1080-wide frame: 95% over 8 columns.
        const float W = 1026f / 8f, H = W / VisibleCards.DefaultAspect;

        public static void Build()
        {
            SpiderSolitaireGameController c = Game<SpiderSolitaireGameController>("Spider", out Transform canvas);
            c.audioModel = Sounds<SolitaireAudioModel>("SolitaireAudio", canvas);
            c.audioPanel = Audio(canvas, c.audioModel);
            SpiderGameTimerView t = Timer<SpiderGameTimerView>(canvas, 0, 880);
            // The run label sits at the right of the timer and shows a dash until it is set.
            t.stackLabel = Label("Runs", t.transform, "-", 420, 0);
            t.stacksMax = 6;
            c.timerView = c.spiderTimerView = t;
            Cards(canvas, W, H);

            c.tableStackGrid = Add<GridLayoutGroup>("TableGrid", canvas, 0, -150, 1080, 1300);
            // The horizontal draw grid is one card tall and the vertical one is one card wide.
            // Both are centered at y = 680.
            c.drawStackGridH = Add<GridLayoutGroup>("DrawGridH", canvas, 0, 680, 1080, H);
            c.drawStackGridV = Add<GridLayoutGroup>("DrawGridV", canvas, 0, 680, W, 1300);
            c.tableStacks = new CardStack[8];
            for (int i = 0; i < 8; i++)
                c.tableStacks[i] = Stack("table" + i, c.tableStackGrid.transform, 0, 0, Rule.SuitInOrderKA, Type.Table, true, true, Style.Vertical, W, H);
            // Keeps the stock 7 px inside the left edge: W is about 128.25, so x is about -540 +
            // 64.1 + 7 = -468.9. The done pile mirrors this at about 468.9.
            c.drawStacks = new[] { Stack("draw", canvas, -540 + W / 2 + 7, 680, Rule.Random, w: W, h: H) };
            // y = 1100 is above 960, half the height of a 1920-tall frame, so this pile is out of
            // view.
            c.dealStack = Stack("deal", canvas, 0, 1100, Rule.Random, w: W, h: H);
            c.doneStack = Stack("done", canvas, 540 - W / 2 - 7, 680, Rule.Random, w: W, h: H);
            c.undoStack = Stack("undo", canvas, 0, 1100, Rule.Random, w: W, h: H);
            c.dragStack = Stack("drag", canvas, 0, 0, Rule.Random, w: W, h: H);
            c.inPlayPanel = Obj("InPlay", canvas, 0, 0, 1080, 1920);

            Btn("Draw", canvas, () => c.requestDrawStack(0), -300, -880);
            c.undoBtn = Btn("Undo", canvas, c.undoLastAction, 0, -880);
            Btn("EndGame", canvas, c.requestEndGame, 300, -880);
            c.endGameDialog = EndDialog(canvas, () => c.confirmEndGame(2), c.cancelEndGame);
            c.pauseGameDialog = PauseMenu(canvas, c.pauseGame, c.unpauseGame, c.goBack, -450, 880);
            c.scoreSummaryView = Summary<ScoreSummaryView>(canvas);
            c.helpView = Help(canvas, () => c.viewHelp(), new[] {
                "Build down on any column one rank at a time; move a run of one suit as a unit. Any card goes to an empty column.",
                "Tap the stock to deal one card onto every column. A run from King down to Ace leaves the table for 200 points.",
            }, -450, -880);
        }
    }
}
