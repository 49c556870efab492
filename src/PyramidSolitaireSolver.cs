/*
 * Answers end-of-game questions for a pyramid layout from the table stacks handed to setupStacks;
 * only the completion check inspects cards.
 */
using UnityEngine;

public class PyramidSolitaireSolver
{
    CardStack[] tableStacks;
    CardStack[] foundationStacks;
    CardStack drawStack;
    CardStack wasteStack;

    public void setupStacks(CardStack[] tableStacks, CardStack[] foundationStacks, CardStack drawStack, CardStack wasteStack)
    {
        this.tableStacks = tableStacks;
    }
    public bool checkDeadDeck(int drawCardCount=1)
    {
        return false;
    }

    public bool checkGameLocked()
    {
        return false;
    }
    /// <summary>
    /// Complete once every table stack is empty. Throws if setupStacks has not run, since
    /// tableStacks is then null.
    /// </summary>
    public bool checkGameComplete()
    {
        foreach (CardStack tableStack in tableStacks)
        {
            if (tableStack.numCards() > 0)
            {
                return false;
            }
        }
        return true;
    }
    public bool checkGameCanAutoSolve()
    {
        return false;
    }
}
