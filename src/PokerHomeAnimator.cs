/*
 * Plays a one-time intro on a title screen: Start hides or deactivates every piece, then a
 * coroutine reveals them in a fixed order. Two cards fly in spinning, a chip and flame fade and
 * scale in, and two banners slide in from opposite sides. Title letters and subtitle letters then
 * pop in one after another, the byline fades in, and finally two bullet images spin and swap
 * forever. Most steps are started as separate coroutines without waiting, so the delay fields set
 * the gaps between start times, not between finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class PokerHomeAnimator : MonoBehaviour {

    public GameObject crossPromoPanel;

    public float startDelay = 2.0f;

    [Header("Card Animations")]
    // Start arrive from upper left board, end poker chip logo
    public float angStartCards = 1080.0f;
    public Vector2 angEndCards = new Vector2(0.0f, 0.0f);
    /// <summary>
    /// Each vector is per card, not per axis: x belongs to the first card and y to the second. With
    /// the defaults the first card starts 800 units left and the second 800 right, and both end at
    /// 0 on local x.
    /// </summary>
    public Vector2 posStartCards = new Vector2(-800.0f, 800.0f);
    public Vector2 posEndCards = new Vector2(0.0f, 0.0f);
    public float animTimeCards = 0.5f;
    public Anims.Modes moveModeCards = Anims.Modes.Linear;

    public GameObject[] letterTexas;
    public GameObject[] letterSolitaire;

    public GameObject[] pokerCards;
    public GameObject[] parentCards;

    public GameObject parentTexasBG;
    public GameObject parentSolitaireBG;
    public GameObject parentChip;
    public GameObject parentFlame;
    public GameObject parentByline;
    public GameObject parentStudios;
    public GameObject parentFX;

    [Header("Chip and Flame")]
    public Vector2 scaleChip = new Vector2(0.5f, 1.0f);
    public Vector2 scaleFlame = new Vector2(0.5f, 1.0f);
    public Anims.Modes scaleModeFlame = Anims.Modes.SpringTight;
    public Anims.Modes scaleModeChip = Anims.Modes.SpringTight;
    public float scaleTimeFlame = 0.6f;
    public float scaleTimeChip = 0.6f;
    public float scaleDelayFlame = 0.6f;

    [Header("Post-card delay")]
    public float postCardDelay = 0.25f;
    public float fxSplashDelay = 0.1f;
    public float postFlameDelay = 0.25f;

    [Header("Banner animations")]
    // Banner moves from left, right
    public float bannerBGWidth = 1500.0f;
    public float bannerBGDelay = 0.2f;
    public float bannerMoveTime = 0.2f;
    public Anims.Modes bannerMoveMode = Anims.Modes.EaseOut;

    public float bannerLetterDelay = 0.5f;

    [Header("Brightfield Title")]
    public float texasLetterWait = 0.2f;
    public float fadeTimeTexas = 0.2f;
    public float scaleTimeTexas = 0.7f;
    public Anims.Modes scaleModeTexas = Anims.Modes.Spring;

    [Header("Holdem Subtitle")]
    public float holdemDelay = 0.25f;
    public float holdemLetterDelay = 0.05f;
    public float fadeTimeHoldem = 0.2f;
    public float scaleTimeHoldem = 0.2f;
    public Anims.Modes scaleModeHoldem = Anims.Modes.EaseOut;

    [Header("Byline animation")]
    public float byLineDelay = 1.0f;

    public Image bulletR;
    public Image bulletL;
    public Sprite[] bulletImages;
    public Color[] bulletColors;
    [Header("Bullet Animations")]
    public float bulletScaleTime = 0.2f;
    public Anims.Modes bulletScaleMode = Anims.Modes.Spring;
    public float bulletCycleTime = 1.0f;
    public float bulletDelayTime = 0.3f;
    public float bulletAngTime = 0.3f;
    public Anims.Modes bulletAngMode = Anims.Modes.EaseInOut;
    public int bulletOffset;
    public Tether.AnimAutoBase flameScale;

    public AnimationCurve bulletAngCurve;

    public AnimationCurve scaleCurveTexas;
    public AnimationCurve scaleCurveHoldem;

    // Use this for initialization
    void Start () {
        prepareView ();

        StartCoroutine (animateIntro ());
    }

    /// <summary>
    /// Letters and bylines are hidden with Tools.Hide, while cards, chip, flame, banners, FX and
    /// bullets are deactivated. The intro later brings each back with a fade or an activation to
    /// match.
    /// </summary>
    private void prepareView () {
        // Hide logo letters
        foreach (GameObject letter in letterTexas) {
            Tools.Hide (letter);
        }
        foreach (GameObject letter in letterSolitaire) {
            Tools.Hide (letter);
        }

        // Deactivate poker cards
        foreach (GameObject card in pokerCards) {
            card.Deactivate ();
        }
        parentChip.Deactivate ();
        parentFlame.Deactivate ();

        // Prepare banners
        parentTexasBG.Deactivate ();
        parentSolitaireBG.Deactivate ();

        // Hide byline
        Tools.Hide (parentByline);
        Tools.Hide (parentStudios);

        parentFX.Deactivate ();

        // Bullet stuff
        bulletR.gameObject.Deactivate ();
        bulletL.gameObject.Deactivate ();
    }

    private IEnumerator animateIntro () {
        yield return new WaitForSeconds (startDelay);

        // Animate cards and chip
        yield return animateCards ();

        // Banners
        parentTexasBG.Activate ();
        parentSolitaireBG.Activate ();
        // The banners start bannerBGWidth units right and left of their rest place and slide to
        // zero, the second bannerBGDelay later. Neither move is awaited, so bannerLetterDelay
        // counts from their start.
        StartCoroutine (Anims.localMove (parentTexasBG.transform, Vector3.right * bannerBGWidth, Vector3.zero, bannerMoveTime, 0.0f, bannerMoveMode));
        StartCoroutine (Anims.localMove (parentSolitaireBG.transform, Vector3.right * -bannerBGWidth, Vector3.zero, bannerMoveTime, bannerBGDelay, bannerMoveMode));

        // Animate letters
        yield return new WaitForSeconds (bannerLetterDelay);

        // One cached wait is yielded after each letter, so letter n starts n times texasLetterWait
        // after the first: with 0.2, the fifth letter begins 0.8 s in.
        WaitForSeconds letterWait = new WaitForSeconds (texasLetterWait);
        foreach (GameObject letter in letterTexas) {
            StartCoroutine (Anims.fadeIn (letter, fadeTimeTexas, 0.0f, Anims.Modes.EaseOut));
            StartCoroutine (scaleInTile (letter.transform, scaleTimeTexas, scaleModeTexas, scaleCurveTexas));
            yield return letterWait;
        }

        yield return new WaitForSeconds (holdemDelay);

        // Byline
        if (parentByline != null) {
            StartCoroutine (Anims.fadeIn (parentByline, 0.3f, byLineDelay));
        }
        StartCoroutine (Anims.fadeIn (parentStudios, 0.3f, byLineDelay + 0.2f));

        WaitForSeconds subtitleWait = new WaitForSeconds (holdemLetterDelay);
        foreach (GameObject letter in letterSolitaire) {
            StartCoroutine (Anims.fadeIn (letter, fadeTimeHoldem, 0.0f));
            StartCoroutine (scaleInTile (letter.transform, scaleTimeHoldem, scaleModeHoldem, scaleCurveHoldem));
            yield return subtitleWait;
        }

        // The bullet loop never ends; it stops only when coroutines on this object stop, as on
        // deactivation or destruction.
        StartCoroutine (animateBullets ());

        parentFX.Activate ();
    }

    private IEnumerator animateCards () {
        // Activate first two for animation

        pokerCards [0].Activate ();
        // pokerCards needs at least two entries; any further cards stay deactivated.
        pokerCards [1].Activate ();



        // A disabled component receives no Update calls while the chip and flame are scaled in; it
        // is enabled again after fxSplashDelay.
        flameScale.enabled = false;

        // Title intro
        StartCoroutine (Anims.interp (animTimeCards, 0.0f, Anims.Modes.Linear, (float pct) => {
            // The interp runs linearly. Position eases through moveModeCards while rotation
            // follows the raw pct, so the spin keeps its pace. This motion is not awaited, so
            // postCardDelay counts from its start: with the defaults 0.5 and 0.25, the chip
            // appears halfway through the flight.
            float posLerp = Anims.getPct (pct, 1.0f, moveModeCards);
            // Poker Cards
            pokerCards [0].transform.localPosition = new Vector3 (
                Mathf.Lerp (posStartCards.x, posEndCards.x, posLerp), 
                0.0f, 0.0f);
            pokerCards [0].transform.localEulerAngles = new Vector3 (0.0f, 0.0f, Mathf.Lerp (-angStartCards, angEndCards.x, pct));
            pokerCards [1].transform.localPosition = new Vector3 (
                Mathf.Lerp (posStartCards.y, posEndCards.y, posLerp), 
                0.0f, 0.0f);
            pokerCards [1].transform.localEulerAngles = new Vector3 (0.0f, 0.0f, Mathf.Lerp (angStartCards, angEndCards.y, pct));
        }));

        yield return new WaitForSeconds (postCardDelay);

        // Chip and flame

        Tools.Hide (parentChip);
        Tools.Hide (parentFlame);

        float fadeInTime = 0.2f;

        // Both were hidden just above, before activation, so the fade-ins start from invisible.
        parentChip.Activate ();
        parentFlame.Activate ();

        StartCoroutine (Anims.fadeIn (parentChip, fadeInTime));
        StartCoroutine (Anims.fadeIn (parentFlame, fadeInTime));

        // Scales
        StartCoroutine (Anims.scale (parentChip.transform, scaleChip.x, scaleChip.y, scaleTimeChip, 0.0f, scaleModeChip));
        // Chip and flame grow from the x to the y of their scale vectors, 0.5 to 1 by default; the
        // flame starts after scaleDelayFlame.
        StartCoroutine (Anims.scale (parentFlame.transform, scaleFlame.x, scaleFlame.y, scaleTimeFlame, scaleDelayFlame, scaleModeFlame));

        yield return new WaitForSeconds (fxSplashDelay);
        parentFX.Activate ();

        flameScale.enabled = true;

        yield return new WaitForSeconds (postFlameDelay);
    }

    /// <summary>
    /// Waits on a linear interp over the given time and, at each step, sets a uniform scale equal
    /// to the percentage eased by mode and curve, so the tile's size follows the chosen mode
    /// directly.
    /// </summary>
    private IEnumerator scaleInTile (Transform trans, float time, Anims.Modes mode, AnimationCurve curve) {
        yield return Anims.interp (time, 0.0f, Anims.Modes.Linear, (float pct) => {
            float scaleValue = Anims.getPct (pct, 1.0f, mode, curve);
            trans.localScale = Vector3.one * scaleValue;
        });
    }

    private IEnumerator animateBullets () {
        bulletR.gameObject.Activate ();
        bulletL.gameObject.Activate ();
        // Both bullets grow from 0 to 1 while the first spin cycle begins.
        StartCoroutine (Anims.scale (bulletR.transform, 0.0f, 1.0f, bulletScaleTime, 0.0f, bulletScaleMode));
        StartCoroutine (Anims.scale (bulletL.transform, 0.0f, 1.0f, bulletScaleTime, 0.0f, bulletScaleMode));

        // start images
        int imgIndexR = 0;
        // The two bullets start one image apart, and each cycle both indices step by bulletOffset
        // modulo the image count. With 4 images and offset 2, the right bullet's spins start on 0,
        // 2, 0… and the left's on 1, 3, 1…. An empty bulletImages makes the modulo throw.
        int imgIndexL = 1;

        while (true) {
            StartCoroutine (spinBullet (bulletR, imgIndexR, 0.0f));
            imgIndexR = (imgIndexR + bulletOffset) % bulletImages.Length;

            // Within each cycle, the left bullet's spin starts bulletDelayTime after the right
            // one's.
            StartCoroutine (spinBullet (bulletL, imgIndexL, bulletDelayTime));
            imgIndexL = (imgIndexL + bulletOffset) % bulletImages.Length;
            
            yield return new WaitForSeconds (bulletCycleTime);
        }
    }

    private IEnumerator spinBullet (Image parent, int imgIndex, float delay) {
        // Each spin turns the bullet about Y from 0 to 180 degrees over bulletAngTime and switches
        // to the next image and its color at 90 degrees, when the bullet is edge-on. With 4
        // images, index 3 wraps to 0. bulletColors must be at least as long as bulletImages.
        int nextIndex = (imgIndex + 1) % bulletImages.Length;
        yield return Anims.interp (bulletAngTime, delay, Anims.Modes.Linear, (float pct) => {
            float bulletPct = Anims.getPct (pct, 1.0f, bulletAngMode, bulletAngCurve);
            float bulletAngle = Mathf.Lerp (0.0f, 180.0f, bulletPct);

            if (bulletAngle >= 90.0f) {
                // Checking the sprite first means the sprite and color are assigned only when the
                // half changes, not on every step.
                if (parent.sprite != bulletImages [nextIndex]) {
                    parent.sprite = bulletImages [nextIndex];
                    parent.color = bulletColors [nextIndex];
                }
            } else if (parent.sprite != bulletImages [imgIndex]) {
                // At the start of a spin this sets the image the cycle chose, which differs from
                // the previous spin's second-half image unless bulletOffset is 1.
                parent.sprite = bulletImages [imgIndex];
                parent.color = bulletColors [imgIndex];
            }

            parent.transform.localEulerAngles = new Vector3 (0.0f, bulletAngle, 0.0f);
        });
    }
}
