/*
 * Plays seeded Cribbage rounds through host commands and also counts hands directly with
 * CribbageSolver. DiscardAndPeg leaves a game at hand counting for the tests that share it.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

public class CribbageTests
{
    static CribbageGameSession Game => CribbageGameSession.ActiveGame;

    /// <summary>Seed 11: puts KS and 7D in the crib and pegs 2C, 9H, AC, 7H against the CPU's 8D, 7C, 7D, KS.</summary>
    static void DiscardAndPeg()
    {
        Play.Start("Cribbage", 11, "FTUE_seen_Cribbage");
        Play.Do("wait 6");
        Assert.Equal("9H 2C KS AC 7D 7H", Cards("hand"));
        // Taps KS and 7D into the crib.
        Play.Do("tap hand:2");
        Play.Do("tap hand:3");
        Assert.Equal("KS 7D", Cards("playPlayer"));
        Play.Do("click Next");
        Play.Do("wait 2");
        Assert.Equal("8D 7C 7D KS", Cards("cpu"));
        Assert.Equal("3D", Cards("flop"));

        Play.Do("tap hand:1");
        Play.Do("tap hand:0");
        Assert.Equal("8D 7C", Cards("playCpu"));
        Assert.Equal(3, Game.scorePegging);
        // 2C, 8D, 9H and 7C make 26 in any order, and 7H would pass 31, so this tap is refused and
        // the hand is unchanged. AC then brings the count to 27.
        Play.Do("tap hand:1");
        Assert.Equal("AC 7H", Cards("hand"));
        Play.Do("tap hand:0");
        Play.Do("wait 2");
        Assert.Equal(4, Game.scorePegging);
        Play.Do("tap hand:0");
        Play.Do("wait 3");
    }

    [Fact]
    public void ASeededDealPegsRunsPairsAndTheLastCard()
    {
        DiscardAndPeg();
        Assert.Equal(6, Game.scorePegging);
        Assert.Equal(6, Game.score);
        Assert.Equal("6", Play.Find<UnityEngine.UI.Text>("Score").text);
        Assert.Equal("7H AC 9H 2C", Cards("hand"));
        Assert.NotNull(Play.Find<TMPro.TMP_Text>("CountingHand"));
    }

    /// <summary>
    /// Needs Engine.Reset and Scenes.GameKit.Cards first, as the counting test does, because Pc
    /// takes its cards from VisibleCards.instance. The total is the sum of scoreCribResult over the
    /// solver's cribResults after checkMissed.
    /// </summary>
    static int Count(string hand, string starter, bool crib)
    {
        CardStack stack = Scenes.GameKit.Stack("hand", null, 0, 0, CardStack.Rule.Random);
        stack.cards.AddRange(hand.Split(' ').Select(Pc));
        CribbageSolver solver = new CribbageSolver();
        CribbageGameSession game = new CribbageGameSession();
        game.setDefaultParams();
        solver.setupStacks(game);
        solver.prepareHandCounting(stack, Pc(starter), crib);
        solver.checkMissed();
        return (int)solver.cribResults.Sum(r => game.scoreCribResult(r, false));
    }

    static PlayingCard Pc(string c)
    {
        // Maps A to 1 and K to 13 by position in the string, and maps any three-letter name such
        // as "10H" to T, which is 10. Any last letter other than C, D or H gives Spades.
        Card.Value v = (Card.Value)("A23456789TJQK".IndexOf(c.Length > 2 ? 'T' : c[0]) + 1);
        Card.Suit s = c[c.Length - 1] switch { 'C' => Card.Suit.Clubs, 'D' => Card.Suit.Diamonds, 'H' => Card.Suit.Hearts, _ => Card.Suit.Spades };
        return VisibleCards.instance.getCard(null, new Card(v, s)).GetComponent<PlayingCard>();
    }

    [Fact]
    public void HandAndCribCountFifteensPairsRunsFlushesAndJacks()
    {
        Engine.Reset();
        Scenes.GameKit.Cards(null);
        // The 29 is made up of eight fifteens (16), six pairs of fives (12) and JS matching the
        // starter's suit (1).
        Assert.Equal(29, Count("5H 5D 5C JS", "5S", false));
        Assert.Equal(29, Count("5H 5D 5C JS", "5S", true));
        Assert.Equal(8, Count("3C 4D 4H 5S", "9C", false));
        Assert.Equal(15, Count("AC 2D 3H 3S", "3D", false));
        // A four-card flush scores 4 in the hand, but in the crib it counts only when the starter
        // matches too: 0 with KS, and 5 with KH.
        Assert.Equal(4, Count("2H 4H 6H 8H", "KS", false));
        Assert.Equal(0, Count("2H 4H 6H 8H", "KS", true));
        Assert.Equal(5, Count("2H 4H 6H 8H", "KH", true));
        Assert.Equal(9, Count("7C 8D 9S 10H", "JH", false));
        Assert.Equal(7, Count("7C 8D 9S 10H", "JH", true));
    }

    [Fact]
    public void ACountScoresEachClaimOnceAndMissedPointsAreMugginsWithAStrike()
    {
        DiscardAndPeg();
        Play.Do("tap hand:1");
        Play.Do("tap hand:3");
        Play.Do("tap flop");
        Assert.Equal(9, Game.score);
        Assert.Equal("3", Play.Find<TMPro.TMP_Text>("HandScore").text);

        Play.Do("click Undo");
        Assert.Equal(6, Game.score);
        Play.Do("tap hand:1");
        Play.Do("tap hand:3");
        Play.Do("tap flop");
        // Repeating the same claims leaves the score at 9, so each claim scores only once.
        Play.Do("tap hand:1");
        Play.Do("tap hand:3");
        Play.Do("tap flop");
        Assert.Equal(9, Game.score);

        // The hand 7H AC 9H 2C with 3D holds the run A-2-3 (claimed, 3) and 9+2+3+1 (missed, 2).
        // The missed 2 goes to muggins with a strike.
        Play.Do("click Next");
        Assert.Equal(1, Game.strikes);
        Assert.NotNull(Play.Find<UnityEngine.UI.Text>("Strike0"));
        Assert.Null(Play.Find<UnityEngine.UI.Text>("Strike1"));
        Assert.NotNull(Play.Find<TMPro.TMP_Text>("MugginsHand"));
        Assert.Equal(2, Game.scoreMuggins);
        Assert.Equal(9, Game.score);
        Play.Do("wait 3");
        Assert.Equal("8D 7C 7D KS", Cards("hand"));
        Assert.NotNull(Play.Find<TMPro.TMP_Text>("CountingCrib"));
    }
}
