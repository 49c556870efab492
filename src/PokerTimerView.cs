/*
 * Extends the game timer view with poker score popups and stage indicators. Each kicker score or
 * stack bonus spawns pooled effects and records the new score at once, so the next delta is
 * measured from it. When the effect ends, it shows a score delta and starts collecting that
 * amount. Stack bonuses are spaced at least minBonusTime apart through the schedule kept in
 * nextBonusTime.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PokerTimerView : GameTimerView
{
    public GameObject bonusPrefab;
    public GameObject kickerPrefab;

    [Header("Bonus Displays")]
    public float bonusScaleTime = 0.9f;
    public Anims.Modes bonusScaleMode = Anims.Modes.Spring;
    public float bonusMoveTime = 0.9f;
    public Anims.Modes bonusMoveMode = Anims.Modes.EaseOut;
    public float kickerScoreFloat = 100;
    public Vector3 bonusMove = new Vector3(-175, -225, 100);
    public float nextBonusTime = 0;
    public float minBonusTime = 1f;

    [Header("Stage Indicators Displays")]
    public GameObject stagePrefab;

    public float stageTime = 1f;
    public Anims.Modes stageMode = Anims.Modes.Spring;
    public GameObject[] stageParents;
    public GameObject[] stageChildren;
    public Transform stagePanel;
    public Vector2 stageEffectDist = new Vector2(-50, -100);

    public Vector3 kickOffset = new Vector3(0, 30, 0);
    public override void warmup()
    {
        base.warmup();
        prefabPool.warmup(bonusPrefab, 2);
        prefabPool.warmup(stagePrefab, 1);
        prefabPool.warmup(kickerPrefab, 1);
    }

    /// <summary>
    /// Returns how long to wait so that bonuses start at least minBonusTime apart. With
    /// minBonusTime 1: a call at 10.0 with a free slot returns 0 and books 11.0; a call at 10.2
    /// returns 0.8 and books 12.0; a call at 10.4 returns 1.6 and books 13.0.
    /// </summary>
    private float getBonusDelayTime()
    {
        float delay = 0f;
        float time = Time.timeSinceLevelLoad;
        if (nextBonusTime < time)
        {
            delay = 0f;
            nextBonusTime = time + minBonusTime;
        }
        else
        {
            delay = nextBonusTime - time;
            nextBonusTime += minBonusTime;
        }

        return delay;
    }

    public void setScoreForKicker(float newScore, Vector3 startPos)
    {
        // The delta is taken before currentScore is updated at the end, so back-to-back calls each
        // get their own increment.
        float delta = newScore - currentScore;
        startPos += kickOffset;

        var kickGo = prefabPool.getInstance(kickerPrefab);
        var kickXf = kickGo.transform;
        kickXf.SetParent(transform, false);
        kickXf.position = startPos;
        // The kicker fades in over 0.2 seconds, and once it is in, it fades out over 0.2 seconds
        // after a 0.3 second hold.
        StartCoroutine(Anims.fadeIn(kickGo, 0.2f, 0f, Anims.Modes.EaseOut, () =>
        {
            StartCoroutine(Anims.fadeOut(kickGo, 0.2f, 0.3f, Anims.Modes.EaseIn));
        }));

        // Score Add.
        var go = prefabPool.getInstance(scoreAddPrefab);
        var xf = go.transform;
        xf.SetParent(transform, true);
        xf.localScale = Vector3.one;
        xf.localPosition = kickOffset;
        Text txt = go.GetComponent<Text>();
        if (txt != null)
        {
            txt.text = "+" + Formatter.commaSep(Mathf.RoundToInt(delta));
            txt.color = Colors.green();
        }
        Vector3 posStart = startPos;
        // The "+delta" label floats kickerScoreFloat units upward. At the end it is hidden, and
        // the delta effect and score collection start from its end point.
        Vector3 posEnd = startPos + Vector3.up * kickerScoreFloat;


        StartCoroutine(Anims.fadeIn(txt, 0.3f));
        StartCoroutine(Anims.move(go.transform, posStart, posEnd, 0.6f, 0, Anims.Modes.EaseOut, () =>
        {
            go.Deactivate();
            spawnScoreDeltaEffect(delta, posEnd, string.Empty);
            startCollecting(delta);
        }));
        currentScore = newScore;
    }

    public float setScoreWithStackBonus(float newScore, Vector3 startPos, int bonusIndex, int whichStack)
    {
        // An unchanged score spawns nothing and returns no delay; otherwise the scheduled delay is
        // returned to the caller.
        if (Mathf.Abs(currentScore - newScore) < Mathf.Epsilon)
            return 0f;
        float delta = (float)(newScore - currentScore);
        float delay = getBonusDelayTime();

        spawnStackBonusEffect(delay, delta, startPos, bonusIndex, whichStack, (Vector3 pos) =>
        {
            spawnScoreDeltaEffect(delta, pos, string.Empty);
            startCollecting(delta);
        });

        currentScore = newScore;
        return delay;
    }

    public void spawnStackBonusEffect(float delay, float delta, Vector3 startPos, int bonusIndex, int whichStack, Action<Vector3> onDone)
    {
        DeviceMonitor.highFPS();
        var bgo = prefabPool.getInstance(bonusPrefab);
        Transform bxf = bgo.transform;
        bxf.SetParent(fxParent, false);
        bxf.localScale = Vector3.one;

        string fxText = "+" + Formatter.commaSep(delta, 0);
        // Clamped so any bonusIndex picks a sprite: with five combo sprites, 7 uses the last one
        // and -1 the first.
        int index = Mathf.Clamp(bonusIndex, 0, comboSprites.Length - 1);

        PokerStreakBonusView bonusView = bgo.GetComponent<PokerStreakBonusView>();
        bonusView.show(fxText, comboSprites[index]);

        // bonusMove packs three offsets: x and y are the vertical start and end offsets, and z is
        // the horizontal shift at the end. With the defaults the badge moves from 175 to 225 units
        // below startPos and ends 100 units right for stack 0 or 100 units left for stack 3.
        Vector3 bonusStart = startPos + Vector3.up * bonusMove.x;
        Vector3 bonusEnd = startPos + Vector3.up * bonusMove.y;

        if (whichStack == 0)
            bonusEnd.x += bonusMove.z;
        else if (whichStack == 3)
            bonusEnd.x -= bonusMove.z;

        // Animate it.
        float scaleMax = 1f;
        float scaleInTime = 0.25f;
        float fadeOutTime = 0.15f;
        float fadeOutDelay = 0.5f;

        // Everything waits for the scheduled delay. When the move ends, the label fades out, and
        // after fadeOutDelay onDone gets the label position while the badge shrinks to zero over
        // 0.4 seconds and is deactivated.
        bonusView.fadeInLabel(scaleInTime, delay);
        // Scale up, down, and fade out.
        StartCoroutine(Anims.scale(bxf, 0, scaleMax, bonusScaleTime, delay, bonusScaleMode));
        StartCoroutine(Anims.move(
            bxf,
            bonusStart,
            bonusEnd,
            bonusMoveTime,
            delay,
            bonusMoveMode,
            () =>
            {
                DeviceMonitor.highFPS();
                bonusView.fadeOutLabel(fadeOutTime, fadeOutDelay);

                if (onDone != null)
                {
                    StartCoroutine(Anims.delay(fadeOutDelay, () =>
                    {
                        onDone(bonusView.getLabelPosition());
                    }));
                }

                float scaleDownTime = 0.4f;
                StartCoroutine(Anims.scale(bxf, scaleMax, 0, scaleDownTime, fadeOutDelay, Anims.Modes.EaseIn, () =>
                {
                    bgo.Deactivate();
                }));

            }));
    }
    
    public void setStage(int stage, float bonus, bool animated=true)
    {
        // Indicator i is lit when i < stage, so stage 2 lights slots 0 and 1. Only indicators that
        // were off get the pop-in scale, so repeating a stage does not replay it.
        for (int i = 0; i < stageParents.Length; ++i)
        {
            if (i < stage)
            {
                if (!stageChildren[i].activeInHierarchy)
                {
                    stageChildren[i].Activate();
                    StartCoroutine(Anims.scale(stageChildren[i].transform, 0, 1, stageTime, 0, stageMode));
                }
            }
            else
            {
                stageChildren[i].Deactivate();
            }
        }

        // Show the prefab.
        if (animated)
        {
            var go = prefabPool.getInstance(stagePrefab);
            go.transform.SetParent(stagePanel, false);

            PokerStageView stageView = go.GetComponent<PokerStageView>();
            if (stageView != null)
            {
                stageView.show(stage, bonus);
            }
        }
    }

    /// <summary>
    /// Slots from index maxStages upward are deactivated, so maxStages 3 keeps slots 0 to 2.
    /// </summary>
    public void setMaxStages(int maxStages)
    {
        for (int i = 0; i < stageParents.Length; ++i)
        {
            if (i < maxStages)
                stageParents[i].gameObject.Activate();
            else
                stageParents[i].gameObject.Deactivate();
        }
    }
}
