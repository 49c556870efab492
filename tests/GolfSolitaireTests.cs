/*
 * Plays seeded Golf deals through taps and clicks, checking pairing, the free cell, draws, streak
 * and column-clear scoring, undo and out-of-moves detection. Put rebuilds a stack with chosen
 * face-up cards, so a test can set up a position and then tap it or ask the solver about it.
 */
using System.Linq;
using UnityEngine.UI;
using Xunit;
using V = Card.Value;
using S = Card.Suit;
using static Play;

public class GolfSolitaireTests
{

    /// <summary>
    /// Seed 3 with the given seen flag, then a 4-second wait, so the deal has finished before any
    /// move.
    /// </summary>
    static GolfSolitaireGameController Start()
    {
        Play.Start("GolfSolitaire", 3, "FTUE_seen_GolfSolitaire");
        Play.Do("wait 4");
        return Play.Find<GolfSolitaireGameController>("GolfSolitaire");
    }

    /// <summary>Lays the stack out anew with these face-up cards, as if dealt there.</summary>
    internal static void Put(ICardGameDelegate game, CardStack stack, params Card[] cards)
    {
        // Cards already in the stack are only removed from its list before the new ones are added
        // and dropped in.
        stack.cards.Clear();
        foreach (Card card in cards) {
            PlayingCard pc = VisibleCards.instance.getCard(game, card).GetComponent<PlayingCard>();
            pc.faceUp = true;
            stack.addCard(pc, true);
            pc.drop(stack, false);
        }
    }

    [Fact]
    public void ASeededDealPlaysThroughTheHost()
    {
        GolfSolitaireGameController c = Start();
        // Seed 3 lays out eight columns with all five cards face up; 40 of them, AC on the waste
        // and 11 in the draw pile make 52.
        Assert.All(c.tableStacks, s => Assert.Equal(5, s.cards.Count(x => x.faceUp)));
        Assert.Equal("10H 4D 4H KC KH", Cards("table1"));
        Assert.Equal("AC", Cards("waste"));

        // KH on AC pairs across the wrap from King to Ace, scores 50 and starts the streak at 1.
        Play.Do("tap table1");
        Assert.Equal("AC KH", Cards("waste"));
        Assert.Equal(50, c.game.score);
        Assert.Equal("1", Play.Find<Text>("Streak").text);

        // The JC on top of table0 does not pair with KH, so nothing moves and the score holds.
        Play.Do("tap table0");
        Assert.Equal("3D KS 5C AS JC", Cards("table0"));
        Assert.Equal(50, c.game.score);

        // With the free cell toggled, this tap leaves KH in the free cell and KC on AC, and the
        // streak goes on to 2.
        Play.Do("click ToggleFree");
        Play.Do("tap table1");
        Assert.Equal("KH", Cards("free"));
        Assert.Equal("AC KC", Cards("waste"));
        Assert.Equal("2", Play.Find<Text>("Streak").text);

        // Drawing breaks the streak, shown as "-", and the draw pile drops from 11 cards to 10
        // face-down ones.
        Play.Do("tap draw");
        Assert.Equal("AC KC QS", Cards("waste"));
        Assert.Equal("-", Play.Find<Text>("Streak").text);
        Assert.Equal(10, c.drawStack.cards.Count(x => !x.faceUp));
    }

    [Fact]
    public void DrawDoesNothingWhileTheCardsAreDealt()
    {
        Play.Start("GolfSolitaire", 3, "FTUE_seen_GolfSolitaire");
        // Three seconds is still inside the deal, so the Draw click is ignored: the pile keeps 11
        // cards and the waste only AC.
        Play.Do("wait 3");
        Play.Do("click Draw");
        Play.Do("wait 1");
        Assert.Equal(11, Play.Find<CardStack>("draw").numCards());
        Assert.Equal("AC", Cards("waste"));
    }

    [Fact]
    public void ANewGameDealsTheLastDrawPileAnew()
    {
        GolfSolitaireGameController c = Start();
        // The draw pile's cards are kept before giving up, so the new game's pile can be shown to
        // differ in order.
        Card[] drawn = c.drawStack.cards.Select(x => x.model).ToArray();
        foreach (string step in new[] { "click EndGame", "click GiveUp", "wait 8", "click NewGame", "wait 8" }) Play.Do(step);
        Assert.Equal(11, c.drawStack.numCards());
        Assert.NotEqual(drawn, c.drawStack.cards.Select(x => x.model).ToArray());
    }

    [Fact]
    public void StreaksAndClearedColumnsScoreBonuses()
    {
        GolfSolitaireGameSession g = new GolfSolitaireGameSession();
        g.setDefaultParams();
        g.resetScore();
        // Each of 21 cards in a row is scored, then the streak checked: the level rises on cards
        // 3, 6 and 9, every second card from 11 to 19, and every card after that.
        int[] levels = Enumerable.Range(0, 21).Select(i => { g.scoreCard(); g.scoreStreak(out float d, out int l); return l; }).ToArray();
        Assert.Equal(new[] { 0, 0, 1, 0, 0, 2, 0, 0, 3, 0, 4, 0, 5, 0, 6, 0, 7, 0, 8, 9, 10 }, levels);
        // Levels 1 to 10 add up to 55, so 21 × 50 for cards plus 55 × 10 gives 1600.
        Assert.Equal(21 * 50 + 55 * 10, g.score);
        g.resetScore();
        // Each column clear pays 25 more than the one before, from 100; the eighth adds another
        // 125 on top of its 275.
        Assert.Equal(new[] { 100f, 125, 150, 175, 200, 225, 250, 275 + 125 }, Enumerable.Range(0, 8).Select(i => g.scoreStackClear()));

        GolfSolitaireGameController c = Start();
        Put(c, c.tableStacks[0], new Card(V.Queen, S.Clubs));
        Put(c, c.wasteStack, new Card(V.King, S.Hearts));
        // QC pairs with KH and empties table0, scoring 50 for the card plus 100 for the first
        // clear; Undo then restores the card, the score and the solved count.
        Play.Do("tap table0");
        Assert.Equal(150, c.game.score);
        Assert.Equal(1, c.game.solvedStacks);
        Play.Do("click Undo");
        Assert.Equal("QC", Cards("table0"));
        Assert.Equal(0, c.game.score);
        Assert.Equal(0, c.game.solvedStacks);
    }

    [Fact]
    public void WithNoDrawAndNoPairTheGameIsOutOfMoves()
    {
        GolfSolitaireGameController c = Start();
        // The solver shares the controller's stacks, so every Put below changes what it checks.
        GolfSolitaireSolitaireSolver solver = new GolfSolitaireSolitaireSolver();
        solver.setupStacks(c.tableStacks, c.drawStack, c.wasteStack, c.freeStack);
        // Every column gets a lone 5C, then table0 gets 5C under TH, so the tops are TH and 5C,
        // neither paired with QS.
        foreach (CardStack s in c.tableStacks) Put(c, s, new Card(V.Five, S.Clubs));
        Put(c, c.tableStacks[0], new Card(V.Five, S.Clubs), new Card(V.Ten, S.Hearts));
        Put(c, c.wasteStack, new Card(V.Queen, S.Spades));
        // The draw pile still holds cards, so the game is not out of moves until it is emptied.
        Assert.False(solver.checkGameOutOfMoves());
        c.drawStack.cards.Clear();
        Assert.True(solver.checkGameOutOfMoves());
        // 4S in the free cell pairs with the 5C tops, so moves remain.
        Put(c, c.freeStack, new Card(V.Four, S.Spades));
        Assert.False(solver.checkGameOutOfMoves());
        c.freeStack.cards.Clear();
        // A waste of JS under QS also counts as not out of moves, although its top QS is the same
        // as before.
        Put(c, c.wasteStack, new Card(V.Jack, S.Spades), new Card(V.Queen, S.Spades));
        Assert.False(solver.checkGameOutOfMoves());

        // With 9S on the waste, TH plays onto it, leaving only 5C tops and an empty draw pile, so
        // the summary shows "Out of Moves" after the wait.
        Put(c, c.wasteStack, new Card(V.Nine, S.Spades));
        Play.Do("tap table0");
        Play.Do("wait 3");
        Assert.Equal("Out of Moves", Play.Find<TMPro.TMP_Text>("SummaryTitle").text);
    }
}
