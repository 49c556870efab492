/*
 * A plain list of SimCards that mirrors a CardStack's rule and root policy, so moves can be tried
 * without touching the live stacks. copyStack takes a snapshot; canAdd tests a card against the
 * rule using only the current top card. addCard, addStack, split and removeStack pass the same
 * SimCard objects between stacks and match cards by reference, never by value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SimCardStack
{
    public CardStack.Rule rule;
    public List<SimCard> cards;
    /// <summary>
    /// When true, an empty stack takes any card as its root; when false, only the rule's root value
    /// (Ace or King) is accepted.
    /// </summary>
    public bool allowAnyRoot = true;

    public SimCardStack()
    {
        this.cards = new List<SimCard>();
    }

    /// <summary>
    /// Copies the rule and root policy, then makes a new SimCard for each card in the same
    /// bottom-to-top order, reusing the existing list when there is one.
    /// </summary>
    public void copyStack(CardStack stack)
    {
        this.rule = stack.rule;
        this.allowAnyRoot = stack.allowAnyRoot;

        if (this.cards == null) {
            this.cards = new List<SimCard>(Mathf.Max(4, stack.numCards()));
        } else {
            this.cards.Clear();
        }

        foreach (PlayingCard playingCard in stack.cards)
        {
            // copy the model card      
            SimCard simCard = new SimCard();
            simCard.copy(playingCard);
            this.cards.Add(simCard);
        }
    }

    public int numCards()
    {
        return this.cards.Count;
    }

    /// <summary>
    /// Counts face-down cards anywhere in the stack, not only below the top.
    /// </summary>
    public int numCardsDown()
    {
        int count = 0;

        foreach (SimCard card in this.cards)
        {
            if (!card.faceUp)
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Any case that reaches a break without returning true is rejected, as are rules not listed
    /// here.
    /// </summary>
    public bool canAdd(SimCard card)
    {
        SimCard root = this.topCard();
        switch (this.rule)
        {
            // Compare with response rule for root-card
            case CardStack.Rule.SuitInOrderAK:
                if (root == null)
                {
                    // Ace or non-ace
                    if (this.allowAnyRoot || card.val == Card.Value.Ace)
                    {
                        return true;
                    }
                }
                else
                {
                    // Need suit match
                    if (root.suit != card.suit)
                    {
                        return false; // discard
                    }

                    // Ascending order
                    int rootVal = (int)root.val;
                    // Same suit and one value higher, e.g. the 5 of hearts on the 4 of hearts;
                    // nothing goes on a King, since no value is 14.
                    if ((int)card.val == (rootVal + 1))
                    {
                        return true;
                    }
                }
                break;

            case CardStack.Rule.SuitInOrderKA:
                if (root == null)
                {
                    // King or non-king
                    if (this.allowAnyRoot || card.val == Card.Value.King)
                    {
                        return true;
                    }
                }
                else
                {
                    // Need suit match
                    if (root.suit != card.suit)
                    {
                        return false; // discard
                    }

                    // Descending order
                    int rootVal = (int)root.val;
                    // Same suit and one value lower; nothing goes on an Ace.
                    if ((int)card.val == (rootVal - 1))
                    {
                        return true;
                    }
                }
                break;

            case CardStack.Rule.AlternatingColors:
                if (root == null)
                {
                    if (this.allowAnyRoot || card.val == Card.Value.King)
                    {
                        return true;
                    }
                }
                else
                {
                    // The colours must differ and the value must be one lower, e.g. a red 6 on a
                    // black 7.
                    if (root.suitColor == card.suitColor)
                    {
                        return false; // discard
                    }

                    int rootVal = (int)root.val;
                    if ((int)card.val == (rootVal - 1))
                    {
                        return true;
                    }
                }

                break;

            case CardStack.Rule.OnlyOne:
                // Takes a card only while the stack is empty.
                return root == null;

            case CardStack.Rule.Random:
                return true;
        }

        return false; // Bad move
    }
                
    // Removing or peeking at cards
    public SimCard topCard(bool removeCard = false)
    {
        // With removeCard the top card is popped but still returned; an empty stack gives null
        // either way.
        if (this.cards.Count > 0)
        {
            SimCard card = this.cards[this.cards.Count - 1];
            if (removeCard)
            {
                this.cards.RemoveAt(this.cards.Count - 1);
            }

            return card;
        }

        return null;
    }

    public SimCard getCard(int index)
    {
        if (index < this.cards.Count)
        {
            return this.cards[index];
        }

        return null;
    }

    // Peek at a card x from the top, up to the bottom
    public SimCard peekCard(int offset)
    {
        // Offset 0 is the top card; with 5 cards, offset 2 reads index 2 and offset 5 gives null.
        int index = this.cards.Count - (offset + 1);
        if (index >= 0)
        {
            return this.cards[index];
        }

        return null;
    }
    
    public bool isBot(SimCard card)
    {
        // Compared by reference, so a different SimCard of the same value does not match.
        return ((this.cards.Count > 0) && (card == this.cards[0]));
    }

    public bool isTop(SimCard card)
    {
        return ((this.cards.Count > 0) && (card == this.cards[this.cards.Count - 1]));
    }

    public int getIndex(SimCard card)
    {
        return this.cards.IndexOf(card);
    }

    // Adding or removing cards
    public bool addCard(SimCard card, bool forced = false)
    {
        // forced skips the rule check, which split relies on to move a run.
        if (!forced)
        {
            if (!this.canAdd(card))
            {
                return false;
            }
        }
        
        // A card already in this stack is not added twice, and the call still returns true.
        if (!this.cards.Contains(card))
        {
            this.cards.Add(card);
        }

        return true;
    }

    /// <summary>
    /// Appends the other stack's cards in order, with no rule check and without removing them from
    /// the source; the duplicate test looks only at the first card.
    /// </summary>
    public bool addStack(SimCardStack stack)
    {
        if (stack.numCards() <= 0)
        {
            return false; // nothing to do
        }

        // Add everything now
        if (!this.cards.Contains(stack.cards[0]))
        {
            for (int i=0; i<stack.numCards(); i++)
            {
                this.cards.Add(stack.cards[i]);
            }
        }

        return true;
    }

    public bool removeCard(SimCard card)
    {
        int index = this.cards.IndexOf(card);
        if (index >= 0)
        {
            this.cards.RemoveAt(index);
            return true;
        }

        return false;
    }

    public void removeAll()
    {
        this.cards.Clear();
    }

    /// <summary>
    /// Removes, by reference, each card of the other stack that is found here; returns true if at
    /// least one was removed.
    /// </summary>
    public bool removeStack(SimCardStack stack)
    {
        int removeCount = 0;

        for (int i=0; i<stack.cards.Count; i++)
        {
            int index = this.cards.IndexOf(stack.cards[i]);
            if (index >= 0)
            {
                this.cards.RemoveAt(index);
                removeCount++;
            }
        }

        return (removeCount > 0);
    }

    /// <summary>
    /// Moves the run from index to the top into stack, forced past its rule, and then cuts it from
    /// here if removeCards is set. With 6 cards and index 4, cards 4 and 5 move. With a null
    /// target, the run is simply dropped.
    /// </summary>
    public bool split(int index, SimCardStack stack, bool removeCards = true)
    {
        if (index < 0)
        {
            return false;
        }

        if (stack != null)
        {
            // First add to new stack
            for (int i= index; i<this.cards.Count; i++)
            {
                stack.addCard(this.cards[i], true);
            }
        }

        if (removeCards)
        {
            // Then remove from current stack
            this.cards.RemoveRange(index, this.cards.Count - index);
        }

        return true;
    }

    /// <summary>
    /// Turns a face-down top card face up; an empty stack is left as it is.
    /// </summary>
    public void flipTop()
    {
        SimCard card = this.topCard();
        if (card != null && !card.faceUp)
        {
            card.faceUp = true;
        }
    }
}
