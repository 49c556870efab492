using SimpleSignals;

namespace OneSolitaire
{
    /// <summary>
    /// The common signals plus the round timer's countdown.
    /// </summary>
    public class OneSolitaireSignals : SignalContextCommon
    {
        public override void OnRegister()
        {
            base.OnRegister();
            RegisterSignal(typeof(TimerCountdownSignal));
        }
    }

    /// <summary>
    /// Carries the whole seconds left on the round timer.
    /// </summary>
    public class TimerCountdownSignal : Signal<int>
    {
    }
}
