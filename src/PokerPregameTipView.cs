/*
 * Plays a repeating tutorial in which a pointer image presses, drags between paired positions and
 * lifts, while three text prompts fade in and out one after another. show activates the object and
 * starts beginAnim, which waits animStartDelay and then runs tipRepeats cycles. Each cycle resets
 * the stage with initStage, starts animateHand without waiting for it, and waits on animateText,
 * so the text sequence alone sets the length of a cycle. After the last cycle beginAnim calls
 * hide, which stops every coroutine this component started and deactivates the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PokerPregameTipView : MonoBehaviour {
    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awoken instance.
    /// </summary>
    public static PokerPregameTipView instance;
    
    /// <summary>
    /// Number of tip cycles; zero or a negative value skips the loop, so the view hides right after
    /// animStartDelay.
    /// </summary>
    public int tipRepeats = 5;
    
    public float animStartDelay = 2.0f;
    
    /// <summary>
    /// Duration of the hand rotation for both the press and the release.
    /// </summary>
    public float handTapTime = 0.4f;
    /// <summary>
    /// Angle of the lifted hand; a press rotates from here to zero and a release rotates back.
    /// </summary>
    public Vector3 handRotateStart = new Vector3(0, 0, 20);
    public Anims.Modes handRotateMode = Anims.Modes.EaseOut;
    /// <summary>
    /// How long animateTap waits after the press begins before the drag starts.
    /// </summary>
    public float tapHoldDelay = 0.5f;
    public float handMoveTime = 0.5f;
    
    public float fadeTime = 0.5f;
    /// <summary>
    /// Each text's hold time is counted from the start of its fade-in until the next text is
    /// triggered.
    /// </summary>
    public float tapTextShowDelay = 3.0f;
    public float scoreTextShowDelay = 4.0f;
    public float sharedTextShowDelay = 3.0f;
    /// <summary>
    /// Offset of each following text's fade-in, so it overlaps the previous text's fade-out.
    /// </summary>
    public float textDelay = 0.3f;
    
    public GameObject tapText;
    public GameObject scoreText;
    public GameObject sharedText;
    
    public Transform pointerMover;
    public Transform pointerSpinner;
    
    public Transform[] pointerPositions;
    public Transform pointerPos1;
    public Transform pointerPos2;
    public Transform pointerPos3;
    public Transform pointerPos4;
    
    public Image pointerPressed;
    public Image pointer;
    
    void Awake() {
        instance = this;
        // Starts inactive so nothing shows until show is called.
        gameObject.Deactivate();
    }

    public void hide() {
        // Stops the loop, the unawaited hand sequence and every fade this component started.
        this.StopAllCoroutines();

        gameObject.Deactivate();
    }

    public void show() {
        gameObject.Activate();
        
        StartCoroutine(beginAnim());
    }
    
    /// <summary>
    /// Puts the pointer at its local origin and lifted angle, hides every image and text, and
    /// activates the texts so their fades can run. It runs before every cycle, so a cycle never
    /// starts from the end state of the previous one.
    /// </summary>
    void initStage() {
        pointer.gameObject.Activate();
        
        pointerMover.transform.localPosition = Vector3.zero;
        pointerSpinner.transform.eulerAngles = handRotateStart;
        
        pointer.Hide();
        pointerPressed.Hide();
        
        tapText.Hide();
        scoreText.Hide();
        sharedText.Hide();
        
        tapText.Activate();
        scoreText.Activate();
        sharedText.Activate();
    }

    IEnumerator beginAnim() {
        initStage();
        
        yield return new WaitForSeconds(animStartDelay);
        
        // For example, tipRepeats 5 runs the body with remain set to 5, 4, 3, 2 and 1.
        for (int remain = tipRepeats; remain > 0; remain--) {
            initStage();
            
            // Not awaited, so the hand runs alongside the texts and does not hold up the loop.
            StartCoroutine(animateHand());
            
            // With the default delays a cycle waits 3 + 4 + 3 seconds, plus the awaited fade-out
            // of sharedText.
            yield return animateText();
        }
        
        hide();
    }

    IEnumerator animateText() {
        StartCoroutine(Anims.fadeIn(tapText, fadeTime, 0, Anims.Modes.EaseInOut, null));

        yield return new WaitForSeconds(tapTextShowDelay);
        
        // The tap text fades out while the score text fades in textDelay later, giving a
        // cross-fade.
        StartCoroutine(Anims.fadeOut(tapText, fadeTime, 0, Anims.Modes.EaseInOut, null));
        StartCoroutine(Anims.fadeIn(scoreText, fadeTime, textDelay, Anims.Modes.EaseInOut, null));

        yield return new WaitForSeconds(scoreTextShowDelay);
        
        StartCoroutine(Anims.fadeOut(scoreText, fadeTime, 0, Anims.Modes.EaseInOut, null));
        StartCoroutine(Anims.fadeIn(sharedText, fadeTime, textDelay, Anims.Modes.EaseInOut, null));

        yield return new WaitForSeconds(sharedTextShowDelay);
        
        // This last fade is awaited, so the cycle ends only after the shared text has faded out.
        yield return Anims.fadeOut(sharedText, fadeTime, 0, Anims.Modes.EaseInOut, null);
    }
    
    /// <summary>
    /// Snaps the mover to the first position and fades the pointer in. For each pair i and i+1 it
    /// presses, drags to i+1, releases, and moves on to i+2. The positions must come in pairs and
    /// there must be at least two of them, because index i+1 is read on every pass.
    /// </summary>
    IEnumerator animateHand() {
        this.pointerMover.position = pointerPositions[0].position;
        
        StartCoroutine(Anims.fadeIn(pointer, 0.3f, 0, Anims.Modes.EaseInOut, null));
        
        for (int i = 0; i < pointerPositions.Length; i += 2) {
            yield return animateTap(true);
        
            yield return animateMove(pointerPositions[i].position, pointerPositions[i + 1].position);
            
            yield return animateTap(false);

            // The index wraps past the end. With 4 positions, i = 0 leads to 2 and i = 2 gives (4)
            // % 4 = 0, so the hand returns to the start.
            int nextPosIndex = (i + 2) % pointerPositions.Length;
            yield return animateMove(pointerPositions[i + 1].position, pointerPositions[nextPosIndex].position);
        }
        
        yield return Anims.fadeOut(pointer, 0.3f, 0, Anims.Modes.EaseInOut, null);
    }

    /// <summary>
    /// A press rotates the spinner to zero and fades in the pressed image after 75% of handTapTime,
    /// which is 0.3 s with the defaults. It returns after tapHoldDelay. A release reverses the
    /// rotation, fades the pressed image out and returns after half of handTapTime, so the next
    /// move overlaps the end of the lift.
    /// </summary>
    IEnumerator animateTap(bool tapDown) {
        if (tapDown) {
            StartCoroutine(Anims.rotate(pointerSpinner, handRotateStart, Vector3.zero, handTapTime, 0, handRotateMode));
            StartCoroutine(Anims.fadeIn(pointerPressed, 0.2f, handTapTime * 0.75f, Anims.Modes.EaseInOut, null));
            yield return new WaitForSeconds(tapHoldDelay);
        }
        else {
            StartCoroutine(Anims.rotate(pointerSpinner, Vector3.zero, handRotateStart, handTapTime, 0, handRotateMode));
            StartCoroutine(Anims.fadeOut(pointerPressed, 0.2f, 0, Anims.Modes.EaseInOut, null));
            yield return new WaitForSeconds(handTapTime * 0.5f);
        }
    }

    IEnumerator animateMove(Vector3 pos1, Vector3 pos2) {
        var mode = Anims.Modes.EaseInOut;
        // Awaited, so each move finishes before the next tap or move begins.
        yield return Anims.move(pointerMover, pos1, pos2, handMoveTime, 0, mode);
    }
}
