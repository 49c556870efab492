/*
 * Plays seeded Poker stages through host commands and checks the hands named, the counts and the
 * scores, and tests the solver's hand finding on stacks built from card names. Deal rigs a fresh
 * deck's top cards by swapping, so a test can choose the shared and play cards, and HandsNamed
 * watches the HandName labels frame by frame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using HandType = PokerGameSession.HandType;

public class PokerTests
{
    /// <summary>
    /// A card as rank then suit letter, such as QH or 10S, matching the show output.
    /// </summary>
    static string Name(Card c) => c.ToString() + c.SuitString();

    static string Cards(string stack) =>
        string.Join(" ", Play.Find<CardStack>(stack).cards.Select(c => c.faceUp ? Name(c.model) : "##"));

    static string Shared() => string.Join(" ", Enumerable.Range(0, 5).Select(i => Cards("shared" + i)));

    static PokerGameSession Game => PokerGameSession.ActiveGame;

    /// <summary>The hands named over the stacks while the stage is scored, in order, over that many seconds.</summary>
    static List<string> HandsNamed(float seconds)
    {
        List<string> named = new List<string>();
        // Tracks the labels currently showing, so each appearance is counted once; a label that
        // goes inactive is dropped and counts again when shown anew.
        HashSet<GameObject> shown = new HashSet<GameObject>();
        for (float t = 0; t < seconds; t += Engine.FrameStep) {
            foreach (GameObject g in Engine.AllObjects.Where(g => g.name == "HandName").ToList()) {
                if (!g.activeInHierarchy) shown.Remove(g);
                else if (g.GetComponent<Text>().text != "" && shown.Add(g)) named.Add(g.GetComponent<Text>().text);
            }
            Engine.Step();
        }
        return named;
    }

    [Fact]
    public void ASeededStagePlaysThroughTheHost()
    {
        Play.Start("Poker", 3, "FTUE_seen_Poker");
        Play.Do("wait 6");
        Assert.Equal("3H", Cards("play0"));
        Assert.Equal("8C", Cards("play1"));
        Assert.Equal("## ## ## ## ##", Shared());

        // Two clicks on table0 move the play cards there as 8C 3H and turn the first two shared
        // cards; a new QH comes to play0.
        Play.Do("click table0");
        Play.Do("click table0");
        Assert.Equal("8C 3H", Cards("table0"));
        Assert.Equal("AC QS ## ## ##", Shared());
        Assert.Equal("QH", Cards("play0"));
        // table0 holds two cards, so a third click or a drag changes nothing.
        Play.Do("click table0");
        Play.Do("drag play1 table0");
        Assert.Equal("8C 3H", Cards("table0"));
        Assert.Equal("QH", Cards("play0"));
        Assert.Equal("8D", Cards("play1"));

        Play.Do("drag play0 table1");
        Assert.Equal("QH", Cards("table1"));
        // Filling table1, table2 and table3 turns the shared cards in turn; the fifth turns with
        // the last card.
        foreach (string stack in new[] { "table1", "table2", "table2", "table3" }) Play.Do("click " + stack);
        Assert.Equal("QH 8D", Cards("table1"));
        Assert.Equal("9H 5D", Cards("table2"));
        Assert.Equal("AC QS 7D 5H ##", Shared());
        Play.Do("click table3");
        Assert.Equal("AC QS 7D 5H QD", Shared());
        Assert.Equal(new[] { "One Pair", "Three of a Kind", "Two Pair", "One Pair" }, HandsNamed(7));

        // Pair of queens 75 + queen high 65 + ace kicker 14; trips 300 + 65 + 14; two pair 175 + 65 + 14.
        Assert.Equal(new[] { 0, 2, 1, 1, 0, 0, 0, 0, 0, 0 }, Game.scoredHands);
        // 154 + 379 + 254 + 154 = 941, shown as the score three seconds later.
        Assert.Equal(154 + 379 + 254 + 154, Game.score);
        Assert.Equal(1, Game.stage);
        Play.Do("wait 3");
        Assert.Equal("941", Play.Find<Text>("Score").text);
    }

    static Card Parse(string name)
    {
        // Rank is the position in the rank list plus one, so A is 1 and K is 13; suit is the
        // position of the last letter in CDHS, so 10H gives rank 10 and suit 2.
        int v = System.Array.IndexOf("A 2 3 4 5 6 7 8 9 10 J Q K".Split(' '), name.Substring(0, name.Length - 1)) + 1;
        return new Card((Card.Value)v, (Card.Suit)"CDHS".IndexOf(name[name.Length - 1]));
    }

    static CardStack Stack(string cards)
    {
        CardStack s = Scenes.GameKit.Stack("stack", null, 0, 0, CardStack.Rule.Poker);
        foreach (string c in cards.Split(' ')) s.cards.Add(VisibleCards.instance.getCard(null, Parse(c)).GetComponent<PlayingCard>());
        return s;
    }

    /// <summary>The solver's best hand of a stack's two cards with the five shared: type, high card and the cards it uses.</summary>
    static string Best(string stack, string shared)
    {
        // The shared stack becomes the solver's pool; getBestHand fills in the type, the high card
        // and the cards used from the stack and that pool.
        PokerSolitaireSolver solver = new PokerSolitaireSolver();
        solver.setupStacks(new[] { Stack(shared) });
        HandType type = HandType.HighCard;
        Card.Value high = Card.Value.Two;
        List<Card> hand = new List<Card>();
        solver.getBestHand(Stack(stack), ref type, ref high, hand);
        return type + " " + Card.ToString(high) + ": " + string.Join(" ", hand.Select(Name));
    }

    [Fact]
    public void TheSolverNamesTheBestHandOfEachTypeFromSevenCards()
    {
        Engine.Reset();
        Scenes.GameKit.Cards(null);
        Assert.Equal("RoyalFlush A: AS KS QS JS 10S", Best("AS KS", "QS JS 10S 10D 10C"));
        Assert.Equal("StraightFlush 9: 9H 8H 7H 6H 5H", Best("9H 8H", "7H 6H 5H 4H KD"));
        Assert.Equal("FourOfAKind 7: 7S 7H 7D 7C", Best("7C 7D", "7H 7S KD KC 3C"));
        Assert.Equal("FullHouse Q: QH QD QC 9H 9C", Best("QC QD", "QH 4S 4D 9C 9H"));
        Assert.Equal("Flush K: KD 9D 7D 5D 3D", Best("2D 9D", "KD 5D 7D 3D JS"));
        Assert.Equal("Straight J: JH 10C 9D 8H 7S", Best("10C 9D", "8H 7S 6C 6D JH")); // a pair inside the run
        Assert.Equal("Straight 5: 5C 4S 3H 2D AC", Best("AC 2D", "3H 4S 5C KD QH")); // the ace low
        Assert.Equal("ThreeOfAKind 5: 5H 5D 5C", Best("5C 5D", "5H KS 9D 2C 3H"));
        Assert.Equal("TwoPair K: KC KD 9D 9C", Best("9C 9D", "4H 4S KD KC 7H"));
        Assert.Equal("OnePair J: JH JC", Best("JC 3D", "JH 8S 6D 4C 2H"));
        Assert.Equal("HighCard A: AC", Best("AC 3D", "JH 8S 6D 4C 2H"));
    }

    [Fact]
    public void TheOptimalHandTakesAStraightOfOnePoolCardAndEachCardOnce()
    {
        Engine.Reset();
        Scenes.GameKit.Cards(null);
        PokerSolitaireSolver solver = new PokerSolitaireSolver();
        solver.setupStacks(new[] { Stack("9C 8D 7H 6S 2C") });
        HandType type = HandType.HighCard;
        Card.Value high = Card.Value.Two;
        List<Card> hand = new List<Card>();
        // From these eight cards against the pool 9C 8D 7H 6S 2C, the best hand is a ten-high
        // straight, though pairs are also on offer.
        solver.getOptimalHand(Stack("10H 10S 9D 9H 8C 8S 7D 7C").cards.Select(c => c.model).ToList(), ref type, ref high, hand);
        Assert.Equal("Straight 10", type + " " + Card.ToString(high));

        solver.setupStacks(new[] { Stack("2C KD 9H 7S 4D") });
        hand.Clear();
        // Here a king-high run would take both KD and 9H from the pool; the solver returns one
        // pair of twos with the pool's 2C instead.
        solver.getOptimalHand(Stack("2D JC 10H 8C 6S 5H QC 3D").cards.Select(c => c.model).ToList(), ref type, ref high, hand);
        Assert.Equal("OnePair 2: 2C 2D", type + " " + Card.ToString(high) + ": " + string.Join(" ", hand.Select(Name)));
    }

    /// <summary>Opens Poker from home with the deck's first cards in this order (the 5 shared cards, then the play cards), dealt.</summary>
    static void Deal(string cards)
    {
        // Starts at home, then loads Poker and reorders the deck before running seven seconds, so
        // the deal uses the rigged order.
        Play.Start(AppModel.HomeScene, 1, "FTUE_seen_Poker");
        SceneManager.LoadScene("Poker");
        CardDeck deck = PokerGameController.instance.deck;
        string[] top = cards.Split(' ');
        // Swaps into slot i the first matching card at or after i, leaving earlier slots fixed; a
        // name not found there makes First throw.
        for (int i = 0; i < top.Length; i++) deck.swapCards(i, Enumerable.Range(i, deck.numCards() - i).First(k => Name(deck.cardAt(k)) == top[i]));
        Engine.Run(7f);
    }

    [Fact]
    public void AKickerCountsOnlyBesideAHandOfFewerThanFiveCards()
    {
        Deal("KH 9C 6D 4S 2C KD 3H 8H 3D 5H 3C AD 9D");
        // Two clicks per table fill all four stacks with two cards each.
        foreach (string stack in new[] { "table0", "table0", "table1", "table1", "table2", "table2", "table3", "table3" }) Play.Do("click " + stack);
        Play.Do("wait 8");
        float[] points = Game.handScores;
        Assert.Equal(70, points[(int)HandType.HighCard]);             // king high: no kicker
        // Kings 75 + 70 + kicker 9 and nines 75 + 50 + ace 14 make 293.
        Assert.Equal(75 + 70 + 9 + 75 + 50 + 14, points[(int)HandType.OnePair]); // kings with the shared 9; nines with the stack's ace
        Assert.Equal(500 + 35, points[(int)HandType.Straight]);       // six high: five cards, no kicker
        // 70 + 293 + 535 = 898.
        Assert.Equal(898, Game.score);
    }

    [Fact]
    public void LaterStagesMultiplyAHandsPoints()
    {
        PokerGameSession game = new PokerGameSession();
        game.setDefaultParams();
        game.resetScore();
        float[] expected = { 775, 775, 968.75f, 1162.5f }; // flush 700 + king 70 + kicker 5, times 1, 1, 1.25, 1.5
        // stage doubles as the loop counter, so the calls score at stages 0 to 3.
        for (game.stage = 0; game.stage < 4; game.stage++) Assert.Equal(expected[game.stage], game.scoreStackClear(HandType.Flush, Card.Value.King, 5));
        Assert.Equal(4, game.scoredHands[(int)HandType.Flush]);
        // 775 + 775 + 968.75 + 1162.5 = 3681.25.
        Assert.Equal(expected.Sum(), game.score);
    }
}
