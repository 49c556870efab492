/*
 * Lets a UI Button raise one of the shared signals, chosen in the inspector. The signalTypes list
 * feeds an Odin dropdown, so InvokeOnClick holds a class name. On click, InvokeSignal maps that
 * name back to the matching generic GlobalContext.Invoke call.
 */
using SimpleSignals;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class SignalButton : MonoBehaviour
{
    /// <summary>
    /// Entries come from typeof(...).Name, so renaming a signal class changes the dropdown value
    /// but not the string cases in InvokeSignal; the two must be kept in step.
    /// </summary>
    ValueDropdownList<string> signalTypes = new ValueDropdownList<string>
    {
        typeof(PauseGameSignal).Name, typeof(ResumeGameSignal).Name, typeof(RequestEndGameSignal).Name,
        typeof(EndGameSignal).Name, typeof(SubmitScoreSignal).Name, typeof(ExitGameSignal).Name,
        typeof(NewGameSignal).Name, typeof(RequestSettingsSignal).Name, typeof(RequestHelpStepsSignal).Name
    };

    [ValueDropdown("signalTypes")]
    public string InvokeOnClick;

    private Button button;

    // Start is called before the first frame update
    void Start()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(() => InvokeSignal());
    }

    /// <summary>
    /// An empty or unmatched name falls to default and raises nothing. A matched name raises the
    /// signal through GlobalContext, which throws if no SignalManager exists yet.
    /// </summary>
    public void InvokeSignal()
    {
        switch (InvokeOnClick)
        {
            case "PauseGameSignal":
                GlobalContext.Invoke<PauseGameSignal>();
                break;
            case "ResumeGameSignal":
                GlobalContext.Invoke<ResumeGameSignal>();
                break;
            case "RequestEndGameSignal":
                GlobalContext.Invoke<RequestEndGameSignal>();
                break;
            case "EndGameSignal":
                GlobalContext.Invoke<EndGameSignal>();
                break;
            case "SubmitScoreSignal":
                GlobalContext.Invoke<SubmitScoreSignal>();
                break;
            case "ExitGameSignal":
                GlobalContext.Invoke<ExitGameSignal>();
                break;
            case "NewGameSignal":
                GlobalContext.Invoke<NewGameSignal>();
                break;
            case "RequestSettingsSignal":
                GlobalContext.Invoke<RequestSettingsSignal>();
                break;
            case "RequestHelpStepsSignal":
                GlobalContext.Invoke<RequestHelpStepsSignal>();
                break;
            default:
                break;
        }
    }
}
