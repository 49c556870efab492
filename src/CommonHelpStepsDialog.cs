/*
 * Makes the help-steps overlay interactive and asks InstructionsView to show its steps on
 * RequestHelpStepsSignal, then undoes both on ResumeGameSignal. Alpha is set only here, in Start.
 */
using UnityEngine;
using SimpleSignals;

public class CommonHelpStepsDialog : MonoBehaviour
{
    public CanvasGroup CanvasGroup;
    public InstructionsView InstructionsView;

    bool isShown = false;


    void Start ()
    {
        GlobalContext.BindSignals (this);
        CanvasGroup.alpha = 0f;
        CanvasGroup.interactable = false;
        CanvasGroup.blocksRaycasts = false;
    }

    [ListenTo (typeof (RequestHelpStepsSignal))]
    public void OnRequestHelpStepsSignal ()
    {
        CanvasGroup.interactable = true;
        CanvasGroup.blocksRaycasts = true;
        InstructionsView.showInstructions ();
        isShown = true;
    }

    [ListenTo (typeof (ResumeGameSignal))]
    public void OnResumeGameSignal ()
    {
        // hideInstructions is called only if the steps were shown, so a resume signal without a
        // prior help request leaves the view alone.
        if (isShown) {
            InstructionsView.hideInstructions ();
        }
        CanvasGroup.interactable = false;
        CanvasGroup.blocksRaycasts = false;
        isShown = false;
    }
}
