/*
 * Plays a one-shot intro for a home screen. startAnim shrinks the background, cards, numbers and
 * letters to zero scale, turns the effects object off and makes the logo transparent, then starts
 * animateAll. animateAll moves the flame and its mask while the background grows, flies in two
 * spinning cards, pops in the numbers and then the letters one at a time with a light AudioModel
 * impact for each, and finally fades and scales the logo. Each stage is started with
 * StartCoroutine and is not awaited, so every delay field counts from the start of the previous
 * stage, not its end, and stages can overlap.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Sirenix.OdinInspector;

using Tether;

public class BlitzHomeAnimator : MonoBehaviour {
    /// <summary>
    /// startAnim scales background to zero and grows it back later, while flameMask and flameImage
    /// are never scaled; they are only moved from their start to their end positions.
    /// </summary>
    public Transform background, flameMask, flameImage;
    /// <summary>
    /// animateCards animates only the first two entries, so the array needs at least two elements.
    /// </summary>
    public Transform[] cards;
    
    /// <summary>
    /// Kept inactive until fxSplashDelay seconds after the cards begin to move.
    /// </summary>
    public GameObject fxParent;

    public Transform[] numbers, letters;

    [Title("Background")]
    public AnimAutoBase flameAnimator;
    public Vector3 flamePosStart = Vector3.zero,
                   flamePosEnd = Vector3.zero,
                   flameMaskPosStart = Vector3.zero,
                   flameMaskPosEnd = Vector3.zero;
    
    public float flameMoveTime = 1.0f,
                 flameMaskMoveTime = 1.0f;

    public Anims.Modes flameMoveMode = Anims.Modes.EaseInOut,
                       flameMaskMoveMode = Anims.Modes.EaseInOut;
    
    public float animTimeBackground;
    public Anims.Modes animModeBackground;
    public AnimationCurve animCurveBackground;

    public float delayBackgroundToCards;

    /// <summary>
    /// Card 0 starts at minus this angle and card 1 at plus it, so the two spin in opposite
    /// directions; 1080 gives each card three full turns before it reaches its angEndCards
    /// component.
    /// </summary>
    public float angStartCards = 1080;
    /// <summary>
    /// For this and the two vectors below, x belongs to cards[0] and y to cards[1]; with the
    /// defaults of -800 and 800, the cards slide in along local x from opposite sides.
    /// </summary>
    public Vector2 angEndCards = new Vector2(0, 0);
    public Vector2 posStartCards = new Vector2(-800, 800);
    public Vector2 posEndCards = new Vector2(0, 0);
    public Anims.Modes moveModeCards = Anims.Modes.Linear;

    [Title("Cards")]
    public float fxSplashDelay;

    public float delayPerCard, 
                 animTimeCards;
    public Anims.Modes animModeCards;
    public AnimationCurve animCurveCards;

    public float delayCardsToNumbers;

    [Title("Numbers")]
    public float delayPerNumber,
                 animTimeNumbers;
    public Anims.Modes animModeNumbers;
    public AnimationCurve animCurveNumbers;

    public float delayNumbersToLetters;

    [Title("Letters")]
    public Vector2 letterScaleRange = new Vector2(3.0f, 1.0f);
    public float delayPerLetter,
                 animTimeLetters;
    public Anims.Modes animModeLetters;
    public AnimationCurve animCurveLetters;

    [Title("Tether")]
    public float delayLettersToLogo;

    public UnityEngine.UI.Image tetherLogo;
    public float startDelay;
    public float logoFadeInTime;
    public Anims.Modes logoFadeInMode = Anims.Modes.EaseInOut;

    /// <summary>
    /// x and y are the logo's starting and end uniform scale, applied alongside its fade.
    /// </summary>
    public Vector2 logoScaleRange = Vector2.one;
    public float logoScaleTime = 1.0f;
    public Anims.Modes logoScaleMode = Anims.Modes.EaseInOut;

    void Start() {
        startAnim();
    }

    [Button(ButtonSizes.Large)]
    private void startAnim() {
        background.localScale = Vector3.zero;
        var cardsLen = cards.Length;
        for (var a = 0; a < cardsLen; a++) {
            cards[a].localScale = Vector3.zero;
        }
        var numLen = numbers.Length;
        for (var a = 0; a < numLen; a++) {
            numbers[a].localScale = Vector3.zero;
        }
        var letLen = letters.Length;
        for (var a = 0; a < letLen; a++) {
            letters[a].localScale = Vector3.zero;
        }

        fxParent.Deactivate();

        tetherLogo.color = Colors.white(0);

        StartCoroutine(animateAll());
    }

    private IEnumerator animateCards() {
        // The cards are shown at full scale at once, so their entrance comes only from position
        // and rotation.
        cards[0].gameObject.Activate();
        cards[1].gameObject.Activate();
        cards[0].localScale = Vector3.one;
        cards[1].localScale = Vector3.one;
        StartCoroutine(Anims.interp(animTimeCards, 0, Anims.Modes.Linear, (pct) => {
            // Position uses pct remapped by moveModeCards, while rotation below uses the raw
            // linear pct. For example, at pct 0.5 card 0 sits at angle lerp(-1080, 0, 0.5) = -540,
            // whatever moveModeCards is.
            var animPct = Anims.getPct(pct, 1.0f, moveModeCards);

            cards[0].transform.localPosition = new Vector3(
                Mathf.Lerp(posStartCards.x, posEndCards.x, animPct),
                0,
                0
            );
            cards[0].transform.localEulerAngles = new Vector3(
                0,
                0,
                Mathf.Lerp(-angStartCards, angEndCards.x, pct)
            );

            cards[1].transform.localPosition = new Vector3(
                Mathf.Lerp(posStartCards.y, posEndCards.y, animPct),
                0,
                0
            );
            cards[1].transform.localEulerAngles = new Vector3(
                0,
                0,
                Mathf.Lerp(angStartCards, angEndCards.y, pct)
            );
        }));

        // The interp above is started, not awaited, so this delay counts from the start of the
        // card motion, and the splash can fire mid-flight or after landing depending on
        // fxSplashDelay against animTimeCards.
        yield return new WaitForSeconds(fxSplashDelay);

        AudioModel.TriggerImpact(AudioModel.Impact.Light);
        fxParent.Activate();
    }

    private IEnumerator animateAll() {
        yield return new WaitForSeconds(startDelay);

        // Flame, mask and background all start in the same frame, and each runs for its own time.
        StartCoroutine(Anims.localMove(flameImage, flamePosStart, flamePosEnd, flameMoveTime, 0, flameMoveMode));
        StartCoroutine(Anims.localMove(flameMask, flameMaskPosStart, flameMaskPosEnd, flameMaskMoveTime, 0, flameMaskMoveMode));

        StartCoroutine(Anims.scale(background, 0, 1, animTimeBackground, 0, animModeBackground, () => {
        }, animCurveBackground));

        // Counts from the start of the background scale, not its end.
        yield return new WaitForSeconds(delayBackgroundToCards);

        // animate in cards
        StartCoroutine(animateCards());
        
        // Counts from the moment animateCards was started, not from when the cards land.
        yield return new WaitForSeconds(delayCardsToNumbers);

        // animate in numbers
        var len = numbers.Length;
        for (var a = 0; a < len; a++) {
            // wait before all numbers after the first one
            if (a > 0) {
                // Number a starts a × delayPerNumber after the first, so with 4 numbers and 0.1 s
                // the last starts at 0.3 s; the loop does not wait for it to finish before
                // delayNumbersToLetters begins.
                yield return new WaitForSeconds(delayPerNumber);
            }

            StartCoroutine(Anims.scale(numbers[a], 0, 1,
                                       animTimeNumbers,
                                       0,
                                       animModeNumbers,
                                       null,
                                       animCurveNumbers));
            
            AudioModel.TriggerImpact(AudioModel.Impact.Light);
        }

        yield return new WaitForSeconds(delayNumbersToLetters);

        // animate in letters
        len = letters.Length;
        for (var a = 0; a < len; a++) {
            // wait before all letters after the first one
            if (a > 0) {
                yield return new WaitForSeconds(delayPerLetter);
            }

            // Same stagger as the numbers, but each letter scales from letterScaleRange.x down to
            // letterScaleRange.y.
            StartCoroutine(Anims.scale(letters[a],
                                       letterScaleRange.x,
                                       letterScaleRange.y,
                                       animTimeLetters,
                                       0,
                                       animModeLetters,
                                       null,
                                       animCurveLetters));
            
            AudioModel.TriggerImpact(AudioModel.Impact.Light);
        }

        yield return new WaitForSeconds(delayLettersToLogo);

        // fade in logo and anim
        StartCoroutine(Anims.fadeIn(tetherLogo, logoFadeInTime, 0, logoFadeInMode));
        // The logo's fade and scale begin together; neither is awaited, so the coroutine ends here
        // while both are still running.
        StartCoroutine(Anims.scale(tetherLogo.transform,
                                   logoScaleRange.x,
                                   logoScaleRange.y,
                                   logoScaleTime,
                                   0,
                                   logoScaleMode));
    }
}
