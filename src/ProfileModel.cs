/*
 * Accumulates labelled real-time timings through one lazily created shared instance. start marks
 * the beginning, and each snap charges the time since the previous snap or start to its label.
 * stop records the end and can log a report of the total plus each label's sum. The static
 * wrappers forward to the shared instance.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;

public class ProfileModel
{
    private static ProfileModel _instance;
    public static ProfileModel Instance
    {
        get
        {
            if (_instance == null) { _instance = new ProfileModel(); }
            return _instance;
        }
    }

    private Dictionary<string, float> records;
    private StringBuilder stringBuilder;

    private float timeStart;
    private float timeStop;
    private float timeLast;

    public ProfileModel()
    {
        records = new Dictionary<string, float>();
        stringBuilder = new StringBuilder();

        timeStart = 0;
        timeStop = 0;
        timeLast = Time.realtimeSinceStartup;
    }

    public void start( bool reset = true )
    {
        if (reset) { records.Clear(); }

        timeStart = Time.realtimeSinceStartup;
        timeLast = timeStart;
    }

    public void snap(string label)
    {
        float tn = Time.realtimeSinceStartup;
        float delta = (tn - timeLast);
        timeLast = tn;

        // Repeated labels add up: after start at 10.0, snap a at 10.2, snap b at 10.5 and snap a
        // at 10.6 give a 0.3 and b 0.3.
        if (records.ContainsKey(label)) { records[label]+=delta; }
        else { records.Add(label, delta); }
    }

    public void stop( string label, bool output = false )
    {
        // An empty label skips the final snap, so only the end time is recorded.
        if (label != string.Empty) { snap(label); }

        timeStop = Time.realtimeSinceStartup;

        if (output) { print(false, 4); }
    }

    public void stop()
    {
        timeStop = Time.realtimeSinceStartup;
    }

    public string ToString( bool ms, int places = 4 )
    {
        float c = ms ? 1000 : 1;

        stringBuilder.Remove(0, stringBuilder.Length);
        stringBuilder.Append("Total Time: ");
        if (ms) { stringBuilder.Append("(ms) "); }
        stringBuilder.Append(Formatter.commaSep(c * (timeStop - timeStart), places));

        // Records come out in dictionary enumeration order, which is not guaranteed to match the
        // order of the snaps.
        foreach (KeyValuePair<string, float> record in records)
        {
            stringBuilder.Append("\n\t");
            stringBuilder.Append(record.Key);
            stringBuilder.Append(": ");
            stringBuilder.Append(Formatter.commaSep(c * record.Value, places));
        }

        return stringBuilder.ToString();
    }

    public void print( bool ms = false, int places = 4 )
    {
        Debug.Log(ToString(ms, places));
    }

    public static void Start() { Instance.start(); }
    public static void Snap( string label ) { Instance.snap(label); }
    /// <summary>
    /// Unlike the instance stop, this defaults to logging the report, in seconds with four places.
    /// </summary>
    public static void Stop( string label, bool output = true ) { Instance.stop(label, output); }
    public static void Stop() { Instance.stop(); }

    public static void Print( bool ms, int places = 4 ) { Instance.print(ms, places); }

}
