/*
 * Keeps each listener delegate with its ListenerType and calls them in the order they were added
 * when Dispatch runs. The base class calls each one as a parameterless Action, and Signal<T>
 * overrides Call to cast args[0] to T. Dispatch walks a snapshot array, so a listener that adds or
 * removes listeners changes only later dispatches.
 */
using System;
using System.Collections.Generic;

namespace SimpleSignals
{
    /// <summary>
    /// A signal without data: its listeners are Actions. Once-listeners are dropped before they run.
    /// </summary>
    public class Signal : ISignal
    {
        private readonly List<SignalListenerItem> listeners = new List<SignalListenerItem>();

        public virtual int ParameterCount => 0;

        public virtual Type GetListenerType() => typeof(Action);

        public void AddListener(Delegate d, ListenerType t)
        {
            listeners.Add(new SignalListenerItem { SignalDelegate = d, ListenerType = t });
        }

        public void RemoveListener(Delegate d)
        {
            // Delegates compare equal by target and method, so a newly made delegate for the same
            // object and method removes the stored one, and any duplicates go with it.
            listeners.RemoveAll(item => item.SignalDelegate.Equals(d));
        }

        public void Dispatch(object[] args)
        {
            foreach (var item in listeners.ToArray())
            {
                if (item.ListenerType == ListenerType.Once)
                {
                    listeners.Remove(item);
                }
                Call(item.SignalDelegate, args);
            }
        }

        protected virtual void Call(Delegate d, object[] args) => ((Action)d)();
    }

    /// <summary>
    /// A signal carrying one value: its listeners are Action&lt;T&gt;.
    /// </summary>
    public class Signal<T> : Signal
    {
        public override int ParameterCount => 1;

        public override Type GetListenerType() => typeof(Action<T>);

        protected override void Call(Delegate d, object[] args) => ((Action<T>)d)((T)args[0]);
    }
}
