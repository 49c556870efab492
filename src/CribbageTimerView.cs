/*
 * Drives a cribbage score display: two pegs that leapfrog along one of three hole layouts (121,
 * 101 or 71 holes), floating bonus labels for scoring plays and end-game streaks, a "Go" popup,
 * and strike markers. The editor buttons switch layouts by toggling hole sets, separators and
 * corner pieces and setting maxPegs, which every hole lookup then uses to pick the array. Score
 * changes arrive through setScoreAndUpdatePegs or the two bonus setters, and the peg-moving paths
 * start animatePegs, which swaps the lead peg and walks it hole by hole through moveAlongPath.
 * warmup fills the pool and finds the trail renderers before pegs move. getBonusDelayTime spaces
 * successive bonus effects at least minBonusTime apart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;

public class CribbageTimerView : GameTimerView
{
    [FoldoutGroup("Prefabs")]
    public GameObject outOfCardsPrefab;

    [FoldoutGroup("Refs")]
    public GameObject animationParent;

    [FoldoutGroup("Refs")]
    public GameObject bonusPrefab;

    [FoldoutGroup("Refs")]
    public GameObject goPrefab;

    /// <summary>
    /// Hole transforms in board order. Index n is the hole for a score of n + 1, because every
    /// lookup subtracts 1 from the rounded score, and the last element is the end hole that the
    /// configure methods resize to 30.
    /// </summary>
    [FoldoutGroup("Board")]
    public Transform[] parentHoles121;

    [FoldoutGroup("Board")]
    public Transform[] parentHoles101;

    [FoldoutGroup("Board")]
    public Transform[] parentHoles71;

    [FoldoutGroup("Board")]
    public GameObject[] pegs;

    [FoldoutGroup("Board")]
    public Image[] pegImages;

    /// <summary>
    /// Trail renderers found lazily in warmup under pegs[0] and pegs[1]. They may stay null, so
    /// resetPegs checks them before clearing.
    /// </summary>
    private TrailRenderer pegTrail1;

    private TrailRenderer pegTrail2;

    [FoldoutGroup("Board")]
    public Color pegColorLead;

    [FoldoutGroup("Board")]
    public Color pegColorTrail;

    [FoldoutGroup("Peg Movement")]
    public GameObject pegTarget;

    [FoldoutGroup("Peg Movement")]
    public GameObject pegLandEffect;

    [Title("Alt Sizes")]
    [FoldoutGroup("Board")]
    public GameObject corner121;

    [FoldoutGroup("Board")]
    public GameObject corner101;

    [FoldoutGroup("Board")]
    public GameObject corner71;

    /// <summary>
    /// Anchored position given to the last hole of the matching layout once that hole is pinned to
    /// the right-middle of its parent.
    /// </summary>
    [FoldoutGroup("Board")]
    public Vector3 finalPos121 = new(0, 0, 0);

    [FoldoutGroup("Board")]
    public Vector3 finalPos101 = new(0, -30, 0);

    [FoldoutGroup("Board")]
    public Vector3 finalPos71 = new(0, 0, 0);

    [FoldoutGroup("Board")]
    public float pegSize121 = 12;

    [FoldoutGroup("Board")]
    public float pegSize101 = 12f;

    [FoldoutGroup("Board")]
    public float pegSize71 = 12f;

    [FoldoutGroup("Board")]
    public RectTransform parentRow1;

    [FoldoutGroup("Board")]
    public RectTransform parentRow2;

    [FoldoutGroup("Board")]
    public RectTransform parentRow3;

    [FoldoutGroup("Board")]
    public Transform[] allSeparators;

    [FoldoutGroup("Board")]
    public GameObject[] separators121;

    [FoldoutGroup("Board")]
    public GameObject[] separators101;

    [FoldoutGroup("Board")]
    public GameObject[] separators71;

    [FoldoutGroup("Board")]
    public float separatorScale121 = 1f;

    [FoldoutGroup("Board")]
    public float separatorScale101 = 0.5f;

    [FoldoutGroup("Board")]
    public float separatorScale71 = 0.2f;

    /// <summary>
    /// x becomes each row's offsetMin.x and y becomes offsetMax.x. The rows' vertical offsets are
    /// kept as they are.
    /// </summary>
    [FoldoutGroup("Board")]
    public Vector2 boardOffset101 = new(20, 20);

    [FoldoutGroup("Board")]
    public Vector2 boardOffset71 = new(40, 50);

    [FoldoutGroup("Strikes")]
    public GameObject[] strikeParents;

    [FoldoutGroup("Strikes")]
    public GameObject[] strikeChildren;

    [FoldoutGroup("Strikes")]
    public float strikeTime = 1f;

    [FoldoutGroup("Strikes")]
    public Anims.Modes strikemode = Anims.Modes.Spring;

    /// <summary>
    /// Index (0 or 1) of the peg currently ahead. animatePegs toggles it before each move, so the
    /// moving peg is always the one that was behind.
    /// </summary>
    private int leadPeg;

    /// <summary>
    /// Level time at which the next bonus effect may begin. getBonusDelayTime pushes it forward by
    /// minBonusTime per call.
    /// </summary>
    private float nextBonusTime;

    /// <summary>
    /// Hole index each peg sits in, not raw points. resetPegs sets both to 0, so a peg's first move
    /// is interpolated from hole 0 rather than from its off-board starting spot.
    /// </summary>
    private readonly int[] pegScores = new int[2];

    /// <summary>
    /// 121 or more selects the 121-hole arrays, 101 to 120 the 101-hole arrays, and anything lower
    /// the 71-hole arrays, in every lookup. It also caps the hole index a score can reach.
    /// </summary>
    [FoldoutGroup("Board")]
    public int maxPegs = 121;

    /// <summary>
    /// Move durations for the shortest and longest distances in pegMoveDistRange. Distances between
    /// these are interpolated, and distances outside are clamped.
    /// </summary>
    [FoldoutGroup("Peg Movement")]
    public Vector2 pegMoveSpeedRange = new(0.5f, 2f);

    [FoldoutGroup("Peg Movement")]
    public Vector2Int pegMoveDistRange = new(3, 10);

    [FoldoutGroup("Peg Movement")]
    public float pegScaleRest = 1f;

    [FoldoutGroup("Peg Movement")]
    public float pegScaleMove = 1.333f;

    /// <summary>
    /// Fraction of move progress spent growing from pegScaleRest to pegScaleMove. pegScaleDownPct
    /// is the progress point after which the peg shrinks back.
    /// </summary>
    [FoldoutGroup("Peg Movement")]
    public float pegScaleUpPct = 0.1f;

    [FoldoutGroup("Peg Movement")]
    public float pegScaleDownPct = 0.9f;

    [FoldoutGroup("Peg Movement")]
    public Anims.Modes pegscaleUpMode = Anims.Modes.EaseIn;

    [FoldoutGroup("Peg Movement")]
    public Anims.Modes pegScaleDownMode = Anims.Modes.EaseOut;

    [Title("Go")]
    [FoldoutGroup("Animation")]
    public float goScaleMax = 0.75f;

    [FoldoutGroup("Animation")]
    public float goScaleTime = 0.9f;

    [FoldoutGroup("Animation")]
    public Anims.Modes goScaleMode = Anims.Modes.Spring;

    [FoldoutGroup("Animation")]
    public float goMoveTime = 0.9f;

    [FoldoutGroup("Animation")]
    public Anims.Modes goMoveMode = Anims.Modes.EaseOut;

    /// <summary>
    /// x and y are the start and end vertical offsets of the Go popup, negated when it moves up. z
    /// is a horizontal shift added to both points.
    /// </summary>
    [FoldoutGroup("Animation")]
    public Vector3 goMove = new(-175, -225, 0.3f);

    [FoldoutGroup("Animation")]
    public float goFadeOutDelay = 0.5f;

    [FoldoutGroup("Animation")]
    public float goScaleOutTime = 0.4f;

    [Title("Scoring Bonuses")]
    [FoldoutGroup("Animation")]
    public float bonusScaleMax = 0.75f;

    [FoldoutGroup("Animation")]
    public float bonusScaleTime = 0.9f;

    [FoldoutGroup("Animation")]
    public Anims.Modes bonusScaleMode = Anims.Modes.Spring;

    [FoldoutGroup("Animation")]
    public float bonusMoveTime = 0.9f;

    [FoldoutGroup("Animation")]
    public Anims.Modes bonusMoveMode = Anims.Modes.EaseOut;

    /// <summary>
    /// Same layout as goMove: x and y are the vertical start and end offsets, and z is the
    /// horizontal shift used by animateEffect.
    /// </summary>
    [FoldoutGroup("Animation")]
    public Vector3 bonusMove = new(-175, -225, 100);

    [FoldoutGroup("Animation")]
    public float minBonusTime = 1f;

    /// <summary>
    /// Editor button that switches the board to the 121-hole layout. The end hole is pinned and
    /// placed, the three rows are offset and positioned, other layouts' holes, separators and
    /// corners are hidden, and this layout's holes are shown and sized.
    /// </summary>
    [HorizontalGroup("Buttons")] [Button(ButtonSizes.Large)]
    private void configure121()
    {
        maxPegs = 121;

        corner101.Deactivate();
        corner71.Deactivate();
        corner121.Activate();

        // Anchoring the end hole to the parent's right-middle makes finalPos121 an offset from
        // that edge, so the hole stays at the row end whatever the row width.
        var lastHole = (RectTransform)parentHoles121[^1];
        lastHole.anchorMax = new Vector2(1f, 0.5f);
        lastHole.anchorMin = new Vector2(1f, 0.5f);
        lastHole.anchoredPosition = finalPos121;
        parentRow1.offsetMin = new Vector2(boardOffset101.x, parentRow1.offsetMin.y);
        parentRow1.offsetMax = new Vector2(boardOffset101.y, parentRow1.offsetMax.y);
        parentRow2.offsetMin = new Vector2(boardOffset101.x, parentRow2.offsetMin.y);
        parentRow2.offsetMax = new Vector2(boardOffset101.y, parentRow2.offsetMax.y);
        parentRow3.offsetMin = new Vector2(boardOffset101.x, parentRow3.offsetMin.y);
        parentRow3.offsetMax = new Vector2(boardOffset101.y, parentRow3.offsetMax.y);
        // Here row 3 sits at zero and row 2 is shifted by finalPos101. The 101 and 71 layouts do
        // the reverse.
        parentRow3.anchoredPosition = Vector2.zero;
        parentRow2.anchoredPosition = finalPos101;
        parentRow3.gameObject.Activate();

        // Only the x scale changes, so separators are narrowed or widened per layout and keep
        // their height.
        foreach (var sep in allSeparators)
        {
            sep.localScale = new Vector3(separatorScale121, 1f, 1f);
        }

        // The other layouts are hidden before this one is shown, which leaves exactly one hole set
        // and one separator set active.
        foreach (var p in parentHoles101)
        {
            p.gameObject.Deactivate();
        }

        foreach (var p in separators101)
        {
            p.Deactivate();
        }

        foreach (var p in parentHoles71)
        {
            p.gameObject.Deactivate();
        }

        foreach (var p in separators71)
        {
            p.Deactivate();
        }

        foreach (var p in parentHoles121)
        {
            p.gameObject.Activate();
        }

        foreach (var p in separators121)
        {
            p.Activate();
        }

        // The foreach cast needs every hole to be a RectTransform. After the loop the end hole is
        // overridden to 30 so it stands out from the regular peg size.
        foreach (RectTransform p in parentHoles121)
        {
            p.sizeDelta = Vector2.one * pegSize121;
        }

        ((RectTransform)parentHoles121[^1]).sizeDelta = Vector2.one * 30;
    }

    /// <summary>
    /// Editor button for the 101-hole layout. It mirrors configure121 with the 101 corner, offsets,
    /// separator scale and peg size.
    /// </summary>
    [HorizontalGroup("Buttons")] [Button(ButtonSizes.Large)]
    private void configure101()
    {
        maxPegs = 101;

        corner101.Activate();
        corner121.Deactivate();
        corner71.Deactivate();

        var lastHole = (RectTransform)parentHoles101[^1];
        lastHole.anchorMax = new Vector2(1f, 0.5f);
        lastHole.anchorMin = new Vector2(1f, 0.5f);
        lastHole.anchoredPosition = finalPos101;
        parentRow1.offsetMin = new Vector2(boardOffset101.x, parentRow1.offsetMin.y);
        parentRow1.offsetMax = new Vector2(boardOffset101.y, parentRow1.offsetMax.y);
        parentRow2.offsetMin = new Vector2(boardOffset101.x, parentRow2.offsetMin.y);
        parentRow2.offsetMax = new Vector2(boardOffset101.y, parentRow2.offsetMax.y);
        parentRow3.offsetMin = new Vector2(boardOffset101.x, parentRow3.offsetMin.y);
        parentRow3.offsetMax = new Vector2(boardOffset101.y, parentRow3.offsetMax.y);
        // In this layout row 2 stays at zero and row 3 takes the finalPos101 offset.
        parentRow2.anchoredPosition = Vector2.zero;
        parentRow3.anchoredPosition = finalPos101;
        parentRow3.gameObject.Activate();

        foreach (var sep in allSeparators)
        {
            sep.localScale = new Vector3(separatorScale101, 1f, 1f);
        }

        foreach (var p in parentHoles121)
        {
            p.gameObject.Deactivate();
        }

        foreach (var p in separators121)
        {
            p.Deactivate();
        }

        foreach (var p in parentHoles71)
        {
            p.gameObject.Deactivate();
        }

        foreach (var p in separators71)
        {
            p.Deactivate();
        }

        foreach (var p in parentHoles101)
        {
            p.gameObject.Activate();
        }

        foreach (var p in separators101)
        {
            p.Activate();
        }

        foreach (RectTransform p in parentHoles101)
        {
            p.sizeDelta = Vector2.one * pegSize101;
        }

        ((RectTransform)parentHoles101[^1]).sizeDelta = Vector2.one * 30;
    }

    /// <summary>
    /// Editor button for the 71-hole layout. It follows the same sequence using boardOffset71,
    /// separatorScale71 and pegSize71.
    /// </summary>
    [HorizontalGroup("Buttons")] [Button(ButtonSizes.Large)]
    private void configure71()
    {
        maxPegs = 71;

        corner101.Deactivate();
        corner121.Deactivate();
        corner71.Activate();

        var lastHole = (RectTransform)parentHoles71[^1];
        lastHole.anchorMax = new Vector2(1f, 0.5f);
        lastHole.anchorMin = new Vector2(1f, 0.5f);
        lastHole.anchoredPosition = finalPos71;
        parentRow1.offsetMin = new Vector2(boardOffset71.x, parentRow1.offsetMin.y);
        parentRow1.offsetMax = new Vector2(boardOffset71.y, parentRow1.offsetMax.y);
        parentRow2.offsetMin = new Vector2(boardOffset71.x, parentRow2.offsetMin.y);
        parentRow2.offsetMax = new Vector2(boardOffset71.y, parentRow2.offsetMax.y);
        parentRow3.offsetMin = new Vector2(boardOffset71.x, parentRow3.offsetMin.y);
        parentRow3.offsetMax = new Vector2(boardOffset71.y, parentRow3.offsetMax.y);
        parentRow2.anchoredPosition = Vector2.zero;
        parentRow3.anchoredPosition = finalPos101;
        parentRow3.gameObject.Activate();

        foreach (var sep in allSeparators)
        {
            sep.localScale = new Vector3(separatorScale71, 1f, 1f);
        }

        foreach (var p in parentHoles121)
        {
            p.gameObject.Deactivate();
        }

        foreach (var p in separators121)
        {
            p.Deactivate();
        }

        foreach (var p in parentHoles101)
        {
            p.gameObject.Deactivate();
        }

        foreach (var p in separators101)
        {
            p.Deactivate();
        }

        foreach (var p in parentHoles71)
        {
            p.gameObject.Activate();
        }

        foreach (var p in separators71)
        {
            p.Activate();
        }

        // Sizes the regular holes. The end hole is enlarged to 30 after this loop, as in the other
        // layouts.
        foreach (RectTransform p in parentHoles71)
        {
            p.sizeDelta = Vector2.one * pegSize71;
        }

        ((RectTransform)parentHoles71[^1]).sizeDelta = Vector2.one * 30;
    }

    /// <summary>
    /// Comparison for sorting transforms by the integer after the first four characters of their
    /// names. For example, with suffixes "12" and "9" it returns 1 (12 &gt; 9) where a string
    /// compare would not. If either suffix fails to parse, the pair counts as equal, and a name
    /// shorter than four characters throws from the range slice.
    /// </summary>
    private int CompareByPegName(Transform a, Transform b)
    {
        var keyA = a.name[4..^0];
        var keyB = b.name[4..^0];

        if (int.TryParse(keyA, out var ia) && int.TryParse(keyB, out var ib))
        {
            if (ia > ib)
            {
                return 1;
            }

            if (ia < ib)
            {
                return -1;
            }

            return 0;
        }

        return 0;
    }

    /// <summary>
    /// Pre-creates pooled instances of each effect prefab, with the optional out-of-cards prefab
    /// only when assigned. It then caches the trail renderers and starts resetPegs, so pegs are at
    /// the start after warmup.
    /// </summary>
    public override void warmup()
    {
        base.warmup();

        prefabPool.warmup(bonusPrefab, 2);
        prefabPool.warmup(goPrefab, 2);
        prefabPool.warmup(pegLandEffect, 1);

        if (outOfCardsPrefab != null)
        {
            prefabPool.warmup(outOfCardsPrefab, 1);
        }

        // Cached after the first lookup, so repeated warmup calls do not search the hierarchy
        // again.
        if (pegTrail1 == null)
        {
            pegTrail1 = pegs[0].GetComponentInChildren<TrailRenderer>();
        }

        if (pegTrail2 == null)
        {
            pegTrail2 = pegs[1].GetComponentInChildren<TrailRenderer>();
        }

        StartCoroutine(resetPegs());
    }

    /// <summary>
    /// Takes a pooled out-of-cards instance and parents it under fxParent without keeping world
    /// position. Making it the last sibling draws it above the other effects.
    /// </summary>
    public void spawnOutOfCards(Action<Vector3> onDone = null)
    {
        DeviceMonitor.highFPS();

        var go = prefabPool.getInstance(outOfCardsPrefab);
        go.transform.SetParent(fxParent, false);
        go.transform.SetAsLastSibling();
    }

    /// <summary>
    /// Returns how long the caller's effect should wait so that bonuses start minBonusTime apart.
    /// With minBonusTime 1: a call at time 10 with nextBonusTime 0 returns 0 and sets it to 11. A
    /// call at 10.2 returns 0.8 and sets it to 12, and a call at 10.3 returns 1.7 and sets it to
    /// 13.
    /// </summary>
    private float getBonusDelayTime()
    {
        var ret = 0f;

        var now = Time.timeSinceLevelLoad;

        if (nextBonusTime < now)
        {
            ret = 0;
            nextBonusTime = now + minBonusTime;
        }
        else
        {
            ret = nextBonusTime - now;
            nextBonusTime += minBonusTime;
        }

        return ret;
    }

    /// <summary>
    /// newScore is a gain added to currentScore, unlike setScoreAndUpdatePegs where it is the new
    /// total. The sum is rounded, capped at maxPegs and turned into a hole index: current 10 plus 5
    /// gives hole 14. The total is expected to be at least 1, since a lower total gives a negative
    /// index.
    /// </summary>
    public void showPreviewScore(float newScore)
    {
        var pegNum = Mathf.Min(maxPegs, Mathf.RoundToInt(currentScore + newScore)) - 1;

        Vector3 pos;

        if (maxPegs >= 121)
        {
            pos = parentHoles121[pegNum].position;
        }
        else if (maxPegs >= 101)
        {
            pos = parentHoles101[pegNum].position;
        }
        else
        {
            pos = parentHoles71[pegNum].position;
        }

        pegTarget.transform.position = pos;

        pegTarget.Activate();
    }

    public void setScoreAndUpdatePegs(float newScore, bool animated, Vector3 pos)
    {
        // Compared against currentScore before setScore runs, so the test sees the old score.
        var isIncreaseScore = newScore > currentScore;

        setScore(newScore, animated, pos, "");
        // A score at or below zero returns both pegs to the start. An increase moves the trailing
        // peg, and a decrease above zero leaves the pegs where they are.
        if (newScore <= 0)
        {
            StartCoroutine(resetPegs());
        }
        else if (isIncreaseScore)
        {
            StartCoroutine(animatePegs());
        }
    }


    /// <summary>
    /// Shows a play bonus and moves the pegs. It returns the delay so the caller can sync with the
    /// effect. The score and pegs update immediately, while the score-delta effect and collecting
    /// wait for the bonus animation to finish.
    /// </summary>
    public float setScoreWithPlayBonus(float newScore, Vector3 startPos, CribbageGameSession.PlayResult playResult)
    {
        // A score equal within Epsilon spawns nothing and returns 0, leaving nextBonusTime
        // untouched.
        if (Mathf.Abs(currentScore - newScore) < Mathf.Epsilon)
        {
            return 0;
        }

        // delta is computed before currentScore is overwritten. The closure captures this value,
        // not the later score.
        var delta = newScore - currentScore;
        var delay = getBonusDelayTime();

        spawnBonusEffect(delay, delta, startPos, playResult, pos =>
        {
            spawnScoreDeltaEffect(delta, pos);
            startCollecting(delta);
        });

        currentScore = newScore;

        StartCoroutine(animatePegs());

        return delay;
    }
    
    /// <summary>
    /// Same flow as setScoreWithPlayBonus, but it uses the streak sprite. It starts no peg
    /// animation, so the pegs keep their previous holes.
    /// </summary>
    public float setScoreWithEndGameBonus(float newScore, Vector3 startPos, bool isPerfect)
    {
        if (Mathf.Abs(currentScore - newScore) < Mathf.Epsilon)
        {
            return 0;
        }

        var delta = newScore - currentScore;
        var delay = getBonusDelayTime();

        spawnStreakEffect(delay, delta, startPos, isPerfect, pos =>
        {
            spawnScoreDeltaEffect(delta, pos);
            startCollecting(delta);
        });

        currentScore = newScore;

        return delay;
    }


    /// <summary>
    /// Maps a play result to an index into comboSprites: 0 for fifteen, 1 for thirty-one and 2 for
    /// last card. Pairs map to 3 + (count - 2), so a pair is 3 and four of a kind is 5. Runs start
    /// at 6, so a run of three is 6 and a run of five is 8. Unlisted types fall back to 0.
    /// </summary>
    private int getIndexForResult(CribbageGameSession.PlayResult playResult)
    {
        switch (playResult.type)
        {
            case CribbageGameSession.PlayScoreType.Play15:
                return 0;

            case CribbageGameSession.PlayScoreType.Play31:
                return 1;

            case CribbageGameSession.PlayScoreType.PlayLastCard:
                return 2;

            case CribbageGameSession.PlayScoreType.PlayRun:
                return 6 + (playResult.count - 3);

            case CribbageGameSession.PlayScoreType.PlayPair:
                return 3 + (playResult.count - 2);
        }

        return 0;
    }

    /// <summary>
    /// Display text for a play result. Run counts outside 3 to 7 break out of the switch and return
    /// the empty string.
    /// </summary>
    private string getLabelForResult(CribbageGameSession.PlayResult playResult)
    {
        switch (playResult.type)
        {
            case CribbageGameSession.PlayScoreType.Play15:
                return "15";

            case CribbageGameSession.PlayScoreType.Play31:
                return "31";

            case CribbageGameSession.PlayScoreType.PlayLastCard:
                return "Last Card";

            case CribbageGameSession.PlayScoreType.PlayRun:
                switch (playResult.count)
                {
                    case 3:
                        return "Run of Three";

                    case 4:
                        return "Run of Four";

                    case 5:
                        return "Run of Five";

                    case 6:
                        return "Run of Six";

                    case 7:
                        return "Run of Seven";
                }
                break;

            case CribbageGameSession.PlayScoreType.PlayPair:
                if (playResult.count == 2)
                {
                    return "Pair";
                }

                if (playResult.count == 3)
                {
                    return "Three of a Kind";
                }

                if (playResult.count == 4)
                {
                    return "Four of a Kind";
                }

                return "wut??";
        }

        return string.Empty;
    }

    /// <summary>
    /// The label is "+" followed by the delta formatted by Formatter.commaSep. The sprite is chosen
    /// by getIndexForResult, so comboSprites must follow that index order.
    /// </summary>
    public void spawnBonusEffect(float delay, float delta, Vector3 startPos,
        CribbageGameSession.PlayResult playResult, Action<Vector3> onDone)
    {
        var go = prefabPool.getInstance(bonusPrefab);
        var lbl = "+" + Formatter.commaSep(delta, 0);
        var resultIdx = getIndexForResult(playResult);

        var bonusView = go.GetComponent<PokerStreakBonusView>();
        bonusView.show(lbl, comboSprites[resultIdx]);

        animateEffect(bonusView, go, delay, startPos, onDone);
    }

    public void spawnStreakEffect(float delay, float delta, Vector3 startPos,
        bool isPerfect, Action<Vector3> onDone)
    {
        var go = prefabPool.getInstance(bonusPrefab);
        var lbl = "+" + Formatter.commaSep(delta, 0);
        // streakSprites index 1 is used for a perfect game and index 0 otherwise.
        var resultIdx = isPerfect ? 1 : 0;

        var bonusView = go.GetComponent<PokerStreakBonusView>();
        bonusView.show(lbl, streakSprites[resultIdx]);
        bonusView.customize(Colors.white(), 1f);

        animateEffect(bonusView, go, delay, startPos, onDone);
    }

    /// <summary>
    /// Shared timeline for bonus popups. The label fade-in, scale-up and move all wait the same
    /// delay. When the move ends, the label fade-out, the onDone callback and the scale-down each
    /// start after fadeOutDelay (0.5). The object is deactivated when the scale-down ends.
    /// </summary>
    private void animateEffect(
        PokerStreakBonusView bonusView,
        GameObject go,
        float delay,
        Vector3 startPos,
        Action<Vector3> onDone)
    {
        var tf = go.transform;

        tf.SetParent(fxParent, false);
        tf.localScale = Vector3.one;

        // Vector3.up * x sets y, so the bonusMove components become vertical start, vertical end
        // and horizontal shift. With the default (-175, -225, 100) and startPos at the origin, the
        // popup moves from (100, -175) to (100, -225).
        var pos1 = startPos + Vector3.up * bonusMove.x + Vector3.right * bonusMove.z;
        var pos2 = startPos + Vector3.up * bonusMove.y + Vector3.right * bonusMove.z;

        var labelFadeInTime = 0.25f;
        var fadeOutTime = 0.15f;
        var fadeOutDelay = 0.5f;

        bonusView.fadeInLabel(labelFadeInTime, delay);

        StartCoroutine(Anims.scale(tf, 0, bonusScaleMax,
            bonusScaleTime, delay, bonusScaleMode));

        StartCoroutine(Anims.move(tf, pos1, pos2, bonusMoveTime, delay, bonusMoveMode, () =>
        {
            DeviceMonitor.highFPS();

            bonusView.fadeOutLabel(fadeOutTime, fadeOutDelay);

            // onDone receives the label position at that moment, so the score-delta effect spawns
            // where the label ended up.
            if (onDone != null)
            {
                StartCoroutine(Anims.delay(fadeOutDelay, () =>
                {
                    onDone(bonusView.getLabelPosition());
                }));
            }

            var scaleOutTime = 0.4f;
            StartCoroutine(Anims.scale(tf, bonusScaleMax, 0, scaleOutTime, fadeOutDelay,
                Anims.Modes.EaseIn, () =>
                {
                    go.Deactivate();
                }));
        }));
    }

    /// <summary>
    /// Go popup rising or falling from pos. With the default goMove, moveUp true goes from 175 to
    /// 225 above pos, and false goes from 175 to 225 below. Both points are shifted 0.3 along x.
    /// </summary>
    public void spawnGo(Vector3 pos, bool moveUp)
    {
        DeviceMonitor.highFPS();

        var go = prefabPool.getInstance(goPrefab);
        var xform = go.transform;

        xform.SetParent(fxParent, false);
        xform.localScale = Vector3.one;

        var pos1 = pos + Vector3.up * (moveUp ? -goMove.x : goMove.x);
        var pos2 = pos + Vector3.up * (moveUp ? -goMove.y : goMove.y);

        pos1.x += goMove.z;
        pos2.x += goMove.z;

        StartCoroutine(Anims.fadeIn(go, 0.3f, 0, Anims.Modes.EaseInOut));
        StartCoroutine(Anims.scale(xform, 0, goScaleMax, goScaleTime, 0, goScaleMode));

        StartCoroutine(Anims.move(xform, pos1, pos2, goMoveTime, 0, goMoveMode, () =>
        {
            DeviceMonitor.highFPS();

            // The fade-out and the scale to 0 share goFadeOutDelay, and the object is deactivated
            // when the scale finishes.
            StartCoroutine(Anims.fadeOut(go, 0.3f, goFadeOutDelay, Anims.Modes.EaseInOut));

            StartCoroutine(Anims.scale(xform, goScaleMax, 0, goScaleOutTime, goFadeOutDelay, Anims.Modes.EaseIn,
                () => { go.Deactivate(); }));
        }));
    }

    /// <summary>
    /// Sends both pegs back to the start. Scores and the lead index are zeroed at once, and hole
    /// positions are read on the next frame.
    /// </summary>
    private IEnumerator resetPegs()
    {
        pegScores[0] = 0;
        pegScores[1] = 0;
        leadPeg = 0;

        yield return null;

        Vector3 pos1, pos2;

        if (maxPegs >= 121)
        {
            pos1 = parentHoles121[0].position;
            pos2 = parentHoles121[1].position;
        }
        else if (maxPegs >= 101)
        {
            pos1 = parentHoles101[0].position;
            pos2 = parentHoles101[1].position;
        }
        else
        {
            pos1 = parentHoles71[0].position;
            pos2 = parentHoles71[1].position;
        }

        // The pegs sit behind the first hole along the direction from hole 0 to hole 1. With hole
        // 0 at x = 0 and hole 1 at x = 10, they land at x = -15 and x = -30.
        var diff = pos2 - pos1;

        pegs[0].transform.position = pos1 - (1.5f * diff);
        pegs[1].transform.position = pos1 - (3f * diff);

        pegImages[0].color = pegColorTrail;
        pegImages[1].color = pegColorTrail;

        pegTarget.Deactivate();

        // Clearing the trails stops the jump back to the start from drawing a streak across the
        // board.
        if (pegTrail1 != null)
        {
            pegTrail1.Clear();
        }

        if (pegTrail2 != null)
        {
            pegTrail2.Clear();
        }
    }

    /// <summary>
    /// Leapfrog step: the current leader fades to the trail color, the index toggles (1 &amp; 1 =
    /// 0, 2 &amp; 1 = 0, so 0↔1), and the other peg takes the lead color. That peg is made last
    /// sibling so it draws above its partner.
    /// </summary>
    private IEnumerator animatePegs()
    {
        StartCoroutine(Anims.color(pegImages[leadPeg], pegColorLead, pegColorTrail, 0.2f, 0f,
           Anims.Modes.EaseInOut));
        
        leadPeg++;
        leadPeg &= 0x1;
        
        StartCoroutine(Anims.color(pegImages[leadPeg], pegColorTrail, pegColorLead, 0.2f, 0f,
            Anims.Modes.EaseInOut));
        
        pegs[leadPeg].transform.SetAsLastSibling();

        // The target hole comes from the already updated currentScore, so 17 points gives hole 16.
        // It is capped at maxPegs - 1.
        var score = Mathf.Min(maxPegs, Mathf.RoundToInt(currentScore)) - 1;
        var pegTf = pegs[leadPeg].transform;
        var startingHole = pegScores[leadPeg];
        
        // The target is stored before the move runs, so a call that arrives mid-move for this peg
        // starts from the target hole.
        pegScores[leadPeg] = score;

        yield return moveAlongPath(pegTf, startingHole, score);
    }

    /// <summary>
    /// Walks a peg from one hole index to another along the hole chain, so it follows corners
    /// rather than cutting straight across. Afterwards it snaps the peg to the end hole and spawns
    /// the landing effect there.
    /// </summary>
    private IEnumerator moveAlongPath(Transform tf, int fromHole, int toHole)
    {
        var dist = toHole - fromHole;

        // InverseLerp clamps to 0..1. With the defaults, a distance of 3 takes 0.5 and 10 or more
        // takes 2. A distance of 6 gives a ratio of 3/7 and a duration of about 1.14.
        var distRatio = Mathf.InverseLerp(pegMoveDistRange.x, pegMoveDistRange.y, dist);

        var moveTime = Mathf.Lerp(pegMoveSpeedRange.x, pegMoveSpeedRange.y, distRatio);

        Vector3 finalPos;

        if (maxPegs >= 121)
        {
            finalPos = parentHoles121[toHole].position;
        }
        else if (maxPegs >= 101)
        {
            finalPos = parentHoles101[toHole].position;
        }
        else
        {
            finalPos = parentHoles71[toHole].position;
        }

        pegTarget.transform.position = finalPos;
        pegTarget.Activate();

        yield return Anims.interp(moveTime, 0f, Anims.Modes.EaseInOut, pct =>
        {
            var pctScale = 1f;

            // The peg grows over the first pegScaleUpPct of progress and shrinks over the part
            // after pegScaleDownPct, staying at pegScaleMove in between.
            if (pct < pegScaleUpPct)
            {
                pctScale = Anims.getPct(pct, pegScaleUpPct, pegscaleUpMode);
            }
            else if (pct > pegScaleDownPct)
            {
                pctScale = Anims.getPct(1f - pct, 1f - pegScaleDownPct, pegScaleDownMode);
            }

            tf.localScale = Vector3.one * Mathf.Lerp(pegScaleRest, pegScaleMove, pctScale);

            // Progress is turned into a fractional hole offset. With dist 6 and pct 0.25,
            // offsetHole is 1.5, so the peg is halfway between holes fromHole + 1 and fromHole +
            // 2.
            var offsetHole = dist * pct;
            var lowIdx = Mathf.Floor(offsetHole);

            var lowHoleIdx = fromHole + (int)lowIdx;
            var highHoleIdx = fromHole + Mathf.CeilToInt(offsetHole);

            // When offsetHole is whole, floor and ceiling match. Bumping the high index keeps two
            // holes to lerp between, and mixPct is 0, so the peg sits on the low hole.
            if (highHoleIdx == lowHoleIdx)
            {
                highHoleIdx++;
            }

            var mixPct = offsetHole - lowIdx;

            // Clamping keeps both indices inside the active layout even when the high index is
            // bumped past the end hole.
            lowHoleIdx = Mathf.Clamp(lowHoleIdx, 0, maxPegs - 1);
            highHoleIdx = Mathf.Clamp(highHoleIdx, 0, maxPegs - 1);

            if (maxPegs >= 121)
            {
                tf.position = Vector3.Lerp(parentHoles121[lowHoleIdx].position, parentHoles121[highHoleIdx].position,
                    mixPct);
            }
            else if (maxPegs >= 101)
            {
                tf.position = Vector3.Lerp(parentHoles101[lowHoleIdx].position, parentHoles101[highHoleIdx].position,
                    mixPct);
            }
            else
            {
                tf.position = Vector3.Lerp(parentHoles71[lowHoleIdx].position, parentHoles71[highHoleIdx].position,
                    mixPct);
            }
        });

        AudioModel.TriggerImpact(AudioModel.Impact.Light);

        pegTarget.Deactivate();

        // The final snap and scale reset make the peg rest exactly on the target hole, whatever
        // value the last interpolation frame reached.
        prefabPool.getInstance(pegLandEffect).transform.position = finalPos;
        tf.position = finalPos;
        tf.localScale = Vector3.one * pegScaleRest;
    }


    /// <summary>
    /// Shows the first strikes markers and hides the rest. Only markers that are not yet active get
    /// the scale-in animation, so repeated calls do not replay it. strikeChildren needs at least as
    /// many entries as strikeParents.
    /// </summary>
    public void setStrikes(int strikes)
    {
        for (int i = 0; i < strikeParents.Length; i++)
        {
            if (i < strikes)
            {
                // activeInHierarchy is also false while the parent slot is hidden, so a child
                // under a hidden parent is reactivated and animated again on each call.
                if (!strikeChildren[i].activeInHierarchy)
                {
                    strikeChildren[i].Activate();
                    StartCoroutine(Anims.scale(strikeChildren[i].transform, 0f, 1f, strikeTime, 0f, strikemode));
                }
            }
            else
            {
                strikeChildren[i].Deactivate();
            }
        }
    }

    /// <summary>
    /// Shows the first maxStrikes strike slots and hides the rest. A value of 0 or less hides them
    /// all.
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
}
