/*
 * Shows an animated tutorial overlay for aiming a shot. A hand pointer presses on an aim cursor
 * and drags away from it, an arrow moves the opposite way, and a line joins the cursor and the
 * arrow; the hand then either releases to shoot or drags back to cancel. Awake stores a static
 * instance and deactivates the object. show activates it and starts beginAnim, and hide stops
 * every coroutine and deactivates it again. beginAnim runs animateShoot and then animateCancel
 * tipRepeats times, calling initStage before each so that every demonstration starts from the same
 * reset layout.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

using Sirenix.OdinInspector;

public class GolfPregameTipView : MonoBehaviour {
    /// <summary>
    /// Holds whichever instance ran Awake most recently; nothing here clears it.
    /// </summary>
    public static GolfPregameTipView instance;
    
    /// <summary>
    /// Number of shoot-and-cancel pairs to play; 0 or less plays none.
    /// </summary>
    public int tipRepeats = 5;

    public Text dragText, dragCancelText, shootText, cancelText;

    public float animStartDelay = 2.0f,
                 dragStartDelay = 0.667f,
                 handRotateTime = 0.5f,
                 handRotateDelay = 2.0f;

    /// <summary>
    /// Euler angles for the lifted hand; a press rotates it to zero and a release rotates it back
    /// here.
    /// </summary>
    public Vector3 handRotateStart = new Vector3(0, 0, 20);

    public Anims.Modes handRotateMode = Anims.Modes.EaseOut;

    public float handDragTime = 2.0f,
                 handCancelTime = 1.0f;

    public Anims.Modes handDragMode = Anims.Modes.EaseOut,
                       handCancelMode = Anims.Modes.EaseOut;

    /// <summary>
    /// The hand and the arrow each move this far on both axes in opposite directions, so they end 2
    /// × handDragDist apart on each axis.
    /// </summary>
    public float handDragDist = 150;
    
    /// <summary>
    /// dragHoldDelay counts from the start of the drag, so the hand holds still for dragHoldDelay
    /// minus handDragTime, which is 4 - 2 = 2 s with the defaults.
    /// </summary>
    public float dragHoldDelay = 4.0f,
                 dragCancelDelay = 2.0f,
                 postDragDelay = 1.0f,
                 postReleaseFade = 1.0f;

    public Transform pointerMover;
    public SpriteRenderer pointerPressed, pointer, aimCursor, aimArrow;
    public LineRenderer aimLine;

    void Awake() {
        GolfPregameTipView.instance = this;
        // The overlay stays hidden until show is called.
        gameObject.Deactivate();
    }

    public void hide() {
        StopAllCoroutines();
        gameObject.Deactivate();
    }

    public void show() {
        // The object is activated before StartCoroutine because Unity cannot start a coroutine on
        // an inactive object.
        gameObject.Activate();
        StartCoroutine(beginAnim());
    }

    void Update() {
        
    }

    private void initStage() {
        aimCursor.gameObject.Activate();
        aimLine.gameObject.Deactivate();
        aimArrow.gameObject.Deactivate();
        pointer.gameObject.Activate();

        // The mover returns to the origin, and the pointer's world rotation is reset to the lifted
        // pose.
        pointerMover.transform.localPosition = Vector3.zero;
        pointer.transform.eulerAngles = handRotateStart;
        
        // Elements are activated first and then hidden, so they are present but invisible until
        // their fade-ins.
        pointer.Hide();
        aimCursor.Hide();
        pointerPressed.Hide();

        dragText.Hide();
        shootText.Hide();
        dragCancelText.Hide();
        cancelText.Hide();
    }

    private IEnumerator beginAnim() {
        initStage();

        // initStage runs before this wait so nothing shows during the opening delay, and it runs
        // again inside the loop because each demonstration leaves elements moved and faded.
        yield return new WaitForSeconds(animStartDelay);

        for (var remain = tipRepeats; remain > 0; remain--) {
            initStage();
            // Yielding the nested coroutines keeps the shoot and cancel demonstrations strictly in
            // sequence.
            yield return animateShoot();
            initStage();
            yield return animateCancel();
        }
    }

    private IEnumerator animateShoot() {
        StartCoroutine(Anims.fadeIn(dragText, 1, 0, Anims.Modes.EaseInOut));

        yield return new WaitForSeconds(dragStartDelay);

        // animate in
        StartCoroutine(Anims.fadeIn(pointer, 0.2f, 0));

        StartCoroutine(Anims.rotate(pointer.transform,
                                    handRotateStart,
                                    Vector3.zero,
                                    handRotateTime,
                                    0,
                                    handRotateMode));

        // These start 0.1 s before the rotation ends; with handRotateTime at 0.5 they begin at 0.4
        // s.
        StartCoroutine(Anims.fadeIn(pointerPressed, 0.2f, handRotateTime - 0.1f));

        StartCoroutine(Anims.fadeIn(aimCursor, 0.2f, handRotateTime - 0.1f));

        // Counts from the start of the rotation.
        yield return new WaitForSeconds(handRotateDelay);

        var arrowPos = new Vector3(handDragDist, handDragDist, 0);
        var handPos = new Vector3(-handDragDist, -handDragDist, 0);

        StartCoroutine(Anims.interp(handDragTime, 0, handDragMode, (pct) => {
            // LerpUnclamped leaves any pct outside 0–1 unclamped.
            pointerMover.localPosition = Vector3.LerpUnclamped(Vector3.zero,
                                                               handPos,
                                                               pct);

            aimArrow.transform.localPosition = Vector3.LerpUnclamped(Vector3.zero,
                                                                     arrowPos,
                                                                     pct);

            // The line is refreshed after both ends have moved, so it stays joined to the cursor
            // and the arrow.
            updateAimLine();
        },
        (pct) => {
            // The arrow and line are switched on from the second callback, not at the start of
            // this method.
            aimArrow.gameObject.Activate();
            aimLine.gameObject.Activate();
        }));

        // dragText fades out from halfway through the drag, and shootText starts fading in
        // handDragTime - 1 s in; with the defaults that is 1 s, so it is fully in as the drag ends
        // at 2 s.
        StartCoroutine(Anims.fadeOut(dragText, 0.5f, handDragTime * 0.5f, Anims.Modes.EaseInOut));
        StartCoroutine(Anims.fadeIn(shootText, 1, handDragTime - 1, Anims.Modes.EaseInOut));

        yield return new WaitForSeconds(dragHoldDelay);

        // release
        StartCoroutine(Anims.rotate(pointer.transform,
                                    Vector3.zero,
                                    handRotateStart,
                                    handRotateTime,
                                    0,
                                    handRotateMode));

        // The arrow and line are switched off only after the pressed sprite has faded.
        StartCoroutine(Anims.fadeOut(pointerPressed, 0.2f, 0, Anims.Modes.EaseIn, () => {
            aimArrow.gameObject.Deactivate();
            aimLine.gameObject.Deactivate();
        }));

        yield return new WaitForSeconds(postReleaseFade);

        // animate out
        StartCoroutine(Anims.fadeOut(aimCursor, 0.3f, 0));
        StartCoroutine(Anims.fadeOut(pointer, 0.3f, 0.3f));
        StartCoroutine(Anims.fadeOut(shootText, 0.3f, 0.6f));
        
        // The last fade ends 0.9 s after these start, so a shorter postDragDelay lets the next
        // initStage run while those fades are still in progress.
        yield return new WaitForSeconds(postDragDelay);
    }

    private IEnumerator animateCancel() {
        // Matches animateShoot up to the hold, then drags back to the origin before releasing, and
        // uses the cancel texts.
        StartCoroutine(Anims.fadeIn(dragCancelText, 1, 0, Anims.Modes.EaseInOut));

        yield return new WaitForSeconds(dragStartDelay);

        // animate in
        StartCoroutine(Anims.fadeIn(pointer, 0.2f, 0));

        StartCoroutine(Anims.rotate(pointer.transform,
                                    handRotateStart,
                                    Vector3.zero,
                                    handRotateTime,
                                    0,
                                    handRotateMode));

        StartCoroutine(Anims.fadeIn(pointerPressed, 0.2f, handRotateTime - 0.1f));

        StartCoroutine(Anims.fadeIn(aimCursor, 0.2f, handRotateTime - 0.1f));

        yield return new WaitForSeconds(handRotateDelay);

        var arrowPos = new Vector3(handDragDist, handDragDist, 0);
        var handPos = new Vector3(-handDragDist, -handDragDist, 0);

        StartCoroutine(Anims.interp(handDragTime, 0, handDragMode, (pct) => {
            pointerMover.localPosition = Vector3.LerpUnclamped(Vector3.zero,
                                                               handPos,
                                                               pct);

            aimArrow.transform.localPosition = Vector3.LerpUnclamped(Vector3.zero,
                                                                     arrowPos,
                                                                     pct);

            updateAimLine();
        },
        (pct) => {
            aimArrow.gameObject.Activate();
            aimLine.gameObject.Activate();
        }));

        StartCoroutine(Anims.fadeOut(dragCancelText, 0.5f, handDragTime * 0.5f, Anims.Modes.EaseInOut));
        StartCoroutine(Anims.fadeIn(cancelText, 1, handDragTime - 1, Anims.Modes.EaseInOut));

        yield return new WaitForSeconds(dragHoldDelay);

        // undo
        StartCoroutine(Anims.interp(handCancelTime, 0, handCancelMode, (pct) => {
            pointerMover.localPosition = Vector3.LerpUnclamped(Vector3.zero,
                                                               handPos,
                                                               1 - pct);

            aimArrow.transform.localPosition = Vector3.LerpUnclamped(Vector3.zero,
                                                                     arrowPos,
                                                                     1 - pct);

            updateAimLine();
        },
        null,
        () => {
            aimArrow.gameObject.Deactivate();
            aimLine.gameObject.Deactivate();
        }));

        // Counts from the start of the undo, so the release follows dragCancelDelay seconds later.
        yield return new WaitForSeconds(dragCancelDelay);

        // release
        StartCoroutine(Anims.rotate(pointer.transform,
                                    Vector3.zero,
                                    handRotateStart,
                                    handRotateTime,
                                    0,
                                    handRotateMode));

        StartCoroutine(Anims.fadeOut(pointerPressed, 0.2f, 0, Anims.Modes.EaseIn, () => {
            aimArrow.gameObject.Deactivate();
            aimLine.gameObject.Deactivate();
        }));

        yield return new WaitForSeconds(postReleaseFade);

        // animate out
        StartCoroutine(Anims.fadeOut(aimCursor, 0.3f, 0));
        StartCoroutine(Anims.fadeOut(pointer, 0.3f, 0.3f));
        StartCoroutine(Anims.fadeOut(cancelText, 0.3f, 0.6f));
        
        yield return new WaitForSeconds(postDragDelay);
    }

    private void updateAimLine() {
        // Point 0 follows the cursor and point 1 follows the arrow, both read as world positions.
        aimLine.SetPosition(0, aimCursor.transform.position);
        aimLine.SetPosition(1, aimArrow.transform.position);
    }
}
