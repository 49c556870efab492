/*
 * Shows an end-of-game dialog on RequestEndGameSignal and hides it when the game resumes or ends,
 * fading the canvas group and scaling the dialog between 0.9 and full size. Start binds the signal
 * listeners and snaps the dialog hidden and click-through.
 */
using TMPro;
using UnityEngine;
using SimpleSignals;

public class CommonEndGameDialog : MonoBehaviour
{
    public CanvasGroup CanvasGroup;
    public Transform DialogTransform;
    public float animSpeed = 0.25f;
    public TMP_Text ScoreValueLabel;

    private float scale = 0.9f;

    bool isShown = false;

    void Start ()
    {
        GlobalContext.BindSignals (this);
        Hide (false);
    }

    [ListenTo (typeof (RequestEndGameSignal))]
    public void OnRequestEndGameSignal ()
    {
        Show (true);
    }

    [ListenTo (typeof (ResumeGameSignal))]
    public void OnResumeGameSignal ()
    {
        // Animates the hide only if the dialog was showing; otherwise it just snaps to hidden.
        Hide (isShown);
    }

    [ListenTo (typeof (EndGameSignal))]
    public void OnEndGameSignal ()
    {
        Hide (isShown);
    }

    public void Show (bool animated)
    {
        // Input is enabled immediately, before any fade completes.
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
            // Stops any running fade so it can't overwrite the alpha set next.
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
                // Restores full scale after the fade so the shrunken size isn't kept while hidden.
                DialogTransform.localScale = Vector3.one;
            }));
        } else {
            StopAllCoroutines ();
            CanvasGroup.alpha = 0f;
        }
    }
}
