/*
 * Drives the Blitz21 timer and score display on top of GameTimerView by showing pooled popups,
 * strike markers and a wild indicator. A score change computes its delta and books a start delay
 * through getBonusDelayTime, whose nextBonusTime field spaces popups at least minBonusTime apart.
 * It then animates a streak popup that rises or falls from a start position. When the move ends,
 * the popup fades out and hands its label position to a callback that spawns the score delta
 * effect and starts collecting the delta. warmup sets the static instance and prewarms the streak
 * and bust pools that the effect methods draw from.
 */
using System;
using UnityEngine;

/**
 * @ingroup Blitz21
 */
public class Blitz21TimerView : GameTimerView
{
    /// <summary>
    /// Assigned in warmup, so it holds whichever view warmed up most recently.
    /// </summary>
    public static Blitz21TimerView instance;
    public float bonusDelayMin;

    public Anims.Modes bonusScaleMode = Anims.Modes.Spring;
    public float bonusScaleTime = 1f;
    public Anims.Modes bonusMoveMode = Anims.Modes.EaseOut;
    public float bonusMoveTime = 1f;

    public float bonusCenterRange = 0.3f;
    /// <summary>
    /// Both components are vertical offsets along Vector3.up: x sets where the popup starts and y
    /// sets where it ends. With (0, 100) the popup starts at startPos and ends 100 units above it.
    /// </summary>
    public Vector2 bonusMove = new Vector2(0f, 100f);
    /// <summary>
    /// In the code this offset moves the end position sideways, to the right for stackIndex 0 and
    /// to the left for stackIndex 3.
    /// </summary>
    public float bonusSizeInset = 33f;   // how far in to start if we're at the ends

    public Sprite[] streakSpriteSubtext;
    public GameObject streakPrefab;
    public GameObject bustPrefab;

    /// <summary>
    /// Works like bonusMove. With (0, -200) the streak popup starts at startPos and moves 200 units
    /// down.
    /// </summary>
    public Vector2 streakMove = new Vector2(0f, -200f);
    public Vector2 bustMove = new Vector2(0f, -200f);

    /// <summary>
    /// Minimum gap in seconds between the starts of queued popups.
    /// </summary>
    public float minBonusTime = 1f;
    public float strikeTime = 1f;
    public Anims.Modes strikemode = Anims.Modes.Spring;

    public override void warmup()
    {
        instance = this;
        base.warmup();
        // Prewarms three streak popups, which both bonus paths share, and one bust effect.
        prefabPool.warmup(streakPrefab, 3);
        prefabPool.warmup(bustPrefab, 1);
    }

    /// <summary>
    /// Level time, measured from level load, at which the next popup may start.
    /// </summary>
    public float nextBonusTime;

    /// <summary>
    /// Returns how long the caller should wait and pushes nextBonusTime on by minBonusTime. With
    /// minBonusTime 1, a call at 5.0 with nextBonusTime 4 returns 0 and sets it to 6. A call at 5.2
    /// then returns 0.8 and sets it to 7, so the two popups start one second apart.
    /// </summary>
    float getBonusDelayTime()
    {
        float timeLeft = 0f;
        float time = Time.timeSinceLevelLoad;

        if (nextBonusTime < time)
        {
            // start right away
            timeLeft = 0f;
            nextBonusTime = time + minBonusTime;
        }
        else
        {
            // add to current queue
            timeLeft = (nextBonusTime - time);
            nextBonusTime += minBonusTime;
        }
        return timeLeft;
    }
/// <summary>
/// Returns the delay before the popup appears. If the score is effectively unchanged, it returns 0
/// without queueing anything.
/// </summary>
public float setScoreWithStackBonus(float newScore, Vector3 startPos, int bonusIndex, int speed, int stackIndex)
    {
        if (Mathf.Abs(currentScore - newScore) < Mathf.Epsilon)
        {
            return 0f;
        }

        float delta = newScore - currentScore;
        float delay = getBonusDelayTime();

        spawnStackBonusEffect(delay, delta, startPos, bonusIndex, speed, stackIndex,
                              pos =>
                              {
                                  spawnScoreDeltaEffect(delta, pos);
                                  startCollecting(delta);
                              });


        // The stored score updates at once while the collection runs later in the callback, so a
        // second call made before then measures its delta from the new score.
        currentScore = newScore;
        return delay;
    }

    /// <summary>
    /// Uses the streak prefab with a combo sprite. Only the callback passed in decides what happens
    /// with the delta once the popup finishes.
    /// </summary>
    public void spawnStackBonusEffect(float delay, float delta, Vector3 startPos, int bonusIndex, int speed, int stackIndex, Action<Vector3> onDone)
    {
        DeviceMonitor.highFPS();
        GameObject go = prefabPool.getInstance(streakPrefab);
        Transform xform = go.transform;
        xform.SetParent(fxParent, false);
        xform.localScale = Vector3.one;

        var label = string.Format("+{0}", Formatter.commaSep(delta, 0));
        // A bonusIndex above the range falls back to the last combo sprite, and a negative one to
        // the first.
        int index = Mathf.Clamp(bonusIndex, 0, comboSprites.Length - 1);

        Blitz21StreakBonusView bonusView = go.GetComponent<Blitz21StreakBonusView>();
        bonusView.show(label, comboSprites[index]);

        Vector3 start = startPos + Vector3.up * bonusMove.x;
        Vector3 end = startPos + Vector3.up * bonusMove.y;
        // Stack positions 0 and 3 pull the end point inward. Any other stackIndex keeps the plain
        // vertical path.
        if (stackIndex == 0)
        {
            end += Vector3.right * bonusSizeInset;
        }
        else if (stackIndex == 3)
        {
            end -= Vector3.right * bonusSizeInset;
        }
        // Only the label fades and the exit timings scale with speed. The entry scale and move use
        // bonusScaleTime and bonusMoveTime unchanged.
        float timeScale = getTimeScaleForSpeed(speed);
        float scaleMax = 1f;
        float fadeInTime = 0.25f * timeScale;
        float fadeOutTime = 0.15f * timeScale;
        float fadeOutDelay = 0.5f * timeScale;

        bonusView.fadeInLabel(fadeInTime, delay);
        // The scale-in and the move both wait the queued delay, so a popup stays hidden until its
        // turn.
        StartCoroutine(Anims.scale(xform, 0f, scaleMax, bonusScaleTime, delay, bonusScaleMode));
        // When the move completes, the label starts fading out. After fadeOutDelay the callback
        // fires, and the popup shrinks to zero with EaseIn over 0.4 × timeScale before it is
        // deactivated.
        StartCoroutine(Anims.move(xform, start, end, bonusMoveTime, delay, bonusMoveMode,
                                    () =>
                                    {
                                        DeviceMonitor.highFPS();
                                        bonusView.fadeOutLabel(fadeOutTime, fadeOutDelay);
                                        if (onDone != null)
                                        {
                                            StartCoroutine(Anims.delay(fadeOutDelay, () =>
                                                                        {
                                                                            // The label position is read when the delay ends, so
                                                                            // the delta effect spawns where the label sits at
                                                                            // that moment.
                                                                            onDone(bonusView.getLabelPosition());
                                                                        }
                                                                      ));
                                        }
                                        float fadeOutScaleTime = 0.4f * timeScale;
                                        // anim away after view
                                        StartCoroutine(Anims.scale(xform, scaleMax, 0f, fadeOutScaleTime, fadeOutDelay, Anims.Modes.EaseIn,
                                                                   () =>
                                                                   {
                                                                       go.Deactivate();
                                                                   }
                                                                  ));
                                    }
                                    ));
    }

    /// <summary>
    /// Matches setScoreWithStackBonus except that the popup uses streak sprites, moves along
    /// streakMove and gets no stack inset. The default speed 0 gives timeScale 1.
    /// </summary>
    public float setScoreWithStreakBonus(float newScore, Vector3 startPos, int bonusIndex, int speed = 0)
    {
        if (Mathf.Abs(currentScore - newScore) < Mathf.Epsilon)
        {
            return 0f;
        }

        float delta = newScore - currentScore;
        float delay = getBonusDelayTime();

        spawnStreakBonusEffect(delay, delta, startPos, bonusIndex, speed,
                              pos =>
                              {
                                  spawnScoreDeltaEffect(delta, pos);
                                  startCollecting(delta);
                              });


        currentScore = newScore;
        return delay;
    }

    public void spawnStreakBonusEffect(float delay, float delta, Vector3 startPos, int bonusIndex, int speed, Action<Vector3> onDone)
    {
        DeviceMonitor.highFPS();
        GameObject go = prefabPool.getInstance(streakPrefab);
        Transform xform = go.transform;
        xform.SetParent(fxParent, false);
        xform.localScale = Vector3.one;

        var label = string.Format("+{0}", Formatter.commaSep(delta, 0));
        // Out-of-range streak indices clamp to the first or last streak sprite.
        int index = Mathf.Clamp(bonusIndex, 0, streakSprites.Length - 1);

        Blitz21StreakBonusView bonusView = go.GetComponent<Blitz21StreakBonusView>();
        bonusView.show(label, streakSprites[index]);

        Vector3 start = startPos + Vector3.up * streakMove.x;
        Vector3 end = startPos + Vector3.up * streakMove.y;

        float timeScale = getTimeScaleForSpeed(speed);
        float scaleMax = 1f;
        float fadeInTime = 0.25f * timeScale;
        float fadeOutTime = 0.15f * timeScale;
        float fadeOutDelay = 0.5f * timeScale;

        bonusView.fadeInLabel(fadeInTime, delay);
        StartCoroutine(Anims.scale(xform, 0f, scaleMax, bonusScaleTime, delay, bonusScaleMode));
        StartCoroutine(Anims.move(xform, start, end, bonusMoveTime, delay, bonusMoveMode,
                                    () =>
                                    {
                                        DeviceMonitor.highFPS();
                                        bonusView.fadeOutLabel(fadeOutTime, fadeOutDelay);
                                        if (onDone != null)
                                        {
                                            StartCoroutine(Anims.delay(fadeOutDelay, () =>
                                                                        {
                                                                            onDone(bonusView.getLabelPosition());
                                                                        }
                                                                      ));
                                        }
                                        float fadeOutScaleTime = 0.4f * timeScale;
                                        // anim away after view
                                        StartCoroutine(Anims.scale(xform, scaleMax, 0f, fadeOutScaleTime, fadeOutDelay, Anims.Modes.EaseIn,
                                                                   () =>
                                                                   {
                                                                       go.Deactivate();
                                                                   }
                                                                  ));
                                    }
                                    ));
    }


    /// <summary>
    /// Each speed step multiplies the timings by 0.9. Speed 2 gives 0.81, so the fade-in takes
    /// 0.2025 s, and speed 5 gives about 0.59. Speed 0 or below returns 1.
    /// </summary>
    float getTimeScaleForSpeed(int speed)
    {
        float halvingSpeed = 0.9f;
        if (speed > 0)
        {
            return Mathf.Pow(halvingSpeed, (float)speed);
        }
        return 1f;
    }

    public GameObject wildIndicator;

    /// <summary>
    /// The animated path fades the indicator in over 0.3 s and springs its scale from 0 to 1 over 1
    /// s.
    /// </summary>
    public void showWild(bool animated = true)
    {
        if (animated)
        {
            wildIndicator.Activate();

            StartCoroutine(Anims.fadeIn(wildIndicator, 0.3f, 0f, Anims.Modes.EaseInOut));
            StartCoroutine(Anims.scale(wildIndicator.transform, 0f, 1f, 1f, 0f, Anims.Modes.Spring));
        }
        else
        {
            wildIndicator.Activate();
        }
    }

    public void hideWild(bool animated = true)
    {
        // The fade-out only runs if the indicator is visible. Otherwise, or when animation is off,
        // it is deactivated right away.
        if (animated && wildIndicator.activeInHierarchy)
        {
            StartCoroutine(Anims.fadeOut(wildIndicator, 0.3f, 0f, Anims.Modes.EaseInOut,
                                             () =>
                                             {
                                                 wildIndicator.Deactivate();
                                             }
                                         ));
        }
        else
        {
            wildIndicator.Deactivate();
        }
    }

    public void spawnBustEffect(Vector3 startPos)
    {
        // The bust instance goes under fxParent and is then placed at the world position startPos.
        // No animation is started here.
        Transform xform = prefabPool.getInstance(bustPrefab).transform;
        xform.SetParent(fxParent, false);
        xform.localScale = Vector3.one;
        xform.position = startPos;
    }

    public GameObject[] strikeParents;
    public GameObject[] strikeChildren;

    /// <summary>
    /// Shows strike markers for indices below strikes and hides the rest. Only a marker that was
    /// inactive gets the scale-in animation, so repeating a call does not replay it. strikeChildren
    /// needs at least as many entries as strikeParents.
    /// </summary>
    public void setStrikes(int strikes)
    {

        for (int i = 0; i < strikeParents.Length; i++)
        {

            if (i < strikes)
            {
                if (!strikeChildren[i].activeInHierarchy)
                {
                    strikeChildren[i].Activate();
                    StartCoroutine(
                        Anims.scale(
                            strikeChildren[i].transform, 0f, 1f,
                            strikeTime,
                            0f,
                            strikemode
                            )
                        );
                }
            }
            else
            {
                strikeChildren[i].Deactivate();
            }
        }
    }

    /// <summary>
    /// Shows a slot for each index below maxStrikes and hides the remaining slots.
    /// </summary>
    public void setMaxStrikes(int maxStrikes)
    {
        for (int i = 0; i < strikeParents.Length; i++)
        {
            if (i < maxStrikes)
            {
                strikeParents[i].gameObject.Activate();
            }
            else
            {
                strikeParents[i].gameObject.Deactivate();
            }
        }
    }

    /// <summary>
    /// Unlike the other spawners, this leaves scale and position to the caller. SetAsLastSibling
    /// places the instance after its siblings under fxParent, so in UI ordering it draws over
    /// earlier effects.
    /// </summary>
    public GameObject spawnEffect(GameObject prefab)
    {
        GameObject go = prefabPool.getInstance(prefab);
        Transform xform = go.transform;
        xform.SetParent(fxParent, false);
        xform.SetAsLastSibling();

        return go;
    }
}
