/*
 * Builds the home screen in code. It creates the persistent objects and canvas, then a
 * HomeScreenController on its own root object, and gives it an audio model with six sound sources.
 * Each variant gets a title label as its panel. After that come the solo panel of Play buttons,
 * the multiplayer panel, the overlays, the promos and finally the intros. Intros reads fields that
 * Build fills first: home.audioModel, home.audioPanel, each variant's first panel and soloPanel.
 * Blitz replaces the one-element blitz21Panels array, so it must run after that array exists.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Scenes.SceneKit;

namespace Scenes
{
    /// <summary>The home screen: the active variant's panels, the Play buttons, the audio panel, the promos.</summary>
    public static class HomeScene
    {
        public static void Build()
        {
            Persistent();
            Transform canvas = Canvas();
            // The controller is created with new GameObject, so it sits at the scene root rather
            // than under the canvas.
            HomeScreenController home = new GameObject("HomeScreenController").AddComponent<HomeScreenController>();

            HomeAudioModel audio = Add<HomeAudioModel>("HomeAudioModel", canvas);
            audio.cardArrive = Sound("cardArrive", audio.transform);
            audio.cubeSpin = Sound("cubeSpin", audio.transform);
            audio.cubeSpinDone = Sound("cubeSpinDone", audio.transform);
            audio.buttonShow = Sound("buttonShow", audio.transform);
            audio.buttonTap = Sound("buttonTap", audio.transform);
            audio.music = Sound("music", audio.transform);
            home.audioModel = audio;

            // Every variant title is a label at the same point (0, 800), so they overlap; the
            // first element of each array is also where Intros hangs that variant's drop-in cards.
            home.klondikePanels = new[] { Label("KlondikeTitle", canvas, "Klondike", 0, 800).gameObject };
            home.spiderPanels = new[] { Label("SpiderTitle", canvas, "Spider", 0, 800).gameObject };
            home.pyramidPanels = new[] { Label("PyramidTitle", canvas, "Pyramid", 0, 800).gameObject };
            home.freecellPanels = new[] { Label("FreecellTitle", canvas, "Freecell", 0, 800).gameObject };
            home.triPeaksPanels = new[] { Label("TriPeaksTitle", canvas, "TriPeaks", 0, 800).gameObject };
            home.golfPanels = new[] { Label("GolfTitle", canvas, "Golf", 0, 800).gameObject };
            home.blitz21Panels = new[] { Label("Blitz21Title", canvas, "Blitz 21", 0, 800).gameObject };
            home.oneSolitarePanels = new[] { Label("OneSolitaireTitle", canvas, "One Solitaire", 0, 800).gameObject };

            home.soloPanel = Obj("SoloPanel", canvas, 0, 0, 1080, 1400);
            Transform solo = home.soloPanel.transform;
            // PlayCurrent sits alone at the top, and the nine variant buttons below form a 3×3
            // grid with columns at x = -250, 0, 250 and rows at y = 300, 150, 0.
            Btn("PlayCurrent", solo, home.PlayCurrent, 0, 500);
            Btn("PlayKlondike", solo, home.PlayKlondike, -250, 300);
            Btn("PlaySpider", solo, home.PlaySpider, 0, 300);
            Btn("PlayFreecell", solo, home.PlayFreecell, 250, 300);
            Btn("PlayPyramid", solo, home.PlayPyramid, -250, 150);
            Btn("PlayGolf", solo, home.PlayGolf, 0, 150);
            Btn("PlayTriPeaks", solo, home.PlayTriPeaks, 250, 150);
            Btn("PlayBlitz21", solo, home.PlayBlitz21, -250, 0);
            Btn("PlayPoker", solo, home.PlayPoker, 0, 0);
            Btn("PlayCribbage", solo, home.PlayCribbage, 250, 0);
            home.multiplayerPanel = Obj("MultiplayerPanel", canvas, 0, 0, 1080, 1400);
            Btn("PlayMultiplayer", home.multiplayerPanel.transform, home.PlayMultiplayer, 0, 500);

            Btn("TestAds", canvas, home.TestAds, 400, -850);
            home.audioPanel = Audio(canvas, audio);

            home.overlayBGParent = Obj("OverlayBG", canvas, 0, 0, 1080, 1920);
            home.overlayBG = Img("OverlayBGImage", home.overlayBGParent.transform, 0, 0, 1080, 1920);
            // The foreground overlay is a child of the background overlay's parent, so
            // deactivating overlayBGParent hides both.
            home.overlayFGParent = Obj("OverlayFG", home.overlayBGParent.transform, 0, 0, 1080, 1920);
            home.overlayFG = new[] { Img("OverlayLogo", home.overlayFGParent.transform, 0, 0, 400, 400) };
            // Promos and Intros run after the overlays, so their objects are later siblings under
            // the canvas and draw above them.
            Promos(canvas);
            Intros(canvas, home);
        }

        /// <summary>
        /// The intros: the cube spins in, the variant's cards drop in, the Play buttons (at scale 0
        /// until then) pop in, the label fades in and the music starts (HomeCardMover; the home
        /// sounds are logged). The Blitz 21 intro is one of the Blitz 21 panels; the Poker and
        /// Cribbage intros are built for their variant only, as its own home scene would hold them.
        /// Also the games menu (Menu slides the Play panel aside, MenuReturn or Menu brings it back)
        /// with Options, which opens the action sheet (Cancel closes it).
        /// </summary>
        static void Intros(Transform canvas, HomeScreenController home)
        {
            // GameObject.Find returns null when no object is named Main Camera, and reading
            // .transform would then throw NullReferenceException.
            Transform cam = GameObject.Find("Main Camera").transform;
            cam.gameObject.AddComponent<CanvasFramer>().canvas = canvas.GetComponent<Canvas>();
            HomeCardMover m = Add<HomeCardMover>("HomeIntro", canvas);
            m.audioModel = home.audioModel;
            // This is the same model object the home controller holds, so the debug flag applies
            // to the home sounds as well.
            m.audioModel.debugSounds = true;
            m.audioPanel = home.audioPanel;
            // The cube breathes between 95% and 105% of its size through AnimAutoScale.
            m.cube = Img("Cube", canvas, -400, 650, 160, 160).transform;
            m.cubeAnimAfter = m.cube.gameObject.AddComponent<Tether.AnimAutoScale>();
            m.cubeAnimAfter.animMin = Vector3.one * 0.95f;
            m.cubeAnimAfter.animMax = Vector3.one * 1.05f;
            // Card counts per variant: four for Klondike, Spider and Freecell; three for Pyramid,
            // TriPeaks and Golf; one for One Solitaire. Blitz 21 gets none here.
            m.klondikeCards = DropCards(home.klondikePanels[0], 4);
            m.spiderCards = DropCards(home.spiderPanels[0], 4);
            m.freecellCards = DropCards(home.freecellPanels[0], 4);
            m.pyramidCards = DropCards(home.pyramidPanels[0], 3);
            m.triPeaksCards = DropCards(home.triPeaksPanels[0], 3);
            m.golfCards = DropCards(home.golfPanels[0], 3);
            m.oneSolCards = DropCards(home.oneSolitarePanels[0], 1);
            // The collection happens at this point, so it holds only the ten Play buttons;
            // MenuReturn, added to soloPanel further down, is not in m.buttons and keeps its
            // normal scale. Passing true also includes buttons on inactive objects.
            m.buttons = System.Array.ConvertAll(home.soloPanel.GetComponentsInChildren<Button>(true), b => b.transform);
            // Zero scale keeps each Play button invisible until the intro pops it in.
            foreach (Transform b in m.buttons) b.localScale = Vector3.zero;
            m.buttonLabel = Label("PlayLabel", home.soloPanel.transform, "Pick a game", 0, 580);
            Tools.Hide(m.buttonLabel);

            HomePanelViewAnimator menu = Add<HomePanelViewAnimator>("GamesMenuAnimator", canvas);
            menu.frontPanel = home.soloPanel;
            menu.frontReturnButton = Btn("MenuReturn", home.soloPanel.transform, menu.togglePanel, 0, -600).gameObject;
            menu.backPanel = Obj("GamesMenu", canvas, -300, 0, 480, 1400);
            Label("GamesMenuTitle", menu.backPanel.transform, "Games", 0, 600);
            // The lambda reads home.actionSheet when it is clicked, not now, so assigning the
            // sheet further down is in time.
            Btn("Options", menu.backPanel.transform, () => { home.showPanel(); home.actionSheet.show(true, home); }, 0, 450);
            Button burger = Btn("Menu", canvas, menu.togglePanel, -300, 850);
            // Both icons are stacked at the centre of the Menu button.
            menu.hamburgerIcon = Img("MenuIcon", burger.transform, 0, 0, 60, 60);
            menu.backIcon = Img("MenuBackIcon", burger.transform, 0, 0, 60, 60);

            GameObject sheet = Obj("ActionSheet", canvas, 0, 0, 1080, 1920);
            sheet.AddComponent<CanvasGroup>();
            ActionSheet s = home.actionSheet = sheet.AddComponent<ActionSheet>();
            s.dialogTransform = Img("ActionSheetWindow", sheet.transform, 0, -700, 1000, 400).transform;
            s.header = Label("ActionSheetTitle", s.dialogTransform, "Options", 0, 120);
            Btn("Cancel", s.dialogTransform, s.cancel, 0, -100);
            // The sheet is deactivated only after its window, title and Cancel button are
            // attached.
            sheet.SetActive(false);

            // The Blitz 21 intro is always built; the Poker and Cribbage intros depend on
            // AppModel.ActiveConfig.
            Blitz(canvas, home);
            if (AppModel.ActiveConfig == AppModel.GameConfig.Poker) Poker(canvas);
            if (AppModel.ActiveConfig == AppModel.GameConfig.Cribbage) Cribbage(canvas, cam);
        }

        /// <summary>A variant's cards, each waiting 500 above its slot under the panel until HomeCardMover drops it in.</summary>
        static Transform[] DropCards(GameObject panel, int n)
        {
            Transform[] cards = new Transform[n];
            for (int i = 0; i < n; i++)
                cards[i] = Img("Card" + i, Obj("CardSlot" + i, panel.transform, (i - (n - 1) / 2f) * 140, -170).transform, 0, 500, 120, 168).transform;
            return cards;
        }

        /// <summary>A word as one label per letter, 80 apart, centred on the parent.</summary>
        static GameObject[] Letters(string name, Transform parent, string word, float y)
        {
            GameObject[] letters = new GameObject[word.Length];
            for (int i = 0; i < word.Length; i++)
                letters[i] = Label(name + i, parent, word.Substring(i, 1), (i - (word.Length - 1) / 2f) * 80, y).gameObject;
            return letters;
        }

        /// <summary>The Blitz 21 intro: background, flame (its colour animated), two cards spinning in, the sparks, 2 1 and BLITZ popping in, the logo.</summary>
        static void Blitz(Transform canvas, HomeScreenController home)
        {
            BlitzHomeAnimator b = Add<BlitzHomeAnimator>("BlitzIntro", canvas, 0, 350, 1080, 600);
            Transform t = b.transform;
            // The title label from Build stays as element 0 and the intro becomes element 1, so
            // whatever toggles the Blitz 21 panels shows or hides both together.
            home.blitz21Panels = new[] { home.blitz21Panels[0], b.gameObject };
            b.background = Img("BlitzBackground", t, 0, 0, 1000, 600).transform;
            b.flameMask = Obj("BlitzFlameMask", t, 0, 150, 300, 300).transform;
            Image flame = Img("BlitzFlame", b.flameMask, 0, 0, 300, 300);
            b.flameImage = flame.transform;
            AnimAutoColorGradient glow = flame.gameObject.AddComponent<AnimAutoColorGradient>();
            glow.graphics = new Graphic[] { flame };
            // The gradient is a freshly constructed Gradient with no keys set here.
            glow.gradient = new Gradient();
            b.flameAnimator = glow;
            b.cards = new[] { Img("BlitzCard0", t, 0, 0, 150, 210).transform, Img("BlitzCard1", t, 0, 0, 150, 210).transform };
            b.posEndCards = new Vector2(-80, 80);
            b.fxParent = Obj("BlitzFX", t, 0, 0, 600, 600);
            Tether.AnimAutoImageCycle sparks = b.fxParent.AddComponent<Tether.AnimAutoImageCycle>();
            sparks.images = new GameObject[3];
            // The three sparks sit at x = (i - 1) × 200, which gives -200, 0 and 200, all at y =
            // 220.
            for (int i = 0; i < 3; i++) sparks.images[i] = Img("BlitzSpark" + i, b.fxParent.transform, (i - 1) * 200, 220, 60, 60).gameObject;
            b.numbers = System.Array.ConvertAll(Letters("BlitzNumber", t, "21", -150), g => g.transform);
            b.letters = System.Array.ConvertAll(Letters("BlitzLetter", t, "BLITZ", -230), g => g.transform);
            b.tetherLogo = Img("BlitzLogo", t, 0, -320, 200, 60);
            // Each chained assignment gives every field in the chain the same value: 0.5 s, 0.3 s,
            // 0.6 s and 0.15 s respectively.
            b.startDelay = b.animTimeNumbers = b.animTimeLetters = 0.5f;
            b.animTimeBackground = b.delayBackgroundToCards = b.delayNumbersToLetters = b.delayLettersToLogo = 0.3f;
            b.animTimeCards = b.fxSplashDelay = b.delayCardsToNumbers = b.logoFadeInTime = 0.6f;
            b.delayPerNumber = b.delayPerLetter = 0.15f;
        }

        /// <summary>
        /// The Poker intro: two cards spin in, the chip and flame (its scale animated) pop in, the
        /// banners slide in with POKER and SOLITAIRE fading in letter by letter, the byline, the
        /// effects (rays spinning, a glow and a sparkle pulsing) and the bullets flipping.
        /// </summary>
        static void Poker(Transform canvas)
        {
            PokerHomeAnimator p = Add<PokerHomeAnimator>("PokerIntro", canvas, 0, 350, 1080, 600);
            Transform t = p.transform;
            p.pokerCards = new[] { Img("PokerCard0", t, 0, 0, 150, 210).gameObject, Img("PokerCard1", t, 0, 0, 150, 210).gameObject };
            p.posEndCards = new Vector2(-80, 80);
            p.parentChip = Img("PokerChip", t, 0, 0, 200, 200).gameObject;
            p.parentFlame = Img("PokerFlame", t, 0, 150, 200, 200).gameObject;
            // The flame's scale is animated between 90% and 110%.
            Tether.AnimAutoScale flicker = p.parentFlame.AddComponent<Tether.AnimAutoScale>();
            flicker.animMin = Vector3.one * 0.9f;
            flicker.animMax = Vector3.one * 1.1f;
            p.flameScale = flicker;
            p.parentTexasBG = Img("PokerTitleBanner", Obj("PokerTitleRow", t, 0, -150).transform, 0, 0, 900, 100).gameObject;
            p.parentSolitaireBG = Img("PokerSubtitleBanner", Obj("PokerSubtitleRow", t, 0, -250).transform, 0, 0, 900, 80).gameObject;
            // POKER's five letters span -160 to 160, and SOLITAIRE's nine span -320 to 320, both
            // centred on their banners.
            p.letterTexas = Letters("PokerLetter", p.parentTexasBG.transform, "POKER", 0);
            p.letterSolitaire = Letters("PokerSubLetter", p.parentSolitaireBG.transform, "SOLITAIRE", 0);
            p.parentByline = Label("PokerByline", t, "by Tether", 0, -330).gameObject;
            p.parentStudios = Label("PokerStudios", t, "Studios", 0, -380).gameObject;
            p.parentFX = Obj("PokerFX", t, 0, 0, 600, 600);
            // The rays rotate about the z axis only, with a spinSpeed of 45 on that axis.
            Img("PokerRays", p.parentFX.transform, 0, 0, 500, 500).gameObject.AddComponent<Tether.AnimAutoSpin>().spinSpeed = new Vector3(0, 0, 45);
            SpinPulse glow = Img("PokerGlow", p.parentFX.transform, 0, 0, 300, 300).gameObject.AddComponent<SpinPulse>();
            glow.scaleMin = Vector3.one * 0.9f;
            glow.scaleMax = Vector3.one * 1.1f;
            // The sparkle pulses between 80% and 120% scale, a wider range than the glow's 90% to
            // 110%.
            Pulser sparkle = Img("PokerSparkle", p.parentFX.transform, 0, 220, 60, 60).gameObject.AddComponent<Pulser>();
            sparkle.scaleMin = Vector3.one * 0.8f;
            sparkle.scaleMax = Vector3.one * 1.2f;
            // The bullets sit at x = ±480, level with the title banner row.
            p.bulletR = Img("PokerBulletR", t, 480, -150, 40, 40);
            p.bulletL = Img("PokerBulletL", t, -480, -150, 40, 40);
            p.bulletImages = new Sprite[2];
            p.bulletColors = new[] { Colors.white(), Colors.red() };
        }

        /// <summary>
        /// The Cribbage intro: CRIBBAGE and SOLITAIRE fading in letter by letter, the byline, the
        /// effects (one spark at a time, each moving), the bullets flipping; five cards (HomeCard)
        /// dealt, flipped, shown and swept away in a loop; two red and two blue pegs leapfrogging
        /// along their rows of holes.
        /// </summary>
        static void Cribbage(Transform canvas, Transform cam)
        {
            CribbageHomeAnimator c = Add<CribbageHomeAnimator>("CribbageIntro", canvas, 0, 500, 1080, 400);
            Transform t = c.transform;
            // CRIBBAGE's eight letters span -280 to 280 at y = 100, with SOLITAIRE one row below.
            c.letterTitle = Letters("CribbageLetter", t, "CRIBBAGE", 100);
            c.letterSubtitle = Letters("CribbageSubLetter", t, "SOLITAIRE", 0);
            c.parentByline = Label("CribbageByline", t, "by Tether", 0, -80).gameObject;
            c.parentStudios = Label("CribbageStudios", t, "Studios", 0, -130).gameObject;
            c.parentFX = Obj("CribbageFX", t, 0, 0, 800, 300);
            Transform fx = c.parentFX.transform;
            // Each spark's animation range begins at its placed position: rise goes from (-300, 0)
            // up to (-300, 60), and drift goes from (300, 0) to (340, 40).
            Tether.AnimAutoMove rise = Img("CribbageSpark0", fx, -300, 0, 40, 40).gameObject.AddComponent<Tether.AnimAutoMove>();
            rise.animMin = new Vector3(-300, 0, 0);
            rise.animMax = new Vector3(-300, 60, 0);
            // tilt swings the middle spark between -20 and 20 degrees about z.
            Tether.AnimAutoRotate tilt = Img("CribbageSpark1", fx, 0, 150, 40, 40).gameObject.AddComponent<Tether.AnimAutoRotate>();
            tilt.animMin = new Vector3(0, 0, -20);
            tilt.animMax = new Vector3(0, 0, 20);
            AnimAutoMoveCurve drift = Img("CribbageSpark2", fx, 300, 0, 40, 40).gameObject.AddComponent<AnimAutoMoveCurve>();
            drift.animMin = new Vector3(300, 0, 0);
            drift.animMax = new Vector3(340, 40, 0);
            // The switcher is given the three sparks to toggle.
            c.parentFX.AddComponent<AutoAnimObjectSwitcher>().toggleObjects = new[] { rise.gameObject, tilt.gameObject, drift.gameObject };
            c.bulletR = Img("CribbageBulletR", t, 480, 0, 40, 40);
            c.bulletL = Img("CribbageBulletL", t, -480, 0, 40, 40);
            c.bulletImages = new Sprite[2];
            c.bulletColors = new[] { Colors.white(), Colors.red() };

            CribbageHomeCardAnimator d = Add<CribbageHomeCardAnimator>("CribbageHands", canvas, 0, 150, 1080, 300);
            d.cards = new HomeCard[5];
            d.referencePosUp = new Transform[5];
            for (int i = 0; i < 5; i++) {
                HomeCard h = d.cards[i] = Add<HomeCard>("CribbageCard" + i, d.transform, 0, 0, 120, 168);
                h.spinTransform = h.transform;
                // Front and back both sit under the flip transform, so flipping turns them
                // together; back is added after front and is the later sibling.
                h.flipTransform = Obj("Flip", h.transform, 0, 0, 120, 168).transform;
                h.front = Img("Front", h.flipTransform, 0, 0, 120, 168);
                h.back = Img("Back", h.flipTransform, 0, 0, 120, 168);
                h.camTransform = cam;
                // Hand slots are 150 apart, from x = -300 to 300, each tilted by (2 - i) × 4
                // degrees: 8, 4, 0, -4 and -8, which fans the hand.
                d.referencePosUp[i] = Obj("HandSlot" + i, d.transform, (i - 2) * 150, 0).transform;
                d.referencePosUp[i].localEulerAngles = new Vector3(0, 0, (2 - i) * 4);
            }
            // The deck and discard points sit at x = ±700, beyond the ±540 half-width of the
            // 1080-wide frame.
            d.referencePosStart = Obj("HandDeck", d.transform, -700, 0).transform;
            d.referencePosEnd = Obj("HandDiscard", d.transform, 700, 0).transform;
            // The chained assignment makes all four suit fields refer to one shared array of 13
            // empty sprite slots.
            d.spriteC = d.spriteD = d.spriteH = d.spriteS = new Sprite[13];
            d.handStrings = new[] { "5H,5D,5C,JS,5S", "4H,4D,5C,6S,6H", "7C,8C,9C,TC,8D" };
            // loadHands is called while building, after handStrings and the sprite arrays are
            // assigned.
            d.loadHands();

            CribbageHomePegAnimator pegs = Add<CribbageHomePegAnimator>("CribbagePegs", canvas, 0, -150, 1000, 100);
            // The red row of holes sits 20 above the board's centre and the blue row 20 below it.
            pegs.pathR = Holes("HoleR", pegs.transform, 20);
            pegs.pathB = Holes("HoleB", pegs.transform, -20);
            // Each colour gets two pegs, all created at the board's centre.
            pegs.pegsR = new[] { Img("PegR0", pegs.transform, 0, 0, 16, 16).transform, Img("PegR1", pegs.transform, 0, 0, 16, 16).transform };
            pegs.pegsB = new[] { Img("PegB0", pegs.transform, 0, 0, 16, 16).transform, Img("PegB1", pegs.transform, 0, 0, 16, 16).transform };
        }

        static Transform[] Holes(string name, Transform board, float y)
        {
            Transform[] holes = new Transform[30];
            // Thirty holes 30 apart: x = -435 + 30i runs from -435 to 435, symmetric within the
            // 1000-wide board.
            for (int i = 0; i < 30; i++) holes[i] = Obj(name + i, board, -435 + i * 30, y, 8, 8).transform;
            return holes;
        }

        /// <summary>
        /// The other titles: slots filled from the promo bundle, scene-placed units shown by a MoreGames button,
        /// and the full-page panel with the newsletter sign-up.
        /// </summary>
        static void Promos(Transform canvas)
        {
            PromoLoader loader = Add<PromoLoader>("Promos", canvas, 0, -600, 1000, 200);
            // The grid lays out the loader's children in 200×200 cells.
            loader.gameObject.AddComponent<GridLayoutGroup>().cellSize = new Vector2(200, 200);
            loader.moreGamesText = TmpLabel("MoreGamesText", canvas, "", 0, -450).gameObject;
            GameObject unit = Template("PromoUnit", 200, 200);
            PromoUnitView view = unit.AddComponent<PromoUnitView>();
            view.image = Img("PromoImage", unit.transform, 0, 20, 160, 160).gameObject;
            view.mask = Img("PromoMask", unit.transform, 0, 20, 160, 160).gameObject;
            view.text = TmpLabel("PromoTitle", unit.transform, "", 0, -80).gameObject;
            // The tap Button uses an Image added to the unit's root as its target graphic, and a
            // click calls view.loadApp.
            Button tap = unit.AddComponent<Button>();
            tap.targetGraphic = unit.AddComponent<Image>();
            tap.onClick.AddListener(view.loadApp);
            loader.promoUnitPrefab = unit;

            PromoSelector selector = Add<PromoSelector>("MoreGamesUnits", canvas, 0, -800, 1000, 200);
            string[] titles = { "Klondike", "Spider", "Freecell", "Pyramid", "GolfSolitaire" };
            for (int i = 0; i < titles.Length; i++) {
                // The five promo buttons sit 200 apart, from x = -400 to 400; Btn gets a null
                // action and the listener is added below.
                Button b = Btn("Promo" + titles[i], selector.transform, null, -400 + 200 * i, 0);
                PromoUnit u = b.gameObject.AddComponent<PromoUnit>();
                u.appTitle = titles[i];
                u.deactivateOnCurrent = true;
                b.onClick.AddListener(u.loadApp);
            }
            // GetChild(1) is the second button created above, PromoSpider, because these buttons
            // are the selector's only children in creation order.
            selector.itemsToPin = new[] { selector.transform.GetChild(1).gameObject };
            // MoreGames only activates the selector; nothing on this screen deactivates it again.
            Btn("MoreGames", canvas, () => selector.gameObject.SetActive(true), 0, -700);

            PromoFullPagePanel page = Add<PromoFullPagePanel>("PromoFullPage", canvas, 0, 0, 1080, 1920);
            page.background = Img("PromoBackground", page.transform, 0, 0, 1080, 1920).gameObject;
            // The main panel starts at x = 1080, one full frame width to the right of the
            // background's centre.
            page.mainPanel = (RectTransform)Obj("PromoMainPanel", page.background.transform, 1080, 0, 1000, 1600).transform;
            page.newsletter = Obj("Newsletter", page.mainPanel, 0, -400, 900, 400);
            page.newsletter.AddComponent<Animator>();
            page.emailInputField = Add<TMP_InputField>("Email", page.newsletter.transform, 0, 100, 700, 80);
            page.emailResponseLabel = TmpLabel("EmailResponse", page.newsletter.transform, "", 0, -100);
            page.emailColorGood = Color.green;
            page.emailColorError = Color.red;
            Btn("Send", page.newsletter.transform, page.signupForNewsletter, 0, 0);
            // The PromoPanel button is made last, and its RectTransform is kept as
            // showBtnTransform; tapping it calls togglePanel.
            page.showBtnTransform = (RectTransform)Btn("PromoPanel", canvas, page.togglePanel, -450, 850).transform;
        }
    }
}
