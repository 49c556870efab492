/*
 * Plays seeded Klondike deals through the host's commands, then tests stack rules, scoring and the
 * solver on hand-built stacks, where Fresh resets the engine and Pc and Stack assemble cards and
 * stacks directly.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using V = Card.Value;
using S = Card.Suit;
using Rule = CardStack.Rule;
using static Play;

public class KlondikeTests
{

    [Fact]
    public void ASeededDealPlaysThroughTheHost()
    {
        Play.Start("Klondike", 3, "FTUE_seen");
        Play.Do("wait 2");
        Assert.Equal("3D", Cards("table0"));
        Assert.Equal("## ## 2C", Cards("table2"));
        // Seed 3 fixes the deal; the 24 face-down stock cards are the 52 less the 28 dealt to
        // seven columns of one to seven cards.
        Assert.Equal(24, Play.Find<CardStack>("draw").cards.Count(c => !c.faceUp));

        // Moving 2C onto 3D turns up the KS under it, and the score reaches 20.
        Play.Do("drag table2 table0");
        Assert.Equal("3D 2C", Cards("table0"));
        Assert.Equal("## KS", Cards("table2"));
        Assert.Equal("20", Play.Find<UnityEngine.UI.Text>("Score").text);

        // 4S cannot follow 2C, so the drag is refused and neither the stacks nor the score change.
        Play.Do("drag table1 table0");
        Assert.Equal("3D 2C", Cards("table0"));
        Assert.Equal("## 4S", Cards("table1"));
        Assert.Equal("20", Play.Find<UnityEngine.UI.Text>("Score").text);
    }

    [Fact]
    public void PauseHoldsTheClockAndMovesContinueReleasesThemHomeLeaves()
    {
        Play.Start("Klondike", 3, "FTUE_seen");
        Play.Do("wait 2");
        Play.Do("drag table2 table0");
        Play.Do("click Pause");
        string time = Play.Find<Text>("Time").text;
        Assert.Contains("PauseGameTitle: Paused", Play.Do("show"));
        Assert.False(Play.Find<AudioSource>("music").isPlaying);
        Play.Do("wait 5");
        // While paused the drag does nothing and the clock text stays as captured.
        Play.Do("drag table0:0 table1");
        Assert.Equal(time, Play.Find<Text>("Time").text);
        Assert.Equal("3D 2C", Cards("table0"));

        Play.Do("click Continue");
        Assert.DoesNotContain("PauseGameTitle", Play.Do("show"));
        // After Continue the same drag carries the run 3D 2C onto the 4S, and the clock moves
        // again.
        Play.Do("drag table0:0 table1");
        Assert.Equal("## 4S 3D 2C", Cards("table1"));
        Assert.NotEqual(time, Play.Find<Text>("Time").text);

        Play.Do("click Pause");
        Play.Do("click Home");
        Play.Do("wait 2");
        Assert.Null(Play.Find<SolitaireGameController>("Klondike"));
        Assert.NotNull(Play.Find<HomeScreenController>("HomeScreenController"));
    }

    static PlayingCard Pc(V v, S s, bool up = true)
    {
        PlayingCard c = VisibleCards.instance.getCard(null, new Card(v, s)).GetComponent<PlayingCard>();
        c.faceUp = up;
        return c;
    }

    static CardStack Stack(Rule rule, bool moveable, params PlayingCard[] cards)
    {
        CardStack s = Scenes.GameKit.Stack("stack", null, 0, 0, rule, moveable: moveable);
        s.cards.AddRange(cards);
        return s;
    }

    static void Fresh()
    {
        Engine.Reset();
        Scenes.GameKit.Cards(null);
    }

    [Fact]
    public void StacksTakeCardsByTheirRule()
    {
        Fresh();
        CardStack table = Stack(Rule.AlternatingColors, true);
        // An empty alternating-colors stack takes a king but not a queen; on a red seven it takes
        // a black six only, and nothing once its top card is face down.
        Assert.True(table.canAdd(Pc(V.King, S.Hearts)));
        Assert.False(table.canAdd(Pc(V.Queen, S.Spades)));
        table.cards.Add(Pc(V.Seven, S.Hearts));
        Assert.True(table.canAdd(Pc(V.Six, S.Spades)));
        Assert.False(table.canAdd(Pc(V.Six, S.Diamonds)));
        Assert.False(table.canAdd(Pc(V.Five, S.Clubs)));
        table.cards[0].faceUp = false;
        Assert.False(table.canAdd(Pc(V.Six, S.Spades)));

        CardStack foundation = Stack(Rule.SuitInOrderAK, true);
        // A suit foundation starts with the ace and then takes only the next rank of the same
        // suit.
        Assert.False(foundation.canAdd(Pc(V.Two, S.Clubs)));
        Assert.True(foundation.canAdd(Pc(V.Ace, S.Clubs)));
        foundation.cards.Add(Pc(V.Ace, S.Clubs));
        Assert.True(foundation.canAdd(Pc(V.Two, S.Clubs)));
        Assert.False(foundation.canAdd(Pc(V.Two, S.Spades)));
        Assert.False(foundation.canAdd(Pc(V.Three, S.Clubs)));

        // A non-moveable Random stack takes a nine on a two, so it applies no order.
        Assert.True(Stack(Rule.Random, false, Pc(V.Two, S.Clubs)).canAdd(Pc(V.Nine, S.Clubs)));
    }

    [Fact]
    public void OnlyFaceUpRunsOfMoveableStacksArePickedUp()
    {
        Fresh();
        PlayingCard down = Pc(V.Ten, S.Clubs, false), nine = Pc(V.Nine, S.Spades), eight = Pc(V.Eight, S.Hearts), seven = Pc(V.Seven, S.Clubs);
        CardStack table = Stack(Rule.AlternatingColors, true, down, nine, eight, seven);
        // A face-up alternating run can be lifted from any of its cards; the face-down ten cannot.
        Assert.True(table.canPickup(nine));
        Assert.True(table.canPickup(seven));
        Assert.False(table.canPickup(down));
        // Making the seven red breaks the run below the red eight, so only the seven stays
        // liftable.
        seven.model = new Card(V.Seven, S.Diamonds);
        Assert.False(table.canPickup(nine));
        Assert.True(table.canPickup(seven));

        PlayingCard ace = Pc(V.Ace, S.Clubs), two = Pc(V.Two, S.Clubs);
        CardStack foundation = Stack(Rule.SuitInOrderAK, true, ace, two);
        // A foundation gives up only its top card, and a non-moveable stack gives up none.
        Assert.True(foundation.canPickup(two));
        Assert.False(foundation.canPickup(ace));
        Assert.False(Stack(Rule.Random, false, Pc(V.Five, S.Clubs)).canPickup(Pc(V.Five, S.Clubs)));
    }

    [Fact]
    public void TheSessionScoresMovesRedrawsAndTime()
    {
        SolitaireGameSession game = new SolitaireGameSession();
        game.setDefaultParams();
        game.resetScore();
        // Ace from waste 120, nine from table 20 and king from table 10 make 150; the
        // waste-to-table move and the flip add the other 40 to reach 190.
        Assert.Equal(120, game.scoreCardWasteToFoundation(new Card(V.Ace, S.Clubs)));
        Assert.Equal(20, game.scoreCardTableToFoundation(new Card(V.Nine, S.Clubs)));
        Assert.Equal(10, game.scoreCardTableToFoundation(new Card(V.King, S.Clubs)));
        game.scoreCardWasteToTable(new Card(V.Five, S.Clubs));
        game.scoreCardTableFlip(new Card(V.Five, S.Clubs));
        Assert.Equal(190, game.score);
        game.undoScore(150);
        Assert.Equal(150, game.score);

        // The first three redraws are free; the fourth costs 20, taking 150 to 130.
        for (int i = 0; i < 3; i++) Assert.Equal(0, game.scoreWasteToHand());
        Assert.Equal(20, game.scoreWasteToHand());
        Assert.Equal(130, game.score);
        game.score = 10;
        // From 10, a further redraw leaves 0, not a negative score.
        game.scoreWasteToHand();
        Assert.Equal(0, game.score);

        Assert.Equal(350, game.scoreBonusTime(100, 600, 26), 3);
        Assert.Equal(0, game.computeTimeBonus(100, 600, 0));
        Assert.Equal(400, game.computeTimeBonus(100, 600, 52), 3);
    }

    [Fact]
    public void TheSolverSeesAWinOnlyWithAnEmptyStockAndOrderedFaceUpColumns()
    {
        Fresh();
        CardStack draw = Stack(Rule.Random, false), waste = Stack(Rule.Random, true, Pc(V.Nine, S.Hearts), Pc(V.Four, S.Spades));
        CardStack[] tables = { Stack(Rule.AlternatingColors, true, Pc(V.King, S.Clubs), Pc(V.Queen, S.Hearts)), Stack(Rule.AlternatingColors, true) };
        SolitaireSolver solver = new SolitaireSolver();
        solver.setupStacks(new CardStack[0], tables, draw, waste);
        // Completion needs an empty stock and face-up ordered columns; two waste cards pass, but a
        // stock card, a face-down or out-of-order column card, or a third waste card fails.
        Assert.True(solver.checkGameComplete());

        draw.cards.Add(Pc(V.Two, S.Clubs, false));
        Assert.False(solver.checkGameComplete());
        draw.cards.Clear();
        tables[1].cards.Add(Pc(V.Three, S.Clubs, false));
        Assert.False(solver.checkGameComplete());
        tables[1].cards[0].faceUp = true;
        tables[1].cards.Add(Pc(V.Five, S.Diamonds));
        Assert.False(solver.checkGameComplete());
        tables[1].cards.Clear();
        waste.cards.Add(Pc(V.Ten, S.Clubs));
        Assert.False(solver.checkGameComplete());
    }
}
