/*
 * Ranks poker hands. getBestHand ranks one stack's cards together with every shared stack, and
 * getOptimalHand searches for the best hand the shared stacks can form with at most two cards from
 * a candidate list. Both public methods first rebuild per-instance working lists: all cards, one
 * list per suit, one card per distinct value, and per-value counts. These are sorted by
 * Card.CompareByValue, which the code relies on to put the highest card last. Both then test hand
 * types from royal flush down to one pair, stop at the first match, and return the type and high
 * card through ref while writing the hand's cards into the caller's models list. setupStacks must
 * run once before either public method, because it allocates every working list and stores the
 * shared stacks that each later call reads.
 */
using UnityEngine;
using System.Collections.Generic;

public class PokerSolitaireSolver
{
	/// <summary>
	/// Stacks whose cards join every hand; set by setupStacks and read by both setup routines on
	/// every call.
	/// </summary>
	CardStack[] sharedStacks;

	//setup before use
	List<Card> sortedHand;
	/// <summary>
	/// Per-value counts of the current hand, indexed by the value's int minus one, so slot 0 counts
	/// aces and slot i counts the value whose int is i+1; the run finders scan these counts instead
	/// of the card lists.
	/// </summary>
	int [] cardCounts;
	/// <summary>
	/// Holds only the first card seen of each value, so pairs cannot break a run when checking
	/// plain straights.
	/// </summary>
	List<Card> sortedHandUniqueVals;
	/// <summary>
	/// The four suit lists feed the flush and straight-flush checks; each holds cards of one suit
	/// only.
	/// </summary>
	List<Card> sortedHandH;
	List<Card> sortedHandC;
	List<Card> sortedHandS;
	List<Card> sortedHandD;

	//setup temp
	List<Card> sortedHandOptimal;
	/// <summary>
	/// Counterpart of cardCounts for the candidate cards given to getOptimalHand, capped at two per
	/// value by fillOptimalStacks.
	/// </summary>
	int [] cardCountsOptimal;
	List<Card> sortedHandUniqueValsOptimal;
	List<Card> sortedHandHOptimal;
	List<Card> sortedHandCOptimal;
	List<Card> sortedHandSOptimal;
	List<Card> sortedHandDOptimal;

	/// <summary>
	/// Scratch list that the optimal searches fill with shared cards and then add candidate cards
	/// to and remove them from; each search clears it before use.
	/// </summary>
	List<Card> tempStack;

	/// <summary>
	/// Inserts card while keeping the list ordered by PokerValue. In the default backwards mode the
	/// list is taken as ascending and the card goes right after the last card with a strictly lower
	/// value, so [3,7,9] plus 8 becomes [3,7,8,9], and a card lower than all others goes to the
	/// front. The other mode treats the list as descending and inserts before the first lower card,
	/// appending when none is lower.
	/// </summary>
	void addSorted(List<Card> list, Card card, bool backwards = true)
	{
		if(backwards)
		{
			for(int i = list.Count - 1; i >= 0; i--)
			{
				if(list[i].PokerValue < card.PokerValue)
				{
					list.Insert(i+1, card);
					return;
				}
			}
			list.Insert(0, card);
		}
		else
		{
			for(int i = 0; i < list.Count; i++)
			{
				if(list[i].PokerValue < card.PokerValue)
				{
					list.Insert(i, card);
					return;
				}
			}
			list.Add(card);
		}
	}

	/// <summary>
	/// Matches on value only, so cards of different suits with the same value count as a match.
	/// </summary>
	bool containsValue(List<Card> list, Card.Value val)
	{
		int length = list.Count;
		for(int i = 0; i < length; i++)
		{
			if(list[i].val == val)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Must run before getBestHand or getOptimalHand; the capacities are only initial sizes, and
	/// the lists grow if a hand holds more cards.
	/// </summary>
	public void setupStacks(CardStack[] shared)
	{
		sharedStacks = shared;
		sortedHand = new List<Card>(7);
		sortedHandC = new List<Card>(7);
		sortedHandD = new List<Card>(7);
		sortedHandH = new List<Card>(7);
		sortedHandS = new List<Card>(7);
		sortedHandUniqueVals = new List<Card>(7);
		cardCounts = new int[13];
		tempStack = new List<Card>(2);

		sortedHandOptimal = new List<Card>(8);
		sortedHandCOptimal = new List<Card>(8);
		sortedHandDOptimal = new List<Card>(8);
		sortedHandHOptimal = new List<Card>(8);
		sortedHandSOptimal = new List<Card>(8);
		sortedHandUniqueValsOptimal = new List<Card>(8);
		cardCountsOptimal = new int[13];
	}

	/// <summary>
	/// Appends every card of stack to the working lists without clearing or sorting them; callers
	/// clear beforehand and sort afterwards.
	/// </summary>
	void fillSortedStack(CardStack stack)
	{
		for(int i = 0; i < stack.numCards(); i++)
		{
			Card card = stack.cards[i].model;
			sortedHand.Add(card);
			// Value int minus one picks the count slot, so an ace lands in slot 0.
			cardCounts[((int)card.val)-1]++;

			switch(card.suit)
			{
				case Card.Suit.Clubs:
			        sortedHandC.Add(card);
			        break;
				case Card.Suit.Hearts:
			        sortedHandH.Add(card);
			        break;
				case Card.Suit.Spades:
			        sortedHandS.Add(card);
			        break;
				case Card.Suit.Diamonds:
			        sortedHandD.Add(card);
			        break;
			}

			// Only the first card of a value is kept, so later cards of that value are left out of
			// the unique list.
			if(!containsValue(sortedHandUniqueVals, card.val))
				sortedHandUniqueVals.Add(card);
		}
	}

	/// <summary>
	/// Rebuilds all working lists from one player stack followed by every shared stack. The
	/// straight, flush and run checks read the lists from their top end, so sorting must come after
	/// every fill.
	/// </summary>
	void setupSortedHand(CardStack stack)
	{
		sortedHand.Clear();
		sortedHandC.Clear();
		sortedHandD.Clear();
		sortedHandH.Clear();
		sortedHandS.Clear();
		sortedHandUniqueVals.Clear();
		// Counts persist between calls, so they are zeroed before refilling.
		for(int i = 0; i < cardCounts.Length; i++)
			cardCounts[i] = 0;

		fillSortedStack(stack);
		for(int i = 0; i < sharedStacks.Length; i++)
		{
			fillSortedStack(sharedStacks[i]);
		}

		sortedHand.Sort(Card.CompareByValue);
		sortedHandC.Sort(Card.CompareByValue);
		sortedHandD.Sort(Card.CompareByValue);
		sortedHandH.Sort(Card.CompareByValue);
		sortedHandS.Sort(Card.CompareByValue);
		sortedHandUniqueVals.Sort(Card.CompareByValue);
	}

    /// <summary>
    /// Tests hand types from best to worst and keeps the first match, so a hand holding both a
    /// flush and three of a kind reports Flush. The sorted hand must not be empty, because the
    /// high-card default reads its last card. models is not cleared here; the run and flush checks
    /// add only on success, but stackHasStraight clears it whenever it gets past its size check.
    /// </summary>
    public void getBestHand(CardStack stack, ref PokerGameSession.HandType handType, ref Card.Value highCard, List<Card> models)
    {
        setupSortedHand(stack);

        handType = PokerGameSession.HandType.HighCard;
        // Default result for a high-card hand: the top card after sorting.
        highCard = sortedHand[sortedHand.Count-1].val;
        // Checks write to this scratch value, and handHasSeparateRuns writes it even when it
        // fails, so highCard is copied from it only after a check succeeds.
        Card.Value checkHighCard = highCard;

        if (handHasRoyalFlush(ref checkHighCard, models))
        {
        	handType = PokerGameSession.HandType.RoyalFlush;
        	highCard = checkHighCard;
        }
        else if (handHasStraightFlush(ref checkHighCard, models))
        {
        	handType = PokerGameSession.HandType.StraightFlush;
        	highCard = checkHighCard;
        }
        else if (handHasRun(4, ref checkHighCard, models))
        {
        	handType = PokerGameSession.HandType.FourOfAKind;
        	highCard = checkHighCard;
        }
        else if (handHasSeparateRuns(2, 3, ref checkHighCard, models))
        {
        	handType = PokerGameSession.HandType.FullHouse;
        	highCard = checkHighCard;
        }
        else if (handHasFlush(ref checkHighCard, models))
        {
        	handType = PokerGameSession.HandType.Flush;
        	highCard = checkHighCard;
        }
        else if (handHasStraight(ref checkHighCard, models))
        {
        	handType = PokerGameSession.HandType.Straight;
        	highCard = checkHighCard;
        }
        else if (handHasRun(3, ref checkHighCard, models))
        {
        	handType = PokerGameSession.HandType.ThreeOfAKind;
        	highCard = checkHighCard;
        }
        else if (handHasSeparateRuns(2,2, ref checkHighCard, models))
        {
        	handType = PokerGameSession.HandType.TwoPair;
        	highCard = checkHighCard;
        }
        else if (handHasRun(2, ref checkHighCard, models))
        {
        	handType = PokerGameSession.HandType.OnePair;
        	highCard = checkHighCard;
        }
        else
        {
        	// No combination found: models gets only the top card, matching the default highCard.
        	models.Add(sortedHand[sortedHand.Count - 1]);
        }
    }

    /// <summary>
    /// Scans an ascending list from its top card down, growing a run while each next card is
    /// exactly one PokerValue lower and restarting at any card that breaks it. A repeated value
    /// also breaks the run. The first run to reach five is the highest straight in the list;
    /// highCard becomes its top card and models holds its five cards from high to low. With
    /// topCardOnly, any break ends the search, so only a straight starting at the top card can
    /// succeed.
    /// </summary>
    bool stackHasStraight(List<Card> stack, bool topCardOnly, ref Card.Value highCard, List<Card> models)
    {
    	int size = stack.Count;
    	if(size < 5)
    		return false;

        int runLength = 1;
        Card.Value currCandidateHigh = stack[size-1].val;

    	int lastVal = stack[size-1].PokerValue;
    	models.Clear();
    	models.Add(stack[size-1]);
    	for(int i = size-2; i >= 0; i--) 
    	{
    		int newVal = stack[i].PokerValue;
    		if(lastVal - newVal == 1)
    		{
                models.Add(stack[i]);
    			runLength++;
    			if(runLength >= 5)
    			{
    				highCard = currCandidateHigh;
    				return true;
    			}
    		}
    		else
    		{
                if (topCardOnly)
                {
                    return false;
                }
                else
                {
                    models.Clear();
                    models.Add(stack[i]);
                    runLength = 1;
                    currCandidateHigh = stack[i].val;
                }
    		}
    		lastVal = newVal;
    	}

        //check for ace
        if (runLength == 4 && lastVal == 2 && stack[size - 1].val == Card.Value.Ace)
        {
            models.Add(stack[size - 1]);
            highCard = Card.Value.Five;
            return true;
        }

        // Failure leaves models empty even if a partial run had been collected.
        models.Clear();
    	return false;
    }

    /// <summary>
    /// Counts only a run that descends without gaps from an ace at the top of a single-suit list.
    /// </summary>
    bool stackHasRoyalFlush(List<Card> stack, ref Card.Value highCard, List<Card> models)
    {
    	int size = stack.Count;
    	//if doesnt have ace
    	if(size < 5 || stack[size-1].val != Card.Value.Ace)
    		return false;

    	if(stackHasStraight(stack, true, ref highCard, models))
    	{
    		return true;
    	}

    	return false;
    }

    /// <summary>
    /// Suits are tried in the order clubs, diamonds, hearts, spades, and || stops at the first
    /// success, so models holds that suit's cards.
    /// </summary>
    bool handHasRoyalFlush(ref Card.Value highCard, List<Card> models)
    {
    	if(stackHasRoyalFlush(sortedHandC, ref highCard, models) || stackHasRoyalFlush(sortedHandD, ref highCard, models) || stackHasRoyalFlush(sortedHandH, ref highCard, models) || stackHasRoyalFlush(sortedHandS, ref highCard, models))
    	{
    		highCard = Card.Value.Ace;
    		return true;
    	}
    	return false;
    }

    /// <summary>
    /// Each suit list holds one suit, so any five-card run in it is a straight flush; getBestHand
    /// has already ruled out a royal flush by the time this runs.
    /// </summary>
    bool handHasStraightFlush(ref Card.Value highCard, List<Card> models)
    {
    	if(stackHasStraight(sortedHandC, false, ref highCard, models) || stackHasStraight(sortedHandD, false, ref highCard, models) || stackHasStraight(sortedHandH, false, ref highCard, models) || stackHasStraight(sortedHandS, false, ref highCard, models))
    	{
    		return true;
    	}
    	return false;
    }

    /// <summary>
    /// Uses the first suit, in clubs, diamonds, hearts, spades order, that has at least five cards
    /// and adds its five highest cards, highest first; models is appended to, not cleared.
    /// </summary>
    bool handHasFlush(ref Card.Value highCard, List<Card> models)
    {
    	if(sortedHandC.Count >= 5)
    	{
    		for(int i = 0; i < 5; i++)
	    		models.Add(sortedHandC[sortedHandC.Count-1-i]);
    		highCard = sortedHandC[sortedHandC.Count-1].val;
    		return true;
    	}
    	if(sortedHandD.Count >= 5)
    	{
    		for(int i = 0; i < 5; i++)
	    		models.Add(sortedHandD[sortedHandD.Count-1-i]);
    		highCard = sortedHandD[sortedHandD.Count-1].val;
    		return true;
    	}
    	if(sortedHandH.Count >= 5)
    	{
    		for(int i = 0; i < 5; i++)
	    		models.Add(sortedHandH[sortedHandH.Count-1-i]);
    		highCard = sortedHandH[sortedHandH.Count-1].val;
    		return true;
    	}
    	if(sortedHandS.Count >= 5)
    	{
    		for(int i = 0; i < 5; i++)
	    		models.Add(sortedHandS[sortedHandS.Count-1-i]);
    		highCard = sortedHandS[sortedHandS.Count-1].val;
    		return true;
    	}

    	return false;
    }

    /// <summary>
    /// The one-card-per-value list lets 9-9-8-7-6-5 read as a run, where the full sorted hand would
    /// break at the repeated Nine.
    /// </summary>
    bool handHasStraight(ref Card.Value highCard, List<Card> models)
    {
    	return stackHasStraight(sortedHandUniqueVals, false, ref highCard, models);
    }

    /// <summary>
    /// Finds the highest value with at least target cards, checking aces first and then slots 12
    /// down to 1, and adds target cards of that value. Example: slot 8 holding three cards with
    /// target 3 gives highCard equal to the value whose int is 9, plus the three matching cards
    /// taken from the top of sortedHand.
    /// </summary>
    bool handHasRun(int target, ref Card.Value highCard, List<Card> models)
    {
    	//handle aces
    	if(cardCounts[0] >= target)
    	{
    		// Taking the top target cards as the aces relies on the sort placing aces last.
    		for(int j = 0; j < target; j++)
            {
                models.Add(sortedHand[sortedHand.Count - 1 - j]);
            }
            highCard = Card.Value.Ace;
    		return true;
    	}

    	for(int i=12; i>0; i--)
    	{
    		if(cardCounts[i] >= target)
    		{
                // Walks down from the top and stops once target matching cards are added, so only
                // target cards are used even when more share the value.
                for (int j = 0, k = sortedHand.Count-1; k >= 0 && j < target; k--)
                {
                    if((int)sortedHand[k].val == i+1)
                    {
                        models.Add(sortedHand[k]);
                        j++;
                    }
                }
                highCard = (Card.Value)(i + 1);
    			return true;
    		}
    	}
    	return false;
    }

    /// <summary>
    /// Looks for two different values, one with at least targetLg cards and one with at least
    /// targetSm, each the highest available, checking aces first and then slots 12 down to 1.
    /// highCard receives the larger run's value as soon as that run is found, even if the call then
    /// fails. Example with (2,3): three Sevens and two Kings give highCard Seven; with (2,2) the
    /// first pair found, which is the higher, becomes highCard.
    /// </summary>
    bool handHasSeparateRuns(int targetSm, int targetLg, ref Card.Value highCard, List<Card> models)
    {
    	bool foundLg = false;
    	bool foundSm = false;
        Card.Value highCardSm = Card.Value.Two;
        //handle aces
    	if(cardCounts[0] >= targetLg)
    	{
    		foundLg = true;
            highCard = Card.Value.Ace;
    	}
    	else if(cardCounts[0] >= targetSm)
    	{
    		foundSm = true;
            highCardSm = Card.Value.Ace;
    	}

    	for(int i=12; i>0; i--)
    	{
    		// wasLg stops one value from filling both runs in the same pass; once the large run is
    		// taken, a later value with enough cards can still fill the small one.
    		bool wasLg = false;
    		if(!foundLg && cardCounts[i] >= targetLg)
    		{
    			wasLg = true;
    			foundLg = true;
                highCard = (Card.Value)(i + 1);
    		}
    		if(!wasLg && !foundSm && cardCounts[i] >= targetSm)
    		{
    			foundSm = true;
                highCardSm = (Card.Value)(i + 1);
    		}

    		if(foundSm && foundLg)
    		{
                //fill models
                for (int k = sortedHand.Count-1; k >= 0; k-- )
                {
                    if(sortedHand[k].val == highCard)
                    {
                        models.Add(sortedHand[k]);
                    }
                    if(sortedHand[k].val == highCardSm)
                    {
                        models.Add(sortedHand[k]);
                    }
                    if(models.Count >= 5)
                    {
                        break;
                    }
                }
                return true;
    		}
    	}
    	return false;
    }

    /// <summary>
    /// Fills the Optimal lists from the candidate list the same way fillSortedStack fills the
    /// regular lists.
    /// </summary>
    void fillOptimalStacks(List<Card> allCards)
    {
    	for(int i = 0; i < allCards.Count; i++)
		{
			Card card = allCards[i];
			sortedHandOptimal.Add(card);
            // A cap of two is enough, because handHasRunOfValueOptimal passes limitOpt of at most
            // 2 and so never takes more than two candidate cards of a value.
            int index = ((int)card.val) - 1;
            //only 1 deck available so far
			cardCountsOptimal[index] = Mathf.Min(2, cardCountsOptimal[index] + 1);

			switch(card.suit)
			{
				case Card.Suit.Clubs:
			        sortedHandCOptimal.Add(card);
			        break;
				case Card.Suit.Hearts:
			        sortedHandHOptimal.Add(card);
			        break;
				case Card.Suit.Spades:
			        sortedHandSOptimal.Add(card);
			        break;
				case Card.Suit.Diamonds:
			        sortedHandDOptimal.Add(card);
			        break;
			}

			if(!containsValue(sortedHandUniqueValsOptimal, card.val))
				sortedHandUniqueValsOptimal.Add(card);
		}
    }

    /// <summary>
    /// Fills the regular lists from the shared stacks only and the Optimal lists from allCards, so
    /// the checks can tell shared cards from candidates; every list is cleared first because both
    /// public methods share them.
    /// </summary>
    void setupOptimalSortedHand(List<Card> allCards)
    {
    	//remove optimal cards added
    	sortedHand.Clear();
		sortedHandC.Clear();
		sortedHandD.Clear();
		sortedHandH.Clear();
		sortedHandS.Clear();
		sortedHandUniqueVals.Clear();

		sortedHandOptimal.Clear();
		sortedHandCOptimal.Clear();
		sortedHandDOptimal.Clear();
		sortedHandHOptimal.Clear();
		sortedHandSOptimal.Clear();
		sortedHandUniqueValsOptimal.Clear();
		
		//setup counts
		for(int i = 0; i < cardCounts.Length; i++)
		{
			cardCounts[i] = 0;
			cardCountsOptimal[i] = 0;
		}

		//fill regular sorted stack
		for(int i = 0; i < sharedStacks.Length; i++)
		{
			fillSortedStack(sharedStacks[i]);
		}

		fillOptimalStacks(allCards);

		//sort
		sortedHand.Sort(Card.CompareByValue);
		sortedHandC.Sort(Card.CompareByValue);
		sortedHandD.Sort(Card.CompareByValue);
		sortedHandH.Sort(Card.CompareByValue);
		sortedHandS.Sort(Card.CompareByValue);
		sortedHandUniqueVals.Sort(Card.CompareByValue);

		sortedHandOptimal.Sort(Card.CompareByValue);
		sortedHandCOptimal.Sort(Card.CompareByValue);
		sortedHandDOptimal.Sort(Card.CompareByValue);
		sortedHandHOptimal.Sort(Card.CompareByValue);
		sortedHandSOptimal.Sort(Card.CompareByValue);
		sortedHandUniqueValsOptimal.Sort(Card.CompareByValue);
    }

    /// <summary>
    /// Same best-to-worst ladder as getBestHand, but each check joins the shared cards with at most
    /// two candidate cards. The shared stacks must hold at least one card, because the default high
    /// card and the fallback model are read from sortedHand, which here holds shared cards only.
    /// </summary>
    public void getOptimalHand(List<Card> allCards, ref PokerGameSession.HandType handType, ref Card.Value highCard, List<Card> models)
    {
    	setupOptimalSortedHand(allCards);
    	handType = PokerGameSession.HandType.HighCard;
        highCard = sortedHand[sortedHand.Count-1].val;
        Card.Value checkHighCard = highCard;

        if (handHasRoyalFlushOptimal(ref checkHighCard, models))
        {
        	handType = PokerGameSession.HandType.RoyalFlush;
        	highCard = checkHighCard;
        }
        else if (handHasStraightFlushOptimal(ref checkHighCard, models))
        {
        	handType = PokerGameSession.HandType.StraightFlush;
        	highCard = checkHighCard;
        }
        else if (handHasRunOptimal(4, ref checkHighCard, models))
        {
        	handType = PokerGameSession.HandType.FourOfAKind;
        	highCard = checkHighCard;
        }
        else if (handHasSeparateRunsOptimal(2, 3, ref checkHighCard, models))
        {
        	handType = PokerGameSession.HandType.FullHouse;
        	highCard = checkHighCard;
        }
        else if (handHasFlushOptimal(ref checkHighCard, models))
        {
        	handType = PokerGameSession.HandType.Flush;
        	highCard = checkHighCard;
        }
        else if (handHasStraightOptimal(ref checkHighCard, models))
        {
        	handType = PokerGameSession.HandType.Straight;
        	highCard = checkHighCard;
        }
        else if (handHasRunOptimal(3, ref checkHighCard, models))
        {
        	handType = PokerGameSession.HandType.ThreeOfAKind;
        	highCard = checkHighCard;
        }
        else if (handHasSeparateRunsOptimal(2,2, ref checkHighCard, models))
        {
        	handType = PokerGameSession.HandType.TwoPair;
        	highCard = checkHighCard;
        }
        else if (handHasRunOptimal(2, ref checkHighCard, models))
        {
        	handType = PokerGameSession.HandType.OnePair;
        	highCard = checkHighCard;
        }
        else
        {
        	models.Add(sortedHand[sortedHand.Count - 1]);
        }
    }

    /// <summary>
    /// Needs at least three shared cards of the suit and five cards in total. It then tests the
    /// shared cards alone when there are no candidates, the single candidate when there is one, and
    /// otherwise every pair of candidates, each time requiring an ace on top and a gap-free run
    /// down from it. Each pair is removed after testing, so tempStack returns to the shared cards
    /// before the next pair.
    /// </summary>
    bool stackHasRoyalFlushOptimal(List<Card> sharedStack, List<Card> stackOptimal, ref Card.Value highCard, List<Card> models)
    {
    	int sharedSize = sharedStack.Count;
    	int optimalSize = stackOptimal.Count;
    	if(sharedSize >= 3 && sharedSize + optimalSize >= 5)
    	{
    		tempStack.Clear();
    		for(int i = 0; i < sharedSize; i++)
    		{
    			tempStack.Add(sharedStack[i]);
    		}
    		if(optimalSize == 0)
    		{
    			//might have ace at high
                if (tempStack[tempStack.Count - 1].val == Card.Value.Ace)
                {
                    if (stackHasStraight(tempStack, true, ref highCard, models))
                    {
                        return true;
                    }
                }
    		}
    		else
    		{
    			for(int i = 0; i < optimalSize; i++)
    			{
    				addSorted(tempStack, stackOptimal[i]);
    				if(optimalSize == 1)
    				{
		    			//might have ace at high
                        if (tempStack[tempStack.Count - 1].val == Card.Value.Ace)
                        {
                            if (stackHasStraight(tempStack, true, ref highCard, models))
                            {
                                return true;
                            }
                        }
	    			}
	    			else
	    			{
	    				// Pairs are (i, j) with j after i, so each unordered pair is tried once;
	    				// three candidates give (0,1), (0,2), (1,2).
	    				for(int j = i+1; j < optimalSize; j++)
	    				{
	    					addSorted(tempStack, stackOptimal[j]);
                            //might have ace at high
                            if (tempStack[tempStack.Count - 1].val == Card.Value.Ace)
                            {
                                if (stackHasStraight(tempStack, true, ref highCard, models))
                                {
                                    return true;
                                }
                            }
	    					tempStack.Remove(stackOptimal[j]);
	    				}
	    				tempStack.Remove(stackOptimal[i]);
	    			}
    			}
    		}
    	}
    	return false;
    }

    bool handHasRoyalFlushOptimal(ref Card.Value highCard, List<Card> models)
    {
    	if(stackHasRoyalFlushOptimal(sortedHandC, sortedHandCOptimal, ref highCard, models) 
    		|| stackHasRoyalFlushOptimal(sortedHandD, sortedHandDOptimal, ref highCard, models) 
    		|| stackHasRoyalFlushOptimal(sortedHandH, sortedHandHOptimal, ref highCard, models) 
    		|| stackHasRoyalFlushOptimal(sortedHandS, sortedHandSOptimal, ref highCard, models))
    	{
    		highCard = Card.Value.Ace;
    		return true;
    	}
    	return false;
    }

    /// <summary>
    /// Same combination pattern as stackHasRoyalFlushOptimal but accepts any five-card run in the
    /// suit; pairs are tried starting from the lowest candidates, and the first combination that
    /// holds a run is returned.
    /// </summary>
    bool stackHasStraightOptimal(List<Card> sharedStack, List<Card> stackOptimal, ref Card.Value highCard, List<Card> models)
    {
    	int sharedSize = sharedStack.Count;
    	int optimalSize = stackOptimal.Count;
    	if(sharedSize >= 3 && sharedSize + optimalSize >= 5)
    	{
    		tempStack.Clear();
    		for(int i = 0; i < sharedSize; i++)
    		{
    			tempStack.Add(sharedStack[i]);
    		}
    		if(optimalSize == 0)
    		{
    			if(stackHasStraight(tempStack, false, ref highCard, models))
    			{
    				return true;
    			}
    		}
    		else
    		{
    			for(int i = 0; i < optimalSize; i++)
    			{
    				addSorted(tempStack, stackOptimal[i]);
    				if(optimalSize == 1)
    				{
    					if(stackHasStraight(tempStack, false, ref highCard, models))
    					{
    						return true;
    					}
	    			}
	    			else
	    			{
	    				for(int j = i+1; j < optimalSize; j++)
	    				{
	    					addSorted(tempStack, stackOptimal[j]);
	    					if(stackHasStraight(tempStack, false, ref highCard, models))
    						{
    							return true;
    						}
	    					tempStack.Remove(stackOptimal[j]);
	    				}
	    				tempStack.Remove(stackOptimal[i]);
	    			}
    			}
    		}
    	}
    	return false;
    }

    bool handHasStraightFlushOptimal(ref Card.Value highCard, List<Card> models)
    {
    	if(stackHasStraightOptimal(sortedHandC, sortedHandCOptimal, ref highCard, models) 
    		|| stackHasStraightOptimal(sortedHandD, sortedHandDOptimal, ref highCard, models) 
    		|| stackHasStraightOptimal(sortedHandH, sortedHandHOptimal, ref highCard, models) 
    		|| stackHasStraightOptimal(sortedHandS, sortedHandSOptimal, ref highCard, models))
    	{
    		return true;
    	}
    	return false;
    }

    /// <summary>
    /// Builds the flush directly in models: the shared suit cards in ascending order, plus up to
    /// two of the highest candidates of that suit merged in by addSorted, then the lowest cards are
    /// dropped until five remain, so models[4] is the highest. Example: shared 3,5,8,10,Q with
    /// candidates J and K gives 3,5,8,10,J,Q,K, trimmed to 8,10,J,Q,K with highCard King. The cards
    /// end up lowest first, unlike handHasFlush.
    /// </summary>
    bool stackHasFlushOptimal(List<Card> sharedStack, List<Card> stackOptimal, ref Card.Value highCard, List<Card> models)
    {
    	int sharedSize = sharedStack.Count;
    	int optimalSize = stackOptimal.Count;
    	if(sharedSize >= 3 && sharedSize + optimalSize >= 5)
    	{
    		models.Clear();
    		for(int i = 0; i < sharedSize; i++)
    		{
    			models.Add(sharedStack[i]);
    		}
    		// optimalSize - 1 - i reads the ascending suit list from its top, so the two highest
    		// candidates are taken.
    		for(int i = 0; i < optimalSize && i < 2; i++)
    		{
    			addSorted(models, stackOptimal[optimalSize - 1 - i]);
    		}
    		int endSize = models.Count;
    		if(endSize > 5)
    		{
    			models.RemoveRange(0, endSize - 5);
    		}

            highCard = models[4].val;
            //might or might not have ace high
    		return true;
    	}
    	return false;
    }

    /// <summary>
    /// The first suit that meets the size rule, in clubs, diamonds, hearts, spades order, provides
    /// the flush.
    /// </summary>
    bool handHasFlushOptimal(ref Card.Value highCard, List<Card> models)
    {
    	if(stackHasFlushOptimal(sortedHandC, sortedHandCOptimal, ref highCard, models) 
    		|| stackHasFlushOptimal(sortedHandD, sortedHandDOptimal, ref highCard, models) 
    		|| stackHasFlushOptimal(sortedHandH, sortedHandHOptimal, ref highCard, models) 
    		|| stackHasFlushOptimal(sortedHandS, sortedHandSOptimal, ref highCard, models))
    	{
    		return true;
    	}
    	return false;
    }

    /// <summary>
    /// Works on distinct values: tempStack starts as the shared unique-value list, and candidate
    /// values already among the shared values are skipped. It first tries pairs of new candidate
    /// values, highest first, keeps the best straight found, and stops early when the pair's higher
    /// candidate is not above the straight's top card. If no pair gives a straight, it tries single
    /// candidates and then the shared cards alone.
    /// </summary>
    bool handHasStraightOptimal(ref Card.Value highCard, List<Card> models)
    {
    	bool foundStraight = false;
    	Card.Value foundHighCard = Card.Value.Two;
    	Card [] modelsArr = null;

    	tempStack.Clear();
		for(int i = 0; i < sortedHandUniqueVals.Count; i++)
		{
			tempStack.Add(sortedHandUniqueVals[i]);
		}

		//always has one optimal val
		int size = sortedHandUniqueValsOptimal.Count;
		// i covers every candidate but the lowest, which can only be the second member of a pair.
		for(int i = 0; i < size - 1; i++)
		{
			//traverse backwards
			int index = size - 1 - i;
			if(!containsValue(tempStack, sortedHandUniqueValsOptimal[index].val))
			{
				addSorted(tempStack, sortedHandUniqueValsOptimal[index]);
				for(int j = i+1; j < size; j++)
				{
					int indexSecond = size - 1 - j;
					if(!containsValue(tempStack, sortedHandUniqueValsOptimal[indexSecond].val))
					{
						addSorted(tempStack, sortedHandUniqueValsOptimal[indexSecond]);
						// Each success overwrites highCard and models, so the best result so far
						// is copied into foundHighCard and modelsArr below.
						if(stackHasStraight(tempStack, false, ref highCard, models))
						{

							//can stop as soon as because tempStack is sorted from lowest to highest
							//stack has straight based on lowest value first
                            //placed in models was deemed higher

                            if (Card.CompareValue(sortedHandUniqueValsOptimal[index].val, highCard) <= 0)
                            {
                                return true;
                            }

							//cant stop because second val makes a difference yet
							//which was the higher? each has length 5, just max one
							if(foundStraight)
							{
								// >= lets a later straight with the same top card replace the
								// stored one.
								if(Card.CompareValue(highCard, foundHighCard) >= 0)
								{
									foundHighCard = highCard;
									modelsArr = models.ToArray();
								}
							}
							else
							{
								foundStraight = true;
								foundHighCard = highCard;
								modelsArr = models.ToArray();
							}
						}
						// Removing the second value restores tempStack for the next inner
						// candidate.
						tempStack.Remove(sortedHandUniqueValsOptimal[indexSecond]);
					}
				}
				tempStack.Remove(sortedHandUniqueValsOptimal[index]);
			}
		}

		if(!foundStraight)
		{
			// Fewer than two new values: try each single new value, then the shared cards alone.
			for(int i = size - 1; i >= 0; i--)
			{
				// Singles are tried from the highest candidate value down, and each is removed
				// before returning, so tempStack still holds only shared values for the last
				// check.
				if(!containsValue(tempStack, sortedHandUniqueValsOptimal[i].val))
				{
					addSorted(tempStack, sortedHandUniqueValsOptimal[i]);
					bool hasSingle = stackHasStraight(tempStack, false, ref highCard, models);
					tempStack.Remove(sortedHandUniqueValsOptimal[i]);
					if(hasSingle)
						return true;
				}
			}
			if(stackHasStraight(tempStack, false, ref highCard, models))
				return true;
		}

		if(foundStraight)
		{
			// A later success with a lower top card changes highCard without being stored, so the
			// stored best is restored whenever the two differ.
			if(highCard != foundHighCard)
			{
				highCard = foundHighCard;
				models.Clear();
				for(int i = 0; i < modelsArr.Length; i++)
				{
					models.Add(modelsArr[i]);
				}
			}
			return true;
		}
		return false;
    }

    /// <summary>
    /// Tests whether targetVal reaches target cards using every shared card of that value plus at
    /// most limitOpt candidates. On success it adds shared cards first and then candidates until
    /// target is met; usedOpt reports the candidates taken, and because shared cards go first it
    /// never exceeds limitOpt. Example: target 3 with one shared Nine, two candidate Nines and
    /// limitOpt 2 gives 1+2=3 and usedOpt 2; with limitOpt 1 the sum is 2 and it fails.
    /// </summary>
    bool handHasRunOfValueOptimal(int target, Card.Value targetVal, List<Card> models, int limitOpt, out int usedOpt)
    {
        // Aces map to count slot 0, the same slot fillSortedStack uses.
        int index = (targetVal == Card.Value.Ace ? 0 : ((int)targetVal)-1);
        usedOpt = 0;
        if (cardCounts[index] + Mathf.Min(limitOpt, cardCountsOptimal[index]) >= target)
        {
            int needed = target;
            if (cardCounts[index] > 0)
            {
                for (int j = 0; j < sortedHand.Count && needed > 0; j++)
                {
                    if (sortedHand[j].val == targetVal)
                    {
                        models.Add(sortedHand[j]);
                        needed--;
                    }
                }
            }
            if (cardCountsOptimal[index] > 0)
            {
                for (int j = 0; j < sortedHandOptimal.Count && needed > 0; j++)
                {
                    if (sortedHandOptimal[j].val == targetVal)
                    {
                        models.Add(sortedHandOptimal[j]);
                        usedOpt++;
                        needed--;
                    }
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Visits the ace first, then slots 12 down to 1, and stops at the first value that can make
    /// the run with at most two candidates; the do-while ends after slot 1 because stepping from 1
    /// gives 0.
    /// </summary>
    bool handHasRunOptimal(int target, ref Card.Value highCard, List<Card> models)
    {
        int i = 0;
        int usedOpt = 0;
        do
        {
            // Both branches give i + 1, so slot 0 becomes value 1, which this code counts as aces.
            Card.Value currVal = (Card.Value)(i == 0 ? 1 : i + 1);
            if (handHasRunOfValueOptimal(target, currVal, models, 2, out usedOpt))
            {
                highCard = currVal;
                return true;
            }
            i = (i == 0 ? 12 : i - 1);
        } while (i > 0);
    	return false;
    }

    /// <summary>
    /// For each value from the ace down, tries the larger run with up to two candidates, then looks
    /// for a different value that makes the smaller run with the remaining 2 - usedOpt, so the hand
    /// never uses more than two candidates. Example with (2,3): shared K,K,5 and candidates K,5;
    /// Kings reach three using one candidate, Fives reach two with the other, and highCard is King.
    /// </summary>
    bool handHasSeparateRunsOptimal(int targetSm, int targetLg, ref Card.Value highCard, List<Card> models)
    {
        int i = 0;
        do
        {
            Card.Value currVal = (Card.Value)(i == 0 ? 1 : i + 1);
            int usedOpt = 0;
            // Cleared for each value because a large run with no matching small run leaves its
            // cards in models.
            models.Clear();
            if (handHasRunOfValueOptimal(targetLg, currVal, models, 2, out usedOpt))
            {
                highCard = currVal;
                // For two pair the second search starts at the same slot, which is skipped, so
                // only lower values are tried; for a full house it starts at the ace and covers
                // every other value.
                int j = (targetLg == targetSm ? i : 0);
                //traverse backwards (high to low)
                do
                {
                    if (j != i)
                    {
                        Card.Value currValSm = (Card.Value)(j == 0 ? 1 : j + 1);
                        int usedOptSm = 0;
                        int limit = 2 - usedOpt;
                        if (handHasRunOfValueOptimal(targetSm, currValSm, models, limit, out usedOptSm))
                        {
                            return true;
                        }
                    }
                    j = (j == 0 ? 12 : j - 1);
                } while (j > 0);
            }
            i = (i == 0 ? 12 : i - 1);
        } while (i > 0);
        // Failure leaves models empty.
        models.Clear();
    	return false;
    }
}
