/*
 * Drives Blitz21 through Play's host commands and checks stacks, labels and the live session after
 * each move. Deal reorders the deck's front cards after the scene loads but before any frames run,
 * so a test fixes exactly which cards arrive; the first test uses seed 3's own order instead.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class Blitz21Tests
{
    /// <summary>
    /// Unlike Play.Cards, this lists every card's value and suit even when the card is face down.
    /// </summary>
    static string Cards(string stack) =>
        string.Join(" ", Play.Find<CardStack>(stack).cards.Select(c => c.model.ToString() + c.model.SuitString()));

    static string Text(string name) => Play.Find<Text>(name).text;

    static Blitz21GameSession Game => Blitz21GameController.instance.game;

    /// <summary>Opens Blitz21 from a fresh home with the deck's first cards in this order (e.g. "AC", "10H"), dealt and the first on the waste.</summary>
    static void Deal(params string[] top)
    {
        // The Blitz21 help key is set because without it the first-run help holds the deal until
        // it is closed.
        Play.Start(AppModel.HomeScene, 1, "FTUE_seen_Blitz21");
        SceneManager.LoadScene("Blitz21");
        CardDeck deck = Blitz21GameController.instance.deck;
        for (int i = 0; i < top.Length; i++) {
            // Searches only from slot i on, so cards already placed stay put: for {"AC","5H"}, AC
            // is swapped to 0 and then 5H is sought from 1. A name not in the rest of the deck,
            // such as one listed twice, makes First throw.
            int j = Enumerable.Range(i, deck.numCards() - i).First(k => deck.cardAt(k).ToString() + deck.cardAt(k).SuitString() == top[i]);
            deck.swapCards(i, j);
        }
        // Runs after the swaps so that dealing uses the reordered deck.
        Engine.Run(5f);
    }

    [Fact]
    public void ASeededDealPlaysThroughTheHost()
    {
        Play.Start("Blitz21", 3, "FTUE_seen_Blitz21");
        Play.Do("wait 4");
        Assert.Equal("AC", Cards("waste"));
        Assert.Equal("51", Text("DrawRemain"));

        Play.Do("click table0");
        Assert.Equal("AC", Cards("table0"));
        Assert.Equal("1 11", Text("SumLow0") + " " + Text("SumHigh0"));
        Assert.Equal("QS", Cards("waste"));
        // QS (10) on AC (11) makes 21, so the stack clears into done.
        Play.Do("click table0");
        Assert.Equal("", Cards("table0"));
        Assert.Equal("QS AC", Cards("done"));
        Play.Do("wait 3");
        Assert.Equal("400", Text("Score"));

        Play.Do("click table1");
        Play.Do("click table1");
        Assert.Equal("7D 5H", Cards("table1"));
        Assert.Equal("QD", Cards("waste"));
        // 7D and 5H make 12 and QD would make 22, so nothing moves.
        Play.Do("click table1");
        Assert.Equal("7D 5H", Cards("table1"));
        Assert.Equal("QD", Cards("waste"));
        Assert.Equal("12", Text("Sum1"));
    }

    [Fact]
    public void StacksClearAtTwentyOneWithABlackJackOrAtFiveCardsAndClearsInARowAddTheStreak()
    {
        Deal("AC", "5H", "9H", "2H", "3H", "2D", "3D", "KH", "QH", "5D", "JS", "2S", "AH", "10C", "JD");
        // Puts AC 5H on table0, 9H on table1, 2H 3H 2D 3D on table2 and KH QH on table3, leaving
        // 5D on the waste.
        foreach (int stack in new[] { 0, 0, 1, 2, 2, 2, 2, 3, 3 }) Play.Do("click table" + stack);
        Assert.Equal("16", Text("SumHigh0"));
        Assert.Equal(0, Game.score);

        // The scores asserted are 400 for 21 (5D here, then AH on KH QH), 200 for a black jack (JS
        // on 9H at 19) and 600 for five cards (table2). Each clear in a row adds a bonus 250 above
        // the last: 250, 500 and then 750.
        Play.Do("click table0");
        Assert.Equal(0, Play.Find<CardStack>("table0").numCards());
        Assert.Equal(400, Game.score);
        Play.Do("click table1");
        Assert.Equal(0, Play.Find<CardStack>("table1").numCards());
        Assert.Equal(400 + 200 + 250, Game.score);
        Play.Do("click table2");
        Assert.Equal(0, Play.Find<CardStack>("table2").numCards());
        Assert.Equal(850 + 600 + 500, Game.score);
        Play.Do("click table3");
        Assert.Equal(0, Play.Find<CardStack>("table3").numCards());
        Assert.Equal(1950 + 400 + 750, Game.score);
        Assert.Equal(4, Game.streakMax);

        // 10C and JD make 20 and JD is red, so nothing clears and the streak resets.
        Play.Do("click table0");
        Play.Do("click table0");
        Assert.Equal("10C JD", Cards("table0"));
        Assert.Equal(3100, Game.score);
        Assert.Equal(0, Game.streak);
    }

    [Fact]
    public void TheSummaryCountsEachDiscardOnceAndUndoTakesItBack()
    {
        // Of the two Draws, the second is undone, so discards stays at 1.
        Deal("2C", "KS", "AH", "5D", "6D");
        Play.Do("click Draw");
        Play.Do("click table0");
        Assert.Equal("2C AH", Cards("waste"));
        Play.Do("click table0");
        Assert.Equal("2C 5D", Cards("waste"));
        Play.Do("click Draw");
        Play.Do("click Undo");
        Assert.Equal("2C 5D", Cards("waste"));
        Assert.Equal(1, Game.discards);

        Play.Do("click EndGame");
        Play.Do("click GiveUp");
        Play.Do("wait 8");
        Assert.Equal("2", Text("Cleared"));
        Assert.Equal("50", Text("Discarded"));
        Assert.Equal("1", Text("Stacks"));
        Assert.Equal("1", Text("Streak"));
        Assert.Equal("Game Over", Play.Find<TMPro.TMP_Text>("SummaryTitle").text);
    }
}
