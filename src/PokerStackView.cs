/*
 * Drives per-frame cues on a card stack: a spotlight whose alpha eases in and out, and a hint
 * arrow. Update runs updateSpot and then updateHintArrow every frame. When holdHintActive is set,
 * the arrow follows a hold timer set through enableActiveArrow. Otherwise it appears after a
 * countdown started by updateHint, then fades in and slides. A null spotlight or hintArrow
 * switches that cue off, and showFlare slides the flare on its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class PokerStackView : MonoBehaviour {
    public Transform flare;

    public float hintArrowMaxAlpha = 0.2f;
    public float hintArrowFadeTime = 0.5f;
    
    public float hintMoveDist = -75;
    public float hintMoveTime = 0.666f;
    public Anims.Modes hintMoveMode = Anims.Modes.EaseOut;

    public Vector2 flareDist = new Vector2(-400, 400);
    public float flareTime = 0.5f;
    public Anims.Modes flareMode = Anims.Modes.Linear;

    public CardStack stack;
    
    public Image hintArrow;
    public Image spotlight;
    
    /// <summary>
    /// Cached in Awake only when hintArrow is assigned; updateHintHolding uses it.
    /// </summary>
    private Transform hintArrowTransform;
    public Vector3 hintArrowHoldMin;
    public Vector3 hintArrowHoldMax;

    public float hintMoveDelay;
    
    public float showHintDelay = 0.8f;
    
    /// <summary>
    /// Countdown to showing the arrow; a positive value means a show is pending, and the Update
    /// path decrements it.
    /// </summary>
    private float showHintTime;
    /// <summary>
    /// Handle of a running fade-out, kept so a re-enable can stop it before its callback disables
    /// the arrow.
    /// </summary>
    private Coroutine hintFadeRoutine;

    public float spotlightAlphaMax = 0.25f;
    public bool spotlightActive;
    public float spotlightTimeMax = 1;
    private float spotlightTime;
    
    public bool holdHintActive;
    private bool isHoldActive;
    /// <summary>
    /// Grows while the hold is active and shrinks otherwise. It drives both the arrow's fade and
    /// its move.
    /// </summary>
    private float holdActiveTime;

    void Awake() {
        if (hintArrow != null) {
            this.hintArrowTransform = hintArrow.transform;
        }
    }
    
    public void showFlare() {
        // Slides the flare along local up from flareDist.x to flareDist.y, which is -400 to 400
        // with the defaults.
        StartCoroutine(Anims.localMove(flare, Vector3.up * flareDist.x, Vector3.up * flareDist.y, flareTime, 0, flareMode));
    }

    /// <summary>
    /// A non-animated call resets the hold timer to zero, so the arrow starts again from the
    /// beginning of its fade and move.
    /// </summary>
    public void enableActiveArrow(bool enabled, bool animated = true) {
        this.isHoldActive = enabled;
        
        if (!animated) {
            this.holdActiveTime = 0;
        }
    }
    
    /// <summary>
    /// Enabling a disabled arrow schedules it to appear after showHintDelay. Disabling a visible
    /// arrow fades it to transparent and disables it in the callback. When the state already
    /// matches, a disable clears any pending show. An enable that arrives during a fade-out stops
    /// that fade and fades the arrow back up to hintArrowMaxAlpha. Without animation the arrow is
    /// set directly and any pending show is cancelled.
    /// </summary>
    public void updateHint(bool enabled, bool animated) {
        if (hintArrow == null) {
            this.showHintTime = 0;
            return;
        }
        
        if (animated) {
            if (enabled && !hintArrow.enabled) {
                showHintTime = showHintDelay;
                hintArrow.enabled = false;
            } 
            else if (!enabled && hintArrow.enabled) {
                showHintTime = 0;
                hintFadeRoutine = StartCoroutine(Anims.color(hintArrow, Colors.white(0), hintArrowFadeTime, 0, Anims.Modes.EaseInOut, () => {
                    hintArrow.enabled = false;
                    hintFadeRoutine = null;
                }));
            }   
            else {
                if (!enabled) {
                    showHintTime = 0;
                }
                else if (hintFadeRoutine != null) {
                    StopCoroutine(hintFadeRoutine);
                    hintFadeRoutine = null;
                    StartCoroutine(Anims.color(hintArrow, Colors.white(hintArrowMaxAlpha), hintArrowFadeTime, 0, Anims.Modes.EaseInOut));
                }
                hintArrow.enabled = enabled;
            }
        }
        else {
            hintArrow.enabled = enabled;
            showHintTime = 0;
        }
    }

    void updateHintHolding() {
        if (isHoldActive) {
            // After a release has driven the timer below zero, a new hold restarts it from zero so
            // the fade begins at once.
            if (holdActiveTime < 0) {
                holdActiveTime = 0;
            }
            holdActiveTime += Time.deltaTime;
        }
        else {
            // On release the timer is capped at hintMoveTime, so the reverse starts right away.
            // After a 3 s hold it drops to 0.666 and counts down from there.
            if (holdActiveTime > hintMoveTime) {
                holdActiveTime = hintMoveTime;
            }
            holdActiveTime -= Time.deltaTime;
        }

        // Both fractions are clamped to 0 to 1. The fade uses hintArrowFadeTime and the move uses
        // hintMoveTime, so the two can finish at different moments.
        var fadePct = Mathf.Clamp01(Anims.getPct(holdActiveTime, hintArrowFadeTime, Anims.Modes.EaseIn));
        
        var movePct = Mathf.Clamp01(Anims.getPct(holdActiveTime, hintMoveTime, hintMoveMode));
        
        this.hintArrow.color = Colors.white(hintArrowMaxAlpha * fadePct);
        hintArrowTransform.localPosition = Vector3.LerpUnclamped(hintArrowHoldMin, hintArrowHoldMax, movePct);
    }
    
    void updateHintArrow() {
        if (hintArrow == null) {
            this.showHintTime = 0;
            return;
        }

        // The hold mode returns early, so the delayed-show countdown does not advance while it is
        // active.
        if (holdHintActive) {
            updateHintHolding();
            return;
        }
        
        if (showHintTime > 0) {
            showHintTime -= Time.deltaTime;
            // When the countdown reaches zero, the arrow is enabled at zero alpha and faded up to
            // hintArrowMaxAlpha. After hintMoveDelay it slides from hintMoveDist along up back to
            // its origin; with -75 it rises 75 units into place.
            if (showHintTime <= 0) {
                hintArrow.enabled = true;
                
                hintArrow.color = Colors.white(0);
                StartCoroutine(Anims.color(hintArrow, Colors.white(hintArrowMaxAlpha), hintArrowFadeTime, 0, Anims.Modes.EaseInOut));

                var parenRt = (RectTransform) hintArrow.transform.parent;
                var startPos = Vector3.zero;
                var endPos = Vector3.up * hintMoveDist;
                
                StartCoroutine(Anims.localMove(hintArrow.transform, endPos, startPos, hintMoveTime, hintMoveDelay, hintMoveMode));
            }
        }
    }

    /// <summary>
    /// Enabling jumps spotlightTime to its maximum, so the spotlight appears at full strength at
    /// once. Disabling keeps the current time, so it fades out over up to spotlightTimeMax.
    /// </summary>
    public void enableSpot(bool enable) {
        spotlightActive = enable;

        if (enable) {
            spotlightTime = spotlightTimeMax;
        }
    }

    void updateSpot() {
        if (spotlight == null) {
            return;
        }

        if (spotlightActive) {
            // spotlightTime stays within 0 to spotlightTimeMax. The eased fraction, scaled by
            // spotlightAlphaMax, becomes the alpha, and the image is disabled once that fraction
            // is zero.
            spotlightTime = Mathf.Min(spotlightTimeMax, spotlightTime + Time.deltaTime);
        }
        else {
            spotlightTime = Mathf.Max(0, spotlightTime - Time.deltaTime);
        }

        var alphaPct = Anims.getPct(spotlightTime, spotlightTimeMax, Anims.Modes.EaseInOut);
        
        spotlight.color = Colors.alpha(spotlight.color, alphaPct * spotlightAlphaMax);
        spotlight.enabled = alphaPct > 0;
    }
    
    void Update() {
        updateSpot();
        updateHintArrow();
    }
}
