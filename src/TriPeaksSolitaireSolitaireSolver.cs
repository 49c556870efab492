using UnityEngine;

public class TriPeaksSolitaireSolitaireSolver
{
    CardStack[] tableStacks;
    CardStack drawStack;
    CardStack wasteStack;
    CardStack freeStack;

    // setup **
    public void setupStacks(CardStack[] tableStacks, CardStack drawStack, CardStack wasteStack, CardStack freeStack)
    {
        this.tableStacks = tableStacks;
        this.drawStack = drawStack;
        this.wasteStack = wasteStack;
        this.freeStack = freeStack;
    }

    // checks
    public bool checkDeadDeck(int drawCardCount = 1)
    {
        return false;
    }

    public bool checkGameLocked()
    {
        // currently nothing is "locked" in this game, like stuck under cards and such
        // discovered cards will generally automatically free up unless users create a lock
        // currently structured this as automatic, and can't be "won", but will result in game over
        // and not ready for submission to a skillz skill challenge...
        return false;
    }

    /// <summary>
    /// Won when every table stack is empty. setupStacks must run first.
    /// </summary>
    public bool checkGameComplete()
    {
        // game win ;D
        foreach(CardStack c in tableStacks)
        {
            if (c.numCards() > 0)
            {
                return false;
            }
        }

        return true;
    }

    public bool checkGameOutOfMoves()
    {
        if (drawStack.numCards() > 0)
        {
            return false; // more cards to draw, no way
        }

        // what've we got for options then?
        PlayingCard drawTop = wasteStack.topCard();
        PlayingCard freeTop = freeStack.topCard();

        // With both tops empty this reports out of moves even if table cards remain.
        if (drawTop == null && freeTop == null)
        {
            return true; // no more cards, out out
        }

        // adjust according to what is clickable...
        if (freeTop == null)
        {
            // With the free slot empty, wasteStack.peekCard(1) is checked as the second playable
            // card instead.
            freeTop = wasteStack.peekCard(1);
        }

        foreach (CardStack c in tableStacks)
        {
            if (c.numCards() > 0)
            {
                PlayingCard cardSur = c.topCard();
                if (cardSur.faceUp && cardSur.moveable)
                {
                    // Either candidate may still be null here; canPairCards gets it as is.
                    if (TriPeaksSolitaireGameController.instance.canPairCards(drawTop, cardSur) ||
                        TriPeaksSolitaireGameController.instance.canPairCards(freeTop, cardSur))
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }
}
