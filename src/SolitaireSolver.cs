/*
 * Decides whether a solitaire deal is stuck or finished, using the stacks passed to setupStacks.
 * checkDeadDeck asks two helpers, one over table top cards and one over draw stack cards. It
 * reports a dead deck only when neither helper finds a card that is an Ace or fits on a table
 * stack. checkGameComplete checks the draw, waste and table stacks for order.
 */
using UnityEngine;

public class SolitaireSolver
{
    CardStack[] tableStacks;
    CardStack drawStack;
    CardStack wasteStack;

    public void setupStacks(CardStack[] foundationStacks, CardStack[] tableStacks, CardStack drawStack, CardStack wasteStack)
    {
        this.tableStacks = tableStacks;
        this.drawStack = drawStack;
        this.wasteStack = wasteStack;
    }


    /// <summary>
    /// Scans each table top card. A null top card is logged and skipped. A face-up Ace counts as
    /// movable; otherwise, any other table stack that canAdd the card ends the scan with true.
    /// </summary>
    bool canMoveTableCards()
    {
        for (int i = 0; i < tableStacks.Length; i=i+1)
        {
            PlayingCard card = tableStacks[i].topCard();
            if (card == null)
            {
                Debug.Log("ERROR: Got null card checking dead decks");
            }
            else if (card.faceUp)
            {
                if (card.model.val == Card.Value.Ace)
                {
                    return true;
                }

                for (int j = 0; j < tableStacks.Length; j = j + 1)
                {
                    if (j != i && tableStacks[j].canAdd(card))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Walks the draw stack in drawStep strides from the top, clamping at index 0 and stopping
    /// after it. For example, 7 cards with drawStep 3 checks indices 4, 1 and 0. A checked card
    /// counts if it is an Ace or fits on any table stack.
    /// </summary>
    bool canMoveDrawCards(int drawStep=1)
    {
        int numDrawCards = drawStack.numCards();
        if (numDrawCards > 0)
        {
            int i = numDrawCards;
            do
            {
                i = Mathf.Max(0, i - drawStep);
                PlayingCard card = drawStack.cards[i];
                if (card.model.val == Card.Value.Ace)
                {
                    return true;
                }
                for (int j = 0; j < tableStacks.Length; j = j + 1)
                {
                    if (tableStacks[j].canAdd(card))
                    {
                        return true;
                    }
                }
            }
            while (i > 0);
        }
        return false;
    }

    public bool checkDeadDeck(int drawStep=1)
    {
        if (canMoveTableCards())
        {
            return false;
        }

        if (canMoveDrawCards(drawStep))
        {
            return false;
        }

        return true;
    }
    public bool checkGameLocked()
    {
        return false;
    }
    /// <summary>
    /// Complete only when the draw stack is empty and no table stack has face-down cards. The waste
    /// stack and each table stack must also never rise in value, in card order, starting from a
    /// King ceiling.
    /// </summary>
    public bool checkGameComplete()
    {
        if (drawStack.numCards() > 0)
        {
            return false;
        }

        Card.Value pileVal = Card.Value.King;
        foreach (PlayingCard card in wasteStack.cards)
        {
            if (card.model.val > pileVal)
            {
                return false;
            }
            pileVal = card.model.val;
        }

        for (int i = 0; i < tableStacks.Length; i = i + 1)
        {
            if (tableStacks[i].numCardsDown() > 0)
            {
                return false;
            }

            pileVal = Card.Value.King;
            foreach (PlayingCard card in tableStacks[i].cards)
            {
                if (card.model.val > pileVal)
                {
                    return false;
                }
                pileVal = card.model.val;
            }
        }
        return true;
    }
}
