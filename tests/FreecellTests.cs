/*
 * Plays seeded FreeCell deals through scene clicks and drags, and checks how the controller limits
 * run moves and how the session scores. The run-limit test clears and refills the controller's
 * stacks itself, then calls the private canMoveStack by reflection with table0 as source and the
 * empty table1 as target.
 */
using System.Linq;
using System.Reflection;
using Freecell;
using UnityEngine.UI;
using Xunit;
using V = Card.Value;
using S = Card.Suit;
using static Play;

public class FreecellTests
{

    [Fact]
    public void ASeededDealPlaysThroughTheHost()
    {
        Play.Start("Freecell", 3, "FTUE_seen");
        Play.Do("wait 4");
        FreecellSolitaireGameController c = Play.Find<FreecellSolitaireGameController>("Freecell");
        // Seed 3 deals all 52 cards: four columns of 7 and four of 6, every card face up.
        Assert.Equal(new[] { 7, 7, 7, 7, 6, 6, 6, 6 }, c.tableStacks.Select(s => s.cards.Count));
        Assert.True(c.tableStacks.All(s => s.cards.All(p => p.faceUp)));
        // Cards lists a stack bottom first, so AC is the top card that the tap below plays.
        Assert.Equal("10C 8H JS JH 7H 8D AC", Cards("table3"));

        Play.Do("tap table3");
        Assert.Equal("AC", Cards("foundation0"));
        Play.Do("drag table4 free0");
        Play.Do("drag table1 free1");
        Play.Do("drag free1 table4");
        Assert.Equal("AH 2H 7C 10S 8S 7D", Cards("table4"));

        // These fill the three free cells still open, leaving all four full and no empty column,
        // so only one card can move; the two-card run 8S 7D from index 4 of table4 onto the 9H of
        // table1 is refused and both columns stay as they were.
        foreach (string move in new[] { "drag table0 free1", "drag table5 free2", "drag table6 free3", "drag table4:4 table1" })
            Play.Do(move);
        Assert.Equal("AH 2H 7C 10S 8S 7D", Cards("table4"));
        Assert.Equal("10H 4D 4H KC KH 9H", Cards("table1"));
        Assert.Equal("Can only move\n1 of 2 cards", Play.Find<Text>("Info(Clone)").text);
    }

    [Fact]
    public void HelpPagesAndClosesOnALaterStart()
    {
        Play.Start("Freecell", 3, "FTUE_seen");
        // Help opens only after this longer wait; paging and closing it must still leave taps
        // working on the table.
        Play.Do("wait 7");
        Play.Do("click Help");
        Play.Do("click NextPage");
        Play.Do("click CloseHelp");
        Play.Do("tap table3");
        Assert.Equal("AC", Cards("foundation0"));
    }

    static PlayingCard Pc(V v, S s)
    {
        // No game delegate is passed; the card is only needed as a face-up piece in a stack.
        PlayingCard c = VisibleCards.instance.getCard(null, new Card(v, s)).GetComponent<PlayingCard>();
        c.faceUp = true;
        return c;
    }

    /// <summary>
    /// Asks the controller whether a run (King down, alternating colours) moves from table0 to
    /// table1 with these empty free cells and empty columns; the other columns hold an Ace, which
    /// takes nothing, or the given top card.
    /// </summary>
    static bool CanMove(FreecellSolitaireGameController c, int run, int freeCells, int emptyTables, PlayingCard otherTop = null)
    {
        // The drag stack is cleared too, since it is refilled below with the run to be moved.
        foreach (CardStack s in c.freeStacks.Concat(c.tableStacks).Append(c.dragStack)) s.cards.Clear();
        // The first freeCells cells stay empty; the rest hold an Ace so they count as used.
        for (int i = freeCells; i < 4; i++) c.freeStacks[i].cards.Add(Pc(V.Ace, S.Clubs));
        // Columns 2 up to 1 + emptyTables stay empty; source table0 and target table1 are left
        // empty as well, so the target is never counted among the empty columns.
        for (int i = 2 + emptyTables; i < 8; i++) c.tableStacks[i].cards.Add(i == 7 && otherTop != null ? otherTop : Pc(V.Ace, S.Hearts));
        // Example: run 3 gives KH, QS, JH, alternating suits down from the King.
        for (int i = 0; i < run; i++) c.dragStack.cards.Add(Pc(V.King - i, i % 2 == 0 ? S.Hearts : S.Spades));
        MethodInfo m = typeof(FreecellSolitaireGameController).GetMethod("canMoveStack", BindingFlags.Instance | BindingFlags.NonPublic);
        return (bool)m.Invoke(c, new object[] { c.dragStack, c.tableStacks[0], c.tableStacks[1] });
    }

    [Fact]
    public void ARunMovesOnlyAsFarAsFreeCellsAndEmptyColumnsCarryIt()
    {
        Play.Start("Freecell", 1, "FTUE_seen");
        Play.Do("wait 4");
        FreecellSolitaireGameController c = Play.Find<FreecellSolitaireGameController>("Freecell");
        // The asserted limits match (free cells + 1) × 2 ^ empty columns into an empty target: 1
        // with nothing free, 5 with four cells, 4 with one cell and one column, 10 with four cells
        // and one column.
        Assert.True(CanMove(c, 1, 0, 0));
        Assert.False(CanMove(c, 2, 0, 0));
        Assert.True(CanMove(c, 5, 4, 0));
        Assert.False(CanMove(c, 6, 4, 0));
        Assert.True(CanMove(c, 4, 1, 1));
        Assert.False(CanMove(c, 5, 1, 1));
        // Refusing five cards where four fit leaves an info message naming both counts.
        Assert.Contains(UnityEngine.Engine.AllObjects, g => g.name == "Info(Clone)" && g.GetComponent<Text>().text == "Can only move\n4 of 5 cards");
        Assert.True(CanMove(c, 10, 4, 1));
        Assert.False(CanMove(c, 11, 4, 1));
        // A column that takes the run's top card (the QS of KH QS) parks it without a free cell.
        Assert.True(CanMove(c, 2, 0, 0, Pc(V.King, S.Diamonds)));
    }

    [Fact]
    public void TheSessionScoresFoundationMovesUnlocksAndTime()
    {
        // The session is scored directly, with no scene, after its parameters and score are reset.
        FreecellSolitaireGameSession game = new FreecellSolitaireGameSession();
        game.setDefaultParams();
        game.resetScore();
        // The five scores asserted here add to 20 + 90 + 10 + 20 + 60 = 200, the total checked
        // below.
        Assert.Equal(20, game.scoreCardTableToFoundation(new Card(V.Ace, S.Clubs)));
        Assert.Equal(90, game.scoreCardFreeToFoundation(new Card(V.Two, S.Clubs)));
        Assert.Equal(10, game.scoreCardTableToFoundation(new Card(V.Ten, S.Clubs)));
        Assert.Equal(20, game.scoreCardFreeToFoundation(new Card(V.King, S.Clubs)));
        Assert.Equal(60, game.scoreCardUnlocked(3));
        Assert.Equal(200, game.score);
        // Moving these two cards back off the foundation takes 110 in all, from 200 to 90.
        game.scoreCardFoundationToTable(new Card(V.Two, S.Clubs));
        game.scoreCardFoundationToFree(new Card(V.Ace, S.Clubs));
        Assert.Equal(90, game.score);
        // The score stops at zero rather than going below it when a move back costs more than it
        // holds.
        game.score = 5;
        game.scoreCardFoundationToTable(new Card(V.King, S.Clubs));
        Assert.Equal(0, game.score);

        // No cleared cards give no time bonus, all 52 give 400, and 26 give 300, which
        // scoreBonusTime also adds to the score of 0 left above.
        Assert.Equal(0, game.computeTimeBonus(100, 600, 0));
        Assert.Equal(400, game.computeTimeBonus(100, 600, 52), 3);
        Assert.Equal(300, game.scoreBonusTime(100, 600, 26), 3);
        Assert.Equal(300, game.score, 3);
    }
}
