/*
 * RegisterSignalTypes has a SignalContext list its types and creates each one with its
 * parameterless constructor. This replaces any earlier instance of that type, and its listeners
 * with it. Invoke<T> hands its arguments to that instance's Dispatch. BindSignals and
 * UnbindSignals use reflection to find every public or non-public instance method marked with
 * ListenTo. For each, they build a delegate of the signal's listener type bound to the listener
 * object, then add it or remove it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace SimpleSignals
{
    /// <summary>
    /// Holds one instance of each registered signal. Invoking or binding a signal that was not
    /// registered throws.
    /// </summary>
    public class SignalManager : MonoBehaviour
    {
        private readonly Dictionary<Type, Signal> signals = new Dictionary<Type, Signal>();

        public void RegisterSignalTypes(SignalContext context)
        {
            context.OnRegister();
            foreach (var type in context.signalTypes)
            {
                // The cast throws InvalidCastException for a registered type that is not a Signal.
                signals[type] = (Signal)Activator.CreateInstance(type);
            }
        }

        public void Invoke<T>(params object[] args) where T : Signal
        {
            GetSignal(typeof(T)).Dispatch(args);
        }

        public static void BindSignals(SignalManager manager, object listener)
        {
            foreach (var (method, listenTo) in ListenerMethods(listener))
            {
                var signal = manager.GetSignal(listenTo.SignalType);
                // CreateDelegate throws ArgumentException when the method does not fit the
                // listener type; for example, a method taking an int cannot bind to a plain
                // Signal, which wants an Action.
                signal.AddListener(Delegate.CreateDelegate(signal.GetListenerType(), listener, method), listenTo.ListenerType);
            }
        }

        public static void UnbindSignals(SignalManager manager, object listener)
        {
            foreach (var (method, listenTo) in ListenerMethods(listener))
            {
                var signal = manager.GetSignal(listenTo.SignalType);
                signal.RemoveListener(Delegate.CreateDelegate(signal.GetListenerType(), listener, method));
            }
        }

        private static IEnumerable<(MethodInfo, ListenTo)> ListenerMethods(object listener)
        {
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var method in listener.GetType().GetMethods(flags))
            {
                foreach (ListenTo listenTo in method.GetCustomAttributes(typeof(ListenTo), true))
                {
                    yield return (method, listenTo);
                }
            }
        }

        private Signal GetSignal(Type type)
        {
            if (!signals.TryGetValue(type, out var signal))
            {
                throw new ApplicationException("Signal " + type.Name + " is not registered");
            }
            return signal;
        }
    }
}
