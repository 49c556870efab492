/*
 * Keeps one manager alive across scene loads. The first instance survives each load and adds a
 * DeviceMonitor configured from its own fields, plus an iOSHapticController. It also makes sure a
 * TransitionView exists on top of its popup canvas.
 */
using UnityEngine;

public class SingletonManager : MonoBehaviour
{
    private static SingletonManager instance;
    public float deviceMonitorUpdateDelay = 0.2f;
    public bool deviceMonitorAlwaysOn = true;

    [Sirenix.OdinInspector.FoldoutGroup("Refs")]
    public Canvas popupCanvas;
    [Sirenix.OdinInspector.FoldoutGroup("Prefabs")]
    public TransitionView transitionViewPerfab;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // A duplicate still shows a transition view on its own scene's popup canvas before it
            // destroys itself.
            InitializeTransitionView(popupCanvas);
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        DeviceMonitor monitor = gameObject.AddComponent<DeviceMonitor>();
        // These are set before the monitor's Start runs, which is where alwaysOn is read.
        monitor.updateDelay = deviceMonitorUpdateDelay;
        monitor.alwaysOn = deviceMonitorAlwaysOn;

        gameObject.AddComponent<iOSHapticController>();

        InitializeTransitionView(popupCanvas);
    }

    private void InitializeTransitionView(Canvas popupCanvas)
    {
        // Searches inactive children too, so an existing hidden view is reused and moved to the
        // last sibling, where it draws above its siblings. Only if none exists is the prefab
        // instantiated under the canvas.
        TransitionView tv = popupCanvas.transform.GetComponentInChildren<TransitionView>(true);

        if (tv != null)
        {
            tv.gameObject.SetActive(true);
            tv.transform.SetAsLastSibling();
        }
        else
        {
            tv = Instantiate(transitionViewPerfab, Vector3.zero, Quaternion.identity, popupCanvas.transform);
            tv.transform.SetAsLastSibling();
        }
    }
}
