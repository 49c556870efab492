/*
 * Plays out a Klondike deal on private simulation stacks to judge whether a greedy move order can
 * clear it. setup copies the deck into 52 reusable SimCard objects, deals seven tableau piles and
 * leaves the rest in the draw pile. checkDeckSolvable then asks findNextMove for one move at a
 * time, which tries tableau moves first, then waste and draw moves, then pulling a foundation card
 * back onto the tableau. Each attempt changes the stacks as it searches. Play stops when no move
 * is found, when the layout counts as complete, or after 512 moves.
 */
using UnityEngine;

public class GameSimModelKlondike {

    public enum MoveType {
        None,
        Draw,
        WasteToTable,
        WasteToFoundation,
        TableToFoundation,
        TableToTable,
    }
    public MoveType nextMove;
    /// <summary>
    /// simTableMove sets this to the pile it is scanning, so after a table move it holds the source
    /// pile.
    /// </summary>
    public int nextStack;

    SimCardStack[] simFoundation;
    SimCardStack[] simTable;
    SimCardStack simDraw;
    SimCardStack simWaste;

    SimCard[] simCards;
    /// <summary>
    /// The number of cards moved from draw to waste per draw step; setup replaces it.
    /// </summary>
    int drawCards = 1;

    public GameSimModelKlondike () {
        // Foundations use the SuitInOrderAK rule and, unlike the draw and waste stacks, do not
        // allow any card as root.
        simFoundation = new SimCardStack[4];
        for (int i = 0;i < simFoundation.Length; i++) {
            simFoundation[i] = new SimCardStack();
            simFoundation[i].rule = CardStack.Rule.SuitInOrderAK;
            simFoundation[i].allowAnyRoot = false;
        }

        simTable = new SimCardStack[7];
        for (int i = 0;i < simTable.Length; i++) {
            simTable[i] = new SimCardStack();
            simTable[i].rule = CardStack.Rule.AlternatingColors;
            simTable[i].allowAnyRoot = false;
        }

        simDraw = new SimCardStack();
        simDraw.rule = CardStack.Rule.Random;
        simDraw.allowAnyRoot = true;

        simWaste = new SimCardStack();
        simWaste.rule = CardStack.Rule.Random;
        simWaste.allowAnyRoot = true;

        // These objects are allocated once and overwritten by every setup, so a deck of more than
        // 52 cards would run past this array.
        simCards = new SimCard[52];
        for (int i = 0;i < 52; i++) {
            simCards[i] = new SimCard();
        }
    }

    private void clearStacks() {
        for (int i = 0;i < simFoundation.Length; i++) {
            simFoundation[i].removeAll();
        }
        for (int i = 0;i < simTable.Length; i++) {
            simTable[i].removeAll();
        }

        simDraw.removeAll();
        simWaste.removeAll();
    }

    public void setup(int drawCardsNew, CardDeck deck) {
        // Clearing first lets one model be reused across many deals.
        clearStacks();
        int numCards = deck.numCards();
        for (int i = 0; i < numCards; i++) {
            SimCard card = simCards[i];
            card.copy(deck.cardAt(i));
            simDraw.addCard(card, true);
        }

        int stackLimit = simTable.Length;
        drawCards = drawCardsNew;
        // Deals in rounds: round i puts one face-up card on pile i and one face-down card on each
        // pile to its right. Pile i therefore ends with i face-down cards under one face-up card,
        // from 1 card on pile 0 to 7 on pile 6, 28 in all.
        for (int i = 0; i < stackLimit; i++) {
            SimCard card = simDraw.topCard(true);
            if (card != null) {
                card.faceUp = true;
                simTable[i].addCard(card, true);
            }

            for (int j = i+1; j < stackLimit; j++) {
                card = simDraw.topCard(true);
                if (card != null) {
                    card.faceUp = false;
                    simTable[j].addCard(card, true);
                }
            }
        }
    }

    /// <summary>
    /// Treats the game as won once the draw pile is empty and every waste and tableau pile is
    /// non-increasing in Card.Value order, with all tableau cards face up. For example, King,
    /// Queen, Nine passes, but Nine then Ten fails because Ten is greater than the value before it.
    /// </summary>
    public bool checkGameComplete() {
        // check draw stack
        if (simDraw.numCards() > 0)
            return false;

        // check waste stack
        Card.Value value = Card.Value.King;
        foreach(SimCard SimCard in simWaste.cards) {
            if (SimCard.val > value) {
                return false;
            }

            value = SimCard.val;
        }

        // check table
        for (int i = 0; i < simTable.Length; i++) {
            value = Card.Value.King;
            foreach(SimCard SimCard in simTable[i].cards) {
                if ((!SimCard.faceUp) || (SimCard.val > value)) {
                    return false;
                }

                value = SimCard.val;
            }
        }

        return true;
    }

    // returns: -1 failed, 0-3 for foundation stack added
    private int simToFoundation(SimCard card, bool performAction) {
        // A null card, which is the top of an empty stack, yields -1. With performAction false
        // this is only a probe, and the first foundation in index order that accepts the card
        // wins.
        if (card != null) {
            for (int i = 0; i < simFoundation.Length; i++) {
                if (simFoundation[i].canAdd(card)) {
                    if (performAction)
                        simFoundation[i].addCard(card);
                    return i;
                }
            }
        }
        return -1;
    }

    // returns: -1 failed, 0-6 for table stack added
    private int simToTable(SimCard card, bool performAction) {
        // This is the same first-fit scan over the seven piles, so a caller probing a tableau card
        // must reject a result equal to its source pile.
        if (card != null) {
            for (int i = 0; i < simTable.Length; i++) {
                if (simTable[i].canAdd(card)) {
                    if (performAction)
                        simTable[i].addCard(card);
                    return i;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Makes the first useful move found. A pile's top card goes to a foundation unless
    /// skipFoundation is set. Otherwise a face-up card j moves to another pile, but only if the
    /// card after it is face down or could go to a foundation, or, when no card follows, only if
    /// the target pile is not empty.
    /// </summary>
    private MoveType simTableMove(bool skipFoundation = false) {
        SimCard card;
        for (int i = 0; i < simTable.Length; i++) {
            SimCardStack stack = simTable[i];
            nextStack = i;

            // check move from top of stack first
            card = stack.topCard(false);
            // simToFoundation has already placed the card, so it is then taken off its pile and
            // the new top is flipped.
            if ((!skipFoundation) && (simToFoundation(card, true) >= 0)) {
                stack.removeCard(card);
                stack.flipTop();
                return MoveType.TableToFoundation;
            }

            int numCards = stack.numCards();
            // The loop stops at the first face-down card, so only face-up cards are considered for
            // moving.
            for (int j = 0; j < numCards; j++) {
                card = stack.peekCard(j);
                if (!card.faceUp) {
                    break;
                }

                int stackAdd = simToTable(card, false);
                if ((stackAdd >= 0) && (stackAdd != i)) {
                    // we can move to another stack, determine if worthwhile
                    MoveType moveType = MoveType.None;

                    // is there a root card?
                    SimCard rootCard = stack.peekCard(j+1);
                    if (rootCard != null) {
                        // must be face down, or siddle to foundation
                        if (!rootCard.faceUp) {
                            moveType = MoveType.TableToTable;
                        }
                        else if (simToFoundation(rootCard, false) >= 0) {
                            moveType = MoveType.TableToTable;
                        }
                    }
                    else {
                        // no root card, ok if stack is not empty
                        SimCard topCard = simTable[stackAdd].topCard(false);
                        if (topCard != null) {
                            moveType = MoveType.TableToTable;
                        }
                    }

                    if (moveType != MoveType.None) {
                        // For example, with 5 cards and j = 1, split is given 5 - 2 = 3 along with
                        // the target pile, and the source's new top is flipped afterwards.
                        int splitCount = stack.numCards() - (j+1);
                        stack.split(splitCount, simTable[stackAdd], true);
                        stack.flipTop();
                        return moveType;
                    }
                }
            }
        }

        return MoveType.None;
    }

    /// <summary>
    /// Tries the waste top on a foundation before a tableau pile. An empty waste gives a null card
    /// and fails both probes.
    /// </summary>
    private MoveType simWasteMove() {
        // try move from top of stack first
        SimCard card = simWaste.topCard(false);
        if (simToFoundation(card, true) >= 0) {
            simWaste.removeCard(card);
            return MoveType.WasteToFoundation;
        }
        else if (simToTable(card, true) >= 0) {
            simWaste.removeCard(card);
            return MoveType.WasteToTable;
        }

        return MoveType.None;
    }

    /// <summary>
    /// The result is false once the draw pile runs out partway through a batch, and cards already
    /// moved stay in the waste.
    /// </summary>
    private bool simDrawToWaste() {
        for (int i = 0;i < drawCards;i++) {
            SimCard nextCard = simDraw.topCard(true);
            if (nextCard != null) {
                nextCard.faceUp = true;
                simWaste.addCard(nextCard, false);
            }
            else {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Alternates between trying the waste top and drawing another batch until a move succeeds or
    /// the draw pile is empty. With drawCards 3 and 24 cards to draw, that is at most eight draws.
    /// </summary>
    private MoveType simNextWasteDrawMove() {
        while (true) {
            MoveType result = simWasteMove();
            if (result != MoveType.None)
                return result;

            if (simDraw.numCards() <= 0)
                break;

            simDrawToWaste();
        }

        return MoveType.None;
    }

    /// <summary>
    /// If a full pass finds nothing, the waste is turned face down back into the draw pile and one
    /// more pass is made, so each call makes at most two passes.
    /// </summary>
    private MoveType simWasteToRedraw() {
        MoveType result = simNextWasteDrawMove();
        if (result != MoveType.None)
            return result;

        // recycle waste stack
        int numCards = simWaste.numCards();
        for (int i = 0; i < numCards; i++) {
            SimCard card = simWaste.peekCard(i);
            card.faceUp = false;
            simDraw.addCard(card, false);
        }

        // The waste is emptied in one step after the loop, so the indices read by peekCard stay
        // valid while the cards are copied.
        simWaste.removeAll();

        result = simNextWasteDrawMove();
        return result;
    }

    /// <summary>
    /// The last resort puts a foundation top card on the first tableau pile that accepts it, then
    /// looks for a move this enables. The table move skips foundations, so the card is not sent
    /// straight back. If nothing follows, the card stays on the table and the scan restarts at
    /// foundation 0; otherwise the next foundation is tried, and the scan ends after foundation 3.
    /// </summary>
    private MoveType simFoundationBackToTable() {
        // try putting back card to table
        int foundationStack = 0;
        do {
            bool madeMove = false;
            SimCardStack stack = simFoundation[foundationStack];
            SimCard card = stack.topCard(false);
            if (card != null) {
                for (int i = 0; i < simTable.Length; i++) {
                    SimCardStack tableStack = simTable[i];
                    if (tableStack.canAdd(card)) {
                        stack.removeCard(card);
                        tableStack.addCard(card, false);

                        MoveType result = simTableMove(true);
                        if (result != MoveType.None)
                            return result;

                        result = simWasteToRedraw();
                        if (result != MoveType.None)
                            return result;

                        madeMove = true;
                        break;
                    }
                }
            }

            if (madeMove)
                foundationStack = 0;
            else
                foundationStack++;

        }
        while(foundationStack < 4);

        return MoveType.None;
    }

    private MoveType findNextMove() {
        MoveType moveType = simTableMove(false);
        if (moveType != MoveType.None)
            return moveType;

        moveType = simWasteToRedraw();
        if (moveType != MoveType.None)
            return moveType;

        moveType = simFoundationBackToTable();
        return moveType;
    }

    /// <summary>
    /// moveCount includes the final call that finds no move. solved is 52 on success; otherwise it
    /// is the number of cards on the foundations.
    /// </summary>
    public bool checkDeckSolvable(int drawCardsNew, CardDeck deck, out int moveCount, out int solved) {
        // setup the sim stacks with the given deck
        setup(drawCardsNew, deck);

        moveCount = 0;

        // work until out of moves, or cleared
        int moveLimit = 512;
        // The cap ends play after 512 iterations even if moves are still being found, and the deal
        // then counts as failed.
        do {
            moveCount++;

            // exit if no moves
            MoveType moveType = findNextMove();
            if (moveType == MoveType.None)
                break;

            // check for all cards completed
            if (checkGameComplete()) {
                Debug.LogFormat("COMPLETE after {0} moves", moveCount);
                solved = 52;
                return true;
            }
        }
        while (moveCount < moveLimit);

        // count cards solved
        solved = 0;
        for (int i = 0; i < 4; i++) {
            solved += simFoundation[i].numCards();
        }

        Debug.LogFormat("FAILED after {0}/{1} moves, {2} solved", moveCount, moveLimit, solved);
        return false;
    }
}
