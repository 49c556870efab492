/*
 * Builds the Cribbage scene entirely in code. Build makes the game controller and canvas, then
 * fills the controller's fields with stacks, labels, buttons, dialogs and views created by the
 * GameKit and SceneKit factory helpers. PegBoard, Phases, HandSummary, Tips and CribSummary each
 * build one sub-view and wire its own fields, and Fused gives effect templates a timed
 * deactivation. Numeric arguments are positions and sizes in the 1080 by 1920 area that the
 * animation panel spans.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Scenes.GameKit;
using static Scenes.SceneKit;
using Rule = CardStack.Rule;
using Style = CardStack.StackStyle;

namespace Scenes
{
    /// <summary>
    /// Cribbage (solo): the peg board with its strikes and the phase tracker on top; the stock, the
    /// starter (flop), the crib ("cpu") and the done pile; the CPU and player play rows; the hand
    /// below the play area; the round markers, the hand summary, the stage tips, the end and pause
    /// dialogs, the summary, the help and the Buttons Help, Undo, Next, EndGame and Pause.
    /// </summary>
    public static class CribbageScene
    {
        // The card size the controller computes for the full screen: 6 across, 10 down, kept in ratio.
        const float H = 192f, W = H * VisibleCards.DefaultAspect;

        public static void Build()
        {
            // Game returns the controller and, through out, the canvas that every later object is
            // placed under. The controller's own rect is the space cards fill.
            CribbageGameController c = Game<CribbageGameController>("Cribbage", out Transform canvas);
            c.cardFillSpace = (RectTransform)c.transform;
            // The audio model is made before the audio panel, which takes it as an argument.
            c.audioModel = Sounds<CribbageAudioModel>("CribbageAudio", canvas);
            c.audioPanel = Audio(canvas, c.audioModel);
            CribbageTimerView t = Timer<CribbageTimerView>(canvas, 0, 880);
            // Both fields point at the same timer object.
            c.timerView = c.cribbageTimerView = t;
            // PegBoard fills fields of the timer, so the timer must exist first.
            PegBoard(t, canvas);
            Cards(canvas, W, H);
            c.animationPanel = Obj("AnimationPanel", canvas, 0, 0, 1080, 1920).transform;

            // Deal and draw share the position (-450, 500), so the draw pile sits on the deal
            // pile.
            c.dealStack = Stack("deal", canvas, -450, 500, Rule.Random, w: W, h: H);
            c.drawStack = Stack("draw", canvas, -450, 500, Rule.Random, w: W, h: H);
            c.flopStack = Stack("flop", canvas, -250, 500, Rule.Random, w: W, h: H);
            c.cpuStack = Stack("cpu", canvas, 150, 500, Rule.Random, style: Style.Horizontal, w: W, h: H);
            c.doneStack = Stack("done", canvas, 450, 500, Rule.Random, w: W, h: H);
            c.playStackCPU = Stack("playCpu", canvas, -300, 250, Rule.Random, style: Style.Horizontal, w: W, h: H);
            c.playStackPlayer = Stack("playPlayer", canvas, -300, 20, Rule.Random, moveable: true, style: Style.Horizontal, w: W, h: H);
            // hasGaps is set only on the two play rows.
            c.playStackCPU.hasGaps = c.playStackPlayer.hasGaps = true;
            c.playArea = (RectTransform)Obj("PlayArea", canvas, 0, -250, 1080, 10).transform;
            c.handStack = Stack("hand", canvas, -200, -450, Rule.Random, moveable: true, style: Style.Horizontal, w: W, h: H);
            c.dragStack = Stack("drag", canvas, 0, 0, Rule.Random, w: W, h: H);
            // The four horizontally laid stacks (crib, both play rows and hand) share an offsetUpH
            // of 80.
            foreach (CardStack s in new[] { c.cpuStack, c.playStackCPU, c.playStackPlayer, c.handStack }) s.offsetUpH = 80;

            c.drawStackRemain = TmpLabel("DrawRemain", canvas, "", -450, 370);
            c.labelInfoTop = TmpLabel("Info", canvas, "", 0, -150);
            c.labelInfoSide = TmpLabel("Count", canvas, "", 400, 140);
            c.parentTurnPlayer = TmpLabel("YourTurn", canvas, "Your turn", 0, -290).gameObject;
            c.parentTurnCPU = TmpLabel("CpuTurn", canvas, "CPU's turn", 0, 370).gameObject;
            c.roundParent = Obj("Round", canvas, 0, 130, 600, 200);
            c.roundLabel = TmpLabel("RoundLabel", c.roundParent.transform, "", 0, 30);
            c.roundMarkers = new GameObject[4];
            // The four markers are 60 apart starting at -90, so x is -90, -30, 30 and 90, spread
            // evenly about the round parent.
            for (int i = 0; i < 4; i++) c.roundMarkers[i] = Img("RoundMarker" + i, c.roundParent.transform, -90 + i * 60, -50, 40, 40).gameObject;
            c.phaseTracker = Phases(canvas);
            c.handSummaryView = HandSummary(canvas);
            c.tipView = Tips(canvas);

            c.nextBtnColorOn = Colors.white();
            // The off color is half grey at half opacity.
            c.nextBtnColorOff = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            c.nextBtn = Btn("Next", canvas, c.requestNext, 150, -880);
            // Next starts out non-interactable.
            c.nextBtn.interactable = false;
            c.nextBtnLabel = Label("NextLabel", c.nextBtn.transform, "Next");
            c.nextBtnIcon = Img("NextIcon", c.nextBtn.transform, 80, 0, 30, 30);
            c.undoBtn = Btn("Undo", canvas, c.requestUndo, -150, -880);
            Btn("EndGame", canvas, c.requestEndGame, 450, -880);

            // The dialog's confirm calls confirmEndGame with 2, and cancel calls cancelEndGame.
            c.endGameDialog = EndDialog(canvas, () => c.confirmEndGame(2), c.cancelEndGame);
            c.pauseGameDialog = PauseMenu(canvas, c.pauseGame, c.unpauseGame, c.goBack, -450, 880);
            c.scoreSummaryView = CribSummary(canvas);
            // The help view gets two text pages and sits at (-450, -880), the bottom row's left
            // end.
            c.helpView = Help(canvas, () => c.viewHelp(), new[] {
                "Tap two cards for your crib, then Next. Play cards in turn with the CPU, keeping the count at 31 or less: 15s, 31s, pairs, runs and the last card score.",
                "Count the hand, then the crib, with the starter: tap the cards of each 15, pair, run, flush or nobs, then Next. A missed one is muggins: a strike. Three strikes end the game; reach 71 to win.",
            }, -450, -880);
        }

        /// <summary>The pegs, their 71 holes, the landing target, the strikes (an X each) and the effect prefabs.</summary>
        static void PegBoard(CribbageTimerView t, Transform canvas)
        {
            // The clock label is a child of the timer itself.
            t.tm_timer = TmpLabel("Clock", t.transform, "", -150, 0);
            t.maxPegs = 71;
            Transform board = Obj("PegBoard", canvas, 0, 790, 1080, 40).transform;
            t.parentHoles71 = new Transform[71];
            // Holes are 15 apart from -525, so hole 1 is at -525 and hole 71 at -525 + 70 × 15 =
            // 525, inside the board's 1080 width.
            for (int i = 0; i < 71; i++) t.parentHoles71[i] = Img("Hole" + (i + 1), board, -525 + i * 15, 0, 8, 8).transform;
            // Both pegs start at the board's origin.
            t.pegImages = new[] { Img("Peg0", board, 0, 0, 12, 12), Img("Peg1", board, 0, 0, 12, 12) };
            t.pegs = new[] { t.pegImages[0].gameObject, t.pegImages[1].gameObject };
            t.pegColorLead = Colors.red();
            t.pegColorTrail = Colors.white();
            t.pegTarget = Img("PegTarget", board, 0, 0, 16, 16).gameObject;
            // The landing effect deactivates itself 0.5 s after it is made active.
            t.pegLandEffect = Fused(Template("PegLand", 20, 20), 0.5f);
            t.strikeParents = new GameObject[3];
            t.strikeChildren = new GameObject[3];
            for (int i = 0; i < 3; i++) {
                // The three strike slots are 60 apart at x 300, 360 and 420, and each holds an "X"
                // label.
                t.strikeParents[i] = Img("StrikeSlot" + i, canvas, 300 + i * 60, 730, 50, 50).gameObject;
                t.strikeChildren[i] = Label("Strike" + i, t.strikeParents[i].transform, "X").gameObject;
            }
            t.comboSprites = new Sprite[11];
            t.streakSprites = new Sprite[2];
            t.goPrefab = Template("Go", 200, 80);
            t.goPrefab.AddComponent<Text>().text = "Go";
            t.bonusPrefab = Template("PlayBonus", 300, 100);
            // The bonus template gets a PokerStreakBonusView with a label and an image above it.
            PokerStreakBonusView b = t.bonusPrefab.AddComponent<PokerStreakBonusView>();
            b.label = Label("BonusLabel", b.transform);
            b.streakImg = Img("BonusImage", b.transform, 0, 50, 200, 60);
            t.outOfCardsPrefab = Template("OutOfCards", 800, 200);
            t.outOfCardsPrefab.AddComponent<Text>().text = "Out of Cards";
            // Fused changes the template in place, so its return value isn't needed here.
            Fused(t.outOfCardsPrefab, 2f);
        }

        static GameObject Fused(GameObject go, float time)
        {
            // With deactivateInsteadOfDestroy set, the fuse is told to deactivate the object
            // rather than destroy it when timeToLive ends. The same object is returned so calls
            // can be chained.
            DestroyFuse fuse = go.AddComponent<DestroyFuse>();
            fuse.timeToLive = time;
            fuse.deactivateInsteadOfDestroy = true;
            return go;
        }

        static CribbagePhaseTracker Phases(Transform canvas)
        {
            CribbagePhaseTracker p = Add<CribbagePhaseTracker>("PhaseTracker", canvas, 0, 680, 1000, 60);
            string[] names = { "Deal", "Discard", "Play", "Hand", "Crib" };
            p.stages = new CribbagePhaseTrackerStage[5];
            for (int i = 0; i < 5; i++) {
                // The five stages are 200 apart from -400, so x is -400, -200, 0, 200 and 400.
                // Each is 180 wide, leaving 20 between them.
                CribbagePhaseTrackerStage s = p.stages[i] = Add<CribbagePhaseTrackerStage>("Phase" + names[i], p.transform, -400 + i * 200, 0, 180, 60);
                s.label = TmpLabel("PhaseLabel" + i, s.transform, names[i]);
            }
            // The highlight starts at x -400, over the Deal stage.
            p.highlight = Img("PhaseHighlight", p.transform, -400, 0, 180, 60).gameObject;
            p.helpParent = Obj("PhaseHelp", p.transform);
            p.stageHelp = new GameObject[5];
            return p;
        }

        static CribbageHandSummaryView HandSummary(Transform canvas)
        {
            CribbageHandSummaryView v = Add<CribbageHandSummaryView>("HandSummary", canvas, 0, 200, 800, 500);
            Transform t = v.transform;
            v.scoreLabel = TmpLabel("HandScore", t, "", 300, 200);
            v.formulaParent = t;
            v.formulaRows = new TMP_Text[8];
            // The eight formula rows step down 50 from y 180, so the last one is at 180 - 7 × 50 =
            // -170.
            for (int i = 0; i < 8; i++) v.formulaRows[i] = TmpLabel("Formula" + i, t, "", 0, 180 - i * 50);
            v.instructionRow = TmpLabel("HandInstruction", t, "", 0, 100);
            // The hand and crib titles share (-300, 200), and the two muggins titles share (-250,
            // 200), so each pair overlaps in the same place.
            v.parentScoringHand = TmpLabel("CountingHand", t, "Your hand", -300, 200).gameObject;
            v.parentScoringCrib = TmpLabel("CountingCrib", t, "Your crib", -300, 200).gameObject;
            v.parentMugginsHand = TmpLabel("MugginsHand", t, "Muggins! Missed in hand", -250, 200).gameObject;
            v.parentMugginsCrib = TmpLabel("MugginsCrib", t, "Muggins! Missed in crib", -250, 200).gameObject;
            // Both row templates deactivate 1 s after being shown.
            v.newRowPrefab = Fused(Template("RowScored", 40, 40), 1f);
            v.mugginsRowPrefab = Fused(Template("RowMuggins", 40, 40), 1f);
            return v;
        }

        static CribbageStageTipView Tips(Transform canvas)
        {
            // Three tip groups (discard, play, count) are built under one parent placed at y -650.
            CribbageStageTipView v = Add<CribbageStageTipView>("StageTips", canvas, 0, -650, 1000, 200);
            Transform t = v.transform;
            v.parentDiscard = Obj("TipDiscard", t);
            v.discardTextParent = TmpLabel("TipDiscardText", v.parentDiscard.transform, "Tap 2 cards for your crib, then Next").gameObject;
            v.discardHandParent = Obj("TipDiscardHand", v.parentDiscard.transform);
            // The pointer is nested mover, then spinner, then image, so the view can move it and
            // turn it on separate transforms. The pressed image sits on the same spinner as the
            // normal one.
            v.pointerMover = Obj("TipPointerMover", v.discardHandParent.transform).transform;
            v.pointerSpinner = Obj("TipPointerSpinner", v.pointerMover).transform;
            v.pointer = Img("TipPointer", v.pointerSpinner, 0, 0, 60, 60);
            v.pointerPressed = Img("TipPointerPressed", v.pointerSpinner, 0, 0, 60, 60);
            // The two pointer positions are (-200, 200) and (0, 400), both relative to the tips
            // parent.
            v.pointerPositions = new[] { Obj("TipPoint0", t, -200, 200).transform, Obj("TipPoint1", t, 0, 400).transform };
            v.parentPlay = Obj("TipPlay", t);
            v.playTextParent1 = TmpLabel("TipPlayText1", v.parentPlay.transform, "Tap a card to play it").gameObject;
            v.playTextParent2 = TmpLabel("TipPlayText2", v.parentPlay.transform, "Keep the count at 31 or less", 0, -50).gameObject;
            v.playPointerSpinner = Obj("TipPlayPointerSpinner", v.parentPlay.transform, 0, 200).transform;
            v.playPointer = Img("TipPlayPointer", v.playPointerSpinner, 0, 0, 60, 60);
            v.playPointerPressed = Img("TipPlayPointerPressed", v.playPointerSpinner, 0, 0, 60, 60);
            v.parentCount = Obj("TipCount", t);
            v.countTextParent1 = TmpLabel("TipCountText1", v.parentCount.transform, "Tap the cards of each combination").gameObject;
            v.countTextParent2 = TmpLabel("TipCountText2", v.parentCount.transform, "Then press Next", 0, -50).gameObject;
            return v;
        }

        /// <summary>The summary with the Cribbage rows: the bonus row and the stats window (pegging, hand and crib, muggins, progress).</summary>
        static CribbageScoreSummaryView CribSummary(Transform canvas)
        {
            // Summary builds the shared summary view, and the Cribbage rows are added under its
            // transform.
            CribbageScoreSummaryView v = Summary<CribbageScoreSummaryView>(canvas);
            Transform t = v.transform;
            v.scoreWindow = Obj("SummaryScores", t, 0, 0, 900, 800);
            v.bonusRow = Obj("BonusRow", t, 0, 200, 900, 60);
            v.bonusLabel = TmpLabel("BonusLabel", v.bonusRow.transform, "", -200, 0);
            v.bonusValue = TmpLabel("BonusValue", v.bonusRow.transform, "", 200, 0);
            v.statsWindow = Obj("Stats", t, 0, 700, 900, 300);
            Transform s = v.statsWindow.transform;
            // The stat rows step down 60, sitting at y 100, 40, -20 and -80. Their title labels
            // are created but not kept in fields.
            v.statParentPeg = Obj("StatPeg", s, 0, 100, 900, 60);
            TmpLabel("PegTitle", v.statParentPeg.transform, "Pegging", -200, 0);
            v.labelPegScore = TmpLabel("PegScore", v.statParentPeg.transform, "", 200, 0);
            v.statParentCrib = Obj("StatCrib", s, 0, 40, 900, 60);
            TmpLabel("CribTitle", v.statParentCrib.transform, "Hand & Crib", -200, 0);
            v.labelCribScore = TmpLabel("CribScore", v.statParentCrib.transform, "", 200, 0);
            v.statParentMugs = Obj("StatMuggins", s, 0, -20, 900, 60);
            TmpLabel("MugginsTitle", v.statParentMugs.transform, "Muggins", -200, 0);
            v.labelMugginsScore = TmpLabel("MugginsScore", v.statParentMugs.transform, "", 200, 0);
            v.statParentProgress = Obj("StatProgress", s, 0, -80, 900, 60);
            v.labelProgressTitle = TmpLabel("ProgressTitle", v.statParentProgress.transform, "Pegs of 71", -200, 0);
            v.labelProgress = TmpLabel("Progress", v.statParentProgress.transform, "", 200, 0);
            // The progress bar sits 40 below the progress row's labels.
            v.imageProgress = Img("ProgressBar", v.statParentProgress.transform, 0, -40, 600, 10);
            v.progressFx = Obj("ProgressFx", v.statParentProgress.transform);
            return v;
        }
    }
}
