/*
 * Shows a hand's count and score along with a row of pip objects, one per chip. setLabels sizes a
 * reusable pool of pip instances, activates as many as are needed and puts them in a hidden state.
 * show then reveals the active pips one after another. shouldShow and numChips report what the
 * last setLabels call decided.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PokerSummaryHandView : MonoBehaviour
{
    public Text title;
    public Text valueCount;
    public Text valueScore;

    public float pointsPerChip = 150f;

    // Pip refs.
    public GameObject cardPipPrefab;
    public Transform cardPipParent;

    // Card Pip refs.
    public float delayTimeMax = 0.6f;
    public float delayTimeMin = 0.0333f;
    public float animTime = 0.666f;

    public Anims.Modes animMode = Anims.Modes.Spring;

    public bool showChipsByCount = true;

    // Internal.
    private int numActiveChips = 0;
    
    private void Awake()
    {
        cardPips = new System.Collections.Generic.List<GameObject>();
        pipChips = new System.Collections.Generic.List<PokerSummaryChipView>();
    }

    /// <summary>
    /// Kept index-aligned with cardPips. An entry is null when a pip has no PokerSummaryChipView,
    /// and such pips are revealed by scaling instead.
    /// </summary>
    private System.Collections.Generic.List<PokerSummaryChipView> pipChips;
    private System.Collections.Generic.List<GameObject> cardPips;

    // Captured state.
    private bool animatePips = false;
    public bool shouldShow()
    {
        return animatePips;
    }
    public void setLabels(float scoreValue, int countValue)
    {
        valueScore.text = Formatter.commaSep(scoreValue, 0);
        valueCount.text = Formatter.commaSep(countValue);
        // By score the chip count rounds up, so 301 points at 150 per chip gives ceil(2.007) = 3
        // chips.
        if (showChipsByCount)
            numActiveChips = countValue;
        else
            numActiveChips = Mathf.CeilToInt((float)scoreValue / pointsPerChip);

        // Create more prefabs as needed.
        int cur = cardPips.Count;
        // Adds numActiveChips - cur new instances. The pool never shrinks, so surplus pips are
        // deactivated below rather than destroyed.
        for (int i = numActiveChips, count = cur; i > count; --i)
        {
            var go = Instantiate(cardPipPrefab);
            var xf = go.transform;
            xf.SetParent(cardPipParent, false);
            xf.SetAsLastSibling();
            cardPips.Add(go);
            pipChips.Add(go.GetComponentInChildren<PokerSummaryChipView>());
        }

        // Enable and disable as necessary.
        if (numActiveChips > 0)
        {
            gameObject.Activate();
            animatePips = true;
            for (int i = 0; i < numActiveChips; ++i)
            {
                cardPips[i].Activate();
                if (pipChips[i] != null)
                {
                    pipChips[i].hide();
                }
                else
                {
                    cardPips[i].transform.localScale = Vector3.zero;
                }
            }
            for (int i = numActiveChips; i < cardPips.Count; ++i)
            {
                cardPips[i].Deactivate();
            }
        }
        else
        {
            gameObject.Deactivate();
            animatePips = false;
            for (int i = 0; i < cardPips.Count; ++i)
            {
                cardPips[i].Deactivate();
            }
        }
    }

    public IEnumerator show()
    {
        if (!animatePips)
            yield break;
        if (cardPips.Count <= 0)
            yield break;



        // The wait per pip is the smaller of delayTimeMin and delayTimeMax spread over the whole
        // pool, so it never exceeds delayTimeMin. With 10 pips and the defaults, 0.06 against
        // 0.0333 gives 0.0333 seconds.
        float timeUsed = delayTimeMax / cardPips.Count;
        var delay = new WaitForSeconds(Mathf.Min(delayTimeMin, timeUsed));
        // Active pips always form the front of the pool, so stopping at the first inactive one
        // reveals exactly the active pips.
        for (int i = 0; i < cardPips.Count; ++i)
        {
            // Break out if cardpips are no longer active.
            if (!cardPips[i].activeSelf)
                break;

            if (pipChips[i] != null)
            {
                pipChips[i].show(true);
            }
            else
            {
                StartCoroutine(Anims.scale(cardPips[i].transform, 0, 1, animTime, 0, animMode));
                AudioModel.TriggerImpact(AudioModel.Impact.Light);
            }

            yield return delay;
        }
    }

    public int numChips()
    {
        return numActiveChips;
    }
}
