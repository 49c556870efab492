using System;
using System.Collections.Generic;

namespace SimpleSignals
{
    /// <summary>
    /// Names the signal types a SignalManager creates; subclasses register them in OnRegister.
    /// </summary>
    public abstract class SignalContext
    {
        internal readonly List<Type> signalTypes = new List<Type>();

        public abstract void OnRegister();

        protected void RegisterSignal(Type signalType)
        {
            signalTypes.Add(signalType);
        }
    }
}
