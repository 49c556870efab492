using UnityEngine;

public class FreecellSolitaireSolver
{
  CardStack[] foundationStacks;
  CardStack[] tableStacks;
  CardStack[] freeStacks;
  public void setupStacks(CardStack[] foundationStacks, CardStack[] tableStacks, CardStack[] freeStacks)
  {
    this.foundationStacks = foundationStacks;
    this.tableStacks = tableStacks;
    this.freeStacks = freeStacks;
  }

  /// <summary>
  /// Reports a dead deal when no face-up top table card is an ace and none can move onto another
  /// table column. A face-down top card is never tested.
  /// </summary>
  public bool checkDeadDeck(int drawCardCount = 1)
  {
    for (int i = 0; i < tableStacks.Length; i++)
    {
      PlayingCard card = tableStacks[i].topCard(); //table only has one option for free cards
      if (card != null && card.faceUp)
      {
        if (card.model.val == Card.Value.Ace)
        {//someone drew and aced from deck after last revert, undo would be possible
          return false;
        }
        for (int j = 0; j < tableStacks.Length; j++)
        { //table stacks can end with locked cards much easier, but it should still be setup to try every possible opening combination
          if (j != i && tableStacks[j].canAdd(card))
          {//1 way out = not dead
            return false;
          }
        }
      }
    }
    return true;
  }



  /// <summary>
  /// A deal is locked only if no free cell is empty, no column is empty, and no top card can go to
  /// a foundation or to another column in a way that counts as progress. Any single way out returns
  /// false at once.
  /// </summary>
  public bool checkGameLocked()
  {
    for (int i = 0; i < freeStacks.Length; i++)
    {
      CardStack freeStack = freeStacks[i];
      if (freeStack.numCards() > 0)
      {
        PlayingCard card = freeStack.topCard();
        for (int j = 0; j < foundationStacks.Length; j++)
        {
          if (foundationStacks[j].canAdd(card))
          {//1 way out = not locked
            return false;
          }
        }
        for (int j = 0; j < tableStacks.Length; j++)
        {
          if (tableStacks[j].canAdd(card))
          {
            return false;
          }
        }
      }
      else
      {//empty free cell = not locked
        return false;
      }
    }
    for (int i = 0; i < tableStacks.Length; i++)
    {//stacks can end with locked cards much easier, but it should still be setup to try every possible opening combination
      CardStack tableStack = tableStacks[i];
      if (tableStack.numCards() > 0)
      {
        PlayingCard card = tableStack.topCard();
        for (int j = 0; j < foundationStacks.Length; j++)
        {
          if (foundationStacks[j].canAdd(card))
          { //1 way out = not locked
            return false;
          }
        }
        {//so numStacks > 0
          int numStacks = tableStack.numCards();
          for (int j = 0; j < tableStacks.Length; j++)
          {
            if (tableStacks[j] == tableStack) continue;
            {
              if (tableStacks[j].canAdd(card))
              {//test to see if card will fit genuinely because its the 'last jack' etc...
                // Moving a column's only card to another column still counts as a way out.
                if (numStacks == 1)
                {//aces wont fit on single aces?
                  return false;
                }
                PlayingCard below = tableStack.cards[numStacks - 2];
                // A move between columns counts only if the card below is not moveable. Otherwise
                // the move would just shift part of a sequence back and forth.
                if (!below.moveable)
                {//if prev card is not sorted properly it can be passed to next round of checks for the solver
                  return false;
                }
              }
            }
          }
        }
      }
      else
      {//empty column = not locked
        return false;
      }
    }
    return true;
  }

  /// <summary>
  /// Reports the deal complete when every table column runs downward from bottom to top, with equal
  /// values allowed. Empty columns pass, so the win can be declared before the final cards are
  /// animated home.
  /// </summary>
  public bool checkGameComplete()
  {
    Card.Value prevVal = Card.Value.King;
    for (int i = 0; i < tableStacks.Length; i++)
    {//need to sort out kings/queens (note: have to play through kings during animations, game needs to think its won as soon as last card is here
      prevVal = Card.Value.King;
      foreach (PlayingCard card in tableStacks[i].cards)
      {
        if ((int)card.model.val > (int)prevVal)
        {
          return false;
        }
        prevVal = card.model.val;
      }
    }
    return true;
  }
}
