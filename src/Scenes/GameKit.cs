using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Scenes.SceneKit;

namespace Scenes
{
    /// <summary>
    /// The views the card games share, as their scenes hold them: blank cards, stacks, the timer with
    /// its effect prefabs, the score summary, the end dialog, the help pages and the audio models.
    /// </summary>
    public static class GameKit
    {
        /// <summary>The card source: one blank prefab per suit (front, back, shadow), and the highlight prefabs.</summary>
        public static VisibleCards Cards(Transform parent, float w = 144, float h = 200)
        {
            VisibleCards v = Add<VisibleCards>("VisibleCards", parent);
            v.useBlanks = true;
            v.blankClub = CardPrefab("Clubs", w, h);
            v.blankDiamond = CardPrefab("Diamonds", w, h);
            v.blankHeart = CardPrefab("Hearts", w, h);
            v.blankSpade = CardPrefab("Spades", w, h);
            v.cardHighlight = Template("CardHighlight", w, h);
            v.cardHighlightSecondary = Template("CardHighlightSecondary", w, h);
            v.cardHighlightMuggins = Template("CardHighlightMuggins", w, h);
            v.cardScoredPrefab = Template("CardScored", w, h);
            v.cardMugginsPrefab = Template("CardMuggins", w, h);
            v.cardBurnPrefab = Template("CardBurn", w, h);
            return v;
        }

        static GameObject CardPrefab(string name, float w, float h)
        {
            GameObject go = Template(name, w, h);
            go.AddComponent<CanvasGroup>();
            PlayingCard c = go.AddComponent<PlayingCard>();
            c.shadow = Img("Shadow", go.transform, 0, 0, w, h).gameObject;
            c.back = Img("Back", go.transform, 0, 0, w, h);
            c.front = Img("Front", go.transform, 0, 0, w, h);
            return go;
        }

        /// <summary>A card stack whose RectTransform is one card in size (its drop target when empty).</summary>
        public static CardStack Stack(string name, Transform parent, float x, float y, CardStack.Rule rule,
            CardStack.StackType type = CardStack.StackType.Unknown, bool moveable = false, bool allowAnyRoot = false,
            CardStack.StackStyle style = CardStack.StackStyle.Flat, float w = 144, float h = 200)
        {
            CardStack s = Add<CardStack>(name, parent, x, y, w, h);
            s.rule = rule;
            s.type = type;
            s.moveable = moveable;
            s.allowAnyRoot = allowAnyRoot;
            s.style = style;
            return s;
        }

        /// <summary>
        /// The clock and score view with its audio and its pooled effect prefabs (score and info
        /// popups; the time's-up, out-of-moves and game-complete banners, which hide after 2 s).
        /// </summary>
        public static T Timer<T>(Transform parent, float x, float y) where T : GameTimerView
        {
            T t = Add<T>("Timer", parent, x, y, 600, 100);
            t.timer = Label("Time", t.transform, "", -150, 0);
            t.score = Label("Score", t.transform, "0", 150, 0);
            t.timeIcon = Img("TimeIcon", t.transform, -280, 0, 40, 40);
            t.audioModel = Sounds<TimerAudioModel>("TimerAudio", t.transform);
            t.fxParent = parent;
            t.scoreAddPrefab = Template("ScoreAdd", 200, 60);
            t.scoreAddPrefab.AddComponent<Text>();
            t.bonusAddPrefab = Template("BonusAdd", 200, 60);
            t.bonusAddPrefab.AddComponent<Text>();
            t.infoPrefab = Template("Info", 600, 60);
            t.infoPrefab.AddComponent<Text>();
            t.timesUpPrefab = Banner("TimesUp", "Time's Up");
            t.outOfMovesPrefab = Banner("OutOfMoves", "Out of Moves");
            t.gameCompletePrefab = Banner("GameComplete", "Game Complete");
            return t;
        }

        static GameObject Banner(string name, string text)
        {
            GameObject go = Template(name, 800, 200);
            go.AddComponent<Text>().text = text;
            DestroyFuse fuse = go.AddComponent<DestroyFuse>();
            fuse.timeToLive = 2f;
            fuse.deactivateInsteadOfDestroy = true;
            return go;
        }

        /// <summary>
        /// The end-of-game summary, hidden until the game ends: its rows (the cards row too, as hideRows
        /// hides it unguarded), its audio, and the Buttons Submit (with the fuse that submits a match's
        /// score by itself), NewGame and Exit bound to saveGame, newGame and exitGame.
        /// The rows are siblings of the window, so that the window's fade leaves their reveal alone.
        /// </summary>
        public static T Summary<T>(Transform parent) where T : ScoreSummaryView
        {
            GameObject go = Obj("ScoreSummary", parent, 0, 0, 1080, 1920);
            go.SetActive(false);
            T v = go.AddComponent<T>();
            Transform t = go.transform;
            v.audioModel = Sounds<SummaryAudioModel>("SummaryAudio", t);
            v.background = Img("SummaryBackground", t, 0, 0, 1080, 1920).gameObject;
            v.popupWindow = Img("SummaryWindow", t, 0, 0, 900, 1200).gameObject;
            v.windowTitle = TmpLabel("SummaryTitle", t, "", 0, 500);
            v.scoreLabel = TmpLabel("ScoreLabel", t, "Score", -200, 350);
            v.scoreValue = TmpLabel("ScoreValue", t, "", 200, 350);
            v.cardsLabel = TmpLabel("CardsLabel", t, "Cards", -200, 250);
            v.cardsValue = TmpLabel("CardsValue", t, "", 200, 250);
            v.timeLabel = TmpLabel("TimeLabel", t, "Time Bonus", -200, 150);
            v.timeValue = TmpLabel("TimeValue", t, "", 200, 150);
            v.timeSubtext = TmpLabel("TimeSubtext", t, "", 0, 100);
            v.finalSeparator = Img("FinalSeparator", t, 0, 50, 700, 4);
            v.finalLabel = TmpLabel("FinalLabel", t, "Final Score", -200, 0);
            v.finalValue = TmpLabel("FinalValue", t, "", 200, 0);
            v.finalSubtext = TmpLabel("FinalSubtext", t, "", 0, -50);
            v.dayScoreLabel = TmpLabel("DayScoreLabel", t, "Today's Best", -200, -150);
            v.dayScoreValue = TmpLabel("DayScoreValue", t, "", 200, -150);
            v.dayScoreNew = TmpLabel("DayScoreNew", t, "New!", 380, -150);
            v.highScoreLabel = TmpLabel("HighScoreLabel", t, "High Score", -200, -250);
            v.highScoreValue = TmpLabel("HighScoreValue", t, "", 200, -250);
            v.highScoreNew = TmpLabel("HighScoreNew", t, "New!", 380, -250);
            v.submitBtn = Btn("Submit", t, v.saveGame, 0, -450);
            ButtonFuse fuse = v.submitBtn.gameObject.AddComponent<ButtonFuse>();
            fuse.fuseBG = Img("SubmitFuseBG", v.submitBtn.transform, 0, -60, 300, 10);
            fuse.fuseFG = Img("SubmitFuseFG", v.submitBtn.transform, 0, -60, 300, 10);
            v.restartBtn = Btn("NewGame", t, v.newGame, -200, -450);
            v.quitBtn = Btn("Exit", t, v.exitGame, 200, -450);
            Celebration(t);
            return v;
        }

        /// <summary>The end dialog, hidden until shown: a window with the Buttons GiveUp and Resume.</summary>
        public static AlertDialog EndDialog(Transform parent, UnityAction giveUp, UnityAction resume, string title = "End this game?")
        {
            return Dialog("EndGame", parent, title, "GiveUp", giveUp, "Resume", resume);
        }

        /// <summary>
        /// The Button Pause (pause) on the parent at (x, y), and the pause dialog, hidden until shown:
        /// a window with the Buttons Continue (resume) and Home (home).
        /// </summary>
        public static AlertDialog PauseMenu(Transform parent, UnityAction pause, UnityAction resume, UnityAction home, float x, float y)
        {
            Btn("Pause", parent, pause, x, y);
            return Dialog("PauseGame", parent, "Paused", "Continue", resume, "Home", home);
        }

        static AlertDialog Dialog(string name, Transform parent, string title, string left, UnityAction onLeft, string right, UnityAction onRight)
        {
            GameObject go = Obj(name + "Dialog", parent, 0, 0, 1080, 1920);
            go.SetActive(false);
            go.AddComponent<CanvasGroup>();
            AlertDialog d = go.AddComponent<AlertDialog>();
            d.dialogTransform = Img(name + "Window", go.transform, 0, 0, 800, 600).transform;
            Label(name + "Title", d.dialogTransform, title, 0, 150);
            Btn(left, d.dialogTransform, onLeft, -200, -150);
            Btn(right, d.dialogTransform, onRight, 200, -150);
            return d;
        }

        /// <summary>
        /// The help view, hidden until shown: one page per text in a paged scroll view with its page
        /// dots, the first an intro page that reveals its icon and text; each page but the last has a
        /// Button NextPage, the last one CloseHelp (onClose, or the view's own hideInstructions, which
        /// tells its delegate). Also the Button Help (onHelp) on the parent at (x, y).
        /// </summary>
        public static InstructionsView Help(Transform parent, UnityAction onHelp, string[] texts, float x, float y, UnityAction onClose = null)
        {
            GameObject go = Obj("HelpView", parent, 0, 0, 1080, 1920);
            go.SetActive(false);
            go.AddComponent<CanvasGroup>();
            InstructionsView v = go.AddComponent<InstructionsView>();
            v.audioModel = Sounds<FTUEAudioModel>("HelpAudio", go.transform);
            PagedScrollView s = v.scrollView = Add<PagedScrollView>("HelpPages", go.transform, 0, 0, 1000, 1600);
            s.content = (RectTransform)Obj("HelpContent", s.transform, 0, 0, 1000, 1600).transform;
            s.maxPages = texts.Length;
            s.pageControl = Add<PageControl>("HelpDots", go.transform, 0, -850, 300, 40);
            s.pageControl.pagePrefab = Template("HelpDot", 20, 20);
            s.pageControl.pagePrefab.AddComponent<Image>();
            s.pageControl.activePageColor = new Color(1, 1, 1, 1);
            s.pageControl.inactivePageColor = new Color(1, 1, 1, 0.4f);
            v.pages = new InstructionPage[texts.Length];
            for (int i = 0; i < texts.Length; i++) {
                InstructionPage p = v.pages[i] = i == 0 ? Add<InstructionPageIntro>("HelpPage0", s.content, 0, 0, 1000, 1600)
                    : Add<InstructionPage>("HelpPage" + i, s.content, i * 1000, 0, 1000, 1600);
                p.body = Label("HelpText" + i, p.transform, texts[i], 0, 300);
                if (p is InstructionPageIntro intro) {
                    intro.cubeIcon = Img("HelpIcon", p.transform, 0, 600, 200, 200);
                    intro.cubeIcon.gameObject.AddComponent<CanvasGroup>();
                    intro.animateObjs = new Graphic[] { p.body };
                    intro.audioModel = v.audioModel;
                }
                p.separator = Img("HelpSeparator", p.transform, 0, 0, 800, 4);
                bool last = i == texts.Length - 1;
                p.button = Btn(last ? "CloseHelp" : "NextPage", p.transform, last ? (onClose ?? v.hideInstructions) : () => s.nextPage(), 0, -600);
                p.button.gameObject.AddComponent<CanvasGroup>();
            }
            Btn("Help", parent, onHelp, x, y);
            return v;
        }

        /// <summary>
        /// A game's win celebration: suit sparks thrown without end from the middle of the parent,
        /// starting when the parent is first shown (a summary or effect that starts hidden).
        /// </summary>
        public static SparkThrower Celebration(Transform parent)
        {
            SparkThrower s = Add<SparkThrower>("Celebration", parent, 0, 0, 1080, 1920);
            s.SparkPrefab = Template("Spark", 64, 64);
            s.SparkPrefab.AddComponent<Image>();
            s.SparkPrefab.AddComponent<Spark>();
            s.SparkSprites = new Sprite[5];
            return s;
        }

        /// <summary>The start of a game scene: the persistent objects, the canvas and the game's controller.</summary>
        public static T Game<T>(string name, out Transform canvas) where T : Component
        {
            Persistent();
            canvas = Canvas();
            return Add<T>(name, canvas, 0, 0, 1080, 1920);
        }

        /// <summary>Makes the Button invoke the named signal through the GlobalContext.</summary>
        public static Button WithSignal(Button b, string signal)
        {
            b.gameObject.AddComponent<SignalButton>().InvokeOnClick = signal;
            return b;
        }

        /// <summary>An audio model with an AudioSource for each of its sound slots (one in each array slot).</summary>
        public static T Sounds<T>(string name, Transform parent) where T : AudioModel
        {
            T m = Add<T>(name, parent);
            foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance)) {
                if (f.FieldType == typeof(AudioSource)) f.SetValue(m, Sound(f.Name, m.transform));
                else if (f.FieldType == typeof(AudioSource[])) f.SetValue(m, new[] { Sound(f.Name, m.transform) });
            }
            return m;
        }
    }
}
