/*
 * Sends each named event to both Amplitude and Unity Analytics with a property dictionary. Init
 * configures Amplitude once and marks tracking as started only when an AmplitudeId is set. Every
 * track overload first runs Init if tracking has not started, then builds its properties and logs
 * the same event to both services.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.Analytics;

public class Analytics {
	static bool trackingInitiated = false;
	static bool trackingEnabled = true;
	static string trackingPlatform = "debug";
	static bool trackPlatform = false;

	static Analytics instance;
	public static Analytics Instance => instance ?? (instance = new Analytics());
	
	public static void Init() {
		if (trackingInitiated)
			return;

		Amplitude amplitude = Amplitude.Instance;
		amplitude.logging = false;

		trackingEnabled = true;
		trackingPlatform = "Android";
		// With an empty AmplitudeId, trackingInitiated stays false, so every later track call runs
		// Init again and still logs the event.
		if (trackingEnabled && AppModel.AmplitudeId != string.Empty) {
			amplitude.init(AppModel.AmplitudeId);
			trackingInitiated = true;
		}
	}

	public static void track(string evt ) {
		if (!trackingEnabled)
			return;

		if (!trackingInitiated)
			Init();
		
		Dictionary<string, object> unityProps = new Dictionary<string, object>();
		// trackPlatform is false by default and nothing here sets it, so the platform entry is
		// left out unless that field changes.
		if (trackPlatform)
			unityProps.Add ("platform", trackingPlatform);

		Amplitude.Instance.logEvent (evt, unityProps);
		UnityEngine.Analytics.Analytics.CustomEvent(evt, unityProps);
	}

	public static void track(string evt, Dictionary<string,object> props) {
		if (!trackingEnabled)
			return;
		
		if (!trackingInitiated)
			Init();
		
		// This overload adds to the caller's own dictionary, so the caller sees the added key, and
		// Dictionary.Add throws if "platform" is already present.
		if (trackPlatform)
			props.Add ("platform", trackingPlatform);
        Amplitude.Instance.logEvent(evt, props);
        UnityEngine.Analytics.Analytics.CustomEvent(evt, props);
    }

	public static void track(string evt, string label, object val) {
		if (!trackingEnabled)
			return;
		
		if (!trackingInitiated)
			Init();
		
		Dictionary<string, object> unityProps = new Dictionary<string, object> ();
		if (trackPlatform)
			unityProps.Add ("platform", trackingPlatform);
		unityProps.Add (label, val);
		Amplitude.Instance.logEvent (evt, unityProps);
		UnityEngine.Analytics.Analytics.CustomEvent(evt, unityProps);
	}

	public static void track(string evt, string label1, object val1, string label2, object val2) {
		if (!trackingEnabled)
			return;
		
		if (!trackingInitiated)
			Init();
		
		Dictionary<string, object> unityProps = new Dictionary<string, object> ();
		if (trackPlatform)
			unityProps.Add ("platform", trackingPlatform);
		// Dictionary.Add throws ArgumentException when two labels are equal or match "platform".
		unityProps.Add (label1, val1);
		unityProps.Add (label2, val2);
		Amplitude.Instance.logEvent (evt, unityProps);
        UnityEngine.Analytics.Analytics.CustomEvent(evt, unityProps);
    }

	public static void track(string evt, string label1, object val1, string label2, object val2, string label3, object val3) {
		if (!trackingEnabled)
			return;
		
		if (!trackingInitiated)
			Init();
		
		Dictionary<string, object> unityProps = new Dictionary<string, object> ();
		if (trackPlatform)
			unityProps.Add ("platform", trackingPlatform);
		unityProps.Add (label1, val1);
		unityProps.Add (label2, val2);
		unityProps.Add (label3, val3);
		Amplitude.Instance.logEvent (evt, unityProps);
        UnityEngine.Analytics.Analytics.CustomEvent(evt, unityProps);
    }
}
