/*
 * Manages the frame rate and reports screen changes. The static highFPS calls open a window,
 * measured on the level clock, during which 60 fps is requested. A polling coroutine, started only
 * when alwaysOn is false, drops the rate to 30 once that window has passed. The same coroutine
 * raises onResolutionChanged and onOrientationChanged whenever it sees the screen size or device
 * orientation change.
 */
using System.Collections;
using UnityEngine;

public class DeviceMonitor : MonoBehaviour {

    public static float highFPSDelay = 1.0f;
    public static float highFPSTime = 0f;

    /// <summary>
    /// Both overloads set 60 fps immediately, and the monitor loop keeps that rate until
    /// highFPSTime.
    /// </summary>
    public static void highFPS()
    {
        highFPSTime = Time.timeSinceLevelLoad + highFPSDelay;
        Application.targetFrameRate = 60;
    }

    public static void highFPS( float delayTime )
    {
        highFPSTime = Time.timeSinceLevelLoad + delayTime;
        Application.targetFrameRate = 60;
    }

    public float updateDelay = 0.5f;
    private bool isAlive = true;

    private Vector2 resolution;
    private DeviceOrientation orientation;

    public bool alwaysOn = true;

    public static event System.Action<Vector2> onResolutionChanged;
    public static event System.Action<DeviceOrientation> onOrientationChanged;

    private void Start( )
    {
        // With alwaysOn the rate is pinned at 60 and no polling starts, so neither event ever
        // fires. Fields set right after AddComponent still apply, because Start runs later.
        if (alwaysOn) { Application.targetFrameRate = 60; return; }

        isAlive = true;
        StartCoroutine(UpdateMonitor());
    }

    private IEnumerator UpdateMonitor()
    {
        resolution = new Vector2(Screen.width, Screen.height);
        orientation = Input.deviceOrientation;

        while(isAlive)
        {
            if (Time.timeSinceLevelLoad <= highFPSTime) { Application.targetFrameRate = 60; }
            else { Application.targetFrameRate = 30; }

            if (resolution.x != Screen.width || resolution.y != Screen.height)
            {
                resolution = new Vector2(Screen.width, Screen.height);

                if (onResolutionChanged != null) { onResolutionChanged(resolution); }
            }

            DeviceOrientation checkOrientation = Input.deviceOrientation;
            // Unknown and flat orientations are ignored, so laying the device down does not count
            // as a change, and the stored orientation stays at the last upright one.
            switch (checkOrientation)
            {
                case DeviceOrientation.Unknown:
                case DeviceOrientation.FaceDown:
                case DeviceOrientation.FaceUp:
                    break;

                default:
                    if (orientation != Input.deviceOrientation)
                    {
                        orientation = Input.deviceOrientation;
                        if (onOrientationChanged != null) { onOrientationChanged(orientation); }
                    }
                    break;
            }

            yield return new WaitForSeconds(updateDelay);
        }
    }

    private void OnDestroy()
    {
        isAlive = false;
    }
}
