/*
 * Checks that the first-run help holds each game's deal until it is closed, and that closing it
 * stores the game's seen key.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class HelpTests
{
    [Fact]
    public void TheFirstRunHelpHoldsTheDealUntilItCloses()
    {
        Play.Start("Klondike", 3);
        UnityEngine.UI.Text intro = Play.Find<UnityEngine.UI.Text>("HelpText0");
        Assert.True(intro.color.a < 1f);
        Play.Do("wait 3");
        Assert.Equal(1f, intro.color.a);
        Assert.True(GameObject.Find("HelpView") != null);
        // All seven tableau stacks stay empty while the help is open.
        Assert.All(Enumerable.Range(0, 7), i => Assert.Empty(Play.Find<CardStack>("table" + i).cards));
        Assert.Equal("ok", Play.Do("click NextPage"));
        Assert.Equal("ok", Play.Do("click CloseHelp"));
        Play.Do("wait 3");
        Assert.Equal(7, Play.Find<CardStack>("table6").cards.Count);
        Assert.Equal(1, PlayerPrefs.GetInt("FTUE_seen"));
    }

    [Fact]
    public void CribbageAndBlitz21ShowTheirFirstRunHelpAndDealWhenItCloses()
    {
        // These two games use their own keys, "FTUE_seen_" plus the game name.
        foreach (string game in new[] { "Cribbage", "Blitz21" }) {
            Play.Start(game, 3);
            Play.Do("wait 3");
            Assert.True(GameObject.Find("HelpView") != null);
            Assert.Empty(Play.Find<CardStack>("draw").cards);
            Assert.Equal("ok", Play.Do("click CloseHelp"));
            Play.Do("wait 6");
            Assert.NotEmpty(Play.Find<CardStack>("draw").cards);
            Assert.Equal(1, PlayerPrefs.GetInt("FTUE_seen_" + game));
        }
    }
}
