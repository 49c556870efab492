/*
 * TriPeaks tests start a seeded game through the Play harness. They read stacks with Cards and set
 * up positions with the Put helpers brought in from GolfSolitaireTests. The scene tests check the
 * deal, which taps move a card to the waste and what they score, streak display, undo, and
 * detecting when no move is left. One test also calls the session's card, streak and stack-clear
 * scoring directly.
 */
using System.Linq;
using UnityEngine.UI;
using Xunit;
using V = Card.Value;
using S = Card.Suit;
using static GolfSolitaireTests;
using static Play;

public class TriPeaksTests
{
    static TriPeaksSolitaireGameController Start()
    {
        Play.Start("TriPeaks", 3, "FTUE_seen_TriPeaksSolitaire");
        Play.Do("wait 4");
        return Play.Find<TriPeaksSolitaireGameController>("TriPeaks");
    }

    [Fact]
    public void ASeededDealPlaysThroughTheHost()
    {
        TriPeaksSolitaireGameController c = Start();
        Assert.Equal(28, c.tableStacks.Length);
        // The first 18 table stacks are face down, the last 10 are face up, and AC starts the
        // waste, which leaves 23 cards to draw.
        Assert.Equal(18, c.tableStacks.Take(18).Count(s => !s.cards[0].faceUp));
        Assert.Equal("KD JS 7C 6D 2D 3C AS KC AD JH", string.Join(" ", Enumerable.Range(18, 10).Select(i => Cards("table" + i))));
        Assert.Equal("AC", Cards("waste"));

        Play.Do("tap table12");
        // A face-down card cannot be tapped, so nothing moves and the score stays 0.
        Assert.Equal("##", Cards("table12"));
        Assert.Equal("AC", Cards("waste"));
        Assert.Equal(0, c.game.score);

        Play.Do("tap table18");
        // KD is taken onto AC and scores 50.
        Assert.Equal("AC KD", Cards("waste"));
        Assert.Equal(50, c.game.score);

        Play.Do("tap table24");
        Play.Do("tap table22");
        // table13 stays face down until table23 is taken too, so both cards covering it must go
        // before it turns.
        Assert.Equal("##", Cards("table13"));
        Play.Do("tap table23");
        Assert.Equal("2C", Cards("table13"));
        Assert.Equal("4", Play.Find<Text>("Streak").text);
    }

    [Fact]
    public void DrawDoesNothingWhileTheCardsAreDealt()
    {
        Play.Start("TriPeaks", 3, "FTUE_seen_TriPeaksSolitaire");
        Play.Do("wait 2");
        Play.Do("click Draw");
        Play.Do("wait 1");
        Assert.Equal(23, Play.Find<CardStack>("draw").numCards());
        Assert.Equal("AC", Cards("waste"));
    }

    [Fact]
    public void ANewGameDealsTheLastDrawPileAnew()
    {
        TriPeaksSolitaireGameController c = Start();
        Card[] drawn = c.drawStack.cards.Select(x => x.model).ToArray();
        foreach (string step in new[] { "click EndGame", "click GiveUp", "wait 8", "click NewGame", "wait 8" }) Play.Do(step);
        Assert.Equal(23, c.drawStack.numCards());
        // The new game keeps 23 cards to draw but in a different order.
        Assert.NotEqual(drawn, c.drawStack.cards.Select(x => x.model).ToArray());
    }

    [Fact]
    public void ACardCoveredAgainByUndoIsNoMove()
    {
        TriPeaksSolitaireGameController c = Start();
        foreach (string t in new[] { "table18", "table24", "table22", "table23" }) Play.Do("tap " + t);
        Play.Do("click Undo");
        // Undo puts table23's card back over 2C, but 2C stays face up.
        Assert.Equal("2C", Cards("table13"));
        c.drawStack.cards.Clear();
        Put(c, c.wasteStack, new Card(V.Ten, S.Spades));
        Put(c, c.freeStack, new Card(V.Three, S.Spades));
        Play.Do("tap table27");
        Play.Do("wait 3");
        // With the draw pile emptied and 10S on the waste, the 2C covered again by undo is not
        // counted as a move, so the game ends as out of moves.
        Assert.Equal("Out of Moves", Play.Find<TMPro.TMP_Text>("SummaryTitle").text);
    }

    [Fact]
    public void PeaksAndStreaksScoreBonuses()
    {
        TriPeaksSolitaireGameSession g = new TriPeaksSolitaireGameSession();
        g.setDefaultParams();
        g.resetScore();
        int[] levels = Enumerable.Range(0, 12).Select(i => { g.scoreCard(); g.scoreStreak(out float d, out int l); return l; }).ToArray();
        // The streak level rises on every second card up to 4, then on each card, and the streak
        // bonuses add 28 * 10 to the 50 per card.
        Assert.Equal(new[] { 0, 1, 0, 2, 0, 3, 0, 4, 0, 5, 6, 7 }, levels);
        Assert.Equal(12 * 50 + 28 * 10, g.score);
        g.resetScore();
        // Clearing a peak scores 250, then 500, then 750 plus another 250 on the third.
        Assert.Equal(new[] { 250f, 500, 750 + 250 }, Enumerable.Range(0, 3).Select(i => g.scoreStackClear()));

        TriPeaksSolitaireGameController c = Start();
        Put(c, c.tableStacks[3]);
        Put(c, c.tableStacks[4]);
        Put(c, c.tableStacks[0], new Card(V.Queen, S.Clubs));
        Put(c, c.wasteStack, new Card(V.King, S.Hearts));
        Play.Do("tap table0");
        // Tapping QC onto KH clears the peak, scoring 250 for the stack plus 50 for the card; undo
        // then takes back both the points and the solved count.
        Assert.Equal(250 + 50, c.game.score);
        Assert.Equal(1, c.game.solvedStacks);
        Play.Do("click Undo");
        Assert.Equal("QC", Cards("table0"));
        Assert.Equal(0, c.game.score);
        Assert.Equal(0, c.game.solvedStacks);
    }
}
