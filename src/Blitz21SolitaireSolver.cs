using UnityEngine;

/// <summary>
/// End-of-game checks for Blitz 21, driven only by the draw and waste stacks.
/// </summary>
public class Blitz21SolitaireSolver
{
    private CardStack[] tableStacks;
    private CardStack drawStack;
    private CardStack wasteStack;

    // NOTE: Must call setupStacks() after this object created
    public void setupStacks(CardStack[] tableStacks, CardStack drawStack, CardStack wasteStack)
	{
        this.drawStack = drawStack;
        this.wasteStack = wasteStack;
	}

    public bool checkDeadDeck(int drawCardCount = 1)
    {
        return false;
    }

    public bool checkGameLocked()
    {
        return false; // in Blitz 21, you can never get locked
    }

    // Game is complete once the draw and waste stacks are both empty
    public bool checkGameComplete()
    {
        if (this.drawStack.numCards() > 0) {
            return false; // still need to draw some cards
        }

        if (this.wasteStack.numCards() > 0) {
            return false; // still need to flip some cards
        }
     
        return true;
    }

    // Not out of moves until the last card has been drawn, this is a score bonus game not an out of moves game :)
    public bool checkGameOutOfMoves()
    {
        if (this.drawStack.numCards() > 0) {
            return false; // still need to draw some cards
        }

        // The game is only out of moves once the draw stack is empty and the waste top card is
        // either absent or not moveable.
        PlayingCard wasteCard = this.wasteStack.topCard(false, false);
        if (wasteCard != null && wasteCard.moveable) {
            return false; // can still move the waste card - no game over! :D
        }

        return true;
    }

}
