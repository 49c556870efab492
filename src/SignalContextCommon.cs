/*
 * Declares the shared signal classes and the context that registers them with a SignalManager.
 */
using SimpleSignals;
public class SignalContextCommon : SignalContext  {
    /// <summary>
    /// Registers all nine shared types, the same nine that SignalButton offers in its dropdown.
    /// </summary>
    public override void OnRegister() {
        RegisterSignal(typeof(PauseGameSignal));
        RegisterSignal(typeof(ResumeGameSignal));
        RegisterSignal(typeof(RequestEndGameSignal));
        RegisterSignal(typeof(EndGameSignal));
        RegisterSignal(typeof(SubmitScoreSignal));
        RegisterSignal(typeof(ExitGameSignal));
        RegisterSignal(typeof(NewGameSignal));
        RegisterSignal(typeof(RequestSettingsSignal));
        RegisterSignal(typeof(RequestHelpStepsSignal));
    }
}

/// <summary>
/// Marker classes with no payload; the type alone is the message.
/// </summary>
public class RequestEndGameSignal : Signal {}
public class EndGameSignal : Signal {}

public class SubmitScoreSignal : Signal {}
public class ExitGameSignal : Signal {}
public class NewGameSignal : Signal {}

public class RequestSettingsSignal : Signal {}
public class RequestHelpStepsSignal : Signal {}
