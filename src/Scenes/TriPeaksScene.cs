using UnityEngine;
using UnityEngine.UI;
using static Scenes.GameKit;
using static Scenes.SceneKit;
using Rule = CardStack.Rule;
using Type = CardStack.StackType;

namespace Scenes
{
    /// <summary>
    /// TriPeaks: three peaks of 28 one-card stacks in rows of 3, 6, 9 and 10, each card half over
    /// the two below it; the draw pile, the waste and the free cell below; the timer and the streak
    /// (shared with Golf), the end and pause dialogs, the score summary, the help, and the Buttons
    /// of Golf and Pause.
    /// </summary>
    public static class TriPeaksScene
    {
        // The card size the controller computes for a 1080-wide frame: 95% over the 10 bottom cards.
        const float W = 1026f / 10f, H = W / VisibleCards.DefaultAspect;

        public static void Build()
        {
            TriPeaksSolitaireGameController c = Game<TriPeaksSolitaireGameController>("TriPeaks", out Transform canvas);
            c.fitCardStackCount = 10f;
            c.audioModel = Sounds<SolitaireAudioModel>("SolitaireAudio", canvas);
            c.audioPanel = Audio(canvas, c.audioModel);
            c.timerView = c.golfTimerView = GolfSolitaireScene.GolfViews(canvas, out c.streakView);
            Cards(canvas, W, H);

            c.tableStackGrids = new[] { Add<GridLayoutGroup>("TableGrid", canvas, 0, 300, 1080, 700) };
            c.drawStackGridV = Add<GridLayoutGroup>("DrawGrid", canvas, 0, -400, 1080, 220);
            // Each card of rows 0-2 lies over the pair from its first cover (the controller's getCoverParent).
            int[] cover = { 3, 5, 7, 9, 10, 12, 13, 15, 16, 18, 19, 20, 21, 22, 23, 24, 25, 26 };
            float[] x = new float[28];
            for (int i = 27; i >= 0; i--)
                x[i] = i >= 18 ? (i - 22.5f) * W : (x[cover[i]] + x[cover[i] + 1]) / 2;
            Transform peaks = Obj("Peaks", canvas, 0, 300, 1080, 700).transform;
            c.tableStacks = new CardStack[28];
            for (int i = 0; i < 28; i++) {
                int row = i < 3 ? 0 : i < 9 ? 1 : i < 18 ? 2 : 3;
                c.tableStacks[i] = Stack("table" + i, peaks, x[i], 200 - row * H / 2, Rule.Random, Type.Table, w: W, h: H);
            }
            c.drawStack = Stack("draw", canvas, -300, -400, Rule.Random, w: W, h: H);
            c.wasteStack = Stack("waste", canvas, 0, -400, Rule.Random, Type.Waste, w: W, h: H);
            c.freeStack = Stack("free", canvas, 300, -400, Rule.Random, Type.Free, w: W, h: H);
            c.dealStack = Stack("deal", canvas, 0, 0, Rule.Random, w: W, h: H);
            c.doneStack = Stack("done", canvas, 450, -650, Rule.Random, w: W, h: H);
            c.inPlayPanel = Obj("InPlay", canvas, 0, 0, 1080, 1920).transform;

            c.undoBtn = GolfSolitaireScene.Buttons(canvas, c.requestDrawCardButton, c.requestToggleWasteFree, c.undoLastAction, c.requestEndGame);
            c.endGameDialog = EndDialog(canvas, () => c.confirmEndGame(2), c.cancelEndGame);
            c.pauseGameDialog = PauseMenu(canvas, c.pauseGame, c.unpauseGame, c.goBack, -450, 880);
            c.scoreSummaryView = Summary<ScoreSummaryView>(canvas);
            c.helpView = Help(canvas, () => c.viewHelp(), new[] {
                "Play an uncovered card onto the waste when it is one rank up or down (Ace and King wrap).",
                "A card turns over once both cards below it are gone. Tap the draw pile for a new waste card.",
                "Clear the top of a peak for a bonus; play cards in a row to build the streak.",
            }, -450, -880);
        }
    }
}
