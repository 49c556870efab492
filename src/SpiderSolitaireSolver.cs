/*
 * Answers completion questions for a spider layout, using the table and draw stacks stored by
 * setupStacks.
 */
using UnityEngine;

public class SpiderSolitaireSolver {
    CardStack[] tableStacks;
    CardStack[] drawStacks;

    public void setupStacks(CardStack[] tableStacks, CardStack[] drawStacks) {
        this.tableStacks = tableStacks;
        this.drawStacks = drawStacks;
    }
    public bool checkDeadDeck(int drawCardCount=1) {
        return false;
    }

    public bool checkGameLocked() {
        return false;
    }

    /// <summary>
    /// Finished only when every draw stack and every table stack is empty.
    /// </summary>
    public bool checkGameComplete() {
        foreach(CardStack stack in drawStacks) {
            if(stack.numCards() > 0) {
                return false;
            }
        }

        foreach (CardStack tableStack in tableStacks) {
            if (tableStack.numCards() > 0) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Complete when the last 13 cards, read from the end backward, are face up, share the last
    /// card's suit and climb from Ace one value at a time. With 15 cards it checks indices 14 down
    /// to 2. Fewer than 13 cards fail at once.
    /// </summary>
    public bool isStackComplete(CardStack stack) {
        bool stackComplete = true;
        int numCards = stack.numCards();
        if (numCards >= 13) {
            Card.Suit stackSuit = stack.cards[numCards - 1].model.suit;
            Card.Value stackVal = Card.Value.Ace;
            for (int i = 1; i <= 13; i++) {
                int stackIndex = numCards - i;
                PlayingCard card = stack.cards[stackIndex];
                if (card.faceUp && card.model.suit == stackSuit && card.model.val == stackVal) {
                    stackVal = stackVal + 1;
                    continue;
                }

                stackComplete = false;
                break;
            }
        } else {
            stackComplete = false;
        }

        return stackComplete;
    }

    /// <summary>
    /// Returns the index of the first table stack holding a completed run, or -1 if none does.
    /// </summary>
    public int checkStackComplete() {
        for (int i = 0; i < tableStacks.Length; i++) {
            if (isStackComplete(tableStacks[i])) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// True once every draw stack is empty and every table card is face up and moveable; empty
    /// table stacks pass.
    /// </summary>
    public bool checkGameCanAutoSolve() {

        foreach (CardStack stack in drawStacks) {
            if (stack.numCards() > 0) {
                return false;
            }
        }

        foreach (CardStack tableStack in tableStacks) {
            foreach (PlayingCard card in tableStack.cards) {
                if (!card.faceUp || !card.moveable) {
                    return false;
                }
            }
        }
        return true;
    }

}
