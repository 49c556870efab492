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
    /// Pyramid: the 28 table stacks in rows of 1..7 (each row half a card below the last), the draw
    /// pile, the waste and one holding cell below, the scoring key, the timer, the end and pause
    /// dialogs, the score summary, the help, and the Buttons Draw (also recycles), Undo, EndGame
    /// and Pause.
    /// </summary>
    public static class PyramidScene
    {
        // The card size the controller computes for a 1080-wide frame: 95% over 7 columns, 6.75 apart.
        const float W = 1026f / 7f, H = W / VisibleCards.DefaultAspect, GapX = 54f / 8f;

        public static void Build()
        {
            PyramidGameController c = Game<PyramidGameController>("Pyramid", out Transform canvas);
            c.audioModel = Sounds<SolitaireAudioModel>("SolitaireAudio", canvas);
            c.audioPanel = Audio(canvas, c.audioModel);
            c.timerView = Timer<GameTimerView>(canvas, 0, 880);
            c.scoreLabelTransform = c.timerView.score.transform;
            Cards(canvas);

            // The grids only give the card size its limits; the stacks are placed here.
            c.tableStackGrids = new[] { Add<GridLayoutGroup>("PyramidGrid", canvas, 0, 300, 1080, 1000) };
            c.drawStackGridV = Add<GridLayoutGroup>("DrawGrid", canvas, 0, -330, 1080, 220);
            c.tableStacks = new CardStack[28];
            for (int row = 0, i = 0; row < 7; row++)
                for (int col = 0; col <= row; col++, i++)
                    c.tableStacks[i] = Stack("table" + i, canvas, (col - row / 2f) * (W + GapX), 680 - row * H / 2, Rule.OnlyOne, Type.Table, true, w: W, h: H);
            c.drawStack = Stack("draw", canvas, -460, -330, Rule.Random, w: W, h: H);
            c.wasteStack = Stack("waste", canvas, -250, -330, Rule.Random, Type.Waste, true, style: Style.Horizontal, w: W, h: H);
            c.wasteStack.maxVisibleCards = 3;
            c.foundationStacks = new[] { Stack("foundation0", canvas, 400, -330, Rule.OnlyOne, Type.Foundation, true, w: W, h: H) };
            c.doneStack = Stack("done", canvas, 0, 1100, Rule.Random, w: W, h: H);
            c.undoStack = Stack("undo", canvas, 0, 1100, Rule.Random, w: W, h: H);
            c.dragStack = Stack("drag", canvas, 0, 0, Rule.Random, w: W, h: H);
            c.inPlayPanel = Obj("InPlay", canvas, 0, 0, 1080, 1920);

            c.scoreKey = Add<PyramidScoringKeyView>("ScoringKey", canvas, 0, -600, 1080, 80);
            string[] key = { "K", "Q+A", "J+2", "10+3", "9+4", "8+5", "7+6" };
            c.scoreKey.keyRows = new Graphic[7];
            for (int i = 0; i < 7; i++)
                c.scoreKey.keyRows[i] = Label("Key" + i, c.scoreKey.transform, key[i], (i - 3) * 150, 0);

            c.drawBtn = Btn("Draw", canvas, () => c.requestDrawCards(0), -300, -880);
            c.undoBtn = Btn("Undo", canvas, c.undoLastAction, 0, -880);
            c.endBtn = Btn("EndGame", canvas, c.requestEndGame, 300, -880);
            c.endGameDialog = EndDialog(canvas, () => c.confirmEndGame(2), c.cancelEndGame);
            c.pauseGameDialog = PauseMenu(canvas, c.pauseGame, c.unpauseGame, c.goBack, -450, 880);
            c.scoreSummaryView = Summary<ScoreSummaryView>(canvas);
            c.helpView = Help(canvas, () => c.viewHelp(), new[] {
                "Remove pairs of open cards that add up to 13: Q+A, J+2, 10+3, 9+4, 8+5, 7+6. A King goes alone.",
                "Tap the draw pile (or Draw) for three cards; when it is empty, Draw turns the waste over: three times free, then -50.",
            }, -450, -880);
        }
    }
}
