/*
 * Fullscreen loading overlay used through static Show and Hide calls, which forward to the
 * Instance registered in Awake and do nothing when none exists. A show is ignored while one is
 * already active. A hide honours minShowTime by delaying the exit animation and returns roughly
 * how long until the overlay is gone.
 */
using UnityEngine;
using UnityEngine.UI;

// Note: Assumes fullscreen

public class LoadingScreenView : MonoBehaviour
{
    public enum EntryStyle
    {
        Fade,
        Slide,
        None,
    };

    public static LoadingScreenView Instance;

    public CanvasGroup canvasGroup;
    public Text label;
    public Image icon;
    public float spinSpeed = 180f;
    public float entrySpeed = 0.25f;
    public float exitSpeed = 0.25f;
    public float minShowTime = 0.5f;
    public EntryStyle entryStyle = EntryStyle.None;
    public EntryStyle exitStyle = EntryStyle.Slide;

    /// <summary>
    /// timeActivated is in Time.timeSinceLevelLoad and feeds the minimum-show delay; slideOutStart
    /// keeps the position from before the slide so that an interrupting show can put the overlay
    /// back.
    /// </summary>
    float timeActivated;
    bool activated;
    bool slidingOut;
    Vector3 slideOutStart;

    void Awake ()
    {
        Instance = this;
        canvasGroup.alpha = 0f;
        canvasGroup.blocksRaycasts = false;
        gameObject.SetActive (false);
    }

    void Start ()
    {

    }

    // Static interface
    public static void Show (string text, bool animated)
    {
        if (Instance != null) {
            Instance.showInstance (text, animated);
        }
    }

    // Returns expected hide time
    public static float Hide (bool animated = true)
    {
        if (Instance != null) {
            return Instance.hideInstance (animated);
        }
        return 0f;
    }

    // Instance interface
    void showInstance (string text, bool animated)
    {
        if (activated) {
            return;
        }
        // Cancels a pending exit. If a slide-out was running, its completion callback will never
        // reset the position, so the position is restored here.
        StopAllCoroutines ();
        if (slidingOut) {
            transform.position = slideOutStart;
            slidingOut = false;
        }
        gameObject.SetActive (true);
        Instance.label.text = text;
        canvasGroup.blocksRaycasts = true;
        activated = true;
        timeActivated = Time.timeSinceLevelLoad;

        if (!animated) {
            canvasGroup.alpha = 1f;
        } else {
            // In animated mode the label always slides in from the left, whatever entryStyle is.
            StartCoroutine (Anims.slideIn (label, Anims.SlideDir.Left, entrySpeed));
            switch (entryStyle) {
            case EntryStyle.Fade:
                StartCoroutine (Anims.fadeIn (gameObject, entrySpeed));
                break;
            case EntryStyle.Slide:
                canvasGroup.alpha = 1f;
                StartCoroutine (Anims.slideIn (transform, Anims.SlideDir.Right, entrySpeed));
                break;
            case EntryStyle.None:
                canvasGroup.alpha = 1f;
                break;
            }
        }
    }

    // Returns the estimated completion time of this request
    float hideInstance (bool animated)
    {
        if (!activated) {
            return 0f;
        }
        canvasGroup.blocksRaycasts = false;
        activated = false;
        float delay = 0f;

        if (!animated) {
            canvasGroup.alpha = 0f;
        } else {
            float timeNow = Time.timeSinceLevelLoad;
            // Example: with minShowTime 0.5, a show at 10.0 s and a hide at 10.2 s give showTime
            // 0.3, so the exit waits 0.3 s and the call returns 0.55 with exitSpeed 0.25. A hide
            // at 11.0 s gives a delay of 0 and returns 0.25.
            float showTime = minShowTime - (timeNow - timeActivated);
            delay = Mathf.Max (0f, showTime);
            switch (exitStyle) {
            case EntryStyle.Fade:
                StartCoroutine (Anims.fadeOut (gameObject, exitSpeed, delay, Anims.Modes.Linear, () => {
                    gameObject.SetActive (false);
                }));
                break;
            case EntryStyle.Slide:
                // Animate out to the right
                Vector3 startPos = transform.position;
                Vector3 endPos = startPos;
                Rect r = transform.worldRect ();
                // The end point is one worldRect width to the right of the start.
                endPos.x += r.width;
                slideOutStart = startPos;
                slidingOut = true;
                StartCoroutine (Anims.move (transform, startPos, endPos, exitSpeed, delay, Anims.Modes.EaseIn, () => {
                    slidingOut = false;
                    canvasGroup.alpha = 0f;
                    // Puts the transform back at its start so the next show opens in place.
                    transform.position = startPos;
                    gameObject.SetActive (false);
                }));
                break;
            default:
                canvasGroup.alpha = 0f;
                gameObject.SetActive (false);
                break;
            }
        }
        return delay + exitSpeed;
    }

    void updateIcon ()
    {
        Vector3 d = icon.transform.eulerAngles;
        d.z += Time.deltaTime * spinSpeed;
        icon.transform.eulerAngles = d;
    }

    void Update ()
    {
        // Spins the icon at spinSpeed degrees per second, 180 by default, only while alpha is
        // above 0.
        if (canvasGroup.alpha > 0f) {
            updateIcon ();
        }
    }
}
