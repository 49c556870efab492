/*
 * Runs the home menu. On load it records an analytics view and starts the Facebook SDK if it is
 * not already running. Start then shows the Skillz or solo entry panel and only the panel group
 * that matches AppModel.ActiveConfig, sets up audio, and plays an intro overlay. Each Play method
 * stops music and trailing sounds, records an event and passes AppModel's scene name to
 * TransitionView. Multiplayer instead launches from a blocker callback. Action sheet and audio
 * panel callbacks arrive through the two delegate interfaces.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;

/// <summary>
/// This class handles the logic behind the main menu screen.
/// </summary>

public class HomeScreenController : MonoBehaviour, IActionSheetDelegate, IAudioPanelDelegate {
    //Testing
    public Transform tester;
    public float testTime;
    public Anims.Modes testMode = Anims.Modes.Spring;

    //Data
    public Color transitionColor = Colors.green();

    //Action Sheet
    public ActionSheet actionSheet;

    //Audio
    public HomeAudioModel audioModel;
    /// <summary>
    /// Initialized in Start with this controller as its delegate.
    /// </summary>
    public AudioPanel audioPanel;

    //Klondike
    public GameObject[] klondikePanels;

    //Spider
    public GameObject[] spiderPanels;

    //Pyramid
    public GameObject[] pyramidPanels;

    //Freecell
    public GameObject[] freecellPanels;

    //TriPeaks
    public GameObject[] triPeaksPanels;

    //Golf
    public GameObject[] golfPanels;

    //Blitz 21
    public GameObject[] blitz21Panels;

    //One Solitaire
    public GameObject[] oneSolitarePanels;

    //Skillz
    public GameObject soloPanel;
    public GameObject multiplayerPanel;

    //Overlay
    public Image overlayBG;
    public Image[] overlayFG;
    /// <summary>
    /// Alpha targets for the overlay fades. The background parent is forced to alpha 1 before the
    /// sequence starts.
    /// </summary>
    public GameObject overlayBGParent;
    public GameObject overlayFGParent;
    /// <summary>
    /// The background colour is always applied with its alpha forced to 1. The foreground colour
    /// keeps its own alpha.
    /// </summary>
    public Color overlayColorBG, overlayColorFG;

    //Transitions
    public float fadeDelayFG = 0.4f;
    /// <summary>
    /// The foreground fades in over fadeTime after fadeDelayFG, then fades out over fadeTime after
    /// fadeDelay. The background follows over fadeTimeBG with no delay.
    /// </summary>
    public float fadeTime = 0.4f;
    public float fadeTimeBG = 0.3f;
    public float fadeDelay = 0.4f;

    private void Awake() {
        Analytics.track("view Home");

        // Guards against starting the SDK again each time the home scene loads.
        if (!FB.IsInitialized) {
            FB.Init(OnFBInitComplete, null);
        }
    }

    /// <summary>
    /// Callback from FB.Init. It reports app activation only if initialization actually succeeded.
    /// </summary>
    public void OnFBInitComplete() {
        if(FB.IsInitialized) {
            FB.ActivateApp();
        }
    }

    public void OnFBHide(bool isGameShown) {
    }

    // Use this for initialization
    void Start () {
        // The Skillz flag decides which single entry panel is visible. The other one is hidden.
        if(AppModel.SkillzEnabled) {
            if(soloPanel != null)
               soloPanel.gameObject.SetActive(false);
            if(multiplayerPanel != null)
               multiplayerPanel.gameObject.SetActive(true);
        } else {
            if(soloPanel != null)
               soloPanel.gameObject.SetActive(true);
            if(multiplayerPanel != null)
               multiplayerPanel.SetActive(false);
        }
        // Each group is shown only when its config matches, so at most one listed group stays
        // active. For a config such as Poker, no comparison is true and every listed group is
        // hidden.
        bool show = AppModel.ActiveConfig == AppModel.GameConfig.Klondike;
        foreach(GameObject obj in klondikePanels) {
            obj.SetActive(show);
        }
        show = AppModel.ActiveConfig == AppModel.GameConfig.Spider;
        foreach(GameObject obj in spiderPanels) {
            obj.SetActive(show);
        }
        show = AppModel.ActiveConfig == AppModel.GameConfig.Pyramid;
        foreach(GameObject obj in pyramidPanels) {
            obj.SetActive(show);
        }
        show = AppModel.ActiveConfig == AppModel.GameConfig.Freecell;
        foreach(GameObject obj in freecellPanels) {
            obj.SetActive(show);
        }
        show = AppModel.ActiveConfig == AppModel.GameConfig.TriPeaks;
        foreach(GameObject obj in triPeaksPanels) {
            obj.SetActive(show);
        }
        show = AppModel.ActiveConfig == AppModel.GameConfig.GolfSolitaire;
        foreach(GameObject obj in golfPanels) {
            obj.SetActive(show);
        }
        show = AppModel.ActiveConfig == AppModel.GameConfig.Blitz21;
        foreach(GameObject obj in blitz21Panels) {
            obj.SetActive(show);
        }
        show = AppModel.ActiveConfig == AppModel.GameConfig.OneSolitaire;
        foreach(GameObject obj in oneSolitarePanels) {
            obj.SetActive(show);
        }

        AudioModel.loadSettings();
        audioPanel.init(this, true);

        // Runs last, after the panels are set, so the overlay covers the finished layout.
        showOverlay();
    }

    /// <summary>
    /// Launches whichever game ActiveConfig names. It records the same event name as PlayKlondike.
    /// </summary>
    public void PlayCurrent() {
        audioModel.StopMusic(true);
        audioModel.StopTrailingSounds();
        Analytics.track("home Singleplayer");
        TransitionView.LoadScene(true, AppModel.GameScene(AppModel.ActiveConfig), transitionColor);
    }

    /// <summary>
    /// Unlike the single-player launchers, this passes false to StopMusic. MultiplayerModel.Launch
    /// runs only once the blocker's callback fires.
    /// </summary>
    public void PlayMultiplayer() {
        Analytics.track("home Multiplayer");
        audioModel.StopMusic(false);
        audioModel.StopTrailingSounds();
        TransitionView.ShowBlocker(transitionColor, () => {
            MultiplayerModel.Launch();
        }, true);
    }

    /// <summary>
    /// Each game launcher repeats the same steps: stop music with true, stop trailing sounds,
    /// track, then load the scene with transitionColor.
    /// </summary>
    public void PlayKlondike() {
        audioModel.StopMusic(true);
        audioModel.StopTrailingSounds();
        Analytics.track("home Singleplayer");
        string sceneName = AppModel.GameScene(AppModel.GameConfig.Klondike);
        TransitionView.LoadScene(true, sceneName, transitionColor);
    }

    public void PlaySpider() {
        audioModel.StopMusic(true);
        audioModel.StopTrailingSounds();
        Analytics.track("home Spider");
        string sceneName = AppModel.GameScene(AppModel.GameConfig.Spider);
        TransitionView.LoadScene(true, sceneName, transitionColor);
    }

    public void PlayPyramid() {
        audioModel.StopMusic(true);
        audioModel.StopTrailingSounds();
        Analytics.track("home Pyramid");
        string sceneName = AppModel.GameScene(AppModel.GameConfig.Pyramid);
        TransitionView.LoadScene(true, sceneName, transitionColor);
    }

    public void PlayFreecell() {
        audioModel.StopMusic(true);
        audioModel.StopTrailingSounds();
        Analytics.track("home Freecell");
        string sceneName = AppModel.GameScene(AppModel.GameConfig.Freecell);
        TransitionView.LoadScene(true, sceneName, transitionColor);
    }

    public void PlayTriPeaks() {
        audioModel.StopMusic(true);
        audioModel.StopTrailingSounds();
        Analytics.track("home TriPeaks");
        string sceneName = AppModel.GameScene(AppModel.GameConfig.TriPeaks);
        TransitionView.LoadScene(true, sceneName, transitionColor);
    }

    public void PlayGolf() {
        audioModel.StopMusic(true);
        audioModel.StopTrailingSounds();
        Analytics.track("home Golf");
        string sceneName = AppModel.GameScene(AppModel.GameConfig.GolfSolitaire);
        TransitionView.LoadScene(true, sceneName, transitionColor);
    }

    public void PlayBlitz21() {
        audioModel.StopMusic(true);
        audioModel.StopTrailingSounds();
        Analytics.track("home 21 Blitz");
        string sceneName = AppModel.GameScene(AppModel.GameConfig.Blitz21);
        TransitionView.LoadScene(true, sceneName, transitionColor);
    }

    /// <summary>
    /// Poker and Cribbage have launchers but no panel group in Start.
    /// </summary>
    public void PlayPoker() {
        audioModel.StopMusic(true);
        audioModel.StopTrailingSounds();
        Analytics.track("home Poker");
        string sceneName = AppModel.GameScene(AppModel.GameConfig.Poker);
        TransitionView.LoadScene(true, sceneName, transitionColor);
    }

    public void PlayCribbage() {
        audioModel.StopMusic(true);
        audioModel.StopTrailingSounds();
        Analytics.track("home Cribbage");
        string sceneName = AppModel.GameScene(AppModel.GameConfig.Cribbage);
        TransitionView.LoadScene(true, sceneName, transitionColor);
    }

    //Actions Sheet

    public void actionSheetSelected(int index) {
    }

    /// <summary>
    /// Cancelling plays the tap sound and then closes the sheet through hidePanel.
    /// </summary>
    public void actionSheetCanceled() {
        audioModel.Play(audioModel.buttonTap);
        hidePanel();
    }

    /// <summary>
    /// Plays only the tap sound. Nothing here opens the action sheet.
    /// </summary>
    public void showPanel() {
        audioModel.Play(audioModel.buttonTap);
    }

    public void hidePanel() {
        // Passes true to ActionSheet.hide.
        actionSheet.hide(true);
    }

    //Testing
    public void TestAds() {
        Ads.Instance.showTest();
    }

    public void audioPanelShown() {}
    public void audioPanelHidden() {}

    /// <summary>
    /// Puts the overlay in its starting state: background fully opaque, foreground coloured but
    /// hidden. It then starts the fade chain that hideOverlay finishes.
    /// </summary>
    private void showOverlay() {
        overlayBG.color = Colors.alpha(overlayColorBG, 1);
        foreach(Image overlayPart in overlayFG) {
            overlayPart.color = overlayColorFG;
        }
        // The foreground is hidden first so the fade-in starts from invisible.
        Tools.Hide(overlayFGParent);
        Tools.setAlpha(overlayBGParent, 1);
        // With fadeTime zero or negative, or no background image, no fade starts and the opaque
        // background stays as set above.
        if(fadeTime > 0 && overlayBG != null) {
            overlayBG.gameObject.Activate();
            // When the fade-in completes, its callback starts the fade-out in hideOverlay.
            StartCoroutine(Anims.fadeIn(overlayFGParent, fadeTime, fadeDelayFG, Anims.Modes.EaseIn, () => {
                hideOverlay();
            }));
        }
    }

    /// <summary>
    /// The nested callbacks fix the order: the foreground fades out, then the background fades out,
    /// and only then is the background object deactivated.
    /// </summary>
    private void hideOverlay() {
        StartCoroutine(Anims.fadeOut(overlayFGParent, fadeTime, fadeDelay, Anims.Modes.EaseIn, () => {
            StartCoroutine(Anims.fadeOut(overlayBGParent, fadeTimeBG, 0, Anims.Modes.EaseIn, () => {
                overlayBG.gameObject.Deactivate();
            }));

        }));
    }

    private void Update() {
        // Escape also arrives from the Android back button in Unity, so pressing back on the home
        // screen exits the app.
        if(Input.GetKeyDown(KeyCode.Escape))
            Application.Quit();
    }

}
