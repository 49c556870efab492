// Stand-in for the iOS haptics plugin's controller (native plugin, not available here); records each request.
using System.Collections.Generic;
using UnityEngine;

public class iOSHapticController : MonoBehaviour
{
    public static iOSHapticController instance;

    // The impacts asked for, in order: "Light", "Medium" or "Heavy".
    public List<string> impacts = new List<string>();

    void Awake()
    {
        instance = this;
    }

    public void TriggerImpactLight()
    {
        impacts.Add("Light");
        HapticManager.TriggerImpactLight();
    }

    public void TriggerImpactMedium()
    {
        impacts.Add("Medium");
        HapticManager.TriggerImpactMedium();
    }

    public void TriggerImpactHeavy()
    {
        impacts.Add("Heavy");
        HapticManager.TriggerImpactHeavy();
    }
}
