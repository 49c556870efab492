/*
 * Runs a round countdown that first drains a grace buffer and then counts the round time down,
 * calling the overridable timeout hook and stopping timer and input when it reaches zero. Update
 * advances it only while time flows. OnApplicationPause records which of timer and input were
 * running, stops both, and restarts only those on return. GameSession.appInForeground makes
 * repeated pause or resume events do nothing.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class TimedGameController: MonoBehaviour
{
    protected float timeNow = 0;
    /// <summary>
    /// Grace seconds spent before timeNow starts to fall; timerReset refills it from timeBufferMax.
    /// </summary>
    protected float timeBuffer = 3.0f;
    protected float timeBufferMax = 3.0f;
    protected float timeMax = 300; //5 minutes

    [HideInInspector] public float inputDelayTime = 0;
    [HideInInspector] public bool inputActive = false;
    [HideInInspector] public bool timeFlowing = false;
    [HideInInspector] public bool inputResumeOnForeground = false;
    [HideInInspector] public bool timeResumeOnForeground = false;

    [FoldoutGroup("Refs")] public GameTimerView timerView;

    #region Interface
    protected virtual void appPaused()
    {
        if (GameSession.appInForeground)
        {
            GameSession.appInForeground = false;
            // The flags are saved before the pause calls below clear them, otherwise resuming
            // would restart nothing.
            this.inputResumeOnForeground = this.inputActive;
            this.timeResumeOnForeground = this.timeFlowing;
            this.timerPause();
            this.inputPause();
        }
    }
    protected virtual void appResumed()
    {
        if (!GameSession.appInForeground)
        {
            GameSession.appInForeground = true;
            if (this.timeResumeOnForeground)
                this.timerStart();
            if (this.inputResumeOnForeground)
                this.inputStart();
        }
    }
    public bool isInputActive()
    {
        // Input stays blocked until the deadline set by inputDelay passes; inputStart sets it to
        // 0, so input is live at once.
        return inputActive && Time.timeSinceLevelLoad >= inputDelayTime;
    }
    protected virtual void inputDelay(float time)
    {
        this.inputDelayTime = time + Time.timeSinceLevelLoad;
    }
    protected virtual void inputPause()
    {
        this.inputActive = false;
    }
    protected virtual void inputStart()
    {
        this.inputDelayTime = 0;
        this.inputActive = true;
    }

    protected virtual void timerPause()
    {
        this.timeFlowing = false;
    }
    protected virtual void timerStart()
    {
        this.timeFlowing = true;
    }
    protected virtual void setRoundTime(float newTimeMax)
    {
        this.timeMax = newTimeMax;
    }
    protected virtual void timerReset()
    {
        this.timeNow = this.timeMax;
        this.timeBuffer = this.timeBufferMax;
        this.timerView.setTimer(this.timeNow, this.timeMax, false);
        this.inputDelayTime = 0;
    }
    protected virtual void timeout()
    {
    }

    protected virtual void updateTimer()
    {
        if (timeFlowing)
        {
            if (timeBuffer > 0)
            {
                timeBuffer -= Time.deltaTime;
                if (timeBuffer < 0)
                {
                    // Refunds the overshoot so only the real excess counts: buffer 0.01 with delta
                    // 0.03 leaves -0.02, adds 0.01 here, then 0.03 is taken off below, a net cost
                    // of 0.02.
                    timeNow += timeBuffer + Time.deltaTime;
                    timeBuffer = 0;
                }
            }

            if (timeBuffer <= 0)
            {
                timeNow -= Time.deltaTime;
                if (timeNow <= 0)
                {
                    timeNow = 0;
                    // timeout runs while timeFlowing is still true; pausing comes after it.
                    this.timeout();
                    this.timerPause();
                    this.inputPause();
                }
            }
        }
        this.timerView.setTimer(this.timeNow, this.timeMax, animated: true);
    }
    #endregion
    #region MonoBehaviour Implementation
    private void Update()
    {
        if (this.timeFlowing)
        {
            this.updateTimer();
        }
    }
    private void OnApplicationPause(bool status)
    {
        if (status)
        {
            appPaused();
        }
        else
        {
            appResumed();
        }
    }
    #endregion
}
