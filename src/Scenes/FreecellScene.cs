/*
 * Builds the Freecell scene in code and hands each object it creates to a field of the controller.
 * Game makes the persistent objects, the canvas and the controller. Then come the audio, the timer
 * and the blank cards. Next are the free-cell, foundation and table grids with their stacks, and
 * the off-screen helper stacks for dealing, finished cards, undo and dragging. Last are the
 * buttons, the two signal-driven dialogs, the pause menu, the summary and the help. Some buttons
 * call controller methods directly; others get a null action and raise a named signal through
 * WithSignal.
 */
using Freecell;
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
    /// Freecell: 4 free cells and 4 foundations on top, 8 table columns below (the grids place
    /// them), the timer, the common end and settings dialogs driven by signals, the pause dialog,
    /// the score summary, the help, and the Buttons Undo, EndGame, Settings and Pause.
    /// </summary>
    public static class FreecellScene
    {
        // The card size the controller computes for a 1080-wide frame: 95% over 8 columns.
        const float W = 1026f / 8f, H = W / VisibleCards.DefaultAspect;

        public static void Build()
        {
            FreecellSolitaireGameController c = Game<FreecellSolitaireGameController>("Freecell", out Transform canvas);
            c.audioModel = Sounds<SolitaireAudioModel>("SolitaireAudio", canvas);
            c.audioPanel = Audio(canvas, c.audioModel);
            c.timerView = Timer<GameTimerView>(canvas, 0, 880);
            // The cast assumes the score label sits on a RectTransform, as UI objects under a
            // canvas do; a plain Transform would throw InvalidCastException here.
            c.scoreLabelTransform = (RectTransform)c.timerView.score.transform;
            Cards(canvas, W, H);

            // The two top grids are each 540 wide and centred at x = -270 and x = 270, so together
            // they span the full 1080. Four cells of W = 1026 / 8 ≈ 128.25 fill 513 of each.
            c.freeStackGridH = Add<GridLayoutGroup>("FreeGrid", canvas, -270, 680, 540, H);
            c.foundationStackGridH = Add<GridLayoutGroup>("FoundationGrid", canvas, 270, 680, 540, H);
            // The table grid spans the full width, and eight columns of about 128.25 take 1026 of
            // its 1080, the same 95% the card size is derived from.
            c.tableStackGrid = Add<GridLayoutGroup>("TableGrid", canvas, 0, -150, 1080, 1300);
            c.freeStacks = new CardStack[4];
            c.foundationStacks = new CardStack[4];
            for (int i = 0; i < 4; i++) {
                // Stacks are placed at (0, 0) because the parent GridLayoutGroup positions its
                // children. Free cells use Rule.OnlyOne and foundations use Rule.SuitInOrderAK.
                c.freeStacks[i] = Stack("free" + i, c.freeStackGridH.transform, 0, 0, Rule.OnlyOne, Type.Free, true, w: W, h: H);
                c.foundationStacks[i] = Stack("foundation" + i, c.foundationStackGridH.transform, 0, 0, Rule.SuitInOrderAK, Type.Foundation, true, w: W, h: H);
            }
            c.tableStacks = new CardStack[8];
            for (int i = 0; i < 8; i++)
                c.tableStacks[i] = Stack("table" + i, c.tableStackGrid.transform, 0, 0, Rule.AlternatingColors, Type.Table, true, true, Style.Vertical, W, H);
            // The deal, done and undo stacks sit at y = 1100, past the top edge of the 1920-high
            // frame (half-height 960), so their cards stay out of view.
            c.dealStack = Stack("deal", canvas, 0, 1100, Rule.Random, w: W, h: H);
            c.doneStack = Stack("done", canvas, 0, 1100, Rule.Random, w: W, h: H);
            c.undoStack = Stack("undo", canvas, 0, 1100, Rule.Random, w: W, h: H);
            c.dragStack = Stack("drag", canvas, 0, 0, Rule.Random, w: W, h: H);
            c.inPlayPanel = Obj("InPlay", canvas, 0, 0, 1080, 1920);

            // Undo calls the controller directly; EndGame and Settings below get no action and
            // raise their signals instead.
            c.undoBtn = Btn("Undo", canvas, c.undoLastAction, 0, -880);
            WithSignal(Btn("EndGame", canvas, null, 300, -880), "RequestEndGameSignal");
            WithSignal(Btn("Settings", canvas, null, -450, 880), "RequestSettingsSignal");
            c.pauseGameDialog = PauseMenu(canvas, c.pauseGame, c.unpauseGame, c.goBack, -450, 780);

            // Unlike GameKit.EndDialog, this CommonEndGameDialog receives no callbacks: GiveUp
            // raises EndGameSignal and Resume raises ResumeGameSignal.
            GameObject end = Obj("EndGameDialog", canvas, 0, 0, 1080, 1920);
            c.endGameDialog = end.AddComponent<CommonEndGameDialog>();
            c.endGameDialog.CanvasGroup = end.AddComponent<CanvasGroup>();
            c.endGameDialog.DialogTransform = Img("EndGameWindow", end.transform, 0, 0, 800, 600).transform;
            Label("EndGameTitle", c.endGameDialog.DialogTransform, "End this game?", 0, 150);
            c.endGameDialog.ScoreValueLabel = TmpLabel("EndGameScore", c.endGameDialog.DialogTransform, "", 0, 50);
            WithSignal(Btn("GiveUp", c.endGameDialog.DialogTransform, null, -200, -150), "EndGameSignal");
            WithSignal(Btn("Resume", c.endGameDialog.DialogTransform, null, 200, -150), "ResumeGameSignal");

            GameObject settings = Obj("SettingsDialog", canvas, 0, 0, 1080, 1920);
            c.settingsDialog = settings.AddComponent<CommonSettingsDialog>();
            c.settingsDialog.CanvasGroup = settings.AddComponent<CanvasGroup>();
            c.settingsDialog.DialogTransform = Img("SettingsWindow", settings.transform, 0, 0, 800, 600).transform;
            Label("SettingsTitle", c.settingsDialog.DialogTransform, "Paused", 0, 150);
            // Closing settings raises the same ResumeGameSignal as the end dialog's Resume button.
            WithSignal(Btn("CloseSettings", c.settingsDialog.DialogTransform, null, 0, -150), "ResumeGameSignal");

            c.scoreSummaryView = Summary<ScoreSummaryView>(canvas);
            // The two texts make two pages. The first is the intro page with NextPage. The second
            // has CloseHelp, which falls back to the view's hideInstructions because no onClose is
            // passed.
            c.helpView = Help(canvas, () => c.viewHelp(), new[] {
                "Build the columns down in alternating colours; any card goes to an empty column. Each free cell holds one card.",
                "Build each foundation up by suit from the Ace; tap a card to send it home. A run moves only as far as free cells and empty columns allow.",
            }, -450, -880);
        }
    }
}
