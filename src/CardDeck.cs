/*
 * Holds a list of cards built from one or more 52-card packs and hands them out front to back
 * through a dealt cursor. shuffle rebuilds the list only when the pack count changes, then always
 * resets the cursor and shuffles, seeding the shared MultiplayerModel.Random when a seed is given.
 * deal returns null past the end, while numCards counts the whole list.
 */
using System;
using System.Collections.Generic;

public class CardDeck
{
    private List<Card> cards = new List<Card>();
    /// <summary>
    /// Starts at 0, so the first shuffle with a positive count builds the list.
    /// </summary>
    private int decks;
    private int dealt;

    /// <summary>
    /// Adds 13 cards in enum order, Ace through King.
    /// </summary>
    public void addSuit(Card.Suit suit)
    {
        // The first card is an Ace
        foreach (Card.Value value in Enum.GetValues(typeof(Card.Value)))
        {
            Card newCard = new Card();
            newCard.suit = suit;
            newCard.val = value;
            this.cards.Add(newCard);
        }
    }

    private void addDeck()
    {
        foreach (Card.Suit suit in System.Enum.GetValues(typeof(Card.Suit)))
        {
            this.addSuit(suit);
        }
    }

    /// <summary>
    /// A count of 0, or the current count, reshuffles the existing cards. Resetting dealt puts
    /// every card back into play.
    /// </summary>
    public void shuffle(int decks = 1, int forcedSeed = -1)
    {
        if (decks > 0 && this.decks != decks)
        {
            this.decks = decks;
            this.cards.Clear(); // empty the deck first...
            for (int i = 0; i < decks; i++)
            {
                this.addDeck();
            }
        }

        this.dealt = 0;

        if (forcedSeed >= 0)
        {
            MultiplayerModel.Random.SetSeed(forcedSeed);
            Tools.ShuffleListSeeded<Card>(this.cards);
        }
        else
        {
            Tools.ShuffleList<Card>(this.cards);
        }
    }

    public void shuffleInOrder()
    {
        // Rebuilds a single pack in suit order, Ace first, and sets the decks field to one to match.
        this.cards.Clear(); // empty the deck first...
        this.addDeck();
        this.decks = 1;
        this.dealt = 0;
    }

    // Return the cards in order
    public Card deal()
    {
        // Returns null once every card is dealt, until shuffle or shuffleInOrder runs again.
        if (this.dealt >= this.cards.Count)
        {
            return null;
        }

        Card card = this.cards[this.dealt];
        this.dealt++;

        return card;
    }
    

    public int numCards()
    {
        return this.cards.Count;
    }

    public Card cardAt(int index)
    {
        if (index < this.cards.Count)
        {
            return this.cards[index];
        }
        return null;
    }

    public void swapCards(int a, int b)
    {
        // An index at or past the end is ignored rather than swapped.
        if (a >= this.cards.Count || b >= this.cards.Count)
        {
            return;
        }
        
        Tools.Swap<Card>(this.cards, a, b);
    }
    
    public void exchange(int indexA, int indexB)
    {        
    }

    public void forcePerfect()
    {
    }

    public void forceStreakWildFive()
    {
    }

    public void forceStreak()
    {

    }

}
