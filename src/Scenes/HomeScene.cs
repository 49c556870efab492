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
            new GameObject("Firebase").AddComponent<FirebaseInit>();
            Transform canvas = Canvas();
            HomeScreenController home = new GameObject("HomeScreenController").AddComponent<HomeScreenController>();

            HomeAudioModel audio = Add<HomeAudioModel>("HomeAudioModel", canvas);
            audio.cardArrive = Sound("cardArrive", audio.transform);
            audio.cubeSpin = Sound("cubeSpin", audio.transform);
            audio.cubeSpinDone = Sound("cubeSpinDone", audio.transform);
            audio.buttonShow = Sound("buttonShow", audio.transform);
            audio.buttonTap = Sound("buttonTap", audio.transform);
            audio.music = Sound("music", audio.transform);
            home.audioModel = audio;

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
            home.overlayFGParent = Obj("OverlayFG", home.overlayBGParent.transform, 0, 0, 1080, 1920);
            home.overlayFG = new[] { Img("OverlayLogo", home.overlayFGParent.transform, 0, 0, 400, 400) };
            Promos(canvas);
        }

        /// <summary>
        /// The other titles: slots filled from the promo bundle, scene-placed units shown by a MoreGames button,
        /// and the full-page panel with the newsletter sign-up.
        /// </summary>
        static void Promos(Transform canvas)
        {
            PromoLoader loader = Add<PromoLoader>("Promos", canvas, 0, -600, 1000, 200);
            loader.gameObject.AddComponent<GridLayoutGroup>().cellSize = new Vector2(200, 200);
            loader.moreGamesText = TmpLabel("MoreGamesText", canvas, "", 0, -450).gameObject;
            GameObject unit = Template("PromoUnit", 200, 200);
            PromoUnitView view = unit.AddComponent<PromoUnitView>();
            view.image = Img("PromoImage", unit.transform, 0, 20, 160, 160).gameObject;
            view.mask = Img("PromoMask", unit.transform, 0, 20, 160, 160).gameObject;
            view.text = TmpLabel("PromoTitle", unit.transform, "", 0, -80).gameObject;
            Button tap = unit.AddComponent<Button>();
            tap.targetGraphic = unit.AddComponent<Image>();
            tap.onClick.AddListener(view.loadApp);
            loader.promoUnitPrefab = unit;

            PromoSelector selector = Add<PromoSelector>("MoreGamesUnits", canvas, 0, -800, 1000, 200);
            string[] titles = { "Klondike", "Spider", "Freecell", "Pyramid", "GolfSolitaire" };
            for (int i = 0; i < titles.Length; i++) {
                Button b = Btn("Promo" + titles[i], selector.transform, null, -400 + 200 * i, 0);
                PromoUnit u = b.gameObject.AddComponent<PromoUnit>();
                u.appTitle = titles[i];
                u.deactivateOnCurrent = true;
                b.onClick.AddListener(u.loadApp);
            }
            selector.itemsToPin = new[] { selector.transform.GetChild(1).gameObject };
            Btn("MoreGames", canvas, () => selector.gameObject.SetActive(true), 0, -700);

            PromoFullPagePanel page = Add<PromoFullPagePanel>("PromoFullPage", canvas, 0, 0, 1080, 1920);
            page.background = Img("PromoBackground", page.transform, 0, 0, 1080, 1920).gameObject;
            page.mainPanel = (RectTransform)Obj("PromoMainPanel", page.background.transform, 1080, 0, 1000, 1600).transform;
            page.newsletter = Obj("Newsletter", page.mainPanel, 0, -400, 900, 400);
            page.newsletter.AddComponent<Animator>();
            page.emailInputField = Add<TMP_InputField>("Email", page.newsletter.transform, 0, 100, 700, 80);
            page.emailResponseLabel = TmpLabel("EmailResponse", page.newsletter.transform, "", 0, -100);
            page.emailColorGood = Color.green;
            page.emailColorError = Color.red;
            Btn("Send", page.newsletter.transform, page.signupForNewsletter, 0, 0);
            page.showBtnTransform = (RectTransform)Btn("PromoPanel", canvas, page.togglePanel, -450, 850).transform;
        }
    }
}
