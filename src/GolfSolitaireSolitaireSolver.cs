using UnityEngine;

/// <summary>
/// Checks end-of-game conditions on the live stacks. setupStacks must run before any check.
/// </summary>
public class GolfSolitaireSolitaireSolver {

    CardStack[] tableStacks;
    CardStack drawStack;
    CardStack wasteStack;
    CardStack freeStack;

    public void setupStacks(
        CardStack[] tableStacks,
        CardStack drawStack,
        CardStack wasteStack,
        CardStack freeStack
    ) {
        this.tableStacks = tableStacks;
        this.drawStack = drawStack;
        this.wasteStack = wasteStack;
        this.freeStack = freeStack;
    }

    // check for game over where remaining deck is dead
    public bool checkDeadDeck(int drawCardCount = 1) {
        // do not delve into dead deck...
        return false;
    }

    // check for game over where cards are no longer solvable
    public bool checkGameLocked() {
        // do not delve into locked game
        return false;
    }

    // check for game solved
    public bool checkGameComplete() {
        // Won when every table stack is empty, whatever is left in draw or waste.
        foreach (CardStack stack in tableStacks) {
            if (stack.numCards() > 0) {
                return false;
            }
        }

        return true;
    }

    // check for game over where there are no more moves left
    public bool checkGameOutOfMoves() {
        // if the draw stack has cards, then there are moves to make
        if (drawStack.numCards() > 0) {
            return false;
        }

        // check the waste and free cards
        PlayingCard wasteCard = wasteStack.topCard(false);
        PlayingCard freeCard = freeStack.topCard(false);

        // if there are no cards in play, game is over
        if (wasteCard == null && freeCard == null) {
            return true;
        }

        // if the free stack is empty move the wasteStack card up one place
        if (freeCard == null) {
            // With the free stack empty, the waste card at index 1 becomes the second candidate.
            freeCard = wasteStack.peekCard(1);
        }

        // now check all of the table stacks
        foreach (CardStack stack in tableStacks) {
            if (stack.numCards() > 0) {
                // get that top card
                PlayingCard topStackCard = stack.topCard(false);

                // check if waste card works
                if (GolfSolitaireGameController.instance.canPairCards(wasteCard, topStackCard) || GolfSolitaireGameController.instance.canPairCards(freeCard, topStackCard))
                {
                    return false;
                }
            }
        }

        // got through the whole stack, no cards can be played
        return true;
    }
}
