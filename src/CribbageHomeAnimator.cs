/*
 * Plays a home-screen intro, then keeps two bullet images flipping for as long as the object runs.
 * Start first hides the title and subtitle letter tiles, the byline and studios groups, the
 * effects object and both bullets; then animateIntro reveals them on a schedule. Title tiles fade
 * and scale in one by one, the byline and studios fade in on their own delays while the subtitle
 * tiles follow, and then the effects turn on and animateBullets begins an endless loop. Tile
 * scaling goes through scaleInTile, and each bullet flip goes through spinBullet, which swaps a
 * bullet's sprite and color halfway through a 180-degree turn.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

using Sirenix.OdinInspector;

public class CribbageHomeAnimator : MonoBehaviour {
    [FoldoutGroup("Settings")]
    public float startDelay = 2.0f;

    [FoldoutGroup("Title Anim")]
    public GameObject[] letterTitle;

    [Title("Title")]
    [FoldoutGroup("Title Anim")]
    public float titleLetterWait = 0.0667f;

    [FoldoutGroup("Title Anim")]
    public float fadeTimeTitle = 0.1f;

    [FoldoutGroup("Title Anim")]
    public float scaleTimeTitle = 0.8f;

    [FoldoutGroup("Title Anim")]
    public Anims.Modes scaleModeTitle = Anims.Modes.Spring;

    [FoldoutGroup("Title Anim")]
    public GameObject[] letterSubtitle;

    [Title("Subtitle")]
    [FoldoutGroup("Title Anim")]
    public float subtitleDelay;

    [FoldoutGroup("Title Anim")]
    public float subtitleLetterDelay = 0.02f;

    [FoldoutGroup("Title Anim")]
    public float fadeTimeSubtitle = 0.1f;

    [FoldoutGroup("Title Anim")]
    public float scaleTimeSubtitle = 0.5f;

    [FoldoutGroup("Title Anim")]
    public Anims.Modes scaleModeSubtitle = Anims.Modes.SpringTight;

    [FoldoutGroup("Title Anim")]
    public float byLineDelay = 0.5f;

    [FoldoutGroup("Title Anim")]
    public GameObject parentByline, parentStudios;

    [FoldoutGroup("Title Anim")]
    public GameObject parentFX;

    [FoldoutGroup("Bullets")]
    public Image bulletR, bulletL;

    /// <summary>
    /// bulletImages and bulletColors are read with the same index, so bulletColors needs at least
    /// as many entries as bulletImages, and bulletImages must not be empty because its length is
    /// used as a modulo divisor.
    /// </summary>
    [FoldoutGroup("Bullets")]
    public Sprite[] bulletImages;

    [FoldoutGroup("Bullets")]
    public Color[] bulletColors;

    [FoldoutGroup("Bullets")]
    public float bulletScaleTime = 0.2f;

    [FoldoutGroup("Bullets")]
    public Anims.Modes bulletScaleMode = Anims.Modes.Spring;

    /// <summary>
    /// Added to both bullets' indexes after every cycle, wrapping at the image count; a value of 0
    /// makes each bullet flip between the same two images forever.
    /// </summary>
    [FoldoutGroup("Bullets")]
    public int bulletOffset;

    /// <summary>
    /// Time between cycle starts; if it is shorter than bulletDelayTime plus bulletAngTime, a new
    /// flip on the left bullet starts while the previous one is still turning it.
    /// </summary>
    [FoldoutGroup("Bullets")]
    public float bulletCycleTime = 1.0f;

    [FoldoutGroup("Bullets")]
    public float bulletDelayTime = 0.3f;

    [FoldoutGroup("Bullets")]
    public float bulletAngTime = 0.3f;

    [FoldoutGroup("Bullets")]
    public Anims.Modes bulletAngMode = Anims.Modes.EaseInOut;

    [FoldoutGroup("Bullets")]
    public AnimationCurve bulletAngCurve;

    void Start() {
        // Hiding runs before the intro coroutine, so everything stays hidden during startDelay.
        prepareView();
        StartCoroutine(animateIntro());
    }

    private void prepareView() {
        foreach (var tile in letterTitle) {
            tile.Hide();
        }
        foreach (var tile in letterSubtitle) {
            tile.Hide();
        }
        parentByline.Hide();
        parentStudios.Hide();
        parentFX.Deactivate();

        bulletR.gameObject.Deactivate();
        bulletL.gameObject.Deactivate();
    }

    private IEnumerator animateIntro() {
        yield return new WaitForSeconds(startDelay);

        // One WaitForSeconds instance is reused for every tile, and the wait also follows the last
        // tile, so subtitleDelay starts one titleLetterWait after the final title tile.
        var letterWait = new WaitForSeconds(titleLetterWait);
        foreach (var tile in letterTitle) {
            StartCoroutine(Anims.fadeIn(tile, fadeTimeTitle, 0, Anims.Modes.EaseOut));
            StartCoroutine(scaleInTile(tile.transform, scaleTimeTitle, scaleModeTitle));
            yield return letterWait;
        }

        yield return new WaitForSeconds(subtitleDelay);

        if (parentByline != null) {
            // These delays are passed into fadeIn instead of being yielded, so the subtitle tiles
            // below start at once while the byline waits byLineDelay and the studios group waits
            // 0.2 s longer.
            StartCoroutine(Anims.fadeIn(parentByline, 0.3f, byLineDelay, Anims.Modes.EaseInOut));
        }
        StartCoroutine(Anims.fadeIn(parentStudios, 0.3f, byLineDelay + 0.2f, Anims.Modes.EaseInOut));

        var subtitleWait = new WaitForSeconds(subtitleLetterDelay);
        foreach (var tile in letterSubtitle) {
            StartCoroutine(Anims.fadeIn(tile, fadeTimeSubtitle, 0, Anims.Modes.EaseInOut));
            StartCoroutine(scaleInTile(tile.transform, scaleTimeSubtitle, scaleModeSubtitle));
            yield return subtitleWait;
        }

        // Runs one subtitleLetterDelay after the last subtitle tile starts.
        StartCoroutine(animateBullets());
        parentFX.Activate();
    }

    private IEnumerator scaleInTile(Transform trans, float time, Anims.Modes mode) {
        // Yielding the interp enumerator runs it inside this coroutine, so scaleInTile ends when
        // the interp ends; the scale is set to getPct's result on every step, starting from zero.
        yield return Anims.interp(time, 0, Anims.Modes.Linear, (pct) => {
            var animPct = Anims.getPct(pct, 1.0f, mode);
            trans.localScale = (Vector3.one * animPct);
        });
    }

    private IEnumerator animateBullets() {
        bulletR.gameObject.Activate();
        bulletL.gameObject.Activate();

        StartCoroutine(Anims.scale(bulletR.transform, 0, 1, bulletScaleTime, 0, bulletScaleMode));
        StartCoroutine(Anims.scale(bulletL.transform, 0, 1, bulletScaleTime, 0, bulletScaleMode));

        // The right bullet starts at image 0 and the left at image 1, so they begin out of step.
        // With 4 images and an offset of 1, the right bullet flips 0→1, 1→2, 2→3, 3→0 and the left
        // flips 1→2, 2→3, 3→0, 0→1.
        var imgIndexR = 0;
        var imgIndexL = 1;
        // This loop never exits and only ends with this behaviour's coroutines, for example when
        // the object is disabled or destroyed.
        while (true) {
            StartCoroutine(spinBullet(bulletR, imgIndexR, 0));
            imgIndexR = (imgIndexR + bulletOffset) % bulletImages.Length;
            StartCoroutine(spinBullet(bulletL, imgIndexL, bulletDelayTime));
            imgIndexL = (imgIndexL + bulletOffset) % bulletImages.Length;
            yield return new WaitForSeconds(bulletCycleTime);
        }
    }

    private IEnumerator spinBullet(Image parent, int imgIndex, float delay) {
        // spin from image[index] to image[(index + 1) % len]
        var nextIndex = (imgIndex + 1) % bulletImages.Length;
        yield return Anims.interp(bulletAngTime, delay, Anims.Modes.Linear, (pct) => {
            var animPct = Anims.getPct(pct, 1.0f, bulletAngMode, bulletAngCurve);
            var ang = Mathf.Lerp(0, 180, animPct);

            // change sprite in middle of flip
            if (ang >= 90) {
                // Checking before assigning means the swap happens once per flip, not on every
                // step.
                if (parent.sprite != bulletImages[nextIndex]) {
                    parent.sprite = bulletImages[nextIndex];
                    parent.color = bulletColors[nextIndex];
                }
            }
            else if (parent.sprite != bulletImages[imgIndex]) {
                parent.sprite = bulletImages[imgIndex];
                parent.color = bulletColors[imgIndex];
            }

            parent.transform.localEulerAngles = new Vector3(
                0,
                ang,
                0
            );
        });
    }
}
