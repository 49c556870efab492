/*
 * Drives one on-screen playing card: pointer input, dragging, dropping onto a stack, flips,
 * highlights and short motion effects, all coordinated through the `state` field. Input handlers
 * consult `gameDelegate` before acting, and the public `pickup`, `drag` and `drop` methods put the
 * card into motion. `Update` dispatches on `state` to per-frame updaters for springing, throwing,
 * dragging, shaking and shifting. Flips, bounces, tear-drop arcs and drop-and-flip run as
 * `Anims.interp` coroutines instead. The drop paths share `dropTarget`, `dropVel`, `dropAngles`,
 * `dropDelay` and `dropDone`. Most drop paths end in `finishDrop`, which makes the card `Static`
 * and parents it to its stack's `cardTransform`.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public partial class PlayingCard : MonoBehaviour, IBeginDragHandler, IPointerEnterHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, IPointerDownHandler {
    /// <summary>
    /// Card data shown by this view; `setModel` copies its text onto `frontText` and the GameObject
    /// name.
    /// </summary>
    public Card model = null;
    public Transform mTransform = null;
    /// <summary>
    /// Logical face state. `showFace`, `hideFace` and `dropAndFlip` set it before any animation
    /// runs, so a second call during a flip returns early.
    /// </summary>
    public bool faceUp = true;
    public bool moveable = true;
    /// <summary>
    /// Requested raycast state. It is combined with the `raycastDisabled` veto in
    /// `activateRaycasts`.
    /// </summary>
    public bool raycastActive = true;
    /// <summary>
    /// Selects the per-frame updater in `Update`. It changes through `setState`, which also resets
    /// `dropDone` and `smearDrag` where needed.
    /// </summary>
    public CardState state = CardState.Static;
    public CardStack originStack = null;

    public Image front = null;
    public GameObject shadow = null;
    private Image shadowImage = null;
    /// <summary>
    /// True while a shadow fade coroutine is running. It stops a second fade from starting, and
    /// makes `updateShadow` continue the fade instead of snapping the shadow off.
    /// </summary>
    private bool shadowFading = false;

    public Text frontText = null;
    public Image back = null;
    /// <summary>
    /// `Update` only runs per-frame code for `DroppingToStack`, `Moving`, `Thrown`, `Dragging`,
    /// `Shaking` and `Shifting`. `TearDropThrow` and `DropFlipping` are animated by coroutines and
    /// only mark the card as busy.
    /// </summary>
    public enum CardState : int {
        Static = 0,
        Flipping,
        Dragging,
        DroppingToStack,
        Moving,
        Thrown,
        TearDropThrow,
        DropFlipping,
        Shaking,
        BouncingToStack,
        BouncingToCard,
        Shifting
    }
    /// <summary>
    /// Offset added to the starting position at the peak of a shift.
    /// </summary>
    private static Vector3 shiftMax = new Vector3(0f, 30f, -30f);
    private static Anims.Modes shiftModeUp = Anims.Modes.EaseOut;
    private static Anims.Modes shiftModeDown = Anims.Modes.EaseOut;
    /// <summary>
    /// x is the rise time, y the hold time (overwritten by `startShift`), and z the fall time, all
    /// in seconds.
    /// </summary>
    private Vector3 shiftTimes = new Vector3(0.25f, 0.70f, 0.13f);

    /// <summary>
    /// A shake lasts 0.15 s and swings ±12 units horizontally. The sine runs at 60 rad/s, about 9.5
    /// Hz, so a shake is roughly 1.4 oscillations.
    /// </summary>
    private static float shakeMax = 0.15f;
    private static float shakeMag = 12f;
    private static float shakeSpeed = 60f;

    /// <summary>
    /// Starts at -1. `OnPointerEnter` or `OnBeginDrag` overwrite it with a touch `fingerId`, and it
    /// is passed to `Tools.getDragInputPos` to read the drag position.
    /// </summary>
    private int dragFinger = -1;
    /// <summary>
    /// Window after pickup in which releasing a dragged card on its own stack counts as a tap (see
    /// `drop`).
    /// </summary>
    private static float activeTapTime = 0.3f;
    public static float pickupTapTime = 0.3f;
    public static float pickupTapTimeFast = 0.2f;
    /// <summary>
    /// Copies the chosen value at call time. A later change to `pickupTapTime` or
    /// `pickupTapTimeFast` only takes effect after calling this again.
    /// </summary>
    public static void setPickupTapTimeFast(bool fast) {
        activeTapTime = fast ? pickupTapTimeFast : pickupTapTime;
    }
    /// <summary>
    /// Poll interval of the `updateHighlight` coroutine, so a highlight can outlive its expiry by
    /// up to this many seconds.
    /// </summary>
    public static float HighlightUpdateSetp = 0.2f;
    public static float HighlightTimeDefault = 2f;

    /// <summary>
    /// Target z while dragging. `updateDragHeight` ramps toward it over `dragVertTime2` seconds
    /// after pickup.
    /// </summary>
    public static float dragVertical = -30f;
    private float dragVertTime2 = 0.1f;
    /// <summary>
    /// Latches true the first time the card becomes moveable, so `setMoveable` reports only that
    /// first transition. `resetCard` clears it.
    /// </summary>
    public bool wasMoveable = false;
    /// <summary>
    /// External veto. While true, `activateRaycasts` never lets the `CanvasGroup` block raycasts.
    /// </summary>
    public bool raycastDisabled = false;

    /// <summary>
    /// Pooled object obtained from `VisibleCards` and parented under this card.
    /// </summary>
    private GameObject secondaryHighlight = null;
    private GameObject highlightObj = null;
    /// <summary>
    /// Absolute `timeSinceLevelLoad` at which the highlight expires.
    /// </summary>
    private float highlightTime = 0f;
    public bool highlightActive = false;
    private Color colorHighlight = new Color(1f, 1f, 0.95f);
    private Color colorImmobile = new Color(0.8f, 0.85f, 0.94f);
    private Color colorNormal = Colors.white(1f);

    public bool selected = false;
    private float shiftStart = 0f;
    private Vector3 shiftPosStart = Vector3.zero;
    private float shakeStart = 0f;
    private Vector3 shakePosStart = Vector3.zero;

    /// <summary>
    /// Card position minus pointer position, measured at pickup. Adding it back while dragging
    /// keeps the grab point under the pointer instead of centring the card.
    /// </summary>
    private Vector2 dragOffset = Vector2.zero;
    /// <summary>
    /// Velocity measured from drag frames. `drop` hands it to `dropVel` so a released card keeps
    /// its momentum.
    /// </summary>
    private Vector3 dragVel = Vector3.zero;
    private Vector3 lastDragPos = Vector3.zero;
    private float pickupTime = 0f;

    /// <summary>
    /// Z used for the drop target instead of the stack's value while `dropHeightActive` is true.
    /// </summary>
    public float dropHeight = 0f;
    public bool dropHeightActive = false;
    public bool smearDrag = false;
    /// <summary>
    /// Set once the throw velocity points toward the target. Overshoot detection only runs after
    /// this, so an initial upward launch away from the target does not end the throw.
    /// </summary>
    public bool dropThrownApproaching = false;
    /// <summary>
    /// Cleared when entering `DroppingToStack` or `Moving`. The updaters set it on arrival, and
    /// `finishDrop` then waits for `parentStack.canTransition`.
    /// </summary>
    public bool dropDone = false;
    private Vector3 dropVel = Vector3.zero;
    private Vector3 dropTarget = Vector3.zero;
    /// <summary>
    /// Plane through `dropTarget` whose normal points back toward the card's position when it was
    /// built. A negative distance means the card has passed the target.
    /// </summary>
    private Plane dropPlane;
    private Vector3 dropAngles = Vector3.zero;
    /// <summary>
    /// Seconds to wait before motion starts. The updaters count it down, and coroutine paths pass
    /// it as their start delay.
    /// </summary>
    public float dropDelay = 0;

    /// <summary>
    /// Upper bound on the frame time used by the throw physics, so a long frame cannot launch the
    /// card far past its target.
    /// </summary>
    public static float throwTimeDeltaMax = 0.333f;
    public static float throwTiltInterp = 0.333f;
    public static float throwTiltSpeedMin = 10f;
    public static float throwTiltSpeedMax = 100f;
    public static float throwTiltLeanMax = 0.8f;
    /// <summary>
    /// Z spin in degrees per second applied by `updateSpinTilt` during throws and bounces.
    /// </summary>
    public static float throwSpin = 1000f;
    public static float throwGravity = 5f;
    public static float throwGravityScale = 1f;
    /// <summary>
    /// Negative, so the friction term always opposes `dropVel`.
    /// </summary>
    public static float throwFriction = -10f;
    /// <summary>
    /// x and y are fractions of canvas width and height, and z is in raw units. For example x
    /// ranges from -0.6 to 0.6 times the canvas width.
    /// </summary>
    public static Vector3 throwJumpMin = new Vector3(-0.6f, 1f, -300f);
    public static Vector3 throwJumpMax = new Vector3(0.6f, 1.5f, -100f);
    public static Vector3 throwJumpMinSuper = new Vector3(-0.25f, 1f, -750f);
    public static Vector3 throwJumpMaxSuper = new Vector3(0.25f, 1.5f, -500f);
    /// <summary>
    /// Tilt trackers carried between frames by `updateSpinTilt`. `resetTilt` re-seeds them.
    /// </summary>
    private Vector3 tiltSideVel = Vector3.zero;
    private Vector3 tiltVel = Vector3.zero;
    private Vector3 tiltPos = Vector3.zero;
    private Vector3 tiltLook = Vector3.forward;

    /// <summary>
    /// Fraction of the tear-drop animation spent rising. With a 0.5 s duration, the card rises 150
    /// units for 0.125 s, then falls to its target for 0.375 s.
    /// </summary>
    private static float tearDropUpSplit = 0.25f;
    private static float tearDropSpeed = 0.5f;
    /// <summary>
    /// Two full turns that unwind to zero over the tear-drop.
    /// </summary>
    private static float tearDropSpin = 360f * 2f;
    private static float tearDropUp = 150f;
    private Vector3 tearDropStart = Vector3.zero;
    private Vector3 tearDropEnd = Vector3.zero;


    /// <summary>
    /// Every input handler calls this without a null check, so it must be assigned before any
    /// pointer event reaches the card.
    /// </summary>
    public ICardGameDelegate gameDelegate = null;


    /*
        //uses spring-ish force to move towards target after tossing
    */
    private static float springTimeDeltaMax = 0.333f;
    /// <summary>
    /// Speed below which the spring counts as settled.
    /// </summary>
    private static float springRestVel = 3f;
    /// <summary>
    /// Both force terms are divided by the clamped frame time and later multiplied by it again.
    /// Each frame therefore adds `offset × stiffness` to velocity and removes 80% of the old
    /// velocity, whatever the frame rate.
    /// </summary>
    private static Vector3 springStiffness3 = new Vector3(12f, 12f, 12f);
    private static Vector3 springDamping3 = new Vector3(-0.8f, -0.8f, -0.8f);
    /// <summary>
    /// Hard mode doubles z stiffness to 24 and raises damping so only 15% of velocity carries into
    /// the next frame. Soft mode restores 12 and 20%. Because these are static, the change applies
    /// to every card.
    /// </summary>
    public static void setSpringHardness(bool hard) {
        if (hard) {
            springStiffness3 = new Vector3(12f, 12f, 24f);
            springDamping3 = Vector3.one * -0.85f;
            return;
        }
        springStiffness3 = Vector3.one * 12f;
        springDamping3 = Vector3.one * -0.8f;
    }

    /// <summary>
    /// Flip duration, 0.225 s.
    /// </summary>
    private static float flipSpeed = 0.15f * 1.5f;
    private static Anims.Modes flipMode = Anims.Modes.EaseOut;

    /// <summary>
    /// Fraction of the bounce on each side of the midpoint during which the card holds still at the
    /// stack: from 0.4667 to 0.5333 of the animation.
    /// </summary>
    private static float bounceStall = 0.0333f;
    /// <summary>
    /// Speeds are in canvas diagonals per second: travelling one full diagonal at speed 1 takes 1
    /// s.
    /// </summary>
    private static float bounceStackSpeed = 1f;
    private static float bounceCardSpeed = 1.5f;
    private Vector3 bounceRot = new Vector3(0f, 0f, 360f);
    private Anims.Modes bounceStackMode = Anims.Modes.Linear;
    private Anims.Modes bounceCardMode = Anims.Modes.Linear;

    /// <summary>
    /// World-space size captured by `setBaseSize`. `scaleToSize` and the drag offset clamp divide
    /// or scale by it.
    /// </summary>
    private Vector2 baseSize = new Vector2();
    /// <summary>
    /// -1 means no forced sibling index. Otherwise `drop`, `dropAndFlip` and its flip callback
    /// place the card at this sibling index.
    /// </summary>
    private int forcedParentIndex = -1;
    /// <summary>
    /// Index reported by `stack.getIndex` when the card joins a stack. It is not refreshed
    /// elsewhere in this class.
    /// </summary>
    public int parentStackPosition = -1;
    public CardStack parentStack = null;
    /// <summary>
    /// When set, `drag` and `updateDragHeight` move this stack's transform instead of the card's,
    /// so a carried pile moves as one.
    /// </summary>
    public CardStack childStack = null;
    //for cards to be sorted withmath/numbers, otherwise sorted by suit only
    public static int CompareByValue(PlayingCard a, PlayingCard b) {
        // Delegates to the `Card` comparator, so sort order follows `Card` rules.
        return Card.CompareByValue(a.model, b.model);
    }
    //just card value, no suit
    public static int CompareByValueStrict(PlayingCard a, PlayingCard b) {
        return Card.CompareValueStrict(a.model, b.model);
    }
    public static int CompareByValueInverted(PlayingCard a, PlayingCard b) {
        // Negates the comparison to give the reverse of `CompareByValue` order.
        return -Card.CompareByValue(a.model, b.model);
    }
    /// <summary>
    /// Scale is the target size divided by `baseSize`. For example, a base of 100×140 and a target
    /// of 50×70 gives a scale of (0.5, 0.5).
    /// </summary>
    public void scaleToSize(Vector2 size) {
        mTransform.localScale = Vector3.one;
        Vector3 newScale = new Vector3(size.x, size.y, 1f);
        mTransform.localScale = new Vector3(newScale.x / baseSize.x, newScale.y / baseSize.y, 1f);
    }
    public void setBaseSize() {
        // Measured in world space, so the scale of the card and its parents at call time is baked
        // in.
        baseSize = mTransform.worldRect().size;
    }
    public Vector2 getSize() {
        // `mTransform` must be a `RectTransform`, otherwise the cast yields null. The local rect
        // ignores scale, unlike `baseSize`.
        RectTransform rTran = mTransform as RectTransform;
        return rTran.rect.size;
    }
    public Vector3 getPosition() {
        return mTransform.position;
    }

    //if we're facing the camera, show the front, otherwise show the back
    private bool setVisibleSide(Camera useCam = null) {
        Vector3 camPos;
        if (useCam != null) {
            camPos = useCam.transform.position;
        } else {
            // Falls back to `Camera.main` when no camera is passed.
            camPos = Camera.main.transform.position;
        }
        bool changed = false;
        //positive if facing camera
        //negative if face is hidden
        if (Vector3.Dot(camPos - front.transform.position, front.transform.forward) < 0f) {
            if (!front.gameObject.activeSelf) {
                //if we've switched into visible face, activate the shadow
                front.gameObject.SetActive(true);
                updateShadow();
                back.gameObject.SetActive(false);
                changed = true;
            }
        } else if(front.gameObject.activeSelf) {
            //if we've switched from visible face to hidden face, deactivate the shadow
            front.gameObject.SetActive(false);
            updateShadow();
            back.gameObject.SetActive(true);
            changed = true;
        }
        return changed;
    }
    /// <summary>
    /// Whether the shadow shows is decided by `parentStack`, so a card with no stack has it hidden.
    /// `fadeOut` only affects hiding an already active shadow.
    /// </summary>
    public void updateShadow(bool fadeOut = false) {
        if(shadow == null) {
            return;
        }
        bool shouldShowShadow = false;
        if(parentStack != null) {
            shouldShowShadow = parentStack.shouldShowShadow(this);
            if(shouldShowShadow) {
                //turn shadow size off/on and sprite depending pile type
                shadowImage.sprite = parentStack.getShadowSprite();
            }
        }
        //fade out shadow if asked to or already in a fade out
        if (!shouldShowShadow && shadow.activeSelf){
            // A fade already in progress keeps going rather than being cut off, even when
            // `fadeOut` is false.
            if(fadeOut || shadowFading) {
                fadeOutShadow();
                return;
            }
        } else if(shouldShowShadow && !shadow.activeSelf) {
            // Restores full alpha before showing, in case an earlier fade left the shadow
            // transparent.
            Tools.setAlpha(shadow, 1f);
        }
        
        shadowFading = false;
        shadow.SetActive(shouldShowShadow);
    }
    /// <summary>
    /// Does nothing if a fade is running. The completion callback clears the flag and deactivates
    /// the shadow.
    /// </summary>
    private void fadeOutShadow() {
        if (shadowFading) {
            return;
        }
        shadowFading = true;
        StartCoroutine(Anims.fadeOut(shadow, 0.2f, 0f, Anims.Modes.EaseInOut, () => {
            shadowFading = false;
            shadow.Deactivate();
        }));
    }
    /// <summary>
    /// `newModel` must not be null, since its `ToString` is called.
    /// </summary>
    public void setModel(Card newModel) {
        model = newModel;
        if (frontText != null) {
            frontText.text = model.ToString();
        }
        name = "Card " + model.ToString() + model.SuitString();
        //e.g. "Card 10D"
    }
    public void setBack(Sprite newSprite) {
        if (back != null && newSprite != null) {
            back.sprite = newSprite;
        }
    }
    public void setOrigin(CardStack stack) {
        originStack = stack;
    }
    /// <summary>
    /// No-op if already face up. The animation rotates from ±180° back to 0 about the y axis (x
    /// when `yaxis` is set) and lifts z by half the sine of the angle times the card width. At 90°
    /// on a 100-wide card that gives z = -50, and z returns to 0 at the end.
    /// </summary>
    public void showFace(bool animated = true, bool yaxis = false, bool ccw = false, float delay = 0f) {
        if(faceUp) {
            return;
        }
        faceUp = true;
        if (animated) {
            // `ccw` only picks the sign of the rotation, which sets the spin direction.
            float target = ccw ? -180f : 180f;
            Rect cRect = front.transform.worldRect();
            float posMax = yaxis ? cRect.height : cRect.width;
            StartCoroutine(Anims.interp(flipSpeed, delay, flipMode, (float pct) => {
                float rot = Mathf.Lerp(target, 0f, pct);
                Vector3 axis = yaxis ? Vector3.right : Vector3.up;
                mTransform.eulerAngles = rot * axis;
                Vector3 newPos = mTransform.position;
                newPos.z = -0.5f * Mathf.Abs(Mathf.Sin((rot) * Mathf.Deg2Rad) * posMax);
                mTransform.position = newPos;
                // Called every frame so front and back swap at the exact frame the card turns
                // edge-on.
                setVisibleSide();
            }));
        } else {
            // The instant path snaps to the identity rotation and sets the sides directly, without
            // the camera test.
            mTransform.eulerAngles = Vector3.zero;
            front.gameObject.SetActive(faceUp);
            back.gameObject.SetActive(!faceUp);
            updateShadow();
        }
    }
    /// <summary>
    /// Mirror of `showFace`, rotating from 0 to ±180°. Unlike `showFace`, it defaults to no
    /// animation.
    /// </summary>
    public void hideFace(bool animated = false, bool yaxis = false, bool ccw = false, float delay = 0f) {
        if(!faceUp) {
            return;
        }
        faceUp = false;
        if (animated) {
            float target = ccw ? -180f : 180f;
            Rect cRect = front.transform.worldRect();
            float posMax = yaxis ? cRect.width : cRect.height;
            StartCoroutine(Anims.interp(flipSpeed, delay, flipMode, (float pct) => {
                float rot = Mathf.Lerp(0f, target, pct);
                Vector3 axis = yaxis ? Vector3.right : Vector3.up;
                mTransform.eulerAngles = rot * axis;
                Vector3 newPos = mTransform.position;
                newPos.z = -0.5f * Mathf.Abs(Mathf.Sin(rot * Mathf.Deg2Rad) * posMax);
                mTransform.position = newPos;
                setVisibleSide();
            }));
        } else {
            // Face-down rest pose is 180° about y.
            mTransform.eulerAngles = new Vector3(0f, 180f, 0f);
            front.gameObject.SetActive(faceUp);
            back.gameObject.SetActive(!faceUp);
            updateShadow();
        }
    }
    /// <summary>
    /// `shadow` must be assigned in the prefab, because `GetComponent` is called on it here without
    /// a check.
    /// </summary>
    private void Awake() {
        mTransform = transform;
        shadowImage = shadow.GetComponent<Image>();
        dragVel = Vector3.zero;
        dropVel = Vector3.zero;
        // Needs `mTransform` set first, since `resetTilt` reads its position.
        resetTilt();

        // Captures the size at whatever scale the card has when it wakes.
        setBaseSize();
    }
    /// <summary>
    /// Colours are only stored here. They appear at the next `updateColor` call.
    /// </summary>
    public void setColors(Color newNormal, Color newImmobile, Color newHighlight) {
        colorHighlight = newHighlight;
        colorImmobile = newImmobile;
        colorNormal = newNormal;
    }
    /// <summary>
    /// Priority is highlight, then moveable, then immobile.
    /// </summary>
    private void updateColor() {
        if(highlightActive) {
            front.color = colorHighlight;
        } else if(moveable) {
            front.color = colorNormal;
        } else {
            front.color = colorImmobile;
        }
    }
    /// <summary>
    /// Returns true only the first time the card becomes moveable since the last `resetCard`. For
    /// example, false→true returns true, but a later true→false→true returns false. Unforced calls
    /// with an unchanged value return early without touching colour.
    /// </summary>
    public bool setMoveable(bool val, bool forced = false) {
        //changed to moveable from not moveable, being selected in the game?
        bool hasChangedMove = false;
        if(val == moveable && !forced) {
            return false;
        }
        moveable = val;
        if(val && !wasMoveable) {
            wasMoveable = true;
            hasChangedMove = true;
        }
        updateColor();
        return hasChangedMove;
    }
    /// <summary>
    /// `throwGravityScale` is static, so resetting any card resets it for every card.
    /// </summary>
    public void resetCard() {
        dropHeightActive = false;
        dropHeight = 0f;
        wasMoveable = false;
        // Forced so the immobile colour is applied even when `moveable` is already false.
        setMoveable(false, true);
        setState(CardState.Static, true);
        updateColor();
        throwGravityScale = 1f;
    }
    /// <summary>
    /// Unforced calls with the current state return early without touching `dropDone` or
    /// `smearDrag`. A repeated `Moving` call therefore does not restart a spring that has already
    /// settled.
    /// </summary>
    private bool setState(CardState newState, bool forced = false) {
        if(!forced && state == newState) {
            return true;
        }

        // Entering a spring state clears `dropDone` so `updateSpringTransition` runs again.
        if(newState == CardState.DroppingToStack ||
            newState == CardState.Moving) {
            dropDone = false;
        }
        // Any state other than `Dragging` ends smear mode, so `updateDragging` stops polling
        // input.
        if(smearDrag && newState != CardState.Dragging) {
            smearDrag = false;
        }
        state = newState;
        return true;
    }
    /// <summary>
    /// Re-applies the current `raycastActive` request under the new veto.
    /// </summary>
    public void allowRaycasts(bool allow) {
        raycastDisabled = !allow;
        activateRaycasts(raycastActive);
    }
    /// <summary>
    /// `blocksRaycasts` is true only when active and not vetoed. Without a `CanvasGroup`, only the
    /// flag is stored.
    /// </summary>
    private void activateRaycasts(bool isActive) {
        raycastActive = isActive;
        CanvasGroup group = GetComponent<CanvasGroup>();
        if (group != null) {
            if(raycastActive && !raycastDisabled) {
                group.blocksRaycasts = true;
            } else {
                group.blocksRaycasts = false;
            } 
        }
    }
    /// <summary>
    /// When dragging is not allowed, taps fire on press. `OnPointerClick` handles taps when
    /// dragging is allowed, so each mode taps through exactly one of the two handlers.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData) {
        if(gameDelegate.dragAllowed()) {
            return;
        }
        gameDelegate.tapCard(this);
    }
    public void OnPointerClick(PointerEventData eventData) {
        if (!gameDelegate.dragAllowed()) {
            return;
        }
        // A click that ends a drag is not a tap.
        if(state == CardState.Dragging) {
            return;
        }
        gameDelegate.tapCard(this);
    }
    /// <summary>
    /// Smear pickup: a pointer that is already pressed and slides onto an idle card picks it up,
    /// provided no other card is being dragged.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData) {
        if (!gameDelegate.dragAllowed()) {
            return;
        }
        if(gameDelegate.isDraggingCard()) {
            return;
        }
        if(state != CardState.Static) {
            return;
        }
        bool mouseDown = false;
        if(Input.touchCount > 0) {
            // On touch, only the newest touch counts as a press, and only on the frame it began.
            // On mouse, the button merely has to be held.
            Touch t = Input.touches[Input.touchCount - 1];
            if(t.phase == TouchPhase.Began) {
                mouseDown = true;
                dragFinger = t.fingerId;
            }
        } else {
            mouseDown = Input.GetMouseButton(0);
        }
        //NOTE: No support for drag start + drag entry in this case
        //only allow smear to hit these cases
        if (mouseDown) {
            if(parentStack == null || parentStack.canPickup(this)) {
                // Keeps the delegate's result. While true, `updateDragging` drives the drag from
                // raw input because no drag events arrive for this card.
                smearDrag = gameDelegate.pickupCard(this);
            }
        }
    }
    /// <summary>
    /// Editor-only marker that draws a box on cards in smear mode.
    /// </summary>
    private void OnDrawGizmos() {
        Gizmos.color = new Color(255f, 0f, 0f, 0.5f);
        if(smearDrag) {
            Gizmos.DrawCube(mTransform.position, new Vector3(80f, 100f, 2f));
        }
    }
    /// <summary>
    /// Records the newest touch's finger so later position reads follow that finger.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData) {
        if(!gameDelegate.dragAllowed() || gameDelegate.isDraggingCard()) {
            return;
        }
        if (Input.touchCount > 0) {
            dragFinger = Input.touches[Input.touchCount - 1].fingerId;
        }
        if (parentStack == null || parentStack.canPickup(this)) {
            gameDelegate.pickupCard(this);
        }
    }
    /// <summary>
    /// Projects the screen point along the camera ray by the camera-to-card distance, not onto the
    /// card's plane, so points away from screen centre land slightly nearer than the card.
    /// </summary>
    private Vector2 getLocalInputPos(Vector2 inputPos) {
        Ray inputRay = Camera.main.ScreenPointToRay(inputPos);
        Vector3 diffCam = Camera.main.transform.position - mTransform.position;
        //cards are in default layer, but also this might move us
        //past the card we're following, so raycast doesn't work
        Vector3 localInputPos = inputRay.GetPoint(diffCam.magnitude);
        localInputPos.z = 0f;
        return localInputPos;
    }
    /// <summary>
    /// Starts a drag. `pickupTime` feeds both the tap window in `drop` and the height ramp.
    /// Reparenting keeps the world position. A negative `setSibling` moves the card to the back, a
    /// positive one to the front, and 0 leaves order alone. It returns true unconditionally.
    /// </summary>
    public bool pickup(Transform newParent, int setSibling = 0) {
        DeviceMonitor.highFPS();
        setState(CardState.Dragging);
        pickupTime = Time.timeSinceLevelLoad;
        Vector2 inputPos = Tools.getDragInputPos(dragFinger);
        if (newParent != mTransform.parent && newParent != null) {
            mTransform.SetParent(newParent, true);
        }
        if (setSibling < 0) {
            mTransform.SetAsFirstSibling();
        } else if(setSibling > 0) {
            //e.g. so this card shows above the last one we dropped (and shadow) while we're moving it about
            mTransform.SetAsLastSibling();
        }
        Vector2 localInput = getLocalInputPos(inputPos);
        // For example, a card at (100, 200) grabbed at (110, 190) stores an offset of (-10, 10).
        dragOffset = new Vector2(mTransform.position.x - localInput.x, mTransform.position.y - localInput.y);
        lastDragPos = mTransform.position;
        resetTilt();
        return true;
    }
    /// <summary>
    /// Only the card the delegate reports as being dragged forwards the event.
    /// </summary>
    public void OnDrag(PointerEventData eventData) {
        if (!gameDelegate.dragAllowed()) {
            return;
        }
        if(state != CardState.Dragging) {
            return;
        }
        if (gameDelegate.getDragCard() == this) {
            gameDelegate.dragCard(this);
        }
    }
    /// <summary>
    /// Clamping dt to between 1/60 s and 0.5 s keeps very short frames from inflating the speed.
    /// For example, 5 units in a 0.008 s frame reads as 5 / 0.01667 ≈ 300 units/s.
    /// </summary>
    private void computeDragVel() {
        Vector3 diff = mTransform.position - lastDragPos;
        lastDragPos = mTransform.position;
        float cdt = Mathf.Clamp(Time.deltaTime, 0.01667f, 0.5f);
        dragVel = diff / cdt;
    }
    /// <summary>
    /// Moves x and y to the pointer plus offset and keeps the moved transform's z, which
    /// `updateDragHeight` controls.
    /// </summary>
    public void drag() {
        DeviceMonitor.highFPS();
        Vector2 inputPos = Tools.getDragInputPos(dragFinger);
        Vector2 localInput = getLocalInputPos(inputPos) + dragOffset;
        // Publishes the latest drag, touch and offset positions to `GameTimerView` statics.
        GameTimerView.lastDragPos = localInput;
        GameTimerView.lastTouchPos = inputPos;
        GameTimerView.lastOffsetPos = dragOffset;
        if (childStack != null) {
            Vector3 newPos = new Vector3(localInput.x, localInput.y, childStack.mTransform.position.z);
            childStack.mTransform.position = newPos;
        } else {
            Vector3 newPos = new Vector3(localInput.x, localInput.y, mTransform.position.z);
            mTransform.position = newPos;
        }
        computeDragVel();
    }
    /// <summary>
    /// Ramps z linearly from 0 to `dragVertical` after pickup. For example, 0.05 s into a 0.1 s
    /// ramp gives -30 × 0.5 = -15. A non-positive ramp time jumps straight to the target.
    /// </summary>
    private void updateDragHeight() {
        DeviceMonitor.highFPS();
        float newZ = 0f;
        //e.g. val = lerp(0f,dragVertical, dt / time2)
        if(dragVertTime2 <= 0) {
            newZ = dragVertical;
        } else {
            newZ = dragVertical * Mathf.Clamp01((Time.timeSinceLevelLoad - pickupTime) / dragVertTime2);
        }
        if (childStack != null) {
            Vector3 cheighten = childStack.mTransform.position;
            cheighten.z = newZ;
            childStack.mTransform.position = cheighten;
        } else {
            Vector3 heighten = mTransform.position;
            heighten.z = newZ;
            mTransform.position = heighten;
        }
    }
    /// <summary>
    /// Ends the drag through the delegate only for the card it reports as dragged.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData) {
        if(!gameDelegate.dragAllowed()) {
            return;
        }
        if(state != CardState.Dragging) {
            return;
        }
        if(gameDelegate.getDragCard() == this) {
            gameDelegate.dropCard(this);
        }
    }
    /// <summary>
    /// Removes the highlight immediately. A running `updateHighlight` coroutine exits on its next
    /// poll because `highlightActive` is now false.
    /// </summary>
    public void clearHighlight() {
        highlightActive = false;
        highlightTime = 0f;
        if (highlightObj != null) {
            Destroy(highlightObj);
            highlightObj = null;
        }
        setMoveable(moveable);
        updateColor();
    }
    /// <summary>
    /// Every call pushes the expiry to now plus `time`, or 2 s by default. Only the first call
    /// creates the highlight object and polling coroutine, and only that call returns true.
    /// </summary>
    public bool setHighlight(float time = 0f) {
        //show the user under we've progessed past this time, replace highlight timer
        float highlightTimeAmount = time > 0f ? time : HighlightTimeDefault;
        highlightTime = Time.timeSinceLevelLoad + highlightTimeAmount;
        if(!highlightActive) {
            highlightActive = true;
            highlightObj = Instantiate(VisibleCards.instance.cardHighlight);
            highlightObj.transform.SetParent(transform, false);
            highlightObj.transform.SetAsFirstSibling();
            updateColor();
            StartCoroutine(updateHighlight());
            return true;
        }
        return false;
    }
    /// <summary>
    /// No-op while a secondary highlight is attached. `isMuggins` picks which pooled object
    /// `VisibleCards` supplies.
    /// </summary>
    public void setSecondaryHighlight(bool isMuggins) {
        if(secondaryHighlight == null) {
            //possible to cancel out a muggins by playing a card of the same suit (so no need for muggins anymore)
            secondaryHighlight = isMuggins ? 
                VisibleCards.instance.getHighlightMuggins() : 
                VisibleCards.instance.getHighlightSecondary();
            if(secondaryHighlight != null) {
                Transform ht = secondaryHighlight.transform;
                ht.SetParent(mTransform, false);
                ht.SetAsFirstSibling();
                ht.localPosition = Vector3.zero;
                ht.localScale = Vector3.one; //if parented directly to card we can just match the card
                StartCoroutine(Anims.fadeIn(secondaryHighlight, 0.1333f, 0f, Anims.Modes.EaseInOut, null));
            }
        }
    }
    /// <summary>
    /// Animated clearing hands the object back to `VisibleCards`. Otherwise it is deactivated in
    /// place. Both paths drop the reference so a new highlight can attach.
    /// </summary>
    public void clearSecondaryHighlight(bool animated = true) {
        if(secondaryHighlight == null) {
            return;
        }
        if(animated) {
            VisibleCards.instance.releaseHighlightSecondary(secondaryHighlight);
            secondaryHighlight = null;
            return;
        }
        if(secondaryHighlight != null) {
            secondaryHighlight.Deactivate();
            secondaryHighlight = null;
        }
    }
    /// <summary>
    /// `selected` stops `updateHighlight` from expiring the highlight until `clearSelected`.
    /// </summary>
    public void setSelected() {
        setHighlight();
        selected = true;
    }
    public void clearSelected() {
        clearHighlight();
        selected = false;
    }
    /// <summary>
    /// Takes effect on the next `drop` or `dropAndFlip`.
    /// </summary>
    public void forceParentIndex(int newIndex) {
        forcedParentIndex = newIndex;
    }
    public void clearForcedIndex() {
        forcedParentIndex = -1;
    }
    public void stopDrop() {
    }
    //fly this card from the stack to the card (then back)
    public float bounceToCard(PlayingCard card,System.Action onDone) {
        setState(CardState.BouncingToCard, false);
        Vector3 startPos = mTransform.position;
        Vector3 midPos = card.mTransform.position;
        Vector3 travel = startPos - midPos;
        if(travel.magnitude <= Mathf.Epsilon) {
            onDone?.Invoke();
            return 0f;
        }
        // Duration scales with canvas size. On a 1080×1920 canvas (diagonal ≈ 2203), travelling
        // 1101 units at speed 1.5 takes 1101 / 3304 ≈ 0.33 s.
        Vector2 diag = new Vector2(SmartCanvas.width, SmartCanvas.height); ;
        float animTimeHalf = travel.magnitude / (bounceCardSpeed * diag.magnitude);
        resetTilt();
        StartCoroutine(Anims.interp(animTimeHalf, 0f, bounceCardMode, (float pct) => {
            mTransform.position = Vector3.Lerp(startPos, midPos, pct);
            updateSpinTilt(throwSpin);
            setVisibleSide();
        }, null, () => {
            if (onDone != null) {
                setState(CardState.Static, false);
                onDone();
            }
        }));
        return animTimeHalf;
    }
    /// <summary>
    /// Flies to the stack's top position, holds during the stall window, then returns to the start,
    /// and returns the total duration. `onHalf` fires once on the first frame at or past the stall,
    /// so it still fires if a frame skips the stall window.
    /// </summary>
    public float bounceOffStack(CardStack stack, System.Action onDone, System.Action onHalf = null) {
        Vector3 startPos = mTransform.position;
        Vector3 midPos = Vector3.zero;
        Vector3 midRot = Vector3.zero;
        stack.topPosition(out midPos, out midRot);
        midRot = bounceRot;
        bool hitHalf = false;
        Vector3 travel = startPos - midPos;
        if(travel.magnitude <= Mathf.Epsilon) {
            onDone?.Invoke();
            return 0f;
        }
        Vector2 diag = new Vector2(SmartCanvas.width, SmartCanvas.height);
        float animTime = travel.magnitude / (bounceStackSpeed * diag.magnitude);
        resetTilt();
        StartCoroutine(Anims.interp(animTime, 0f, bounceStackMode, (float pct) => {
            // With a stall of 0.0333, the card arrives at 46.67% of the time and leaves at 53.33%.
            float animSplit1 = 0.5f - bounceStall;
            float animSplit2 = 0.5f + bounceStall;
            float ctiltSpin = throwSpin;
            if (pct < animSplit1) {
                float pctMid = (pct) / animSplit1;
                mTransform.position = Vector3.Lerp(startPos, midPos, pctMid);
                //NOTE: tilt not reset, so if something happens and we have to animation twice (coordination issue) we won't reset the transforms
            } else if (pct < animSplit2) {
                if (!hitHalf) {
                    hitHalf = true;
                    onHalf?.Invoke();
                }
                mTransform.position = midPos;
                // No spin while holding on the stack.
                ctiltSpin = 0f;
            } else {
                if (!hitHalf) {
                    hitHalf = true;
                    onHalf?.Invoke();
                }
                float pctMid = (pct - animSplit2) / (1f - animSplit2);
                mTransform.position = Vector3.Lerp(midPos, startPos, pctMid);
            }
            updateSpinTilt(ctiltSpin);
            setVisibleSide();
        }, null, () => {
            if (onDone != null) {
                onDone();
            }
        }));
        return animTime;
    }
    /// <summary>
    /// Calls `drop` to set the stack and `dropTarget`, then overrides the state to `TearDropThrow`
    /// so `Update` does not spring the card. The coroutine then draws the arc.
    /// </summary>
    public void tearDropThrow(CardStack stack = null, float delay = 0f, Transform travelTransform = null) {
        setMoveable(true);
        drop(stack, true, delay, travelTransform, false, true);
        setState(CardState.TearDropThrow);
        activateRaycasts(false);
        //const scalars
        tearDropStart = mTransform.position;
        // The target comes from the `drop` call just above.
        tearDropEnd = dropTarget;
        dropAngles = Vector3.zero;
        StartCoroutine(Anims.interp(tearDropSpeed, delay, Anims.Modes.Linear, (float pct) => {
            mTransform.eulerAngles = Vector3.forward * Mathf.Lerp(tearDropSpin, 0f, pct);
            float x = Mathf.Lerp(tearDropStart.x, tearDropEnd.x, pct);
            float y = 0f;
            // x moves linearly. y eases out upward 150 units during the first quarter, then eases
            // in down to the target. z is held at 0 throughout.
            if(pct < tearDropUpSplit) {
                y = tearDropStart.y + (tearDropUp * Anims.getPct(pct, tearDropUpSplit, Anims.Modes.EaseOut));
            } else {
                y = Mathf.Lerp(tearDropStart.y + tearDropUp, tearDropEnd.y, Anims.getPct(pct - tearDropUpSplit, 1f - tearDropUpSplit, Anims.Modes.EaseIn));
            }
            mTransform.position = new Vector3(x, y, 0f);
        }, null, () => {
            // The delegate is told before `finishDrop` reparents the card and makes it `Static`.
            gameDelegate.cardFinishedDrop(this);
            finishDrop();
        }));
        resetTilt();
    }
    /// <summary>
    /// Like `drop`, but the state becomes `Thrown` and a random launch velocity replaces the
    /// inherited drag velocity. `extraGravityScale` is written to the static `throwGravityScale`,
    /// so it applies to every card.
    /// </summary>
    public void dropThrow(CardStack stack = null, bool animated = true, float delay = 0f, Transform travelTransform = null, bool superDrop = false, float extraGravityScale = 1f) {
        setMoveable(true);
        drop(stack, animated, delay, travelTransform, false);
        setState(CardState.Thrown);
        dropThrownApproaching = false;
        activateRaycasts(false);
        throwGravityScale = extraGravityScale;
        if (superDrop) {
            // The super range narrows sideways drift and pushes z harder. With `Random.value` at
            // 0.5, the launch is x = 0, y = 1.25 × canvas height, z = -625.
            dropVel = new Vector3(Mathf.Lerp(throwJumpMinSuper.x, throwJumpMaxSuper.x, Random.value) * SmartCanvas.width,
                                  Mathf.Lerp(throwJumpMinSuper.y, throwJumpMaxSuper.y, Random.value) * SmartCanvas.height,
                                  Mathf.Lerp(throwJumpMinSuper.z, throwJumpMaxSuper.z, Random.value));
        } else {
            dropVel = new Vector3(Mathf.Lerp(throwJumpMin.x, throwJumpMax.x, Random.value) * SmartCanvas.width,
                                  Mathf.Lerp(throwJumpMin.y, throwJumpMax.y, Random.value) * SmartCanvas.height,
                                  Mathf.Lerp(throwJumpMin.z, throwJumpMax.z, Random.value));
        }
        resetTilt();
    }
    //tell this card to drop to a pile
    //assumes we're parented to the playingcardholder already
    public void drop(CardStack stack = null, bool animated = true, float delay = 0f, Transform travelTransform = null, bool ignoreStackUpdate = false, bool canTap = true) {
        DeviceMonitor.highFPS();
        clearHighlight();
        if (stack != null && stack != parentStack) {
            //update card transition to new stack
            if (parentStack != null) {
                // If this card was the old stack's top, that stack flips its new top after
                // removal.
                bool hadTop = parentStack.isTop(this);
                parentStack.removeCard(this, ignoreStackUpdate);
                if (hadTop) {
                    parentStack.flipTop();
                }
            }
            parentStack = stack;
            parentStackPosition = stack.getIndex(this);
        } else if (canTap && state == CardState.Dragging 
            && Time.timeSinceLevelLoad - pickupTime < activeTapTime
            && gameDelegate.tapCard(this)) {
            return;
        }
        updateShadow();

        //may be null if this didn't start on a stack
        Vector3 newAngles = Vector3.zero;
        parentStack.cardPosition(this, out dropTarget, out newAngles);
        // The plane is built from the current position to the new target, before any movement.
        updateDropPlane();

        dropAngles = newAngles;
        mTransform.eulerAngles = newAngles;
        if(dropHeightActive) {
            dropTarget.z = dropHeight;
        }
        // The spring starts with the release momentum, and the drag velocity is cleared so it is
        // not reused.
        dropVel = dragVel;
        dragVel = Vector3.zero;
        if (animated) {
            if(travelTransform != null && travelTransform != mTransform.parent) {
                mTransform.SetParent(travelTransform, true);
            }
            setState(CardState.DroppingToStack);
            // `updateSpringTransition` counts this delay down before moving.
            dropDelay = delay;
        } else {
            setState(CardState.Static);
            mTransform.position = dropTarget;
            if (parentStack.mTransform != mTransform.parent) {
                mTransform.SetParent(parentStack.mTransform, true);
            }
        }
        //NOTE: if no parent stack, this could parent to the wrong thing
        if (!ignoreStackUpdate) {
            //still needed for where animated==true, needs to be updated after transfer done
            if (forcedParentIndex >= 0) {
                mTransform.SetSiblingIndex(forcedParentIndex);
            } else {
                mTransform.SetAsLastSibling();
            }
        }
    }
    //way of dropping specific types of cards
    public void dropAndFlip(CardStack stack, float delay = 0f, bool endFaceUp = false, bool yaxis = false, bool ccw = false, bool bottomSorted = false) {
        DeviceMonitor.highFPS();
        StopAllCoroutines();
        if (stack != parentStack) {
            //update card transition to new stack
            if (parentStack != null) {
                bool hadTop = parentStack.isTop(this);
                parentStack.removeCard(this, false);
                if (hadTop) {
                    parentStack.flipTop();
                }
            }
            parentStack = stack;
            parentStackPosition = stack.getIndex(this);
            updateShadow();
        }
        setState(CardState.DropFlipping);
        Vector3 newAngles = Vector3.zero;
        parentStack.cardPosition(this, out dropTarget, out newAngles);
        updateDropPlane();

        dropAngles = newAngles;
        mTransform.eulerAngles = newAngles;
        dropVel = Vector3.zero;
        dropDelay = delay;
        if (forcedParentIndex >= 0) {
            mTransform.SetSiblingIndex(forcedParentIndex);
        } else if(bottomSorted) {
            mTransform.SetAsFirstSibling();
        } else {
            mTransform.SetAsLastSibling();
        }
        Vector3 startPos = mTransform.position;
        Vector3 endPos = dropTarget;
        if(dropHeightActive) {
            endPos.z = dropHeight;
        }
        // If the face must change, flip and travel run in one coroutine. Otherwise the card only
        // slides.
        if (endFaceUp != faceUp) {
            faceUp = endFaceUp; //NOTE: endFaceUp != faceUp
            float target = ccw ? -180f : 180f;
            Rect cRect = front.transform.worldRect();
            float posMax = yaxis ? cRect.height : cRect.width;
            activateRaycasts(false);
            StartCoroutine(Anims.interp(flipSpeed, delay, flipMode, (float pct) => {
                float rot = endFaceUp ? Mathf.Lerp(target, 0f, pct) : Mathf.Lerp(0f, target, pct);
                Vector3 axis = yaxis ? Vector3.right : Vector3.up;
                mTransform.eulerAngles = rot * axis;
                // The end point is re-read every frame, so `setDropHeight` or
                // `updateStackPosition` during the flip retargets it.
                endPos = dropTarget;
                if (dropHeightActive) {
                    endPos.z = dropHeight;
                }
                Vector3 newPos = Vector3.Lerp(startPos, endPos, pct);
                // The flip lift overwrites the lerped z, so z follows the flip rather than the
                // travel.
                newPos.z = -0.5f * Mathf.Abs(Mathf.Sin((rot) * Mathf.Deg2Rad) * posMax);
                mTransform.position = newPos;
                // At the edge-on frame the card is reparented under the stack's `cardTransform`
                // and ordered, so from then on it draws in the stack's order.
                if (setVisibleSide()) {
                    mTransform.SetParent(parentStack.cardTransform, true);
                    if(forcedParentIndex >= 0) {
                        mTransform.SetSiblingIndex(forcedParentIndex);
                    } else {
                        mTransform.SetAsLastSibling();
                    }
                }
            }, null, () => {
                finishDrop();
            }));
        } else {
            // Without a flip, the end point is captured once and later retargeting is ignored.
            setVisibleSide();
            StartCoroutine(Anims.interp(flipSpeed, delay, flipMode, (float pct) => {
                mTransform.position = Vector3.Lerp(startPos, endPos, pct);
            }, null, () => {
                finishDrop();
            }));
        }
    }
    /// <summary>
    /// Updates the live target too, so an in-flight spring or throw bends toward the new height.
    /// </summary>
    public void setDropHeight(float newHeight) {
        dropHeight = newHeight;
        dropTarget.z = newHeight;
        dropHeightActive = true;
    }
    public void disableDropHeight() {
        dropHeightActive = false;
    }
    //called when we're actively dropping onto the stack and want to update position
    public void updateStackPosition(CardStack stack, Vector3 pos, Vector3 rot, bool animated = true) {
        Vector3 posDiff = pos - mTransform.position;
        Vector3 rotDiff = rot - mTransform.eulerAngles;
        if (posDiff.magnitude <= 1f && rotDiff.magnitude <= 1f) {
            animated = false;
        }

        dropVel = Vector3.zero;
        if(dropHeightActive) {
            pos.z = dropHeight;
        }
        if(state == CardState.DroppingToStack || state == CardState.DropFlipping) {
            dropTarget = pos;
            updateDropPlane();

        } else {
            if (animated) {
                //trigger as moving if we wamnt it to do the floaty chase-stack movement thing
                setState(CardState.Moving);
                dropTarget = pos;
                updateDropPlane();
            } else {
                mTransform.position = pos;
            }
        }
        mTransform.eulerAngles = rot;
        dropAngles = rot;
    }
    /// <summary>
    /// Thrown-card physics: a pull toward the target scaled by `Screen.height`, plus friction.
    /// After overshooting, the card glides straight to the target while finishing its spin.
    /// </summary>
    private void updateThrowTransition() {
        DeviceMonitor.highFPS();
        if (dropDelay > 0f) {
            dropDelay -= Time.deltaTime;
            //NOTE: no spin during drop delay
            return;
        }
        //basic throw
        if(!dropDone) {
            Vector3 dropDir = (dropTarget - mTransform.position).normalized;
            // Doubling x before normalising biases the pull sideways. For example, (0.6, 0.8, 0)
            // becomes (0.832, 0.555, 0).
            dropDir = new Vector3(dropDir.x * 2f, dropDir.y, dropDir.z).normalized; //squish y/depth
            float gravMod;
            // Extra gravity scale applies only while moving toward the target.
            if (Vector3.Dot(dropDir,dropVel) >= 0f) {
                //check to ensure we get faster if we approach the target
                dropThrownApproaching = true;
                gravMod = throwGravity * throwGravityScale;
            } else {
                gravMod = throwGravity;
            }
            float cdt = Mathf.Min(throwTimeDeltaMax, Time.deltaTime);
            Vector3 gravity = dropDir * gravMod * (float)Screen.height;
            // Friction is multiplied by dt twice. At 60 fps, velocity shrinks by 10 / 3600 ≈ 0.28%
            // per frame.
            Vector3 friction = dropVel * throwFriction * cdt;
            dropVel += (gravity + friction) * cdt;
            mTransform.position += dropVel * cdt;
            //executed every frame that the card is past the target
            if (dropThrownApproaching && Vector3.Dot((dropTarget - mTransform.position).normalized, dropVel.normalized) < 0) {
                dropDone = true;
            }
            updateSpinTilt(throwSpin);
        } else {
            //transition into final movement
            Vector3 diff = dropTarget - mTransform.position;
            float dropTarDist = diff.magnitude;
            float vel = dropVel.magnitude;
            float tarVel = vel * Time.deltaTime;
            // Moves at the current speed and snaps to the target when it is within one frame's
            // travel.
            if (dropTarDist > tarVel) {
                mTransform.position += diff.normalized * vel * Time.deltaTime;
            } else {
                mTransform.position = dropTarget;
            }
            Vector3 euler = mTransform.eulerAngles;
            // Adds z spin at 600°/s until passing 360, then snaps to 0.
            if(euler.z > Mathf.Epsilon) {
                //compute z spin here so we don't risk leaving the spin early
                Vector3 rotVel = new Vector3(0f, 0f, 600f) * Time.deltaTime;
                if(rotVel.z + euler.z > 360f) {
                    //NOTE: just jump for suboptimal range
                    mTransform.eulerAngles = Vector3.zero;
                } else {
                    mTransform.eulerAngles = euler + rotVel;
                }
            }
        }
        // While the stack refuses the transition, the glide phase keeps running and the card
        // hovers at its target.
        if (dropDone && parentStack.canTransition(this)) {
            finishDrop();
        }
    }
    /// <summary>
    /// While smear dragging, a held pointer keeps dragging and a release drops the card. The offset
    /// is clamped to half the card's size so the card stays under the pointer.
    /// </summary>
    private void updateDragging() {
        updateDragHeight();
        if (smearDrag) {
            if (Input.touchCount > 0 || Input.GetMouseButton(0)) {
                gameDelegate.dragCard(this);
            } else {
                gameDelegate.dropCard(this);
                smearDrag = false;
            }
        }
        // For example, a base width of 100 at scale 1 gives a limit of 50, so an offset of -70
        // becomes -50.
        float cardWidth = baseSize.x * mTransform.lossyScale.x * 0.5f;
        if (Mathf.Abs(dragOffset.x) > cardWidth) {
            dragOffset.x = Mathf.Clamp(dragOffset.x, -cardWidth, cardWidth);
        }
        float cardHeight = baseSize.y * mTransform.lossyScale.y * 0.5f;
        if (Mathf.Abs(dragOffset.y) > cardHeight) {
            dragOffset.y = Mathf.Clamp(dragOffset.y, -cardHeight, cardHeight);
        }
    }
    /// <summary>
    /// Shrinks the side velocity to `0.75 × magnitude − 2`, clearing it once that goes negative.
    /// For example, 40 becomes 28, and 2 becomes zero.
    /// </summary>
    private void decaySideTilt() {
        float rateWorld = 0.75f;
        float worldSpeed = 2f;
        //how fast scales with speed this frame
        //moves towards 0 , snapping past it instead of 
        float tspeed = tiltSideVel.magnitude;
        float decay = tspeed * rateWorld - worldSpeed;
        if (decay < 0f) {
            tiltSideVel = Vector3.zero;
        } else {
            float decayper = decay / tspeed;
            tiltSideVel *= decayper;
        }
    }
    /// <summary>
    /// Derives velocity from the position change, collects the part sideways to the previous
    /// velocity into `tiltSideVel`, and leans the card away from it. It then reapplies z spin on
    /// top of the new lean.
    /// </summary>
    private void updateSpinTilt(float spinSpeed) {
        //already in new local rotation, so we need a holder for where to spin around
        float eulerZ = mTransform.eulerAngles.z;
        //compute velocity directly from position change
        Vector3 curVel = (mTransform.position - tiltPos) / Time.deltaTime;
        //flatten z since the card is flat
        curVel = new Vector3(curVel.x, curVel.y, 0f);
        //snap back to center as we stop traveling sideways,
        //otherwise we start to tilt forwards since we're not buighting to the left/right
        decaySideTilt();
        //we don't return to 0 as we decay, so we detect when we changed directions and can start a new velocity from there
        if(tiltVel.magnitude > Mathf.Epsilon) {
            Vector3 vdir = tiltVel.normalized;
            float dotSpeed = Vector3.Dot(vdir, curVel);
            Vector3 remainderSpeed = curVel - (vdir * dotSpeed);
            //already flatted 
            tiltSideVel += remainderSpeed;
        }

        //match up with spinny speeds, but this time D== for min/max
        float sidePct = Mathf.Clamp01((tiltSideVel.magnitude - throwTiltSpeedMin) / (throwTiltSpeedMax - throwTiltSpeedMin));
        float lean = throwTiltLeanMax * sidePct;
        Vector3 goal = Vector3.forward - tiltSideVel.normalized * lean;
        goal.Normalize(); //not sure whether a pure lerp on normalized vecs yields a normalized vec or not
        // Moves a third of the way to the goal each frame, smoothing the lean.
        tiltLook = Vector3.Lerp(tiltLook, goal, throwTiltInterp);
        tiltLook.Normalize();
        Quaternion newRot = new Quaternion();
        newRot.SetLookRotation(tiltLook, Vector3.up);
        //NOTE: spinning on z forces slight tilt (as of around 3drt), so we do that last
        mTransform.rotation = newRot;
        //okay, now spin that thing
        if(Mathf.Abs(spinSpeed) > Mathf.Epsilon) {
            Vector3 newEuler = mTransform.eulerAngles;
            Vector3 nextEuler = new Vector3(newEuler.x, newEuler.y, eulerZ + (spinSpeed * Time.deltaTime));
            mTransform.eulerAngles = nextEuler;
        }
        //store trackers for next frame
        tiltVel = curVel;
        tiltPos = mTransform.position;
    }
    /// <summary>
    /// Re-seeds trackers from the current position so the first tilt frame does not read a jump as
    /// velocity.
    /// </summary>
    private void resetTilt() {
        tiltVel = Vector3.zero;
        tiltSideVel = Vector3.zero;
        tiltPos = mTransform.position;
        tiltLook = Vector3.forward;
    }

    /*
        computed spring with normalized dt
    */
    private void updateSpringTransition() {
        DeviceMonitor.highFPS();
        if (dropDelay > 0f) {
            dropDelay -= Time.deltaTime;
            return;
        }

        if(!dropDone) {
            Vector3 offset = dropTarget - mTransform.position;

            //forces
            float cdt = Mathf.Min(springTimeDeltaMax, Time.deltaTime);
            Vector3 hooke1 = Vector3.Scale(offset, springStiffness3 / cdt);
            Vector3 damp1 = Vector3.Scale(dropVel, springDamping3 / cdt) ;

            //perform the force20
            Vector3 accel1 = hooke1 + damp1;

            //update pos
            dropVel += accel1 * cdt;
            mTransform.position += dropVel * cdt;

            // The spring ends on crossing the target plane or on slowing below `springRestVel`.
            float planeDist = dropPlane.GetDistanceToPoint(mTransform.position);
            if(planeDist < 0) {
                dropDone = true;
            }
            if (dropVel.magnitude < springRestVel) {
                dropDone = true;
            }
        }
        // Arrival alone does not finish the drop. The stack must also allow the transition.
        if (dropDone && parentStack.canTransition(this)) {
            finishDrop();
        }
    }
    /// <summary>
    /// Falls back to an up normal when the card already sits on the target.
    /// </summary>
    private void updateDropPlane() {
        Vector3 normal = mTransform.position - dropTarget;
        if (normal.sqrMagnitude < Mathf.Epsilon) {
            normal = Vector3.up;
        } else {
            normal.Normalize();
        }
        dropPlane = new Plane(normal, dropTarget);
    }
    /// <summary>
    /// Snaps x and y to the target and z to 0, discarding any drop height. It restores raycasts,
    /// makes the card `Static`, parents it to the stack's `cardTransform` and asks the stack to
    /// reorder. `parentStack` must be set.
    /// </summary>
    public void finishDrop() {
        mTransform.position = new Vector3(dropTarget.x, dropTarget.y, 0f);
        mTransform.localEulerAngles = dropAngles;
        activateRaycasts(true);
        setState(CardState.Static);
        mTransform.SetParent(parentStack.cardTransform, true);
        parentStack.requestReorder(1);
    }
    /// <summary>
    /// Only idle cards shake.
    /// </summary>
    public void shake() {
        if(state != CardState.Static) {
            return;
        }
        if (setState(CardState.Shaking)) {
            shakeStart = Time.timeSinceLevelLoad;
            shakePosStart = mTransform.position;
        }
    }
    /// <summary>
    /// Optionally restores the position the shake started from.
    /// </summary>
    private void stopShake(bool setPos = false) {
        if (state == CardState.Shaking) {
            setState(CardState.Static);
            if (setPos) {
                mTransform.position = shakePosStart;
            }
        }
    }
    /// <summary>
    /// Once the duration passes, the card returns to its start and goes `Static`.
    /// </summary>
    private void updateShaking() {
        DeviceMonitor.highFPS();
        float t = Time.timeSinceLevelLoad - shakeStart;
        if (t > shakeMax) {
            stopShake(true);
        } else {
            Vector3 xpos = Vector3.right * Mathf.Sin(t * shakeSpeed) * shakeMag;
            mTransform.position = shakePosStart + xpos;
        }
    }
    /// <summary>
    /// A card still dropping is finished first so it becomes `Static` and can shift. A card already
    /// shifting restarts its timer but keeps its original start, so repeated shifts do not drift.
    /// Any other state is logged and ignored.
    /// </summary>
    public void startShift(float shiftHoldTime) {
        if(state == CardState.DroppingToStack) {
            Debug.LogFormat("Got a dropping card {0} and forced it done", name);
            finishDrop();
        }
        if (state == CardState.Shifting) {
            shiftStart = Time.timeSinceLevelLoad;
            shiftTimes.y = shiftHoldTime;
        } else if(state == CardState.Static) {
            if (setState(CardState.Shifting)) {
                shiftStart = Time.timeSinceLevelLoad;
                shiftPosStart = mTransform.position;
                shiftTimes.y = shiftHoldTime;
            }
        } else {
            Debug.LogFormat("Error, tryign to start shift from state {0}", state);
        }
    }
    /// <summary>
    /// Optionally restores the pre-shift position.
    /// </summary>
    private void stopShift(bool setPos = false) {
        if (state == CardState.Shifting) {
            setState(CardState.Static);
            if (setPos) {
                mTransform.position = shiftPosStart;
            }
        }
    }
    /// <summary>
    /// Rise, hold, then fall back. For example, with a 0.5 s hold the cycle lasts 0.25 + 0.5 + 0.13
    /// = 0.88 s, and at t = 0.6 the card sits at full offset.
    /// </summary>
    private void updateShifting() {
        DeviceMonitor.highFPS();
        float t = Time.timeSinceLevelLoad - shiftStart;
        float tMax = shiftTimes.x + shiftTimes.y + shiftTimes.z;
        if (t < shiftTimes.x) {
            float tpct = Anims.getPct(t, shiftTimes.x, shiftModeUp);
            mTransform.position = shiftPosStart + (shiftMax * tpct);
        } else if (t < shiftTimes.x + shiftTimes.y) {
            mTransform.position = shiftPosStart + shiftMax;
        } else if (t < tMax) {
            float tdec = t - (shiftTimes.x + shiftTimes.y);
            float tpct = 1f - Anims.getPct(tdec, shiftTimes.z, shiftModeDown);
            mTransform.position = shiftPosStart + (shiftMax * tpct);
        } else {
            stopShift(true);
        }
    }
    /// <summary>
    /// Checks at least once before exiting. A selected card never expires by time, but the loop
    /// still ends when `clearHighlight` sets `highlightActive` false, and the highlight object is
    /// destroyed on exit.
    /// </summary>
    private IEnumerator updateHighlight() {
        WaitForSeconds waiter = new WaitForSeconds(HighlightUpdateSetp);
        do {
            if(!selected && Time.timeSinceLevelLoad > highlightTime) {
                highlightActive = false;
            }
            yield return waiter;
        } while (highlightActive);

        if (highlightObj != null) {
            Destroy(highlightObj);
            highlightObj = null;
        }
    }
    /// <summary>
    /// States without a case here get no per-frame work and are driven by coroutines or left idle.
    /// </summary>
    private void Update() {
        switch (state) {
            case CardState.DroppingToStack:
            case CardState.Moving:
                updateSpringTransition();
                return;
            case CardState.Thrown:
                updateThrowTransition();
                return;
            case CardState.Dragging:
                updateDragging();
                return;
            case CardState.Shaking:
                updateShaking();
                return;
            case CardState.Shifting:
                updateShifting();
                return;
        }
    }
}
