/*
 * Spider tests start a seeded game through the Play harness and read stacks with Cards, where "##"
 * marks a face-down card. Some tests use Cleared to move every card face down to the done pile.
 * Put then stacks chosen cards to build the exact columns the test needs. The last two tests call
 * the solver and the session object directly, without a scene.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using V = Card.Value;
using static Play;

public class SpiderTests
{

    static string Names(IEnumerable<Card> cards) => string.Join(" ", cards.Select(c => c.ToString() + c.SuitString()));

    static int Count(string stack) => Play.Find<CardStack>(stack).cards.Count;

    /// <summary>
    /// Tries a legacy UI Text first and falls back to TextMeshPro when no Text has that name.
    /// </summary>
    static string Text(string name) => Play.Find<Text>(name)?.text ?? Play.Find<TMP_Text>(name).text;

    [Fact]
    public void ASeededDealPlaysThroughTheHost()
    {
        Play.Start("Spider", 3, "FTUE_seen_spider");
        Play.Do("wait 6");
        Assert.Equal("## ## ## ## QS", Cards("table1"));
        Assert.Equal("## ## ## ## KS", Cards("table5"));
        Assert.Equal("## ## ## 5S", Cards("table7"));
        // 38 table cards plus 40 in the draw pile make 78 cards, the same count the done pile
        // reaches once a run is taken off.
        Assert.Equal(38, Enumerable.Range(0, 8).Sum(i => Count("table" + i)));
        Assert.Equal(40, Count("draw"));

        Play.Do("drag table0 table3");
        Assert.Equal("## ## ## ## 10S", Cards("table0"));
        Play.Do("drag table2 table1");
        // "table1:4" drags from the card at index 4, so QS and JS move together onto KS, and the
        // card below them is turned face up.
        Play.Do("drag table1:4 table5");
        Assert.Equal("## ## ## ## KS QS JS", Cards("table5"));
        Assert.Equal("## ## ## 5S", Cards("table1"));
        Play.Do("wait 2");
        Assert.Equal("100", Text("Score"));

        Play.Do("click EndGame");
        Play.Do("click GiveUp");
        Assert.Equal("Game Over", Text("SummaryTitle"));
        Play.Do("click NewGame");
        Play.Do("wait 6");
        Assert.Equal(38, Enumerable.Range(0, 8).Sum(i => Count("table" + i)));
        Assert.Equal(40, Count("draw"));
        CardDeck deck = SpiderSolitaireGameController.instance.deck;
        // The new deal's draw pile holds the deck's first 40 cards in reverse, so draw.cards[0] is
        // deck card 39.
        Assert.Equal(Names(Enumerable.Range(0, 40).Select(i => deck.cardAt(39 - i))), Names(Play.Find<CardStack>("draw").cards.Select(c => c.model)));
    }

    /// <summary>Moves a card of the scene onto a stack, as a finished drop leaves it.</summary>
    static void Put(PlayingCard c, CardStack to, bool up)
    {
        // Clearing parentStack after removeCard means addCard and drop see a card that has no
        // stack, as after a real drop.
        c.parentStack?.removeCard(c);
        c.parentStack = null;
        to.addCard(c, true);
        c.drop(to, false);
        if (up) c.showFace(false); else c.hideFace(false);
    }

    /// <summary>Starts a game and moves every card face down to the done pile.</summary>
    static PlayingCard[] Cleared(out SpiderSolitaireGameController g)
    {
        Play.Start("Spider", 3, "FTUE_seen_spider");
        Play.Do("wait 6");
        g = SpiderSolitaireGameController.instance;
        // ToArray takes all the cards first, so moving them inside the loop does not change the
        // lists being read.
        PlayingCard[] all = g.tableStacks.Concat(g.drawStacks).SelectMany(s => s.cards).ToArray();
        foreach (PlayingCard c in all) Put(c, g.doneStack, false);
        return all;
    }

    [Fact]
    public void ACompletedRunGoesToTheDonePileAndTheLastOneWinsTheGame()
    {
        PlayingCard[] all = Cleared(out SpiderSolitaireGameController g);
        // Table0 gets King down to Two face up, each taken from cards still in the done pile, and
        // the Ace goes alone on table1.
        for (V v = V.King; v >= V.Two; v--) Put(all.First(c => c.model.val == v && c.parentStack == g.doneStack), g.tableStacks[0], true);
        Put(all.First(c => c.model.val == V.Ace), g.tableStacks[1], true);

        Play.Do("drag table1 table0");
        Assert.Equal("", Cards("table0"));
        // Dropping the Ace completes a run of 13, which leaves table0 and brings the done pile
        // from 65 back to 78.
        Assert.Equal(78, Count("done"));
        Assert.Equal(1, g.solGame.solvedStacks);
        Assert.Equal("1 / 6", Text("Runs"));
        Assert.Equal("Game Complete", Text("SummaryTitle"));
        Assert.Equal(400 + g.solGame.scoreFromTime, g.solGame.score);
    }

    [Fact]
    public void ARunDraggedFromACompressedColumnLandsWhereItIsDropped()
    {
        PlayingCard[] all = Cleared(out SpiderSolitaireGameController g);
        // Twelve Queens or Kings followed by Ten down to Ace make a 22-card column, so index 12 is
        // the Ten.
        foreach (PlayingCard c in all.Where(c => c.model.val >= V.Queen).Take(12)) Put(c, g.tableStacks[0], true);
        for (V v = V.Ten; v >= V.Ace; v--) Put(all.First(c => c.model.val == v && c.parentStack == g.doneStack), g.tableStacks[0], true);
        Put(all.First(c => c.model.val == V.Jack), g.tableStacks[5], true);
        Play.Do("wait 2");

        Play.Do("drag table0:12 table5");
        Assert.Equal("JS 10S 9S 8S 7S 6S 5S 4S 3S 2S AS", Cards("table5"));
        // Ten down to Ace lands on the Jack in table5, and the twelve cards under it stay in
        // table0.
        Assert.Equal(12, Count("table0"));
    }

    [Fact]
    public void ARunIsCompleteOnlyAsThirteenFaceUpCardsFromKingToAceOnTop()
    {
        Engine.Reset();
        Scenes.GameKit.Cards(null);
        CardStack table = Scenes.GameKit.Stack("table", null, 0, 0, CardStack.Rule.SuitInOrderKA);
        PlayingCard Pc(V v) => VisibleCards.instance.getCard(null, new Card(v, Card.Suit.Spades)).GetComponent<PlayingCard>();
        for (V v = V.King; v >= V.Ace; v--) table.cards.Add(Pc(v));
        SpiderSolitaireSolver solver = new SpiderSolitaireSolver();
        Assert.True(solver.isStackComplete(table));

        // A face-down King breaks the run.
        table.cards[0].faceUp = false;
        Assert.False(solver.isStackComplete(table));
        table.cards[0].faceUp = true;
        table.cards.Insert(0, Pc(V.Five));
        // A Five under the King does not matter, because only the top 13 cards must form the run.
        Assert.True(solver.isStackComplete(table));
        table.cards.Add(Pc(V.Two));
        Assert.False(solver.isStackComplete(table));
        table.cards.RemoveAt(14);
        table.cards.RemoveRange(0, 2);
        // RemoveAt(14) drops the Two added on top, and RemoveRange(0, 2) drops the Five and the
        // King, leaving Queen to Ace: 12 cards, not a run.
        Assert.False(solver.isStackComplete(table));
    }

    [Fact]
    public void TheSessionScoresFlipsRunsTheFinishUndoAndTime()
    {
        SpiderSolitaireGameSession game = new SpiderSolitaireGameSession();
        game.setDefaultParams();
        game.resetScore();
        game.scoreCardTableFlip(null);
        game.scoreSolvedStack();
        game.scoreGameDone();
        Assert.Equal(450, game.score);
        Assert.Equal(1, game.solvedStacks);
        // With false, the score is set back to the given value; with true, 20 is taken off it (300
        // to 280), and 10 gives 0 rather than -10.
        game.undoScore(300, false);
        Assert.Equal(300, game.score);
        game.undoScore(300, true);
        Assert.Equal(280, game.score);
        game.undoScore(10, true);
        Assert.Equal(0, game.score);

        // scoreBonusTime adds its bonus to the score, 0 + 350; the bonus is 400 at the third
        // argument 0 and 0 at 30.
        Assert.Equal(350, game.scoreBonusTime(100, 600, 15), 3);
        Assert.Equal(350, game.score, 3);
        Assert.Equal(400, game.computeTimeBonus(100, 600, 0), 3);
        Assert.Equal(0, game.computeTimeBonus(100, 600, 30), 3);
        game.resetScore();
        Assert.Equal(0, game.solvedStacks);
    }
}
