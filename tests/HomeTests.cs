/*
 * Starts the home scene with the default configuration and checks that only Klondike's title and
 * the solo panel are present, with the other titles and the multiplayer panel absent.
 */
using UnityEngine;
using Xunit;

public class HomeTests
{
    [Fact]
    public void HomeShowsTheActiveVariantAndTheSoloPanel()
    {
        Play.Start(AppModel.HomeScene);
        Assert.Equal(AppModel.GameConfig.Klondike, AppModel.ActiveConfig);
        Assert.True(GameObject.Find("KlondikeTitle") != null);
        Assert.True(GameObject.Find("SpiderTitle") == null);
        Assert.True(GameObject.Find("OneSolitaireTitle") == null);
        Assert.True(GameObject.Find("SoloPanel") != null);
        Assert.True(GameObject.Find("MultiplayerPanel") == null);
    }
}
