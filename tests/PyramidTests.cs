/*
 * Tests drive a seeded Pyramid game through the Play harness, which starts a scene, runs text
 * commands such as "tap", "drag", "click" and "wait", and finds scene objects by name. Start waits
 * for the deal to finish and returns the controller, so each test can read the score from it. Top
 * reads a stack's top card, which lets a test compare the cards of two stacks in a single string.
 * The tests cover the deal, pairs that total thirteen, scoring by where the cards came from, undo,
 * and the cost of recycling the waste.
 */
using Xunit;

public class PyramidTests
{
    static PyramidGameController Start(int seed)
    {
        Play.Start("Pyramid", seed, "FTUE_seen_pyramid");
        // The two-second wait lets the deal finish; DrawDoesNothingWhileTheCardsAreDealt clicks
        // before this wait on purpose.
        Play.Do("wait 2");
        return Play.Find<PyramidGameController>("Pyramid");
    }

    static CardStack Stack(string name) => Play.Find<CardStack>(name);

    static string Top(string name)
    {
        PlayingCard c = Stack(name).topCard();
        // An empty stack gives "", so concatenating two tops and comparing with "" checks that
        // both stacks were emptied.
        return c == null ? "" : c.model.ToString() + c.model.SuitString();
    }

    [Fact]
    public void SeededDealPairsThirteenAndRefusesAWrongPair()
    {
        PyramidGameController c = Start(3);
        for (int i = 0; i < 28; i++) {
            // Each of the 28 table stacks holds one card, and only the last seven (indices 21 to
            // 27) start movable.
            Assert.Single(Stack("table" + i).cards);
            Assert.Equal(i >= 21, Stack("table" + i).cards[0].moveable);
        }
        // 52 - 28 = 24 cards are left in the draw pile.
        Assert.Equal(24, Stack("draw").numCards());
        Assert.Equal("JH", Top("table27"));
        Assert.Equal("2D", Top("table22"));
        Play.Do("tap table27");
        // A Jack and a Two total 11 + 2 = 13, so the pair is taken and both cards go to the done
        // pile.
        Play.Do("tap table22");
        Assert.Equal(150f, c.solGame.score);
        Assert.Equal(2, Stack("done").numCards());
        Assert.Equal("", Top("table27") + Top("table22"));

        Assert.Equal("6D", Top("table21"));
        Assert.Equal("3C", Top("table23"));
        // 6 + 3 = 9 is not 13, so the pair is refused: the score stays at 150 and both cards stay
        // where they are.
        Play.Do("tap table21");
        Play.Do("tap table23");
        Assert.Equal(150f, c.solGame.score);
        Assert.Equal("6D3C", Top("table21") + Top("table23"));
    }

    [Fact]
    public void DrawDoesNothingWhileTheCardsAreDealt()
    {
        Play.Start("Pyramid", 3, "FTUE_seen_pyramid");
        Play.Do("click Draw");
        Play.Do("wait 2");
        Assert.Equal(24, Stack("draw").numCards());
        Assert.Equal(0, Stack("waste").numCards());
        for (int i = 0; i < 28; i++) Assert.Single(Stack("table" + i).cards);
    }

    [Fact]
    public void PairsScoreByWhereTheirCardsCameFrom()
    {
        PyramidGameController c = Start(3);
        Play.Do("tap table27");
        Play.Do("tap table22");
        Assert.Equal(150f, c.solGame.score);            // two table cards
        Play.Do("tap table25");
        Assert.Equal(300f, c.solGame.score);            // a King from the table, alone
        // Score is not checked after this move, so the 100-point rise checked below spans this
        // drag and the waste pair together.
        Play.Do("drag table26 foundation0");
        Assert.Equal("AD", Top("foundation0"));
        Play.Do("click Draw");
        Assert.Equal("6H", Top("waste"));
        Play.Do("drag waste table20");
        Assert.Equal(400f, c.solGame.score);            // waste 6 + table 7
        Assert.Equal("", Top("table20"));
        Play.Do("click Draw");
        Assert.Equal("KH", Top("waste"));
        Play.Do("tap waste");
        Assert.Equal(450f, c.solGame.score);            // a King from the waste
    }

    [Fact]
    public void ACoveredCardPairsWithTheOnlyCardLeftCoveringIt()
    {
        PyramidGameController c = Start(31);
        Play.Do("tap table25");
        Assert.Equal("5D", Top("table18"));
        // table18 is still covered and not movable, yet the drag below pairs it, because 8D is the
        // only card still covering it and 5 + 8 = 13.
        Assert.False(Stack("table18").topCard().moveable);
        Play.Do("drag table24 table18");
        Assert.Equal(300f, c.solGame.score);
        Assert.Equal("", Top("table18") + Top("table24"));
        // Undo takes back the 150 points for the pair and puts both cards back.
        Play.Do("click Undo");
        Assert.Equal(150f, c.solGame.score);
        Assert.Equal("5D8D", Top("table18") + Top("table24"));
    }

    [Fact]
    public void RecyclingTheWasteIsFreeThreeTimesThenCosts()
    {
        PyramidGameController c = Start(3);
        Play.Do("tap table25");
        for (int recycle = 1; recycle <= 4; recycle++) {
            while (Stack("draw").numCards() > 0) Play.Do("click Draw");
            Play.Do("click Draw");
            Assert.Equal(24, Stack("draw").numCards());
            // The first three recycles cost nothing, and the fourth takes 50 points (150 to 100).
            Assert.Equal(recycle < 4 ? 150f : 100f, c.solGame.score);
            if (recycle == 1) {
                Play.Do("click Undo");                  // gives the free recycle back
                Assert.Equal(24, Stack("waste").numCards());
                Assert.Equal(0, c.solGame.redraws);
                // After undo, this Draw recycles again, and the score check shows it is still
                // free.
                Play.Do("click Draw");
            }
        }
    }
}
