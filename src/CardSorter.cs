/*
 * Reorders the PlayingCard children of this transform each frame, so sibling order follows stack
 * position within a stack and depth between stacks. A coroutine started in Start calls
 * sortChildren whenever there are at least two children, until OnDestroy stops it. sortChildren
 * fills the shared stackLead table for CompareChildren to read during the sort and clears it
 * afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class CardSorter : MonoBehaviour
{
    private bool isAlive = true;
    public float updateDelay = 0.05f;
    /// <summary>
    /// Static, so it is shared by every sorter; it holds entries only for the duration of one sort.
    /// </summary>
    private static readonly Dictionary<PlayingCard, PlayingCard> stackLead = new Dictionary<PlayingCard, PlayingCard>();

    private void Start()
    {
        isAlive = true;
        StartCoroutine(UpdateSorter());
    }

    IEnumerator UpdateSorter()
    {
        while (isAlive)
        {
            if (transform.childCount > 1)
            {
                sortChildren();
                yield return null;
            }
            else
            {
                yield return null;
            }
        }
    }

    void sortChildren()
    {
        List<PlayingCard> cards = gameObject.GetComponentsInChildren<PlayingCard>(false).ToList();
        stackLead.Clear();
        foreach (var group in cards.GroupBy(c => c.parentStack))
        {
            // The lead is the card with the smallest z in its stack.
            PlayingCard lead = group.OrderBy(c => c.transform.position.z).First();
            foreach (PlayingCard card in group)
                stackLead[card] = lead;
        }
        cards.Sort(CompareChildren);
        stackLead.Clear();

        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].transform.SetSiblingIndex(i);
        }
    }

    private static int CompareChildren(PlayingCard lhs, PlayingCard rhs)
    {
        if (lhs == rhs)
            return 0;

        if (lhs.parentStack == rhs.parentStack)
        {
            if (lhs.parentStackPosition < rhs.parentStackPosition)
                return -1;

            if (lhs.parentStackPosition > rhs.parentStackPosition)
                return 1;
        }
        else
        {
            // Cards of different stacks are ordered by the nearest card of each stack, so a raised
            // (dragged) card still draws above the other stacks.
            lhs = stackLead[lhs];
            rhs = stackLead[rhs];
        }

        // Smaller z sorts later, e.g. z 1 against z 2 returns 1; differences up to 0.1 count as
        // ties.
        float comp = lhs.transform.position.z - rhs.transform.position.z;
        if (Mathf.Abs(comp) > 0.1f)
        {
            if (comp < 0)
                return 1;
            else if (comp > 0)
                return -1;
            return 0;
        }

        int indexA = lhs.transform.GetSiblingIndex();
        int indexB = rhs.transform.GetSiblingIndex();

        // Ties keep the current sibling order, and two different cards never compare as 0.
        return (indexA < indexB) ? -1 : 1;
    }

    private void OnDestroy()
    {
        isAlive = false;
    }
}
