/*
 * Shows the last five seconds of a countdown: each TimerCountdownSignal from 5 down to 1 sets the
 * label and plays a short pop-in animation.
 */
using TMPro;
using UnityEngine;
using SimpleSignals;

// Note: Relies on OneSolitaire.TimerCountdownSignal

public class CountDownView : MonoBehaviour
{
    // References
    public TMP_Text Label;
    public AudioModel audioModel;
    
    void Start ()
    {
        GlobalContext.BindSignals (this);
        Label.text = "";
    }

    [ListenTo (typeof (OneSolitaire.TimerCountdownSignal))]
    public void OnTimerCountdownSignal (int secondsRemaining)
    {
        if (secondsRemaining < 6 && secondsRemaining > 0) {
            Label.text = secondsRemaining.ToString ();
            StartCoroutine (AnimateIn());
        }
    }

    System.Collections.IEnumerator AnimateIn ()
    {
        // The fade-in runs alongside the awaited scale, and the 0.3 s fade-out starts only after
        // the scale ends.
        StartCoroutine (Anims.fadeIn (Label, 0.1f));
        yield return Anims.scale (Label.transform, 0.2f, 1f, 0.7f, 0f, Anims.Modes.SpringTight);
        yield return Anims.fadeOut (Label, 0.3f);
    }
}
