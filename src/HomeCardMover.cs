/*
 * Plays the home screen intro: Start loads audio settings and starts the music, and the first
 * Update with cardsNeedAnimation set launches animateCards for the active game configuration's
 * card set. animateCards starts every coroutine at once and staggers them by delays. The cube
 * grows and unspins, the cards drop in one after another with an arrival sound each, then the
 * buttons scale in and the label fades in.
 */
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;

public class HomeCardMover : MonoBehaviour
{
    public Transform cube;
    public Tether.AnimAutoScale cubeAnimAfter;
    public float cubeAnimTime = 3f;
    public float cubeAnimDelay = 1f;
    public float cubeAudioDelay = -1f;
    public Anims.Modes cubeAnimMode = Anims.Modes.EaseOut;
    public float cubeSpin = 3f;
    public Transform[] freecellCards;
    public Transform[] klondikeCards;
    public Transform[] pyramidCards;
    public Transform[] spiderCards;
    public Transform[] triPeaksCards;
    public Transform[] golfCards;
    public Transform[] oneSolCards;
    public float animTime = 1f;
    public float animDelay = 1f;
    public float animDelayStep = 0.3f;
    public Anims.Modes animMode = Anims.Modes.Spring;
    public bool cardsNeedAnimation = true;
    public Transform[] buttons;
    private Vector3[] buttonStarts;
    public float buttonAnimTime = 2f;
    public float buttonAnimDelay = 0.2f;
    public float buttonScaleMin = 3f;
    public float buttonScaleMax = 1f;
    public Anims.Modes buttonAnimMode = Anims.Modes.Spring;
    public HomeAudioModel audioModel;
    public AudioPanel audioPanel;
    public Text buttonLabel;
    private void Start()
    {
        if (this.buttons.Length > 0) {
            this.buttonStarts = new Vector3[this.buttons.Length];
            for (int i = 0;i < this.buttons.Length;i++) {
                this.buttonStarts[i] = this.buttons[i].localPosition;
            }
        }
        AudioModel.loadSettings();
        this.audioPanel.init();
        this.audioModel.PlayMusic(this.audioModel.music, true, true);
    }

    private void Update()
    {
        if (!this.cardsNeedAnimation) {
            return;
        }
        // The flag is cleared first so the intro runs once each time it is set; any configuration
        // without its own case, Klondike included, uses klondikeCards.
        this.cardsNeedAnimation = false;
        switch (AppModel.ActiveConfig) {
            case AppModel.GameConfig.Freecell: this.animateCards(this.freecellCards); break;
            case AppModel.GameConfig.TriPeaks: this.animateCards(this.triPeaksCards); break;
            case AppModel.GameConfig.GolfSolitaire: this.animateCards(this.golfCards); break;
            case AppModel.GameConfig.Pyramid: this.animateCards(this.pyramidCards); break;
            case AppModel.GameConfig.Spider: this.animateCards(this.spiderCards); break;
            case AppModel.GameConfig.OneSolitaire: this.animateCards(this.oneSolCards); break;
            default: this.animateCards(this.klondikeCards); break;
        }      
    }
    
    private void animateCards(Transform[] cards)
    {
        DeviceMonitor.highFPS(5f);
        // A negative cubeAudioDelay means follow cubeAnimDelay; the field is overwritten, so later
        // runs keep that value.
        if (this.cubeAudioDelay < 0f) {
            this.cubeAudioDelay = this.cubeAnimDelay;
        }
        // cubeAnimAfter stays disabled during the cube intro and is re-enabled by the third
        // callback, after the cubeSpinDone sound.
        if (this.cubeAnimAfter != null) {
            this.cubeAnimAfter.enabled = false;
        }
        this.audioModel.Play(this.audioModel.cubeSpin, this.cubeAudioDelay);
        float baseScale = this.cube.localScale.x;
        this.StartCoroutine(Anims.interp(this.cubeAnimTime, this.cubeAnimDelay, this.cubeAnimMode, (pct) =>
        {
            // Scale grows from zero to the scale read at call time while the z angle unwinds from
            // cubeSpin degrees to 0; at pct 0.5 with the defaults that is half scale and 1.5°.
            this.cube.localScale = Vector3.one * baseScale * pct;
            this.cube.eulerAngles = Vector3.forward * (1f - pct) * this.cubeSpin;
        }, (pct) =>
        {
            this.cube.localScale = Vector3.zero;
        }, () =>
        {
            this.audioModel.Play(this.audioModel.cubeSpinDone);
            if (this.cubeAnimAfter != null) {
                this.cubeAnimAfter.enabled = true;
            }
        }));

        // One running delay orders everything. With the defaults, cards start at 1, 1.3, 1.6 s and
        // so on, each dropping from 500 units above to local zero, with its sound at the same
        // delay. The buttons then continue from where the cards stopped.
        var delay = this.animDelay;
        int cnt = cards.Length;
        for (int i = 0; i < cnt; i++) {
            var frmPos = Vector3.up * 500f;
            var toPos = Vector3.zero;
            this.StartCoroutine(Anims.delay(delay, () =>
            {
                this.audioModel.Play(this.audioModel.cardArrive);
            }));
            this.StartCoroutine(Anims.localMove(cards[i], frmPos, toPos, this.animTime, delay, this.animMode));
            delay += this.animDelayStep;
        }
        if (this.buttons.Length > 0) {
            for (int i = 0; i < this.buttons.Length; i++) {
                this.StartCoroutine(Anims.delay(delay, () =>
                {
                    this.audioModel.Play(this.audioModel.buttonShow);
                }));
                this.StartCoroutine(Anims.scale(this.buttons[i], this.buttonScaleMin,
                    this.buttonScaleMax, this.buttonAnimTime, delay, this.buttonAnimMode));
                delay += this.buttonAnimDelay;
            }
            // The label fades in only when there are buttons, after the last button's delay.
            if (this.buttonLabel != null) {
                this.StartCoroutine(Anims.fadeIn(this.buttonLabel, 0.3f, delay));
                delay += 0.3f;
            }
        }
    }
}
