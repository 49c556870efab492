/*
 * Detects device shakes by smoothing the frame-to-frame change in acceleration and calling the
 * delegate when the smoothed change is large, then waiting out a cooldown. Optional text fields
 * show the filtered value.
 */
using UnityEngine;
using UnityEngine.UI;


public interface IShakeDelegate
{
    void shakeActivated();
}

public class ShakeDetector : MonoBehaviour
{
    public float inputFilterWidthInSeconds = 1.0f;
    public float shakeThreshold = 1.0f;
    public float sampleRateMin = 0.5f;
    public float sampleRateMax = 0.0167f;

    public Text outputVal;
    public Text outputVec;
    public IShakeDelegate shakeDelegate;

    float shakeDelay = 0.5f;

    Vector3 inputBuffer;
    Vector3 lastAccel;
    
    float shakeTimer;

    void Start()
    {
        inputBuffer = Vector3.zero;
        lastAccel = Vector3.zero;

        shakeTimer = 0f;
    }

    void Update()
    {
        if (shakeTimer > 0f)
        {
            shakeTimer -= Time.deltaTime;
        }
        else if ( shakeDelegate != null )
        {
            float sampleRate = Mathf.Clamp(Time.deltaTime, sampleRateMin, sampleRateMax);
            // This is the smoothing factor for the lerp below; a sample rate of 0.5 over the
            // default 1-second width gives c = 0.5, which moves the buffer halfway toward this
            // frame's change.
            float c = sampleRate / inputFilterWidthInSeconds;
            
            Vector3 accelThisFrame = Input.acceleration - lastAccel;
            
            inputBuffer = Vector3.Lerp(inputBuffer, accelThisFrame, c);
            
            // The threshold is compared against the squared magnitude, not the magnitude.
            if (inputBuffer.sqrMagnitude > shakeThreshold)
            {
                shakeDelegate.shakeActivated();
                inputBuffer = Vector3.zero;
                shakeTimer = shakeDelay;
            }
        }

        // This is updated even during cooldown, so the first check after the cooldown compares
        // against the previous frame.
        lastAccel = Input.acceleration;

        if (outputVal != null)
            outputVal.text = Mathf.FloorToInt(inputBuffer.sqrMagnitude*100).ToString();

        if (outputVec != null)
            outputVec.text = inputBuffer.ToString();
    }
}
