/*
 * Scores cribbage in two phases. During play, playCard adds each card to the session's played pile
 * and reports a 15 or 31, trailing pairs, and the longest run ending at the newest card. For hand
 * counting, prepareHandCounting sorts the shared card together with a stack's cards and
 * precomputes every scoring combination as a sorted index list into cribCards, with a parallel
 * found flag for each. checkSelectedSet then matches the player's selected cards against those
 * lists and marks hits, and checkMissed lists whatever was never matched. setupStacks must run
 * before play, and prepareHandCounting before any check method, because both phases read the
 * shared fields these fill.
 */
using System.Collections.Generic;//import
using UnityEngine;//import

public class CribbageSolver
{
  /// <summary>
  /// Results of the latest playCard call; it clears this list first, so callers read it right after
  /// playing.
  /// </summary>
  public List<CribbageGameSession.PlayResult> playResults = new List<CribbageGameSession.PlayResult>();
  /// <summary>
  /// Results of the latest checkSelectedSet or checkMissed call; each clears it first.
  /// </summary>
  public List<CribbageGameSession.CribResult> cribResults = new List<CribbageGameSession.CribResult>();
  //temp
  List<Card> sortedCards = new List<Card>();
  /// <summary>
  /// Stack cards only, sorted; used for the four-card flush test.
  /// </summary>
  List<PlayingCard> cribCardsWithoutShared = new List<PlayingCard>();
  /// <summary>
  /// Shared card plus stack cards, sorted by value; every index stored in the combination lists
  /// below points into this list.
  /// </summary>
  List<PlayingCard> cribCards = new List<PlayingCard>();//with shared card
  /// <summary>
  /// Each pair, trip and quad is stored as consecutive indices into cribCards, relying on matching
  /// cards sitting next to each other after the sort.
  /// </summary>
  List<Vector2Int> cribPairs = new List<Vector2Int>();
  List<Vector3Int> cribTrips = new List<Vector3Int>();
  List<Vector4Int> cribQuads = new List<Vector4Int>();
  List<List<int>> crib15s = new List<List<int>>();
  List<List<int>> cribRuns = new List<List<int>>();
  /// <summary>
  /// Index in cribCards of the jack that scores, or -1 when there is none; cribNibs works the same
  /// way for a scoring shared jack.
  /// </summary>
  int cribNobs = -1;
  int cribNibs = -1;//sharedCard
  /// <summary>
  /// Each found list runs parallel to the combination list of the same kind, so foundPairs[i] tells
  /// whether cribPairs[i] was already claimed.
  /// </summary>
  List<bool> foundPairs = new List<bool>();
  List<bool> foundTrips = new List<bool>();
  List<bool> foundQuads = new List<bool>();
  List<bool> found15s = new List<bool>();
  List<bool> foundRuns = new List<bool>();
  /// <summary>
  /// Indices into cribCards of the selected cards, sorted ascending so they can be compared element
  /// by element with the stored combinations.
  /// </summary>
  List<int> selectedCards = new List<int>(5);
  
  public List<PlayingCard> getCribCards()
  {
    return cribCards;
  }

  public void setupStacks(CribbageGameSession newgame)
  {
    // Must be set before canPlay or playCard, because both read this session's running total and
    // played pile.
    game = newgame;
  }

  //

  public bool canPlay(PlayingCard card)
  {
    // Example: with a running total of 25, a card worth 6 gives 31 and is allowed, while a card
    // worth 7 gives 32 and is not.
    return (31 >= card.model.CribbageValue + game.playedCardValue);
  }

  /// <summary>
  /// Adds the card to the pile without calling canPlay, then returns true when at least one scoring
  /// result was recorded.
  /// </summary>
  public bool playCard(PlayingCard card)
  {
    playResults.Clear();
    int value = card.model.CribbageValue;
    int prevCardValue = game.playedCardValue;
    game.playedCardValue += value;
    game.playedCards.Add(card);
    int newCardValue = prevCardValue + value;
    // The 31 and 15 checks are exclusive tests on the new total, so at most one of them is added.
    if (newCardValue == 31)
    {
      playResults.Add(new CribbageGameSession.PlayResult(CribbageGameSession.PlayScoreType.Play31));
    }
    else if (newCardValue == 15)
    {
      playResults.Add(new CribbageGameSession.PlayResult(CribbageGameSession.PlayScoreType.Play15));
    }
    //
    int numpairs = countPairs();
    if (numpairs > 0)
    {
      // The second argument counts the matching cards including the new one: one earlier match
      // gives 2, two give 3.
      playResults.Add(new CribbageGameSession.PlayResult(CribbageGameSession.PlayScoreType.PlayPair, numpairs + 1));//pair=1, trip=2, quad=3
    }
    //
    int numRun = countRun();
    if (numRun > 0)
    {
      playResults.Add(new CribbageGameSession.PlayResult(CribbageGameSession.PlayScoreType.PlayRun, numRun));
    }
    return playResults.Count > 0;

  }

  /// <summary>
  /// Counts how many cards directly before the newest one pair with it, stopping at the first that
  /// does not; for example, a pile of 7,9,9,9 gives 2.
  /// </summary>
  private int countPairs()
  {
    int num = game.playedCards.Count;
    if (num <= 1)
    {
      return 0;
    }
    int pairs = 0;
    Card last = game.playedCards[num - 1].model;
    for (int i = num - 2; i >= 0; i--)
    {
      if (!last.PairsWith(game.playedCards[i].model))
      {
        break;
      }
      pairs++;
    }
    return pairs;
  }

  /// <summary>
  /// Finds the longest run ending at the newest card by growing a window backwards through the pile
  /// and re-sorting it at each step; a repeated value ends the search with the best length seen so
  /// far. Example: a pile of 5,3,4 gives the windows 4, then 4-3, then 4-3-5, and the last sorts to
  /// 3,4,5, so the result is 3.
  /// </summary>
  private int countRun()
  {
    int num = game.playedCards.Count;
    if (num <= 2)
    {
      return 0;
    }
    //uses cards because can ignore suit
    sortedCards.Clear();
    int longest = 0;
    for (int i = num - 1; i >= 0; i--)
    {
      Card next = game.playedCards[i].model;
      int len = sortedCards.Count;
      for (int j = 0; j < len; j++)
      {
        if (sortedCards[j].val == next.val)
        {
          return longest;//pair in sequnece means we're done at this point
        }
      }
      sortedCards.Add(next);
      len++;//size after Add
      if (len >= 3)//look for runs
      {
        sortedCards.Sort(Card.CompareValueStrict);//so we can group pairs later and not have to do anything if sequence is found lower
        bool isrun = true;
        for (int j = 0; j < len - 1; j++)
        {
          int val = (int)sortedCards[j].val;
          if ((int)sortedCards[j + 1].val - val != 1)
          {
            isrun = false;
            break;
          }
        }
        if (isrun)
        {
          // A shorter window can fail while a later, longer one succeeds, so the loop keeps going
          // instead of returning here.
          longest = len;//at least this long so far
        }
      }
    }
    return longest;
  }

  private CribbageGameSession game;
  private PlayingCard sharedCard;
  private int sharedCardIndex;
  private bool cribFlush4 = false;
  private bool cribFlush5 = false;
  private bool foundNibs = false;
  private bool foundNobs = false;
  private bool foundFlush4 = false;
  private bool foundFlush5 = false;
  private int cribScores = 0;
  private int foundScores = 0;
  /// <summary>
  /// Rebuilds all hand-counting state from the shared card and the stack's cards and resets both
  /// counters; cribScores counts scoring combinations, not points. strictFlush limits flushes to
  /// all five cards and, negated, also disables the shared-jack score.
  /// </summary>
  public void prepareHandCounting(CardStack stack, PlayingCard newSharedCard, bool strictFlush)
  {
    sharedCard = newSharedCard;
    cribCardsWithoutShared.Clear();
    cribCards.Clear();
    cribCards.Add(sharedCard);
    int cribCards5 = stack.cards.Count;
    for (int i = 0; i < cribCards5; i++)
    {
      cribCardsWithoutShared.Add(stack.cards[i]);
      cribCards.Add(stack.cards[i]);
    }
    //
    cribCardsWithoutShared.Sort(PlayingCard.CompareByValueStrict);
    cribCards.Sort(PlayingCard.CompareByValueStrict);
    //
    for (int i = 0; i <= cribCards5; i++)
    {
      // Matches by model reference; the loop bound covers every cribCards entry because that list
      // holds one more card than the stack.
      if (cribCards[i].model == sharedCard.model)
      {
        sharedCardIndex = i;
        break;
      }
    }
    //
    cribScores = 0;
    foundScores = 0;
    // Each prepare step adds its number of combinations to cribScores, which checkMissed later
    // compares with foundScores.
    prepare15s();
    preparePairs();
    prepareRuns();
    prepareFlush(strictFlush);
    prepareNobs(!strictFlush);//backwards
  }

  /// <summary>
  /// Enumerates every subset of the first five sorted cards whose values add to 15 and stores each
  /// as a sorted index list; this assumes cribCards holds at least five cards.
  /// </summary>
  private void prepare15s()
  {
    //find all possible combos of 5 cards that sum to 15
    crib15s.Clear();
    found15s.Clear();
    Stack<int> activeStack = new Stack<int>(5);
    List<int> vals = new List<int>(5);
    for (int i = 0; i < 5; i++)
    {
      vals.Add(cribCards[i].model.CribbageValue);
    }
    add15Sums(vals, activeStack, 0, 0);
    cribScores += crib15s.Count;
  }

  /// <summary>
  /// Depth-first include/exclude search: activeStack holds the indices chosen so far and atIndex is
  /// the card being decided. A subset that reaches exactly 15 is recorded and not extended, and a
  /// sum above 15 only follows the branch that skips this card. Example: values 5,5,10 at indices
  /// 0,1,2 yield {0,2} and {1,2}.
  /// </summary>
  private void add15Sums(List<int> vals, Stack<int> activeStack, int atIndex, int sumSoFar)
  {
    int newSum = sumSoFar + vals[atIndex];
    if (newSum == 15)
    {
      List<int> set = new List<int>();
      //stack order doesnt matter, the set is sorted
      foreach (int activeIndex in activeStack)
      {
        set.Add(activeIndex);
      }
      set.Add(atIndex);
      set.Sort();
      crib15s.Add(set);
      found15s.Add(false);
      if (atIndex < 4)//5-1
      {
        add15Sums(vals, activeStack, atIndex + 1, sumSoFar);//paths for combos that dont hit 15 but use remaining cards
      }
    }
    else if (atIndex < 4)
    {
      add15Sums(vals, activeStack, atIndex + 1, sumSoFar);//path for combos that dont use this card
      if (newSum < 15)
      {
        activeStack.Push(atIndex);
        add15Sums(vals, activeStack, atIndex + 1, newSum);//path for combos using this card
        activeStack.Pop();
      }
    }
  }

  /// <summary>
  /// Groups matching neighbours in the sorted cribCards into one entry per group: three matching
  /// cards are recorded only as a trip and four only as a quad, never also as their pairs.
  /// skipDupes moves i past a group that was already counted.
  /// </summary>
  private void preparePairs()
  {
    //classify pairs, trips, and quads
    cribPairs.Clear();
    cribTrips.Clear();
    cribQuads.Clear();
    foundPairs.Clear();
    foundTrips.Clear();
    foundQuads.Clear();
    int numcards = cribCards.Count;
    int skipDupes = 0;//pair of twos would count pair of three, quad, and pair of three with other pair from trip
    for (int i = 0; i < numcards - 1; i++)
    {
      if (i < skipDupes) continue;
      int equalCards = 1;
      PlayingCard card = cribCards[i];
      for (int j = i + 1; j < numcards; j++)
      {
        PlayingCard card2 = cribCards[j];
        if (card.model.PairsWith(card2.model))
        {
          equalCards++;
        }
        else
        {
          // A mismatch ends the group at j-1; its size picks the list, and i resumes from j.
          if (equalCards == 2)
          {
            cribPairs.Add(new Vector2Int(i, i + 1));
            foundPairs.Add(false);
          }
          else if (equalCards == 3)
          {
            cribTrips.Add(new Vector3Int(i, i + 1, i + 2));
            foundTrips.Add(false);
          }
          else if (equalCards == 4)
          {
            cribQuads.Add(new Vector4Int(i, i + 1, i + 2, i + 3));
            foundQuads.Add(false);
          }
          equalCards = 1;
          skipDupes = j;
          break;
        }
      }
      // Reached with a group only when matching ran to the last card, because a mismatch resets
      // equalCards to 1.
      if (equalCards == 2)
      {
        cribPairs.Add(new Vector2Int(i, i + 1));
        foundPairs.Add(false);
        skipDupes = i + 2;
      }
      else if (equalCards == 3)
      {
        cribTrips.Add(new Vector3Int(i, i + 1, i + 2));
        foundTrips.Add(false);
        skipDupes = i + 3;
      }
      else if (equalCards == 4)
      {
        cribQuads.Add(new Vector4Int(i, i + 1, i + 2, i + 3));
        foundQuads.Add(false);
        skipDupes = i + 4;
      }
    }
    cribScores += cribPairs.Count;
    cribScores += cribTrips.Count;
    cribScores += cribQuads.Count;
  }

  /// <summary>
  /// Scans adjacent sorted cards: a matching neighbour records a duplicate position (at most two
  /// are kept), a value one higher extends runSize, which counts distinct values, and anything else
  /// closes the current stretch. Example: 3,4,4,5,9 records a duplicate at index 1, reaches runSize
  /// 3 at the 5, then the gap to 9 builds runs starting at index 0.
  /// </summary>
  private void prepareRuns()
  {
    cribRuns.Clear();
    foundRuns.Clear();
    int numcards = cribCards.Count;

    //so if we find its a run, we can determine if multiple sets of dupes create pairs, trips, quads

    int filterIndex = -1, filterIndex2 = -1;//dupe card pivot points
    int runSize = 1;
    int runStart = 0;
    for (int i = 0; i < numcards - 1; i++)
    {
      PlayingCard card = cribCards[i];
      PlayingCard card2 = cribCards[i + 1];
      int val = (int)card.model.val;
      int val2 = (int)card2.model.val;
      if (card.model.PairsWith(card2.model))
      {
        if (filterIndex < 0)
          filterIndex = i;
        else
          filterIndex2 = i;
      }
      else if (val == val2 - 1)
      {
        runSize++;
      }
      else//only 1 or 2 duplicates
      {
        if (runSize >= 3)
        {
          buildRunsFromIndices(runStart, runSize, filterIndex, filterIndex2);
        }
        //reset (we dont pair a card to itself obviously
        runSize = 1;
        runStart = i + 1;
        filterIndex = -1;
        filterIndex2 = -1;
      }
    }
    //finish counting stragglers
    if (runSize >= 3)
    {
      // Handles a run that reaches the last card, where no gap triggered the build.
      buildRunsFromIndices(runStart, runSize, filterIndex, filterIndex2);
    }
    cribScores += cribRuns.Count;
  }


  /// <summary>
  /// Expands one run with up to two duplicate positions into every distinct run: no duplicate gives
  /// one set, one pair gives two, a trip gives three, and two different pairs give four. Each pivot
  /// adds a slot to runEnd because the duplicate card widens the span. Example: 3,3,4,4,5 with
  /// pivots 0 and 2 gives {0,2,4}, {1,2,4}, {0,3,4} and {1,3,4}.
  /// </summary>
  private void buildRunsFromIndices(int runStart, int runLen, int pivot1, int pivot2)
  {
    List<int> set1 = new List<int>();
    List<int> set2 = new List<int>();
    List<int> set3 = new List<int>();
    List<int> set4 = new List<int>();
    bool twoSets = false;
    int runEnd = (runStart + runLen);
    if (pivot1 >= 0) runEnd += 1;
    if (pivot2 >= 0) runEnd += 1;
    for (int i = runStart; i < runEnd;)
    {
      if (pivot1 == i)
      {
        set1.Add(i);
        set2.Add(i + 1);
        if (i + 1 == pivot2)
        {//i+1 can only be 2nd matching pair because i = the pair start
          // Adjacent pivots mean three matching cards, so the trip branch spreads the three copies
          // over set1, set2 and set3.
          twoSets = cribCards[pivot1].model.val != cribCards[pivot2].model.val;
          if (twoSets)
          {
            set3.Add(i);
            set4.Add(i + 1);
            i += 2;
          }
          else
          {
            set3.Add(i + 2);
            i += 3;
          }
        }
        else
        {
          // Separate pairs: set3 and set4 repeat the first pair's split so that the second pivot
          // can split each of them again.
          twoSets = true;
          set3.Add(i);
          set4.Add(i + 1);
          i += 2;
        }
      }
      else if (pivot2 == i)
      {//pivot1 comes first and would handle 3 way
        // With two pairs, set1 and set2 take the second pair's first copy and set3 and set4 take
        // its second copy.
        if (twoSets)
        {
          set1.Add(i);
          set2.Add(i);
          set3.Add(i + 1);
          set4.Add(i + 1);
          i += 2;
        }
        else
        {
          set2.Add(i);
          set3.Add(i + 1);
          i += 2;
        }
      }
      else
      {
        // A card without a duplicate goes into every set, which keeps each set ascending.
        set1.Add(i);
        set2.Add(i);
        set3.Add(i);
        set4.Add(i);
        i++;
      }
    }
    // Only the sets the pivots call for are kept; the rest are discarded.
    cribRuns.Add(set1);
    foundRuns.Add(false);
    if (pivot1 >= 0)
    {
      cribRuns.Add(set2);
      foundRuns.Add(false);
    }
    if (pivot2 >= 0)
    {
      cribRuns.Add(set3);
      foundRuns.Add(false);
      if (twoSets)
      {
        cribRuns.Add(set4);
        foundRuns.Add(false);
      }
    }
  }

  /// <summary>
  /// In strict mode a flush scores only when all five cards share a suit. Otherwise the four stack
  /// cards must share a suit, and the shared card decides between a five-card and a four-card
  /// flush. At most one flag is set, adding one combination.
  /// </summary>
  private void prepareFlush(bool strictFlush)
  {
    foundFlush4 = false;
    foundFlush5 = false;
    cribFlush4 = false;
    cribFlush5 = false;
    if (strictFlush)
    {
      int cribCards5 = cribCards.Count;
      PlayingCard first = cribCards[0];
      for (int i = 1; i < cribCards5; i++)
      {
        PlayingCard next = cribCards[i];
        if (first.model.suit != next.model.suit)
        {
          return;
        }
      }
      cribFlush5 = true;//full flush including shared
    }
    else
    {
      int cribCards5 = cribCardsWithoutShared.Count;
      PlayingCard first = cribCardsWithoutShared[0];
      for (int i = 1; i < cribCards5; i++)
      {
        PlayingCard next = cribCardsWithoutShared[i];
        if (first.model.suit != next.model.suit)
        {
          return;
        }
      }
      if (first.model.suit == sharedCard.model.suit)
      {//4 card hand, but matching shared card suit
        cribFlush5 = true;
      }
      else
      {
        cribFlush4 = true;//4 card hand does not match shared suit
      }
    }
    if (cribFlush4) cribScores++;
    if (cribFlush5) cribScores++;
  }

  /// <summary>
  /// A shared jack scores as nibs only when nibs are allowed; otherwise a jack in cribCards of the
  /// shared card's suit scores as nobs, so the two exclude each other. Stores the cribCards index,
  /// or leaves -1.
  /// </summary>
  private void prepareNobs(bool allowNibs)
  {//its backwards: if cribBoss / NOBS; thank you Hoyle
    cribNibs = -1;
    cribNobs = -1;
    foundNobs = false;
    foundNibs = false;
    if (sharedCard.model.val == Card.Value.Jack)
    {
      if (allowNibs)//strict flush means shared jack = no score
      {
        cribNibs = sharedCardIndex;
      }
    }
    else
    {
      int cribCards5 = cribCards.Count;
      for (int i = 0; i < cribCards5; i++)
      {
        PlayingCard card = cribCards[i];
        if (card.model.val == Card.Value.Jack && card.model.suit == sharedCard.model.suit)
        {
          cribNobs = i;
          break;
        }
      }
    }
    if (cribNibs >= 0) cribScores++;
    if (cribNobs >= 0) cribScores++;
  }
  /*
   * Found Score Functions
   */

  private int getOriginalIndex(Card model)
  {//should never actually need this.  PlayingCard can keep track of its indices
    // Linear search by model reference; logs and returns -1 when the card is not in cribCards.
    int num = cribCards.Count;
    for (int i = 0; i < num; i++)
    {
      if (model == cribCards[i].model)
      {
        return i;
      }
    }
    Debug.LogFormat("ERROR: Failed to find card {0} in crib cards {1}", model, cribCards);
    return -1;
  }

  /// <summary>
  /// Turns the current selection into sorted cribCards indices and offers it to every checker. One
  /// selection can score several kinds at once, for example five cards forming both a 15 and a
  /// five-card flush, and foundScores grows by the number of results added.
  /// </summary>
  public void checkSelectedSet(CardStack stack)
  {
    cribResults.Clear();
    selectedCards.Clear();
    if (sharedCard.selected)
    {//shared Card counts as cribCards index
      selectedCards.Add(getOriginalIndex(sharedCard.model));
    }
    int num = stack.numCards();
    for (int i = 0; i < num; i++)
    {
      PlayingCard card = stack.cards[i];
      if (card.selected)
      {
        selectedCards.Add(getOriginalIndex(card.model));
      }
    }
    // Stored combinations are ascending, so the selection must be sorted the same way before the
    // element-by-element comparison.
    selectedCards.Sort();
    //
    checkSelectedNobs();
    checkSelected15s();
    checkSelectedPairs();
    checkSelectedRuns();
    checkSelectedFlush();
    foundScores += cribResults.Count;
  }

  private void checkSelectedNobs()
  {
    // Nobs and nibs are claimed by selecting the jack alone.
    if (selectedCards.Count != 1) return;
    if (cribNibs >= 0 && !foundNibs && sharedCard.selected)
    {
      foundNibs = true;
      cribResults.Add(new CribbageGameSession.CribResult(CribbageGameSession.CribScoreType.CribNibs));
    }
    if (cribNobs >= 0 && !foundNobs && cribNobs == selectedCards[0])
    {
      foundNobs = true;
      cribResults.Add(new CribbageGameSession.CribResult(CribbageGameSession.CribScoreType.CribNobs));
    }
  }
  /// <summary>
  /// Marks the first unclaimed 15 whose indices equal the selection; this adds at most one result
  /// per call, and a set already found never scores again.
  /// </summary>
  private void checkSelected15s()
  {
    int selNum = selectedCards.Count;
    int num = crib15s.Count;
    for (int i = 0; i < num; i++)
    {
      if (!found15s[i])
      {
        int num2 = crib15s[i].Count;
        if (num2 == selNum)
        {
          bool equals = true;
          for (int j = 0; j < num2; j++)
          {
            if (crib15s[i][j] != selectedCards[j])
            {
              equals = false;
              break;
            }
          }
          if (equals)
          {
            found15s[i] = true;
            cribResults.Add(new CribbageGameSession.CribResult(CribbageGameSession.CribScoreType.Crib15));
            return;
          }
        }
      }
    }
  }

  /// <summary>
  /// Only the list that matches the selection size is searched; a match that was already claimed
  /// returns without a result, so repeating a selection adds nothing.
  /// </summary>
  private void checkSelectedPairs()
  {
    int selNum = selectedCards.Count;
    int numP = cribPairs.Count;
    if (numP > 0 && selNum == 2)
    {
      Vector2Int pair = new Vector2Int(selectedCards[0], selectedCards[1]);
      for (int i = 0; i < numP; i++)
      {
        if (pair == cribPairs[i])
        {
          if (!foundPairs[i])
          {
            foundPairs[i] = true;
            cribResults.Add(new CribbageGameSession.CribResult(CribbageGameSession.CribScoreType.CribPair));
          }
          return;
        }
      }
    }
    int numT = cribTrips.Count;
    if (numT > 0 && selNum == 3)
    {
      Vector3Int trip = new Vector3Int(selectedCards[0], selectedCards[1], selectedCards[2]);
      for (int i = 0; i < numT; i++)
      {
        if (trip == cribTrips[i])
        {
          if (!foundTrips[i])
          {
            foundTrips[i] = true;
            cribResults.Add(new CribbageGameSession.CribResult(CribbageGameSession.CribScoreType.CribTrip));
          }
          return;
        }
      }
    }
    int numQ = cribQuads.Count;
    if (numQ > 0 && selNum == 4)
    {
      Vector4Int quad = new Vector4Int(selectedCards[0], selectedCards[1], selectedCards[2], selectedCards[3]);
      for (int i = 0; i < numQ; i++)
      {
        if (quad == cribQuads[i])
        {
          if (!foundQuads[i])
          {
            foundQuads[i] = true;
            cribResults.Add(new CribbageGameSession.CribResult(CribbageGameSession.CribScoreType.CribQuad));
          }
          return;
        }
      }
    }
  }

  /// <summary>
  /// Matches the same way as the 15s; the result also carries the run length.
  /// </summary>
  private void checkSelectedRuns()
  {
    int selNum = selectedCards.Count;
    int num = cribRuns.Count;
    for (int i = 0; i < num; i++)
    {
      if (!foundRuns[i])
      {
        int num2 = cribRuns[i].Count;
        if (num2 == selNum)
        {
          bool equals = true;
          for (int j = 0; j < num2; j++)
          {
            if (cribRuns[i][j] != selectedCards[j])
            {
              equals = false;
              break;
            }
          }
          if (equals)
          {
            foundRuns[i] = true;
            cribResults.Add(new CribbageGameSession.CribResult(CribbageGameSession.CribScoreType.CribRun, num2));
            return;
          }
        }
      }
    }
  }


  /// <summary>
  /// A four-card flush needs exactly four selected cards, none of them the shared one; a five-card
  /// flush needs all five.
  /// </summary>
  private void checkSelectedFlush()
  {
    int selNum = selectedCards.Count;
    if (cribFlush4 && !foundFlush4 && selNum == 4)
    {
      //cribCards flush4 should mean sharedIndex cant be in the selectedCards indices
      for (int i = 0; i < selNum; i++)
      {
        if (sharedCardIndex == selectedCards[i])
        {
          return;//this shouldnt happen
        }
      }
      foundFlush4 = true;
      cribResults.Add(new CribbageGameSession.CribResult(CribbageGameSession.CribScoreType.CribFlush, 4));
    }
    else if (cribFlush5 && !foundFlush5 && selNum == 5)
    {
      foundFlush5 = true;
      cribResults.Add(new CribbageGameSession.CribResult(CribbageGameSession.CribScoreType.CribFlush, 5));
    }

  }

  /// <summary>
  /// Lists every unclaimed combination with its card indices for display, without marking any as
  /// found, and returns true when some were missed. The work is skipped when both counters already
  /// agree.
  /// </summary>
  public bool checkMissed()
  {
    cribResults.Clear();
    if (foundScores != cribScores)
    {
      checkMissedNobs();
      checkMissed15s();
      checkMissedPairs();
      checkMissedRuns();
      checkMissedFlush();
      return foundScores < cribScores;
    }
    return false;
  }

  private void checkMissedNobs()
  {
    if (cribNibs >= 0 && !foundNibs)
    {
      CribbageGameSession.CribResult result = new CribbageGameSession.CribResult(CribbageGameSession.CribScoreType.CribNibs);
      result.setCards(cribNibs);
      cribResults.Add(result);
    }
    if (cribNobs >= 0 && !foundNobs)
    {
      CribbageGameSession.CribResult result = new CribbageGameSession.CribResult(CribbageGameSession.CribScoreType.CribNobs);
      result.setCards(cribNobs);
      cribResults.Add(result);
    }
  }

  private void checkMissed15s()
  {
    int num = crib15s.Count;
    for (int i = 0; i < num; i++)
    {
      if (!found15s[i])
      {
        CribbageGameSession.CribResult result = new CribbageGameSession.CribResult(CribbageGameSession.CribScoreType.Crib15);
        // Each missed result carries the cribCards indices of its combination.
        result.setCards(crib15s[i]);
        cribResults.Add(result);
      }
    }
  }

  private void checkMissedPairs()
  {
    int numP = cribPairs.Count;
    for (int i = 0; i < numP; i++)
    {
      if (!foundPairs[i])
      {
        CribbageGameSession.CribResult result = new CribbageGameSession.CribResult(CribbageGameSession.CribScoreType.CribPair);
        result.setCards(cribPairs[i]);
        cribResults.Add(result);
      }
    }
    int numT = cribTrips.Count;
    for (int i = 0; i < numT; i++)
    {
      if (!foundTrips[i])
      {
        CribbageGameSession.CribResult result = new CribbageGameSession.CribResult(CribbageGameSession.CribScoreType.CribTrip);
        result.setCards(cribTrips[i]);
        cribResults.Add(result);
      }
    }
    int numQ = cribQuads.Count;
    for (int i = 0; i < numQ; i++)
    {
      if (!foundQuads[i])
      {
        CribbageGameSession.CribResult result = new CribbageGameSession.CribResult(CribbageGameSession.CribScoreType.CribQuad);
        result.setCards(cribQuads[i]);
        cribResults.Add(result);
      }
    }
  }


  private void checkMissedRuns()
  {
    int num = cribRuns.Count;
    for (int i = 0; i < num; i++)
    {
      if (!foundRuns[i])
      {
        int numCards = cribRuns[i].Count;
        CribbageGameSession.CribResult result = new CribbageGameSession.CribResult(CribbageGameSession.CribScoreType.CribRun, numCards);
        result.setCards(cribRuns[i]);
        cribResults.Add(result);
      }
    }
  }

  private void checkMissedFlush()
  {
    if (cribFlush4 && !foundFlush4)
    {
      CribbageGameSession.CribResult result = new CribbageGameSession.CribResult(CribbageGameSession.CribScoreType.CribFlush, 4);
      Vector4Int cards = Vector4Int.zero;//only works because 0,0,0,0 will cause no error, but only display first card
      int index = 0;
      // Skipping sharedCardIndex among indices 0 to 4 fills exactly the four slots.
      for (int i = 0; i < 5; i++)
      {
        if (i != sharedCardIndex)
        {
          cards[index++] = i;
        }
      }
      result.setCards(cards);
      cribResults.Add(result);
    }
    if (cribFlush5 && !foundFlush5)
    {
      CribbageGameSession.CribResult result = new CribbageGameSession.CribResult(CribbageGameSession.CribScoreType.CribFlush, 5);
      // A five-card flush uses every cribCards index.
      result.setCards(0, 1, 2, 3, 4);
      cribResults.Add(result);
    }
  }


}
