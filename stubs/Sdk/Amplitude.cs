// Stand-in for the Amplitude analytics SDK (not available here); prints what it is sent.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Amplitude
{
    static Amplitude instance;
    public static Amplitude Instance => instance ?? (instance = new Amplitude());

    public bool logging;

    public void init(string apiKey)
    {
        Debug.Log("[Amplitude] init " + apiKey);
    }

    public void logEvent(string evt, IDictionary<string, object> properties)
    {
        string props = properties == null ? "" : string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
        Debug.Log("[Amplitude] " + evt + " {" + props + "}");
    }
}
