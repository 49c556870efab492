/*
 * Keeps one persistent object that owns the SignalManager and gives static access for binding,
 * unbinding and invoking signals. The first instance to wake survives scene loads, and later
 * copies destroy themselves. Objects that bind before RegisterSignals creates the manager are
 * queued and bound once it exists, so binding may come before or after registration. Invoking
 * before registration throws.
 */
using System.Collections.Generic;
using Freecell;
using SimpleSignals;
using UnityEngine;
using Random = UnityEngine.Random;

public class GlobalContext : MonoBehaviour
{
    private static GlobalContext theInstance;
    /// <summary>
    /// Objects that asked to bind while no manager existed; emptied once RegisterSignals binds
    /// them.
    /// </summary>
    private static List<object> instanceList;

    public static SignalManager SignalManager { get; private set; }

    private void Awake()
    {
        // A copy from a later scene removes itself, leaving the first instance as the only one.
        if (theInstance != null)
        {
            Destroy(gameObject);
            DestroyImmediate(this);
            return;
        }

        DontDestroyOnLoad(gameObject);
        theInstance = this;
    }

    public static bool IsInitialized => theInstance != null && SignalManager != null;

    #region Signals

    public static void RegisterSignals(SignalContext signalContext)
    {
        SignalManager = CreateChildGameObject<SignalManager>();
        SignalManager.RegisterSignalTypes(signalContext);

        // Flushes the queue, so objects that bound early receive signals too.
        if (instanceList != null && instanceList.Count > 0)
        {
            foreach (var instance in instanceList)
            {
                SignalManager.BindSignals(SignalManager, instance);
            }

            instanceList.Clear();
        }
    }

    protected static T CreateChildGameObject<T>() where T : MonoBehaviour
    {
        var type = typeof(T);
        Debug.Log("Create " + type.Name);
        // Needs theInstance set by Awake; parenting under it keeps the manager alive across scene
        // loads.
        var child = new GameObject { transform = { parent = theInstance.transform }, name = type.Name };
        return child.AddComponent<T>();
    }

    #endregion

    public static void BindSignals(object o)
    {
        if (SignalManager == null)
        {
            instanceList ??= new List<object>();
            instanceList.Add(o);
            return;
        }

        SignalManager.BindSignals(SignalManager, o);
    }

    public static void UnbindSignals(object o)
    {
        if (SignalManager == null)
        {
            // Before registration, unbinding only drops the object from the pending queue.
            instanceList?.Remove(o);
        }
        else
        {
            SignalManager.UnbindSignals(SignalManager, o);
        }
    }

    public static void Invoke<T>(params object[] list) where T : Signal
    {
        if (SignalManager != null)
        {
            SignalManager.Invoke<T>(list);
        }
        else
        {
            throw new System.ApplicationException("Attempted to invoke a signal with no SignalManager initialized");
        }
    }
}
