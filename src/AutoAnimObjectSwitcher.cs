/*
 * Runs a clock from zero up to animPeriod and, when animReflected is set, back down again.
 * Anims.getPct turns that clock into a progress value, which picks one entry of toggleObjects to
 * activate while the others are deactivated. Update advances the clock and getOffsetTime shifts it
 * by a fraction of the period. Objects are switched only when the picked index changes, and Awake
 * and OnEnable restart the clock counting up from zero.
 */
using UnityEngine;

public class AutoAnimObjectSwitcher : MonoBehaviour
{
    public GameObject[] toggleObjects;

    public bool animReflected = true;
    public Anims.Modes animMode = Anims.Modes.Linear;
    public AnimationCurve animCurve;
    public float animPeriod = 1;
    public float animPeriodOffset;
    /// <summary>
    /// True while the clock counts down in the reflected half of a cycle.
    /// </summary>
    private bool animReverse;
    /// <summary>
    /// Starts at -1 so the first Update always toggles the objects.
    /// </summary>
    private int activeObject = -1;
    private float localTime;

    private void Awake()
    {
        resetTime();
    }

    private void OnEnable()
    {
        resetTime();
    }

    private void resetTime()
    {
        localTime = 0;
        animReverse = false;
    }

    private void Update()
    {
        // Local Time
        if (animReverse)
        {
            localTime -= Time.deltaTime;

            if (localTime <= 0)
            {
                localTime = -localTime;
                animReverse = false;
            }
        }
        else
        {
            localTime += Time.deltaTime;
            // Without reflection the clock keeps growing past animPeriod; getOffsetTime wraps it
            // with a modulo instead.
            if (localTime >= animPeriod)
            {
                if (animReflected)
                {
                    // Folds the overshoot back, e.g. period 1 and time 1.02 gives 0.98, and the
                    // clock counts down from there.
                    localTime = animPeriod - (localTime - animPeriod);
                    animReverse = true;
                }
            }
        }

        var pct = Anims.getPct(getOffsetTime(), animPeriod, animMode, animCurve);
        // Progress maps to the nearest slot, e.g. four objects and pct 0.4 give round(1.2) = 1.
        var index = Mathf.RoundToInt(pct * (toggleObjects.Length - 1));

        if (activeObject != index)
        {
            activeObject = index;

            for (int i = 0; i < toggleObjects.Length; i++)
            {
                if (index == i)
                {
                    if (toggleObjects[i] != null)
                        toggleObjects[i].Activate();
                    continue;
                }

                if (toggleObjects[i] != null)
                    toggleObjects[i].Deactivate();
            }
        }
    }

    private float getOffsetTime()
    {
        var offTime = localTime;
        // Example: period 2 and animPeriodOffset 0.25 shift by 0.5, so a rising clock at 1.8
        // becomes 2.3 and folds back to 1.7, while a falling clock at 0.3 becomes -0.2 and mirrors
        // to 0.2.
        var offset = animPeriod * animPeriodOffset;

        if (animReverse)
        {
            offTime -= offset;
            if (offTime <= 0)
            {
                offTime = -offTime;
            }
        }
        else
        {
            offTime += offset;
            if (offTime >= animPeriod)
            {
                if (animReflected)
                {
                    offTime = animPeriod - (offTime - animPeriod);
                }
                else
                {
                    offTime = offTime % animPeriod;
                }
            }
        }

        return offTime;
    }
}
