using System.Linq;
using UnityEngine;
using Xunit;

public class HelpTests
{
    [Fact]
    public void TheFirstRunHelpHoldsTheDealUntilItCloses()
    {
        Play.Start("Klondike", 3);
        Play.Do("wait 3");
        Assert.True(GameObject.Find("HelpView") != null);
        Assert.All(Enumerable.Range(0, 7), i => Assert.Empty(Play.Find<CardStack>("table" + i).cards));
        Assert.Equal("ok", Play.Do("click NextPage"));
        Assert.Equal("ok", Play.Do("click CloseHelp"));
        Play.Do("wait 3");
        Assert.Equal(7, Play.Find<CardStack>("table6").cards.Count);
        Assert.Equal(1, PlayerPrefs.GetInt("FTUE_seen"));
    }
}
