/*
 * Opens the settings dialog with an animated fade and scale when RequestSettingsSignal fires, and
 * closes it on ResumeGameSignal or EndGameSignal. Start hides it without animation after binding
 * the listeners, so it begins transparent and ignores input.
 */
using UnityEngine;
using SimpleSignals;

public class CommonSettingsDialog : MonoBehaviour
{
    public CanvasGroup CanvasGroup;
    public Transform DialogTransform;
    public float animSpeed = 0.25f;

    private float scale = 0.9f;

    bool isShown = false;

    void Start ()
    {
        GlobalContext.BindSignals (this);
        Hide (false);
    }

    [ListenTo (typeof (RequestSettingsSignal))]
    public void OnRequestSettingsSignal ()
    {
        Show (true);
    }
    
    [ListenTo (typeof (ResumeGameSignal))]
    public void OnResumeGameSignal ()
    {
        Hide (isShown);
    }

    [ListenTo (typeof (EndGameSignal))]
    public void OnEndGameSignal ()
    {
        Hide (isShown);
    }

    /// <summary>
    /// Marks the dialog shown and accepts input before the EaseOut fade runs: alpha follows pct
    /// from 0 to 1 while the scale grows from 0.9 to 1.
    /// </summary>
    public void Show (bool animated)
    {
        CanvasGroup.blocksRaycasts = true;
        CanvasGroup.interactable = true;
        isShown = true;

        if (animated) {
            StartCoroutine (Anims.interp (animSpeed, 0, Anims.Modes.EaseOut, (pct) => {
                if (CanvasGroup != null) {
                    CanvasGroup.alpha = pct;
                }
                DialogTransform.localScale = Vector3.Lerp (Vector3.one * scale, Vector3.one, pct);
            }));
        } else {
            StopAllCoroutines ();
            CanvasGroup.alpha = 1f;
        }
    }

    public void Hide (bool animated)
    {
        CanvasGroup.blocksRaycasts = false;
        CanvasGroup.interactable = false;
        isShown = false;

        if (animated) {
            StartCoroutine (Anims.interp (animSpeed, 0, Anims.Modes.EaseIn, (pct) => {
                if (CanvasGroup != null) {
                    CanvasGroup.alpha = 1 - pct;
                }
                DialogTransform.localScale = Vector3.Lerp (Vector3.one, Vector3.one * scale, pct);
            }, null, () => {
                DialogTransform.localScale = Vector3.one;
            }));
        } else {
            // Cancels an in-flight fade-in, which would otherwise keep raising the alpha after it
            // is set to 0.
            StopAllCoroutines ();
            CanvasGroup.alpha = 0f;
        }
    }
}
