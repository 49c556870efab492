using System;

namespace SimpleSignals
{
    /// <summary>
    /// Marks a method that SignalManager.BindSignals adds as a listener of the given signal.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ListenTo : Attribute
    {
        public readonly Type SignalType;
        public readonly ListenerType ListenerType;

        public ListenTo(Type signalType, ListenerType listenerType = ListenerType.Every)
        {
            SignalType = signalType;
            ListenerType = listenerType;
        }
    }
}
